/*
 * Maps typed settings objects onto sections of one loaded profile document and moves copies in and
 * out. Every Get resolves a path, deep-copies the node there into a new object's own document and
 * hands that out; every Set imports the object's root back over the node at the same path.
 * User-section paths come from UserSectionXPath and depend on uiModelType, while the ID sections
 * use one absolute path. All changes stay in the document held by odProfileData, and methods
 * return retError when that is null or the path finds nothing.
 */
using System.Collections;
using System.Xml;

namespace OptionManagement
{
    /// <summary>
    /// オプション管理の基底クラス。読み込んだプロファイルの設定セクションを取得、変更する(メモリ上のみ)
    /// </summary>
    public abstract class IOptionManager
    {
        /// <summary>
        /// This is the only document the shown getters and setters touch; while it is null each of
        /// them returns retError, except CreateCfgFdFolder, which never reads it.
        /// </summary>
        protected OdProfileData odProfileData;
        protected OdDefaultData odDefaultData;
        protected OdAppliData odAppliData;
        protected OdDefaultAppliData odDefaultAppliData;
        protected OdProfileData odRepoLocalData;

        /// <summary>モデル種別((uint)UserType)</summary>
        public uint uiModelType;

        /// <summary>
        /// These return the held objects themselves, so changes made through them are seen by the
        /// section methods.
        /// </summary>
        public OdProfileData OdProfileData { get { return odProfileData; } }
        public OdDefaultData OdDefaultData { get { return odDefaultData; } }

