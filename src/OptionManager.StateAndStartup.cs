/*
 * Holds the option manager's state and its startup path. At module start it reads folder paths
 * from the registry into an OdSystemInfo, applies the default, current and upgraded profile and
 * preference files in a fixed order, and then builds the alias table. A second Initialize opens a
 * named profile for management and relies on the OdSystemInfo that the first path stored. Version
 * upgrades run a chain of steps; each copies in default elements the target lacks and stamps the
 * next version. Repository merging compares each node of two documents against an earlier replica
 * and carries over only what moved away from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Microsoft.Win32;

using DSS.DSSLogger;
using OptionXML;

namespace OptionManagement
{
    /// <summary>
    /// OptionManagerクラス(状態、定数、起動と更新処理)
    /// </summary>
    public partial class OptionManager : IOptionManager
    {
        #region 定数
        /// <summary>
        /// Class name and the start and end markers written to the log at method entry and exit.
        /// </summary>
        private const string cstrClassNameOptionManager = "OptionManager";
        private const string cstrInfoMethodStart = "Method_Start";
        private const string cstrInfoMethodEnd = "Method_End";

        /// <summary>
        /// Method names passed to the logger with each entry.
        /// </summary>
        private const string cstrMethodNameAlias2Dir = "Alias2Dir";
        private const string cstrMethodNameApplyConfigFile = "ApplyConfigFile";
        private const string cstrMethodNameApplyDefaultConfigFile = "ApplyDefaultConfigFile";
        private const string cstrMethodNameApplyDefaultPreferenceFile = "ApplyDefaultPreferenceFile";
        private const string cstrMethodNameApplyPreferenceFile = "ApplyPreferenceFile";
        private const string cstrMethodNameCheckExistence = "CheckExistence";
        private const string cstrMethodNameCopyOtherSuccession = "CopyOtherSuccession";
        private const string cstrMethodNameCreateOdSystemInfo = "CreateOdSystemInfo";
        private const string cstrMethodNameDir2Alias = "Dir2Alias";
        private const string cstrMethodNameGetAllUserLocalConfigFilePath = "GetAllUserLocalConfigFilePath";
        private const string cstrMethodNameGetCustomConfigFilePath = "GetCustomConfigFilePath";
        private const string cstrMethodNameGetDefaultConfigFilePath = "GetDefaultConfigFilePath";
        private const string cstrMethodNameGetDefaultPreferenceFilePath = "GetDefaultPreferenceFilePath";
        private const string cstrMethodNameGetPreferenceFilePath = "GetPreferenceFilePath";
        private const string cstrMethodNameGetProfilePath = "GetProfilePath";
        private const string cstrMethodNameGetRepositoryConfigFilePath = "GetRepositoryConfigFilePath";
        private const string cstrMethodNameGetSystemManagementType = "GetSystemManagementType";
        private const string cstrMethodNameGetUserLocalConfigFilePath = "GetUserLocalConfigFilePath";
        private const string cstrMethodNameInitConfigFile = "InitConfigFile";
        private const string cstrMethodNameInitIdentifierData = "InitIdentifierData";
        private const string cstrMethodNameInitialize = "Initialize";
        private const string cstrMethodNameSelectAllUserLocalConfigFile = "SelectAllUserLocalConfigFile";
        private const string cstrMethodNameSelectCustomConfigFile = "SelectCustomConfigFile";
        private const string cstrMethodNameSelectDefaultConfigFile = "SelectDefaultConfigFile";
        private const string cstrMethodNameSelectRepositoryConfigFile = "SelectRepositoryConfigFile";
        private const string cstrMethodNameSelectUserLocalConfigFile = "SelectUserLocalConfigFile";
        private const string cstrMethodNameSetCfgApplicationStatus = "SetCfgApplicationStatus";
        private const string cstrMethodNameSetCfgFdFolders = "SetCfgFdFolders";
        private const string cstrMethodNameSetSystemInfo = "SetSystemInfo";
        private const string cstrMethodNameSetUsrOtherSettings = "SetUsrOtherSettings";
        private const string cstrMethodNameSetUsrWcDirectrecordingWindow = "SetUsrWcDirectrecordingWindow";
        private const string cstrMethodNameSetUsrWcMainWindow = "SetUsrWcMainWindow";
        private const string cstrMethodNameSetUsrWcPlaybackControlWindow = "SetUsrWcPlaybackControlWindow";
        private const string cstrMethodNameSetUsrWcTranscribeBar = "SetUsrWcTranscribeBar";
        private const string cstrMethodNameTerminate = "Terminate";
        private const string cstrMethodNameUpdateConfigFile = "UpdateConfigFile";
        private const string cstrMethodNameUpdatePreferenceFile = "UpdatePreferenceFile";

        /// <summary>
        /// Messages for failures that are logged and reported through a return value.
        /// </summary>
        private const string cstrErrorDirectoryNotExists = "Directory not exists";
        private const string cstrErrorFailedApplyFile = "Apply of a profile or preference file is failed";
        private const string cstrErrorFailedCheckAuthority = "CheckAuthority is failed";
        private const string cstrErrorFailedCreateOdSystemInfo = "CreateOdSystemInfo is failed";
        private const string cstrErrorFailedFileLoad = "FileLoad is failed";
        private const string cstrErrorFailedFileLoadAllFailed = "FileLoad is failed: main, backup and default file";
        private const string cstrErrorFailedFileLoadUseBackup = "FileLoad is failed: backup file is used";
        private const string cstrErrorFailedFileLoadUseDefault = "FileLoad is failed: default file is used";
        private const string cstrErrorFailedFileSave = "FileSave is failed";
        private const string cstrErrorFailedGetCfgIdAuthorIdentifier = "GetCfgIdAuthorIdentifier is failed";
        private const string cstrErrorFailedGetCfgIdTranscriptionistIdentifier = "GetCfgIdTranscriptionistIdentifier is failed";
        private const string cstrErrorFailedGetRepositoryConfigFilePath = "GetRepositoryConfigFilePath is failed";
        private const string cstrErrorFailedMergeTerminateProfile = "MergeTerminateProfile is failed";
        private const string cstrErrorFailedSelectDefaultConfigFile = "SelectDefaultConfigFile is failed";
        private const string cstrErrorFailedSelectSingleNode = "SelectSingleNode is failed";
        private const string cstrErrorFailedSetCfgIdAuthorIdentifier = "SetCfgIdAuthorIdentifier is failed";
        private const string cstrErrorFailedSetCfgIdTranscriptionistIdentifier = "SetCfgIdTranscriptionistIdentifier is failed";
        private const string cstrErrorFailedSetCfgMnLogging = "SetCfgMnLogging is failed";
        private const string cstrErrorFailedSetFolderAttribute = "SetFolderAttribute is failed";
        private const string cstrErrorFailedSetSystemInfo = "SetSystemInfo is failed";
        private const string cstrErrorFailedreplaceXmlNode = "replaceXmlNode is failed";
        private const string cstrErrorFileIO = "File IO error";
        private const string cstrErrorFileNotExists = "File not exists";
        private const string cstrErrorFileNotExsistsConfigurationFile = "Configuration file not exists";
        private const string cstrErrorInitIdentifierData = "InitIdentifierData is failed";
        private const string cstrErrorInvalidemSystemManagementType = "emSystemManagementType is invalid";
        private const string cstrErrorInvalidstrNewRepositoryPath = "strNewRepositoryPath is invalid";
        private const string cstrErrorNotAccess = "Not Access";
        private const string cstrErrorNotFoundRegistry = "Registry not found";
        private const string cstrErrorNullodAppliData = "odAppliData is null";
        private const string cstrErrorNullodProfileData = "odProfileData is null";
        private const string cstrErrorNullxNode = "xNode is null";
        private const string cstrErrorSameFileExists = "Same file exists";

        /// <summary>
        /// Texts logged together with a caught exception, as CreateOdSystemInfo does with
        /// cstrFatalRegistry.
        /// </summary>
        private const string cstrFatalArgument = "ArgumentException";
        private const string cstrFatalArgumentNull = "ArgumentNullException";
        private const string cstrFatalCfgAccess = "Config file access error";
        private const string cstrFatalDirectoryNotFound = "DirectoryNotFoundException";
        private const string cstrFatalFileCopy = "File copy error";
        private const string cstrFatalFileNotFound = "FileNotFoundException";
        private const string cstrFatalIO = "IOException";
        private const string cstrFatalNotSupported = "NotSupportedException";
        private const string cstrFatalPathTooLong = "PathTooLongException";
        private const string cstrFatalPreferenceAccess = "Preference file access error";
        private const string cstrFatalRegistry = "Registry access error";
        private const string cstrFatalSetSystemInfo = "SetSystemInfo error";
        private const string cstrFatalUnauthorizedAccess = "UnauthorizedAccessException";

        // レジストリ(HKLM: インストール情報、HKCU: ユーザー毎の情報)
        private const string cstrRegKeyDSSPlayerProInstall = @"SOFTWARE\Minoza\Install";
        private const string cstrRegKeyDSSPlayerProInstallRepository = @"SOFTWARE\Minoza\Repository";
        private const string cstrRegKeyDSSPlayerDictationModuleInstall = @"SOFTWARE\Minoza\DictationModule";
        private const string cstrRegKeyDSSPlayerTranscriptionModuleInstall = @"SOFTWARE\Minoza\TranscriptionModule";
        private const string cstrRegKeySCPInstall = @"SOFTWARE\Minoza\ManagerTool";
        private const string cstrRegKeySCPRepository = @"SOFTWARE\Minoza\ManagerToolRepository";
        private const string cstrRegKeyDSSOLE = @"SOFTWARE\Minoza\OLE";
        private const string cstrRegKeyDSSPlayerCustomConfig = @"SOFTWARE\Minoza\CustomConfig";
        private const string cstrRegValPath = "Path";
        private const string cstrRegValConfigManagementMode = "ConfigManagementMode";
        /// <summary>
        /// OLE type value, read as a uint that defaults to 0.
        /// </summary>
        private const string cstrRegValOLEType = "OLEType";
        private const string cstrRegValApplyDate = "ApplyDate";

        // ファイル
        private const string cstrExtension = ".xml";
        private const string cstrExtRepo = ".repo";
        private const string cstrDefaultConfigFile = "ConfigInit.fda";
        private const string cstrDefaultPreferenceFile = "PreferenceInit.fda";
        private const string cstrCustomConfigFile = "Custom.fda";
        private const string cstrPreferenceFile = "Preference.xml";
        private const string cstrProfileLocationFolderName = "Profile";
        private const string cstrApplicationPath = @"\Minoza\Profile\";
        private const string cstrUserProfilePath = @"\Users\";
        private const string cstrGroupProfilePath = @"\Groups\";
        private const string cstrRedirectFile = "Redirect.xml";
        private const string cstrNewRepositoryXPath = "/Redirect/NewRepository";
        /// <summary>
        /// Timestamp format of 14 digits, from year down to seconds, with no separators.
        /// </summary>
        private const string cstrCnvFormat = "yyyyMMddHHmmss";

        // フォルダ属性ファイル
        private const string cstrFolderAttriFile = "FolderAttribute.xml";
        /// <summary>
        /// Text pieces of the folder attribute file: the root start tag, two empty marker elements
        /// and the root end tag.
        /// </summary>
        private const string cstrFolderAttribureTop = "<FolderAttribute>";
        private const string cstrTagEncryption = "<Encryption />";
        private const string cstrTagOwnership = "<Ownership />";
        private const string cstrFolderAttribureBottom = "</FolderAttribute>";

        // Preference({0} = 1: Standard, 2: その他のモデル)
        private const string strUsrMainWindowXPath = "/Preference/Model{0}/main_window";
        private const string strUsrTranscribeBarXPath = "/Preference/Model{0}/transcribe_bar";
        private const string strUsrPlaybackControlWindowXPath = "/Preference/Model{0}/playback_control_window";
        private const string strUsrDirectrecordingWindowXPath = "/Preference/Model{0}/directrecording_window";
        private const string strUsrOtherSettingsXPath = "/Preference/Model{0}/other_settings";

        /// <summary>
        /// Root attribute that holds the file version; the upgrade steps read and write it.
        /// </summary>
        private const string cstrAttributeVersion = "version";
        /// <summary>
        /// Section paths that MergeTargetXPaths chooses for repository merging.
        /// </summary>
        private const string cstrAuthorInformationXPath = "/Profile/AuthorInformation";
        private const string cstrTranscriptionInformationXPath = "/Profile/TranscriptionInformation";
        private const string cstrIdInformationXPath = "/Profile/IdInformation";
        #endregion

        #region 状態
        /// <summary>
        /// Static, so one file logger is shared by all instances and is created when the type is
        /// first used.
        /// </summary>
        private static IDssLog iDssLog_ = LogManager.GetFileLogger(ComponentType.System);

        /// <summary>
        /// Set by the public Initialize. It chooses the repository registry key and the section
        /// merged with the repository.
        /// </summary>
        private ModuleType emSysMode_;
        private bool _bNotification;
        /// <summary>
        /// Null until CreateOdSystemInfo succeeds. The profile-name Initialize reads it.
        /// </summary>
        private OdSystemInfo _odSystemInfo;
        private SystemManagementType _emSystemManagementType = SystemManagementType.None;
        private UserManagementCategory _emUserManagementCategory;
        private ProfileKind _emProfileKind;
        private UseConfigFile _emUseConfigFile = UseConfigFile.None;
        private Return _emInitializeState = Return.retSuccess;
        /// <summary>読み込んだプロファイルのパス</summary>
        private string strProfileName_ = string.Empty;
        /// <summary>読み込んだpreferenceのパス</summary>
        private string _strUserFileName = string.Empty;
        /// <summary>リポジトリのレプリカ(.repo)のパス</summary>
        private string repoLocalFileName_ = string.Empty;
        /// <summary>
        /// Alias-to-folder map. It is null until CreateAliasTable runs after a successful
        /// Initialize.
        /// </summary>
        private Hashtable _hstAliasToFolder;

        /// <summary>プロファイルに書き込めるか(一度失敗したら以後確認しない)</summary>
        private bool writeOpenFileSuccess = true;
        /// <summary>リポジトリに書き込めるか</summary>
        private bool repositoryWriteEnabled = true;
        /// <summary>リポジトリに接続できるか</summary>
        private bool repositorySuccess = true;
        /// <summary>リダイレクトによるリポジトリパスの書き換えに成功したか</summary>
        private bool repositoryPathChangeSuccess = true;
        /// <summary>リポジトリのフォルダが存在したか</summary>
        private bool folderExist = true;
        /// <summary>接続確認を済ませたか</summary>
        private bool firstLogin = false;

        /// <summary>
        /// A status code and the path that failed, kept as one pair for the profile and one for the
        /// preference file.
        /// </summary>
        private OpenProfileStatusCode _openUserProfileStatus;
        private string _strProfileErrorPath;
        private OpenProfileStatusCode _openUserPreferenceStatus;
        private string _strPreferenceErrorPath;
        /// <summary>
        /// Separate lock objects. Because they are readonly, a lock cannot be swapped while it is
        /// held.
        /// </summary>
        private readonly object ProfileStatusSync = new object();
        private readonly object PreferenceStatusSync = new object();
        #endregion

        #region mpr.dll
        /// <summary>
        /// Sequential layout keeps the field order needed when marshalling to the mpr.dll network
        /// connection functions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NETRESOURCE
        {
            public uint dwScope;
            public uint dwType;
            public uint dwDisplayType;
            public uint dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        /// <summary>
        /// No CharSet is given, so the string arguments are marshalled as ANSI.
        /// </summary>
        [DllImport("mpr.dll")]
        private static extern int WNetUseConnection(IntPtr hwndOwner, ref NETRESOURCE lpNetResource, string lpPassword, string lpUserID,
            uint dwFlags, StringBuilder lpAccessName, ref int lpBufferSize, out uint lpResult);

        /// <summary>
        /// lpnLength is in and out: the buffer capacity goes in and the resulting length comes
        /// back.
        /// </summary>
        [DllImport("mpr.dll")]
        private static extern int WNetGetConnection(string lpLocalName, StringBuilder lpRemoteName, ref uint lpnLength);
        #endregion

        #region Initialize
        /// <summary>
        /// モジュール(DM、TM)の起動時にオプションを初期化する
        /// </summary>
        /// <param name="emModule">モジュール種別</param>
        /// <param name="bNotification">通知モードで起動したか</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return Initialize(ModuleType emModule, bool bNotification)
        {
            iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodStart);
            emSysMode_ = emModule;
            _bNotification = bNotification;
            // DM modules work as Author; every other module type is treated as Transcriptionist.
            uiModelType = (uint)((emModule == ModuleType.typeDM) ? UserType.Author : UserType.Transcriptionist);

            // Must run first, because the profile-name Initialize resolves names against the
            // working folder and repository it stores.
            if (!CreateOdSystemInfo())
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedCreateOdSystemInfo);
                return Return.retError;
            }
            // Evaluated left to right and stops at the first step that returns false. Defaults are
            // loaded before the current files, and the preference steps run only after every
            // profile step succeeds. Steps already finished are not undone when a later one fails.
            if (!ApplyDefaultConfigFile() || !ApplyConfigFile() || !UpdateConfigFile() || !UpdateRepoLocalFile() ||
                !ApplyDefaultPreferenceFile() || !ApplyPreferenceFile() || !UpdatePreferenceFile())
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedApplyFile);
                return Return.retError;
            }
            // Built only on success, so after a failed Initialize _hstAliasToFolder keeps its
            // earlier value (null on a fresh instance).
            CreateAliasTable();

            iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// マネージャーのプロファイルを開く。
        /// 絶対パスはそのまま、作業フォルダにあるファイル名はそのファイル、それ以外はリポジトリのユーザーかグループの名前
        /// </summary>
        /// <param name="emUserCategory">ユーザ種別</param>
        /// <param name="uiModel">モデル種別((uint)UserType)</param>
        /// <param name="strProfileName">プロファイル名</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        private Return Initialize(UserManagementCategory emUserCategory, uint uiModel, string strProfileName)
        {
            // Requires CreateOdSystemInfo to have succeeded earlier, because any non-rooted name
            // reads _odSystemInfo.
            iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodStart);
            _emUserManagementCategory = emUserCategory;
            uiModelType = uiModel;

            string strPath;
            // A rooted path is used as given. Otherwise the name is appended as is to the working
            // folder string and used if that file exists. Otherwise GetProfilePath looks it up in
            // the repository for the user category. Example: "A.xml" with a working-folder copy
            // opens that copy, even if the repository also has one.
            if (Path.IsPathRooted(strProfileName))
            {
                strPath = strProfileName;
            }
            else if (File.Exists(_odSystemInfo.strPath + strProfileName))
            {
                strPath = _odSystemInfo.strPath + strProfileName;
            }
            else
            {
                // On failure the status from GetProfilePath is returned unchanged, and
                // strProfileName_ keeps its previous value.
                Return ret = GetProfilePath(_odSystemInfo.strRepository, emUserCategory, strProfileName, out strPath);
                if (ret != Return.retSuccess)
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFileNotExists);
                    return ret;
                }
            }
            // Recorded before loading, and it stays set even if a later step fails.
            strProfileName_ = strPath;

            // Default config is applied before the profile is read; if it fails, no profile is
            // loaded.
            if (!ApplyDefaultConfigFile())
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedApplyFile);
                return Return.retError;
            }
            OptionXml optx = new OptionXml(strProfileName_);
            XmlDocument xdoc = new XmlDocument();
            // Passed by ref so LoadUserProfile can replace both the reader and the document.
            // odProfileData is replaced only when it returns true.
            if (!LoadUserProfile(ref optx, ref xdoc))
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedFileLoad);
                return Return.retError;
            }
            odProfileData = new OdProfileData(xdoc);
            // Brings the loaded profile up to date. Its failure is returned without a further log
            // entry here.
            if (!UpdateConfigFile())
            {
                return Return.retError;
            }
            CreateAliasTable();

            iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// レジストリからシステムフォルダパス情報を作る
        /// </summary>
        /// <returns>レジストリを読めなければfalse</returns>
        private bool CreateOdSystemInfo()
        {
            // Any registry, conversion or directory exception is logged and turned into false.
            try
            {
                OdSystemInfo odInfo = new OdSystemInfo();
                // The MT module reads the manager tool's repository key; all other modules read
                // the installation's repository key, both under HKLM.
                RegistryKey regKeyRepository = Registry.LocalMachine.OpenSubKey(
                    (emSysMode_ == ModuleType.typeMT) ? cstrRegKeySCPRepository : cstrRegKeyDSSPlayerProInstallRepository);
                // A missing key or value gives an empty repository path rather than an error.
                odInfo.strRepository = (regKeyRepository == null) ? string.Empty : (regKeyRepository.GetValue(cstrRegValPath, string.Empty)).ToString();

                RegistryKey regKeyOLE = Registry.CurrentUser.OpenSubKey(cstrRegKeyDSSOLE);
                // Read from HKCU, so the value is per user. A missing key or value gives 0; a
                // value that cannot convert to uint throws and fails the whole method.
                odInfo.uiOLE = (regKeyOLE == null) ? 0 : Convert.ToUInt32(regKeyOLE.GetValue(cstrRegValOLEType, 0));

                odInfo.strPath = GetMinozaProfileBasePath(cstrProfileLocationFolderName);
                // Creates the working folder when it is absent; CreateDirectory does nothing when
                // the folder already exists.
                Directory.CreateDirectory(odInfo.strPath);
                // Assigned last, so a failure part way through leaves the previous _odSystemInfo
                // in place.
                _odSystemInfo = odInfo;
                return true;
            }
            catch (Exception e)
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCreateOdSystemInfo, cstrFatalRegistry, e);
                return false;
            }
        }

        /// <summary>
        /// エイリアスとフォルダの対応表を作る
        /// </summary>
        private void CreateAliasTable()
        {
            // Recreated on each call, so repeated Initialize calls keep no stale entries. The
            // values are the current user's roaming application data folder and the all-users
            // application data folder.
            _hstAliasToFolder = new Hashtable();
            _hstAliasToFolder["[AppDataFolder]"] = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            _hstAliasToFolder["[CommonAppDataFolder]"] = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }
        #endregion

        /// <summary>
        /// フォルダ一覧を置き換え、フォルダ毎に属性制御ファイルを保存する
        /// </summary>
        /// <param name="arrFolders">CfgFdFolderのリスト</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public new Return SetCfgFdFolders(ArrayList arrFolders)
        {
            // Declared with new, so calls through a reference typed as the base class reach only
            // the base method. The folder list is stored first; if that fails, no attribute file
            // is written.
            Return ret = base.SetCfgFdFolders(arrFolders);
            if (ret != Return.retSuccess)
            {
                return ret;
            }
            // A folder whose attribute file cannot be written is logged and skipped. The loop
            // continues, and the method still returns success.
            foreach (CfgFdFolder clsFolder in arrFolders)
            {
                if (!SetFolderAttribute(clsFolder))
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetCfgFdFolders, cstrErrorFailedSetFolderAttribute);
                }
            }
            return Return.retSuccess;
        }

        /// <summary>
        /// ネットワーク上のパス(UNCパスかネットワークドライブ)か
        /// </summary>
        private bool IsNetwork(string strPath)
        {
            // UNC paths count as network paths without any drive lookup.
            if (CheckPathIsUnc(strPath))
            {
                return true;
            }
            try
            {
                // For a drive-letter path the root's drive type decides. A relative path or an
                // unusable root throws and is reported as not network.
                return new DriveInfo(Path.GetPathRoot(strPath)).DriveType == DriveType.Network;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region バージョンアップ
        /// <summary>プロファイルのバージョン(ルートのversion属性)を取得する</summary>
        private Return GetProfileVersion(OdProfileData odProfile, out string strVersion)
        {
            // Cleared first so callers get a defined value even on error.
            strVersion = string.Empty;
            if (odProfile.XML.DocumentElement == null)
            {
                return Return.retError;
            }
            // A root without a version attribute gives an empty string, with success.
            strVersion = odProfile.XML.DocumentElement.GetAttribute(cstrAttributeVersion);
            return Return.retSuccess;
        }

        /// <summary>preferenceのバージョンを取得する。無ければ空文字列</summary>
        private Return GetPreferenceVersion(out string strVersion)
        {
            // Reads odAppliData's version with the same root-attribute logic.
            return GetProfileVersion(odAppliData, out strVersion);
        }

        private Return UpdateConfigFile_0_0_1(ref string strVersion, ref OdProfileData odProfile, OdDefaultData odDefault)
        {
            return UpdateVersion(ref strVersion, odProfile, odDefault, "1.0.1.0");
        }

        private Return UpdateConfigFile_1_0_1_0(ref string strVersion, ref OdProfileData odProfile, OdDefaultData odDefault)
        {
            return UpdateVersion(ref strVersion, odProfile, odDefault, "1.0.2.0");
        }

        private Return UpdateConfigFile_1_0_2_0(ref string strVersion, ref OdProfileData odProfile, OdDefaultData odDefault)
        {
            return UpdateVersion(ref strVersion, odProfile, odDefault, "1.0.3.0");
        }

        private Return UpdateConfigFile_1_0_3_0(ref string strVersion, ref OdProfileData odProfile, OdDefaultData odDefault)
        {
            return UpdateVersion(ref strVersion, odProfile, odDefault, "1.0.4.0");
        }

        private Return UpdateConfigFile_1_0_4_0(ref string strVersion, ref OdProfileData odProfile, OdDefaultData odDefault)
        {
            return UpdateVersion(ref strVersion, odProfile, odDefault, "1.0.5.0");
        }

        private Return UpdateConfigFile_1_0_5_0(ref string strVersion, ref OdProfileData odProfile, OdDefaultData odDefault)
        {
            return UpdateVersion(ref strVersion, odProfile, odDefault, "1.0.6.0");
        }

        private Return UpdateConfigFile_1_0_6_0(ref string strVersion, ref OdProfileData odProfile, OdDefaultData odDefault)
        {
            // 1.0.7.0は存在しない
            return UpdateVersion(ref strVersion, odProfile, odDefault, "1.0.8.0");
        }

        private Return UpdateConfigFile_1_0_8_0(ref string strVersion, ref OdProfileData odProfile, OdDefaultData odDefault)
        {
            return UpdateVersion(ref strVersion, odProfile, odDefault, "1.0.9.0");
        }

        /// <summary>
        /// The target version is read from the default file rather than fixed, so the chain ends at
        /// whatever version the default file carries.
        /// </summary>
        private Return UpdateConfigFile_1_0_9_0(ref string strVersion, ref OdProfileData odProfile, OdDefaultData odDefault)
        {
            // 最後の段階はデフォルトのバージョンにする
            return UpdateVersion(ref strVersion, odProfile, odDefault, odDefault.XML.DocumentElement.GetAttribute(cstrAttributeVersion));
        }

        private Return UpdatePreferenceFile_0(ref string strVersion)
        {
            return UpdateVersion(ref strVersion, odAppliData, odDefaultAppliData, "1.0.3.0");
        }

        private Return UpdatePreferenceFile_1_0_3_0(ref string strVersion)
        {
            return UpdateVersion(ref strVersion, odAppliData, odDefaultAppliData, odDefaultAppliData.XML.DocumentElement.GetAttribute(cstrAttributeVersion));
        }

        /// <summary>
        /// デフォルトにあって対象に無い要素を加え、バージョンを次の段階にする
        /// </summary>
        private Return UpdateVersion(ref string strVersion, OdProfileData odTarget, OdProfileData odDefault, string strNextVersion)
        {
            // Only adds elements. Existing elements and their values are never overwritten or
            // removed, so user settings survive the upgrade.
            AddMissingElements(odTarget.XML.DocumentElement, odDefault.XML.DocumentElement);
            // The version is written after the merge and copied into strVersion; this method
            // always returns success.
            odTarget.XML.DocumentElement.SetAttribute(cstrAttributeVersion, strNextVersion);
            strVersion = strNextVersion;
            return Return.retSuccess;
        }

        /// <summary>
        /// For each default child, a target child with the same ElementKey is descended into, and a
        /// missing one is deep-copied and appended after the target's existing children. Example:
        /// default &lt;A&gt;&lt;B/&gt;&lt;C/&gt;&lt;/A&gt; against target
        /// &lt;A&gt;&lt;B/&gt;&lt;/A&gt; appends a copy of C.
        /// </summary>
        private static void AddMissingElements(XmlElement xeTarget, XmlElement xeDefault)
        {
            foreach (XmlElement xeChild in ChildElements(xeDefault))
            {
                XmlElement xeFound = ChildElements(xeTarget).Find(xe => ElementKey(xe) == ElementKey(xeChild));
                if (xeFound == null)
                {
                    // ImportNode is needed because the default element belongs to another
                    // XmlDocument.
                    xeTarget.AppendChild(xeTarget.OwnerDocument.ImportNode(xeChild, true));
                }
                else
                {
                    AddMissingElements(xeFound, xeChild);
                }
            }
        }

        /// <summary>
        /// Keeps only element children, in document order. Text, comment and whitespace nodes are
        /// dropped so that keys and indexes line up across documents.
        /// </summary>
        internal static List<XmlElement> ChildElements(XmlNode xn)
        {
            List<XmlElement> lst = new List<XmlElement>();
            foreach (XmlNode xnChild in xn.ChildNodes)
            {
                if (xnChild is XmlElement)
                {
                    lst.Add((XmlElement)xnChild);
                }
            }
            return lst;
        }

        /// <summary>要素を見分けるキー(名前とtype、id、name属性)</summary>
        internal static string ElementKey(XmlElement xe)
        {
            // Example: <Item type="t" id="3"> gives "Item|t|3|". Missing attributes add empty
            // segments, so siblings with the same name and the same three attribute values cannot
            // be told apart.
            return xe.Name + "|" + xe.GetAttribute("type") + "|" + xe.GetAttribute("id") + "|" + xe.GetAttribute("name");
        }
        #endregion

        #region リポジトリとのマージ
        /// <summary>
        /// 起動時: レプリカ以降にリポジトリで変わったノードをローカルプロファイルに取り込む
        /// </summary>
        private bool MergeStartupProfile(ref XmlDocument xdLocal, ref XmlDocument xdRepository, ref XmlDocument xdReplica, out bool bChanged)
        {
            // bChanged becomes true only when some node in xdLocal was replaced or had its
            // attributes rewritten.
            bChanged = false;
            // Stops at the first XPath missing from any document. Merges already made for earlier
            // XPaths stay in xdLocal.
            foreach (string strXPath in MergeTargetXPaths())
            {
                if (!MergeChangedNodes(xdLocal, xdRepository, xdReplica, strXPath, ref bChanged))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 終了時: ローカルで変わったノードはリポジトリへ、それ以外でリポジトリで変わったノードはローカルへ取り込む
        /// </summary>
        private bool MergeTerminateProfile(ref XmlDocument xdProfile, ref XmlDocument xdRepository, ref XmlDocument xdReplica, out bool bChanged)
        {
            bChanged = false;
            foreach (string strXPath in MergeTargetXPaths())
            {
                // The order matters: local changes are pushed into the repository first, then
                // repository changes are pulled into the profile. A node changed only locally
                // already matches the profile in the second pass and is skipped. A node changed
                // only in the repository is copied to the profile. A node changed on both sides
                // ends with the local version.
                if (!MergeChangedNodes(xdRepository, xdProfile, xdReplica, strXPath, ref bChanged) ||
                    !MergeChangedNodes(xdProfile, xdRepository, xdReplica, strXPath, ref bChanged))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// IdInformation is merged for every module. DM adds the author section; every other module
        /// adds the transcription section.
        /// </summary>
        private string[] MergeTargetXPaths()
        {
            return new string[] { cstrIdInformationXPath,
                (emSysMode_ == ModuleType.typeDM) ? cstrAuthorInformationXPath : cstrTranscriptionInformationXPath };
        }

        /// <summary>
        /// strXPath以下で、レプリカから変わった取得元のノードを取得先に写す。どれかにノードが無ければfalse
        /// </summary>
        private static bool MergeChangedNodes(XmlDocument xdDst, XmlDocument xdSrc, XmlDocument xdBase, string strXPath, ref bool bChanged)
        {
            // All three documents must contain the node. If any lacks it, nothing is changed and
            // false is returned.
            XmlNode xnDst = xdDst.SelectSingleNode(strXPath);
            XmlNode xnSrc = xdSrc.SelectSingleNode(strXPath);
            XmlNode xnBase = xdBase.SelectSingleNode(strXPath);
            if (xnDst == null || xnSrc == null || xnBase == null)
            {
                return false;
            }
            // The cast relies on each XPath selecting an element, which holds for the section
            // paths passed here.
            MergeChangedNode((XmlElement)xnDst, (XmlElement)xnSrc, (XmlElement)xnBase, ref bChanged);
            return true;
        }

        /// <summary>
        /// Three-way merge of one element. xeBase is the earlier replica, xeSrc is the side whose
        /// changes are carried, and xeDst receives them.
        /// </summary>
        private static void MergeChangedNode(XmlElement xeDst, XmlElement xeSrc, XmlElement xeBase, ref bool bChanged)
        {
            // Nothing is carried when the source has not moved from the replica or already equals
            // the destination. OuterXml covers attributes, children and text in one comparison.
            if (xeSrc.OuterXml == xeBase.OuterXml || xeSrc.OuterXml == xeDst.OuterXml)
            {
                return;
            }
            List<XmlElement> lstDst = ChildElements(xeDst);
            List<XmlElement> lstSrc = ChildElements(xeSrc);
            List<XmlElement> lstBase = ChildElements(xeBase);
            // The element is replaced whole when the source has no child elements, or when its
            // child key sequence differs from the destination's or the replica's. Only when the
            // sequences match can children be paired by index below. Example: source children
            // [A,B] against replica [A] replaces the whole element.
            if (lstSrc.Count == 0 || !SameElementKeys(lstSrc, lstDst) || !SameElementKeys(lstSrc, lstBase))
            {
                // 値のノードか、構成が変わったノードはまるごと写す
                xeDst.ParentNode.ReplaceChild(xeDst.OwnerDocument.ImportNode(xeSrc, true), xeDst);
                bChanged = true;
                return;
            }
            // Attributes are copied only when the source's set moved from the replica and also
            // differs from the destination.
            if (AttributeText(xeSrc) != AttributeText(xeBase) && AttributeText(xeSrc) != AttributeText(xeDst))
            {
                // Cleared first so that attributes dropped on the source side are dropped on the
                // destination too.
                xeDst.Attributes.RemoveAll();
                foreach (XmlAttribute xa in xeSrc.Attributes)
                {
                    xeDst.SetAttribute(xa.Name, xa.Value);
                }
                bChanged = true;
            }
            // Pairing by index is valid because the three child lists were just shown to have the
            // same keys in the same order.
            for (int i = 0; i < lstSrc.Count; i++)
            {
                MergeChangedNode(lstDst[i], lstSrc[i], lstBase[i], ref bChanged);
            }
        }

        /// <summary>
        /// Order-sensitive: [A,B] and [B,A] count as different.
        /// </summary>
        private static bool SameElementKeys(List<XmlElement> lst1, List<XmlElement> lst2)
        {
            if (lst1.Count != lst2.Count)
            {
                return false;
            }
            for (int i = 0; i < lst1.Count; i++)
            {
                if (ElementKey(lst1[i]) != ElementKey(lst2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static string AttributeText(XmlElement xe)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlAttribute xa in xe.Attributes)
            {
                // Example: a="1" b="2" gives "a=1;b=2;". Attribute order is part of the text, so
                // the same attributes in another order count as changed.
                sb.Append(xa.Name).Append('=').Append(xa.Value).Append(';');
            }
            return sb.ToString();
        }
        #endregion
    }
}
