/*
 * Gives typed access to one Folder element copied out of the profile's folder list. Each folder
 * option is an item element: its value children hold the settings and its group attribute holds
 * the group, so most properties come in a value and group pair over the same item. Reads of absent
 * nodes give empty text or 0, and writes create the nodes, all on the copy. The profile changes
 * only when the folder is passed back through SetCfgFdFolders.
 */
namespace OptionManagement
{
    /// <summary>
    /// フォルダ設定(FolderDesign/FolderList/Folder)。
    /// 値は要素 項目/値、グループは項目のgroup属性(チェックリストのキー Folder.{type}.{項目}.{値} に対応)
    /// </summary>
    public class CfgFdFolder : CfgElementBase
    {
        /// <summary>
        /// The type is an attribute on the Folder root itself, the same one CreateCfgFdFolder
        /// starts at 0.
        /// </summary>
        public uint uiType { get { return GetUInt("@type"); } set { SetUInt("@type", value); } }
        /// <summary>
        /// Applytothemembers sits directly under Folder, with no item wrapper and no group.
        /// </summary>
        public uint uiApplytothemembers { get { return GetUInt("Applytothemembers"); } set { SetUInt("Applytothemembers", value); } }

        /// <summary>
        /// A checklist key Enabled.Enabled given to ApplyMerge addresses this same node, and
        /// Enabled.Locked addresses the whole Enabled item including its group.
        /// </summary>
        public uint uiEnabled { get { return GetUInt("Enabled/Enabled"); } set { SetUInt("Enabled/Enabled", value); } }
        public string strEnabledGroup { get { return GetValue("Enabled/@group"); } set { SetValue("Enabled/@group", value); } }
        /// <summary>
        /// Setting a name on a folder that lacks the Name item creates both the Name element and
        /// its Name child.
        /// </summary>
        public string strName { get { return GetValue("Name/Name"); } set { SetValue("Name/Name", value); } }
        public string strNameGroup { get { return GetValue("Name/@group"); } set { SetValue("Name/@group", value); } }
        public string strPath { get { return GetValue("Path/Path"); } set { SetValue("Path/Path", value); } }
        public string strPathGroup { get { return GetValue("Path/@group"); } set { SetValue("Path/@group", value); } }
        /// <summary>
        /// Here, as for Ownership, AutoDownload, Backup, Cleaning, Purge and Notification, the
        /// on/off value lives in a child named Enabled rather than one named after the item.
        /// </summary>
        public uint uiEncryption { get { return GetUInt("Encryption/Enabled"); } set { SetUInt("Encryption/Enabled", value); } }
        public string strEncryptionGroup { get { return GetValue("Encryption/@group"); } set { SetValue("Encryption/@group", value); } }
        public string strPassword { get { return GetValue("Password/Password"); } set { SetValue("Password/Password", value); } }
        public string strPasswordGroup { get { return GetValue("Password/@group"); } set { SetValue("Password/@group", value); } }
        public uint uiOwnership { get { return GetUInt("Ownership/Enabled"); } set { SetUInt("Ownership/Enabled", value); } }
        public string strOwnershipGroup { get { return GetValue("Ownership/@group"); } set { SetValue("Ownership/@group", value); } }
        public uint uiAutoDownload { get { return GetUInt("AutoDownload/Enabled"); } set { SetUInt("AutoDownload/Enabled", value); } }
        public string strAutoDownloadGroup { get { return GetValue("AutoDownload/@group"); } set { SetValue("AutoDownload/@group", value); } }
        public uint uiFormatConversion { get { return GetUInt("FormatConversion/Enabled"); } set { SetUInt("FormatConversion/Enabled", value); } }
        /// <summary>
        /// FormatConversion carries three values under one group: Enabled, Format and
        /// OriginalDeletion.
        /// </summary>
        public uint uiFormatConversionAudioFormat { get { return GetUInt("FormatConversion/Format"); } set { SetUInt("FormatConversion/Format", value); } }
        public uint uiFormatConversionOriginalDeletion { get { return GetUInt("FormatConversion/OriginalDeletion"); } set { SetUInt("FormatConversion/OriginalDeletion", value); } }
        public string strFormatConversionGroup { get { return GetValue("FormatConversion/@group"); } set { SetValue("FormatConversion/@group", value); } }
        public uint uiBuckup { get { return GetUInt("Backup/Enabled"); } set { SetUInt("Backup/Enabled", value); } }
        public string strBuckupGroup { get { return GetValue("Backup/@group"); } set { SetValue("Backup/@group", value); } }
        public uint uiCleaning { get { return GetUInt("Cleaning/Enabled"); } set { SetUInt("Cleaning/Enabled", value); } }
        public string strCleaningGroup { get { return GetValue("Cleaning/@group"); } set { SetValue("Cleaning/@group", value); } }
        /// <summary>
        /// Cleaning has Period, Unit and Option values beside Enabled, all read as numbers that
        /// fall back to 0.
        /// </summary>
        public uint uiCleaningPeriod { get { return GetUInt("Cleaning/Period"); } set { SetUInt("Cleaning/Period", value); } }
        public uint uiCleaningUnit { get { return GetUInt("Cleaning/Unit"); } set { SetUInt("Cleaning/Unit", value); } }
        public uint uiCleaningOption { get { return GetUInt("Cleaning/Option"); } set { SetUInt("Cleaning/Option", value); } }
        public uint uiPurge { get { return GetUInt("Purge/Enabled"); } set { SetUInt("Purge/Enabled", value); } }
        public string strPurgeGroup { get { return GetValue("Purge/@group"); } set { SetValue("Purge/@group", value); } }
        /// <summary>
        /// Purge mirrors Cleaning without the Option value.
        /// </summary>
        public uint uiPurgePeriod { get { return GetUInt("Purge/Period"); } set { SetUInt("Purge/Period", value); } }
        public uint uiPurgeUnit { get { return GetUInt("Purge/Unit"); } set { SetUInt("Purge/Unit", value); } }
        /// <summary>
        /// The document type is kept as text and is not parsed into a number.
        /// </summary>
        public string strSupprotDocumentType { get { return GetValue("DocumentType/DocumentType"); } set { SetValue("DocumentType/DocumentType", value); } }
        public string strSupprotDocumentTypeGroup { get { return GetValue("DocumentType/@group"); } set { SetValue("DocumentType/@group", value); } }
        public uint uiNotifiacation { get { return GetUInt("Notification/Enabled"); } set { SetUInt("Notification/Enabled", value); } }
        public string strNotifiacationGroup { get { return GetValue("Notification/@group"); } set { SetValue("Notification/@group", value); } }
    }
}