        #region 設定セクション
        /// <summary>
        /// Each pair shares one path: the Get returns a detached copy, and the Set replaces the
        /// profile node with a copy of the object's root. The root name must therefore stay that of
        /// the last path step, or later Gets at that path find nothing.
        /// </summary>
        public Return GetCfgFdFolderDesign(out CfgFdFolderDesign clsObj) { return GetSection(UserSectionXPath("FolderDesign"), out clsObj); }
        public Return SetCfgFdFolderDesign(CfgFdFolderDesign clsObj) { return SetSection(UserSectionXPath("FolderDesign"), clsObj); }
        public Return GetCfgWfGeneral(out CfgWfGeneral clsObj) { return GetSection(UserSectionXPath("Workflow/General"), out clsObj); }
        public Return SetCfgWfGeneral(CfgWfGeneral clsObj) { return SetSection(UserSectionXPath("Workflow/General"), clsObj); }
        public Return GetCfgWfDownload(out CfgWfDownload clsObj) { return GetSection(UserSectionXPath("Workflow/Download"), out clsObj); }
        public Return SetCfgWfDownload(CfgWfDownload clsObj) { return SetSection(UserSectionXPath("Workflow/Download"), clsObj); }
        public Return GetCfgWfImport(out CfgWfImport clsObj) { return GetSection(UserSectionXPath("Workflow/Import"), out clsObj); }
        public Return SetCfgWfImport(CfgWfImport clsObj) { return SetSection(UserSectionXPath("Workflow/Import"), clsObj); }
        public Return GetCfgWfRouting(out CfgWfRouting clsObj) { return GetSection(UserSectionXPath("Workflow/Routing"), out clsObj); }
        public Return SetCfgWfRouting(CfgWfRouting clsObj) { return SetSection(UserSectionXPath("Workflow/Routing"), clsObj); }
        public Return GetCfgWfAuthor(out CfgWfAuthor clsObj) { return GetSection(UserSectionXPath("Workflow/Author"), out clsObj); }
        public Return SetCfgWfAuthor(CfgWfAuthor clsObj) { return SetSection(UserSectionXPath("Workflow/Author"), clsObj); }
        public Return GetCfgWfWorktype(out CfgWfWorktype clsObj) { return GetSection(UserSectionXPath("Workflow/Worktype"), out clsObj); }
        public Return SetCfgWfWorktype(CfgWfWorktype clsObj) { return SetSection(UserSectionXPath("Workflow/Worktype"), clsObj); }
        public Return GetCfgWfDirectRecording(out CfgWfDirectRecording clsObj) { return GetSection(UserSectionXPath("Workflow/DirectRecording"), out clsObj); }
        public Return SetCfgWfDirectRecording(CfgWfDirectRecording clsObj) { return SetSection(UserSectionXPath("Workflow/DirectRecording"), clsObj); }
        public Return GetCfgWfVoiceRecognition(out CfgWfVoiceRecognition clsObj) { return GetSection(UserSectionXPath("Workflow/VoiceRecognition"), out clsObj); }
        public Return SetCfgWfVoiceRecognition(CfgWfVoiceRecognition clsObj) { return SetSection(UserSectionXPath("Workflow/VoiceRecognition"), clsObj); }
        public Return GetCfgWfReceive(out CfgWfReceive clsObj) { return GetSection(UserSectionXPath("Workflow/Receive"), out clsObj); }
        public Return SetCfgWfReceive(CfgWfReceive clsObj) { return SetSection(UserSectionXPath("Workflow/Receive"), clsObj); }
        public Return GetCfgWfAutoCollection(out CfgWfAutoCollection clsObj) { return GetSection(UserSectionXPath("Workflow/AutoCollection"), out clsObj); }
        public Return SetCfgWfAutoCollection(CfgWfAutoCollection clsObj) { return SetSection(UserSectionXPath("Workflow/AutoCollection"), clsObj); }
        public Return GetCfgWfLogging(out CfgWfLogging clsObj) { return GetSection(UserSectionXPath("Workflow/Logging"), out clsObj); }
        public Return SetCfgWfLogging(CfgWfLogging clsObj) { return SetSection(UserSectionXPath("Workflow/Logging"), clsObj); }
        public Return GetCfgWfNotification(out CfgWfNotification clsObj) { return GetSection(UserSectionXPath("Workflow/Notification"), out clsObj); }
        public Return SetCfgWfNotification(CfgWfNotification clsObj) { return SetSection(UserSectionXPath("Workflow/Notification"), clsObj); }
        public Return GetCfgWfTransctiption(out CfgWfTransctiption clsObj) { return GetSection(UserSectionXPath("Workflow/Transcription"), out clsObj); }
        public Return SetCfgWfTransctiption(CfgWfTransctiption clsObj) { return SetSection(UserSectionXPath("Workflow/Transcription"), clsObj); }
        public Return GetCfgMfEmail(out CfgMfEmail clsObj) { return GetSection(UserSectionXPath("MailFtp/Email"), out clsObj); }
        public Return SetCfgMfEmail(CfgMfEmail clsObj) { return SetSection(UserSectionXPath("MailFtp/Email"), clsObj); }
        public Return GetCfgMfSendReceive(out CfgMfSendReceive clsObj) { return GetSection(UserSectionXPath("MailFtp/SendReceive"), out clsObj); }
        public Return SetCfgMfSendReceive(CfgMfSendReceive clsObj) { return SetSection(UserSectionXPath("MailFtp/SendReceive"), clsObj); }
        public Return GetCfgMfProxy(out CfgMfProxy clsObj) { return GetSection(UserSectionXPath("MailFtp/Proxy"), out clsObj); }
        public Return SetCfgMfProxy(CfgMfProxy clsObj) { return SetSection(UserSectionXPath("MailFtp/Proxy"), clsObj); }
        public Return GetCfgUdDictationModule(out CfgUdDictationModule clsObj) { return GetSection(UserSectionXPath("Update/DictationModule"), out clsObj); }
        public Return SetCfgUdDictationModule(CfgUdDictationModule clsObj) { return SetSection(UserSectionXPath("Update/DictationModule"), clsObj); }
        public Return GetCfgUdTranscriptionModule(out CfgUdTranscriptionModule clsObj) { return GetSection(UserSectionXPath("Update/TranscriptionModule"), out clsObj); }
        public Return SetCfgUdTranscriptionModule(CfgUdTranscriptionModule clsObj) { return SetSection(UserSectionXPath("Update/TranscriptionModule"), clsObj); }
        public Return GetCfgUdDeviceFirmware(out CfgUdDeviceFirmware clsObj) { return GetSection(UserSectionXPath("Update/DeviceFirmware"), out clsObj); }
        public Return SetCfgUdDeviceFirmware(CfgUdDeviceFirmware clsObj) { return SetSection(UserSectionXPath("Update/DeviceFirmware"), clsObj); }
        public Return GetCfgMnPermission(out CfgMnPermission clsObj) { return GetSection(UserSectionXPath("Management/Permission"), out clsObj); }
        public Return SetCfgMnPermission(CfgMnPermission clsObj) { return SetSection(UserSectionXPath("Management/Permission"), clsObj); }
        public Return GetCfgMnLogging(out CfgMnLogging clsObj) { return GetSection(UserSectionXPath("Management/Logging"), out clsObj); }
        public Return SetCfgMnLogging(CfgMnLogging clsObj) { return SetSection(UserSectionXPath("Management/Logging"), clsObj); }
        public Return GetCfgMnSoftwareUpdate(out CfgMnSoftwareUpdate clsObj) { return GetSection(UserSectionXPath("Management/SoftwareUpdate"), out clsObj); }
        public Return SetCfgMnSoftwareUpdate(CfgMnSoftwareUpdate clsObj) { return SetSection(UserSectionXPath("Management/SoftwareUpdate"), clsObj); }
        public Return GetCfgMnFirmwareUpdate(out CfgMnFirmwareUpdate clsObj) { return GetSection(UserSectionXPath("Management/FirmwareUpdate"), out clsObj); }
        public Return SetCfgMnFirmwareUpdate(CfgMnFirmwareUpdate clsObj) { return SetSection(UserSectionXPath("Management/FirmwareUpdate"), clsObj); }
        public Return GetCfgMnDeviceDetector(out CfgMnDeviceDetector clsObj) { return GetSection(UserSectionXPath("Management/DeviceDetector"), out clsObj); }
        public Return SetCfgMnDeviceDetector(CfgMnDeviceDetector clsObj) { return SetSection(UserSectionXPath("Management/DeviceDetector"), clsObj); }
        public Return GetCfgUsGeneral(out CfgUsGeneral clsObj) { return GetSection(UserSectionXPath("UserSetting/General"), out clsObj); }
        public Return SetCfgUsGeneral(CfgUsGeneral clsObj) { return SetSection(UserSectionXPath("UserSetting/General"), clsObj); }
        /// <summary>
        /// This path lies inside the Workflow/Routing section, so the rules also change whenever
        /// that section is set.
        /// </summary>
        public Return GetCfgWfAuthorRule(out CfgWfAuthorRule clsObj) { return GetSection(UserSectionXPath("Workflow/Routing/AuthorRule"), out clsObj); }
        public Return SetCfgApplicationStatus(CfgApplicationStatus clsObj) { return SetSection(UserSectionXPath("ApplicationStatus"), clsObj); }

