/*
 * Wraps an XmlDocument with XPath lookup and whole-node replacement; the subclasses add nothing
 * but a distinct type for each kind of profile.
 */
using System.Xml;

namespace OptionManagement
{
    /// <summary>
    /// プロファイルデータ(XML)の保持
    /// </summary>
    public class OdProfileData
    {
        public OdProfileData(XmlDocument xdoc)
        {
            XML = xdoc;
        }

        /// <summary>保持するXMLドキュメント</summary>
        public XmlDocument XML { get; set; }

        /// <summary>XPathのノードを取得する。無ければnull</summary>
        public XmlNode getXmlNode(string strXPath)
        {
            // Paths are evaluated from the document, so absolute paths work, and the first match
            // in document order is returned.
            return XML.SelectSingleNode(strXPath);
        }

        /// <summary>XPathのノードを要素で置き換える。ノードが無ければfalse</summary>
        public bool replaceXmlNode(string strXPath, XmlElement xeNew)
        {
            XmlNode xnOld = XML.SelectSingleNode(strXPath);
            if (xnOld == null)
            {
                return false;
            }
            // The new element is imported, so it may come from another document and stays
            // unchanged and usable by its owner; the old node is simply dropped.
            xnOld.ParentNode.ReplaceChild(XML.ImportNode(xeNew, true), xnOld);
            return true;
        }
    }

    /// <summary>デフォルトプロファイルデータ</summary>
    public class OdDefaultData : OdProfileData
    {
        public OdDefaultData(XmlDocument xdoc) : base(xdoc) { }
    }

    /// <summary>ユーザー環境プロファイル(preference)データ</summary>
    public class OdAppliData : OdProfileData
    {
        public OdAppliData(XmlDocument xdoc) : base(xdoc) { }
    }

    /// <summary>デフォルトのユーザー環境プロファイルデータ</summary>
    public class OdDefaultAppliData : OdProfileData
    {
        public OdDefaultAppliData(XmlDocument xdoc) : base(xdoc) { }
    }
}
