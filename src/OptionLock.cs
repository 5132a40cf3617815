/*
 * Copies lock attributes (group, and fixed when asked) from one profile document to another for
 * the author or transcription user sections. CopyLockStatus picks two XPaths by user type and
 * hands each pair of matching elements to CopyLockAttribute. That method copies the attributes,
 * then walks the child elements, pairing them through OptionManager.ElementKey.
 */
using System.Xml;

namespace OptionManagement
{
    /// <summary>
    /// ロック状態(group、fixed属性)の複写
    /// </summary>
    public static class OptionLock
    {
        private const string cstrAttributeGroup = "group";
        private const string cstrAttributeFixed = "fixed";

        /// <summary>
        /// 取得元のユーザーセクションとIdInformation/Propertyのユーザー種別のノードのロック属性を、取得先の同じパスのノードに写す
        /// </summary>
        /// <param name="xdocDst">取得先</param>
        /// <param name="xdocSrc">取得元</param>
        /// <param name="userType">ユーザー種別</param>
        /// <param name="bFixed">fixed属性も写すか</param>
        public static void CopyLockStatus(XmlDocument xdocDst, XmlDocument xdocSrc, UserType userType, bool bFixed)
        {
            // Any user type other than Author takes the transcription paths.
            string[] arrXPath = {
                (userType == UserType.Author) ? "/Profile/AuthorInformation" : "/Profile/TranscriptionInformation",
                (userType == UserType.Author) ? "/Profile/IdInformation/Property/Author" : "/Profile/IdInformation/Property/Transcriptionist" };
            foreach (string strXPath in arrXPath)
            {
                XmlElement xeDst = (XmlElement)xdocDst.SelectSingleNode(strXPath);
                XmlElement xeSrc = (XmlElement)xdocSrc.SelectSingleNode(strXPath);
                // A section missing from either document is skipped without error, so nothing is
                // copied for it.
                if (xeDst != null && xeSrc != null)
                {
                    CopyLockAttribute(xeDst, xeSrc, bFixed);
                }
            }
        }

        /// <summary>
        /// Recurses through the whole subtree. An attribute absent on the source is left as it is
        /// on the destination and is never removed.
        /// </summary>
        private static void CopyLockAttribute(XmlElement xeDst, XmlElement xeSrc, bool bFixed)
        {
            if (xeSrc.HasAttribute(cstrAttributeGroup))
            {
                xeDst.SetAttribute(cstrAttributeGroup, xeSrc.GetAttribute(cstrAttributeGroup));
            }
            // With bFixed false only group is copied, so the destination keeps its own fixed
            // values.
            if (bFixed && xeSrc.HasAttribute(cstrAttributeFixed))
            {
                xeDst.SetAttribute(cstrAttributeFixed, xeSrc.GetAttribute(cstrAttributeFixed));
            }
            // 子要素は名前とtype、id、name属性で対応を取る
            foreach (XmlElement xeSrcChild in OptionManager.ChildElements(xeSrc))
            {
                // Children are matched by key, not by position. A source child with no match is
                // skipped. When destination siblings share a key, Find returns the first, so every
                // such source child lands on that one destination child.
                XmlElement xeDstChild = OptionManager.ChildElements(xeDst).Find(xe => OptionManager.ElementKey(xe) == OptionManager.ElementKey(xeSrcChild));
                if (xeDstChild != null)
                {
                    CopyLockAttribute(xeDstChild, xeSrcChild, bFixed);
                }
            }
        }
    }
}