        /// <summary>
        /// ID paths are absolute and ignore uiModelType, so author and transcription models read
        /// the same Author and Transcriptionist nodes.
        /// </summary>
        public Return GetCfgIdAuthorIdentifier(out CfgIdAuthorIdentifier clsObj) { return GetSection(cstrIdPropertyXPath + "Author", out clsObj); }
        public Return SetCfgIdAuthorIdentifier(CfgIdAuthorIdentifier clsObj) { return SetSection(cstrIdPropertyXPath + "Author", clsObj); }
        public Return GetCfgIdTranscriptionistIdentifier(out CfgIdTranscriptionistIdentifier clsObj) { return GetSection(cstrIdPropertyXPath + "Transcriptionist", out clsObj); }
        public Return SetCfgIdTranscriptionistIdentifier(CfgIdTranscriptionistIdentifier clsObj) { return SetSection(cstrIdPropertyXPath + "Transcriptionist", clsObj); }
        #endregion

        #region フォルダ
        /// <summary>フォルダ設定の一覧(CfgFdFolder)を取得する</summary>
        public Return GetCfgFdFolderList(out ArrayList arrFolders)
        {
            arrFolders = null;
            // Only direct children named Folder are copied, in document order; any other child of
            // FolderList is left out, and a missing list leaves arrFolders null.
            XmlNode xnList = (odProfileData == null) ? null : odProfileData.getXmlNode(UserSectionXPath(cstrFolderListXPath));
            if (xnList == null)
            {
                return Return.retError;
            }
            arrFolders = new ArrayList();
            foreach (XmlNode xnFolder in xnList.SelectNodes(cstrFolder))
            {
                arrFolders.Add(CopyOf<CfgFdFolder>(xnFolder));
            }
            return Return.retSuccess;
        }

        /// <summary>フォルダ一覧を置き換える</summary>
        public Return SetCfgFdFolders(ArrayList arrFolders)
        {
            // A null list is rejected before anything is removed, so on retError the profile is
            // unchanged.
            XmlNode xnList = (odProfileData == null) ? null : odProfileData.getXmlNode(UserSectionXPath(cstrFolderListXPath));
            if (xnList == null || arrFolders == null)
            {
                return Return.retError;
            }
            // All Folder children are removed and other children stay, and the given folders are
            // appended after those in list order. An empty list leaves no folders, and the same
            // object listed twice is appended twice.
            foreach (XmlNode xnFolder in xnList.SelectNodes(cstrFolder))
            {
                xnList.RemoveChild(xnFolder);
            }
            // Every entry must be a CfgFdFolder, since the foreach casts each one.
            foreach (CfgFdFolder clsFolder in arrFolders)
            {
                xnList.AppendChild(odProfileData.XML.ImportNode(clsFolder.XML.DocumentElement, true));
            }
            return Return.retSuccess;
        }

