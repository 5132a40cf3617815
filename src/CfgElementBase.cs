/*
 * Holds one settings section as its own XML document whose root element is the section, and gives
 * subclasses path-based reads and writes into it. Subclass properties go through GetValue/SetValue
 * and GetUInt/SetUInt, which resolve paths relative to that root. ApplyMerge copies chosen values
 * from another section of the same shape, driven by dotted checklist keys.
 */
using System.Collections;
using System.Xml;

namespace OptionManagement
{
    /// <summary>
    /// 設定セクションの基底クラス。XMLのルート要素がセクション
    /// </summary>
    public class CfgElementBase
    {
        private const string cstrLocked = "Locked";

        /// <summary>セクションのXML(FirstChildがセクション要素)</summary>
        public XmlDocument XML { get; } = new XmlDocument();

        /// <summary>
        /// チェックリストのキーに従って取得元の値を取り込む。
        /// キーのドットはセクション以下のパス。末尾がLockedのキーはその前のノードを値とロック属性ごと取り込む
        /// </summary>
        /// <param name="clsSrc">取得元</param>
        /// <param name="tbl">接頭辞を除いたチェックリストのキー</param>
        public void ApplyMerge(CfgElementBase clsSrc, Hashtable tbl)
        {
            foreach (string strKey in tbl.Keys)
            {
                // Each dotted key becomes a relative path: Name.Name gives ./Name/Name, and
                // Name.Locked drops the last step to give ./Name.
                string[] arrStep = strKey.Split('.');
                bool bLocked = (arrStep[arrStep.Length - 1] == cstrLocked);
                string strXPath = ".";
                for (int i = 0; i < arrStep.Length - (bLocked ? 1 : 0); i++)
                {
                    strXPath += "/" + arrStep[i];
                }
                // Both documents must already have a root; a key whose node is missing on either
                // side is skipped, and no node is ever created here.
                XmlNode xnDst = XML.DocumentElement.SelectSingleNode(strXPath);
                XmlNode xnSrc = clsSrc.XML.DocumentElement.SelectSingleNode(strXPath);
                if (xnDst == null || xnSrc == null)
                {
                    continue;
                }
                // A Locked key swaps in the whole source node, attributes such as the lock
                // included, while a plain key copies only the content and keeps the target's
                // attributes.
                if (bLocked)
                {
                    xnDst.ParentNode.ReplaceChild(XML.ImportNode(xnSrc, true), xnDst);
                }
                else
                {
                    xnDst.InnerXml = xnSrc.InnerXml;
                }
            }
        }

        /// <summary>セクション以下のパス(要素名と最後の@属性)の値。無ければ空文字列</summary>
        protected string GetValue(string strXPath)
        {
            XmlNode xn = XML.DocumentElement.SelectSingleNode(strXPath);
            return (xn == null) ? string.Empty : xn.InnerText;
        }

        /// <summary>セクション以下のパスに値を書く。無い要素と属性は作る</summary>
        protected void SetValue(string strXPath, string strValue)
        {
            XmlNode xn = XML.DocumentElement;
            foreach (string strStep in strXPath.Split('/'))
            {
                // Steps are taken one at a time from the root and the first match wins; a missing
                // step starting with @ becomes an attribute, any other an element, so
                // Enabled/@group on a bare Folder creates an Enabled element carrying a group
                // attribute.
                XmlNode xnNext = xn.SelectSingleNode(strStep);
                if (xnNext == null)
                {
                    xnNext = strStep.StartsWith("@")
                        ? xn.Attributes.Append(XML.CreateAttribute(strStep.Substring(1)))
                        : xn.AppendChild(XML.CreateElement(strStep));
                }
                xn = xnNext;
            }
            xn.InnerText = strValue;
        }

        /// <summary>数値として読む。無いか数値でなければ0</summary>
        protected uint GetUInt(string strXPath)
        {
            uint ui;
            // Missing, empty, negative, non-numeric or out-of-range text all read as 0, so they
            // cannot be told apart from a stored 0.
            return uint.TryParse(GetValue(strXPath), out ui) ? ui : 0;
        }

        protected void SetUInt(string strXPath, uint uiValue)
        {
            SetValue(strXPath, uiValue.ToString());
        }
    }
}
