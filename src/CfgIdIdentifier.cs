/*
 * Shared accessors for the author and transcriptionist ID sections, which differ only in type so
 * that each binds to its own Property path in IOptionManager.
 */
namespace OptionManagement
{
    /// <summary>
    /// 任意ID(/Profile/IdInformation/Property以下)の共通部分
    /// </summary>
    public abstract class CfgIdIdentifier : CfgElementBase
    {
        /// <summary>
        /// enable and type are attributes on the section root; LoginID is nested under
        /// UserIdentifier.
        /// </summary>
        public uint uiEnable { get { return GetUInt("@enable"); } set { SetUInt("@enable", value); } }
        public uint uiType { get { return GetUInt("@type"); } set { SetUInt("@type", value); } }
        public string strLoginID { get { return GetValue("UserIdentifier/LoginID"); } set { SetValue("UserIdentifier/LoginID", value); } }
    }

    /// <summary>作成者の任意ID(Property/Author)</summary>
    public class CfgIdAuthorIdentifier : CfgIdIdentifier { }

    /// <summary>転記者の任意ID(Property/Transcriptionist)</summary>
    public class CfgIdTranscriptionistIdentifier : CfgIdIdentifier { }
}