        /// <summary>新規フォルダ設定を作る</summary>
        public Return CreateCfgFdFolder(out CfgFdFolder clsFolder)
        {
            // The new folder lives unattached in its own document and reaches the profile only
            // when it is included in a list given to SetCfgFdFolders.
            clsFolder = new CfgFdFolder();
            clsFolder.XML.LoadXml("<Folder type=\"0\" parent=\"0\" />");
            return Return.retSuccess;
        }
        #endregion

        #region 機材
        /// <summary>名称の機材設定を取得する。要素はtype毎にhstElementListに入る</summary>
        public Return GetCfgDvDevice(string strName, out CfgDvDevice clsDevice)
        {
            // The name fills the @name predicate, so the first Device in DeviceList with that name
            // is copied.
            if (GetSection(UserSectionXPath(string.Format(cstrDeviceXPath, strName)), out clsDevice) != Return.retSuccess)
            {
                return Return.retError;
            }
            // Each Element is copied again into its own object keyed by its type attribute text.
            // When two Elements share a type the later one wins, and the table and the device XML
            // stay independent of each other.
            foreach (XmlNode xnElement in clsDevice.XML.DocumentElement.SelectNodes(cstrElementListXPath))
            {
                clsDevice.hstElementList[xnElement.Attributes["type"].Value] = CopyOf<CfgElementBase>(xnElement);
            }
            return Return.retSuccess;
        }

        /// <summary>hstElementListの要素を書き込んだ機材設定を戻す</summary>
        public Return SetCfgDvDevice(CfgDvDevice clsDevice)
        {
            // Table entries are written into the device's own XML first, each replacing the first
            // Element of the same type; entries with no such Element are dropped, not added.
            XmlElement xeDevice = clsDevice.XML.DocumentElement;
            foreach (DictionaryEntry de in clsDevice.hstElementList)
            {
                XmlNode xnElement = xeDevice.SelectSingleNode(string.Format(cstrElementListXPath + "[@type='{0}']", de.Key));
                if (xnElement != null)
                {
                    xnElement.ParentNode.ReplaceChild(clsDevice.XML.ImportNode(((CfgElementBase)de.Value).XML.DocumentElement, true), xnElement);
                }
            }
            // The target is found by the device's current name attribute, so renaming it before
            // this call writes over a different Device, or fails if no Device has that name.
            return SetSection(UserSectionXPath(string.Format(cstrDeviceXPath, xeDevice.GetAttribute("name"))), clsDevice);
        }
        #endregion

        private const string cstrIdPropertyXPath = "/Profile/IdInformation/Property/";
        private const string cstrFolderListXPath = "FolderDesign/FolderList";
        private const string cstrFolder = "Folder";
        private const string cstrDeviceXPath = "Device/DeviceList/Device[@name='{0}']";
        private const string cstrElementListXPath = "ElementList/Element";

        /// <summary>モデル種別のユーザーセクション以下のパス</summary>
        private string UserSectionXPath(string strSection)
        {
            // For example, FolderDesign becomes /Profile/AuthorInformation/FolderDesign when
            // uiModelType equals the Author value, and
            // /Profile/TranscriptionInformation/FolderDesign for any other value.
            return ((uiModelType == (uint)ServerModelType.Author) ? "/Profile/AuthorInformation/" : "/Profile/TranscriptionInformation/") + strSection;
        }

        /// <summary>セクションの写しを取得する。無ければretErrorとnull</summary>
        private Return GetSection<T>(string strXPath, out T clsObj) where T : CfgElementBase, new()
        {
            // clsObj is cleared first so that callers always see null alongside retError.
            clsObj = null;
            XmlNode xn = (odProfileData == null) ? null : odProfileData.getXmlNode(strXPath);
            if (xn == null)
            {
                return Return.retError;
            }
            clsObj = CopyOf<T>(xn);
            return Return.retSuccess;
        }

        /// <summary>ノードの写しをルートに持つ設定を作る</summary>
        private static T CopyOf<T>(XmlNode xn) where T : CfgElementBase, new()
        {
            // ImportNode with deep set to true copies the node and its subtree into the new
            // object's document, leaving the profile node untouched.
            T clsObj = new T();
            clsObj.XML.AppendChild(clsObj.XML.ImportNode(xn, true));
            return clsObj;
        }

        /// <summary>セクションをプロファイルデータに戻す</summary>
        private Return SetSection(string strXPath, CfgElementBase clsObj)
        {
            // A section whose XML was never loaded has no root and is rejected. The path must
            // already exist, because replaceXmlNode only swaps nodes and never creates sections.
            if (odProfileData == null || clsObj == null || clsObj.XML.DocumentElement == null)
            {
                return Return.retError;
            }
            return odProfileData.replaceXmlNode(strXPath, clsObj.XML.DocumentElement) ? Return.retSuccess : Return.retError;
        }
    }
}
