using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Resources;

using System.Text;
using Microsoft.Win32;
using System.Text.RegularExpressions;

using DSS.DSSLogger;
using OptionXML;

using System.Diagnostics;

namespace OptionManagement
{
    /// <summary>
    /// オプション管理クラス 
    /// </summary>
    /// <seealso cref="OptionManagement.IOptionManager"/>
    /// <seealso cref="OptionMerge"/>
    public partial class OptionManager : IOptionManager
    {
        #region CfgApplicationStatus 回り
        /// <summary>
        /// cfg_application_status情報を変更する
        /// </summary>
        /// <param name="clsObj">Class object</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return SetCfgApplicationStatus(CfgApplicationStatus clsObj)
        {
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetCfgApplicationStatus, cstrInfoMethodStart);
			// Only retError from the base-class call stops the method; any other result goes on to
			// the save, which writes the whole odProfileData document rather than just the
			// application status part.
			Return ret = base.SetCfgApplicationStatus(clsObj);
            if (ret == Return.retError)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetCfgApplicationStatus, cstrErrorFailedSetCfgMnLogging);
                return Return.retError;
            }
            // A new OptionXml bound to the profile path is made for this save; if saving fails,
            // retError is returned even though the base call has already succeeded.
            OptionXml odOptionXml = new OptionXml(strProfileName_);
            if (!odOptionXml.FileSave(odProfileData.XML))
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetCfgApplicationStatus, cstrErrorFailedFileSave);
                return Return.retError;
            }
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetCfgApplicationStatus, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// ウィンドウ構成_ユーザーメイン画面情報を登録する
        /// </summary>
        /// <param name="clsObj">設定値構造体</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return SetUsrWcMainWindow(UsrWcMainWindow clsObj)
        {
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrWcMainWindow, cstrInfoMethodStart);
            // odAppliData is set to null in Terminate's finally block, so calling this or any
            // other window setter after Terminate returns retError here instead of throwing on the
            // dereference below.
            if (odAppliData == null)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcMainWindow, cstrErrorNullodAppliData);
                return Return.retError;
            }

            StringBuilder cntsbXPath = new StringBuilder();
            // The template's first format item selects the model block: "1" for a
            // DssPlayerStandard model and "2" for every other model type.
            cntsbXPath.AppendFormat(strUsrMainWindowXPath, (uiModelType == (uint)ModelType.DssPlayerStandard ? 1 : 2));

            // The new element is created from odAppliData.XML so that document owns it, which
            // XmlDocument requires before a node can be inserted there; copying InnerXml instead
            // of the node itself moves the content across documents.
            XmlElement xeTmp1 = odAppliData.XML.CreateElement("main_window");
            // Only the children of clsObj's first node are copied, so attributes on that node
            // itself are dropped, and the new element always carries the fixed name main_window.
            xeTmp1.InnerXml = clsObj.XML.FirstChild.InnerXml;
            // If the replace fails nothing is saved; if it succeeds but the save below fails,
            // odAppliData already holds the new node while the file keeps the old content.
            Boolean iRet = odAppliData.replaceXmlNode(cntsbXPath.ToString(), xeTmp1);
            if (!iRet)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcMainWindow, cstrErrorFailedreplaceXmlNode);
                return Return.retError;
            }
            // Window settings are saved to the user file _strUserFileName, not to the profile file
            // that SetCfgApplicationStatus writes.
            OptionXml odOptionXml = new OptionXml(_strUserFileName);
            if (!odOptionXml.FileSave(odAppliData.XML))
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcMainWindow, cstrErrorFailedFileSave);
                return Return.retError;
            }
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrWcMainWindow, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// ウィンドウ構成_ユーザー画面転記バー情報を登録する
        /// </summary>
        /// <param name="clsObj">設定値構造体</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return SetUsrWcTranscribeBar(UsrWcTranscribeBar clsObj)
        {
			// Same steps as SetUsrWcMainWindow, using the transcribe-bar XPath template and the
			// element name transcribe_bar.
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrWcTranscribeBar, cstrInfoMethodStart);
            if (odAppliData == null)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcTranscribeBar, cstrErrorNullodAppliData);
                return Return.retError;
            }

            StringBuilder cntsbXPath = new StringBuilder();
            // As in the other setters, "1" goes into the template for DssPlayerStandard and "2"
            // for any other model.
            cntsbXPath.AppendFormat(strUsrTranscribeBarXPath, (uiModelType == (uint)ModelType.DssPlayerStandard ? 1 : 2));

            XmlElement xeTmp1 = odAppliData.XML.CreateElement("transcribe_bar");
            xeTmp1.InnerXml = clsObj.XML.FirstChild.InnerXml;
            Boolean iRet = odAppliData.replaceXmlNode(cntsbXPath.ToString(), xeTmp1);
            if (!iRet)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcTranscribeBar, cstrErrorFailedreplaceXmlNode);
                return Return.retError;
            }
            OptionXml odOptionXml = new OptionXml(_strUserFileName);
            if (!odOptionXml.FileSave(odAppliData.XML))
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcTranscribeBar, cstrErrorFailedFileSave);
                return Return.retError;
            }
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrWcTranscribeBar, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// ウィンドウ構成_ユーザー画面波形表示部情報を登録する
        /// </summary>
        /// <param name="clsObj">設定値構造体</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return SetUsrWcPlaybackControlWindow(UsrWcPlaybackControlWindow clsObj)
        {
			// Same steps as SetUsrWcMainWindow, using the playback-control template and the
			// element name playback_control_window.
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrWcPlaybackControlWindow, cstrInfoMethodStart);
            if (odAppliData == null)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcPlaybackControlWindow, cstrErrorNullodAppliData);
                return Return.retError;
            }

            StringBuilder cntsbXPath = new StringBuilder();
            cntsbXPath.AppendFormat(strUsrPlaybackControlWindowXPath, (uiModelType == (uint)ModelType.DssPlayerStandard ? 1 : 2));

            XmlElement xeTmp1 = odAppliData.XML.CreateElement("playback_control_window");
            // The content comes from the first node of clsObj.XML; attributes of that node are not
            // carried over.
            xeTmp1.InnerXml = clsObj.XML.FirstChild.InnerXml;
            Boolean iRet = odAppliData.replaceXmlNode(cntsbXPath.ToString(), xeTmp1);
            if (!iRet)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcPlaybackControlWindow, cstrErrorFailedreplaceXmlNode);
                return Return.retError;
            }
            OptionXml odOptionXml = new OptionXml(_strUserFileName);
            if (!odOptionXml.FileSave(odAppliData.XML))
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcPlaybackControlWindow, cstrErrorFailedFileSave);
                return Return.retError;
            }
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrWcPlaybackControlWindow, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// ウィンドウ構成_ユーザー画面再生部情報を登録する
        /// </summary>
        /// <param name="clsObj">設定値構造体</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return SetUsrWcDirectrecordingWindow(UsrWcDirectrecordingWindow clsObj)
        {
			// Same steps as SetUsrWcMainWindow, using the direct-recording template and the
			// element name directrecording_window.
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrWcDirectrecordingWindow, cstrInfoMethodStart);
            if (odAppliData == null)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcDirectrecordingWindow, cstrErrorNullodAppliData);
                return Return.retError;
            }

            StringBuilder cntsbXPath = new StringBuilder();
            cntsbXPath.AppendFormat(strUsrDirectrecordingWindowXPath, (uiModelType == (uint)ModelType.DssPlayerStandard ? 1 : 2));

            XmlElement xeTmp1 = odAppliData.XML.CreateElement("directrecording_window");
            xeTmp1.InnerXml = clsObj.XML.FirstChild.InnerXml;
            Boolean iRet = odAppliData.replaceXmlNode(cntsbXPath.ToString(), xeTmp1);
            if (!iRet)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcDirectrecordingWindow, cstrErrorFailedreplaceXmlNode);
                return Return.retError;
            }
            OptionXml odOptionXml = new OptionXml(_strUserFileName);
            if (!odOptionXml.FileSave(odAppliData.XML))
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrWcDirectrecordingWindow, cstrErrorFailedFileSave);
                return Return.retError;
            }
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrWcDirectrecordingWindow, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// ユーザー画面その他設定情報を登録する
        /// </summary>
        /// <param name="clsObj">設定値構造体</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return SetUsrOtherSettings(UsrOtherSettings clsObj)
        {
			// Same steps as SetUsrWcMainWindow, using the other-settings template and the element
			// name other_settings.
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrOtherSettings, cstrInfoMethodStart);
            if (odAppliData == null)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrOtherSettings, cstrErrorNullodAppliData);
                return Return.retError;
            }

            StringBuilder cntsbXPath = new StringBuilder();
            cntsbXPath.AppendFormat(strUsrOtherSettingsXPath, (uiModelType == (uint)ModelType.DssPlayerStandard ? 1 : 2));

            XmlElement xeTmp1 = odAppliData.XML.CreateElement("other_settings");
            xeTmp1.InnerXml = clsObj.XML.FirstChild.InnerXml;
            Boolean iRet = odAppliData.replaceXmlNode(cntsbXPath.ToString(), xeTmp1);
            if (!iRet)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrOtherSettings, cstrErrorFailedreplaceXmlNode);
                return Return.retError;
            }
            OptionXml odOptionXml = new OptionXml(_strUserFileName);
            // The whole application document is saved, so any earlier in-memory changes to
            // odAppliData are written out at the same time.
            if (!odOptionXml.FileSave(odAppliData.XML))
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSetUsrOtherSettings, cstrErrorFailedFileSave);
                return Return.retError;
            }
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetUsrOtherSettings, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// システムフォルダパス情報を保存する
        /// </summary>
        /// <param name="clsObj">OdSystemInfo</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return SetSystemInfo(OdSystemInfo clsObj)
        {
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetSystemInfo, cstrInfoMethodStart);
            // _odSystemInfo is replaced before any registry write, so the new values take effect
            // in memory even when a write below fails and retError is returned.
            _odSystemInfo = clsObj;

            try
            {
                // Manager mode writes only the repository path under HKEY_LOCAL_MACHINE. Opening
                // the key as writable needs access rights there; a missing key returns retError
                // without a log entry, and an access failure throws into the catch below.
                if (emSysMode_ == ModuleType.typeMT)   // Manager
                {
                    RegistryKey regKeyTB = Registry.LocalMachine.OpenSubKey(cstrRegKeySCPRepository, true);
                    if (regKeyTB == null)
                    {
                        return Return.retError;
                    }
                    regKeyTB.SetValue(cstrRegValPath, clsObj.strRepository);
                    regKeyTB.Close();
                }
                else  // Modelless Recorder
                {
                    // The player key is optional: when it is absent the repository path is not
                    // written there and the method goes on.
                    RegistryKey regKeyDSSPlayerPro = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerProInstallRepository, true);
                    if (regKeyDSSPlayerPro != null)
                    {
                        regKeyDSSPlayerPro.SetValue(cstrRegValPath, clsObj.strRepository);
                        regKeyDSSPlayerPro.Close();
                    }
                    // The OLE key under HKEY_CURRENT_USER is required; without it retError is
                    // returned, although the repository path above may already have been written.
                    RegistryKey regKeyDSSOLE = Registry.CurrentUser.OpenSubKey(cstrRegKeyDSSOLE, true);
                    if (regKeyDSSOLE == null)
                    {
                        return Return.retError;
                    }
                    regKeyDSSOLE.SetValue(cstrRegValOLEType, clsObj.uiOLE, RegistryValueKind.DWord); // 4byte value = "DWORD"
                    regKeyDSSOLE.Close();
                }
            }
            catch (Exception e)
            {
                //Trace output                                                           
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameSetSystemInfo, cstrFatalSetSystemInfo);
                // Any exception from opening or writing a key ends up here as retError with a
                // fatal log entry.
                return Return.retError;
            }
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSetSystemInfo, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// オプションを終了する
        /// </summary>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return Terminate()
        {
			iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrInfoMethodStart);
            // The body is wrapped in try/finally so that the four loaded documents are released on
            // every exit, including each early return inside.
            try
            {
                // Only a non-Manager module in a workgroup system with _bNotification false
                // reconciles files; in every other case control goes straight to the finally block
                // and the method returns retSuccess.
                if (emSysMode_ != ModuleType.typeMT && !_bNotification && 
                    _emSystemManagementType == SystemManagementType.WorkgroupSystem)   // MT以外
                {
                    // Reset before the lookup so that, after a failed lookup, the branches below
                    // see retNoFile or retErrParam only if they were set during that call.
                    _emInitializeState = Return.retSuccess;
                    string strPathRepository;   // リポジトリファイルパス
                    // True means the repository file can be used, and the three-way merge further
                    // down runs. False leads to one of three branches chosen by
                    // _emInitializeState, and both recovery branches also need a non-empty path.
                    if (!GetRepositoryConfigFilePath(Environment.UserName, out strPathRepository))
                    {
                        // retNoFile with a path: the repository has no file yet, so it is seeded
                        // from the local profile.
                        if (_emInitializeState == Return.retNoFile &&
                            !string.IsNullOrEmpty(strPathRepository))   // ファイルが存在しないエラーであれば
                        {
                            try
                            {
                                // The first copy has no overwrite flag, so it throws if a
                                // repository file already exists. The second copy refreshes the
                                // local replica (profile name plus cstrExtRepo) so that it equals
                                // the repository right after seeding.
                                File.Copy(strProfileName_, strPathRepository);      // リポジトリへプロファイルをコピーする
                                File.Copy(strPathRepository, strProfileName_ + cstrExtRepo, true);  // リポジトリをプロファイルへレプリカをする

								iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrInfoMethodEnd);
                                return Return.retSuccess;
                            }
                            catch (Exception e)
                            {
								iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrFatalFileCopy);
                                return Return.retError;
                            }
                        }
                        else if (_emInitializeState == Return.retErrParam &&
                            !string.IsNullOrEmpty(strPathRepository))   // 業務情報破損クリア
                        {
                            // リポジトリファイルを読み込んで
                            XmlDocument xdRepo = new XmlDocument();
                            // retErrParam with a path: the repository file is loaded and its
                            // identity sections are replaced by those of the local profile before
                            // it is saved again.
                            XmlDocument xdProfile = new XmlDocument();

                            OptionXml odOptionXml = new OptionXml(strPathRepository);
                            OptionXml odOptionXml2 = new OptionXml(strProfileName_);

                            // Both files must load; because || short-circuits, the profile is not
                            // read when the repository load fails.
                            if (!odOptionXml.FileLoad(ref xdRepo) || !odOptionXml2.FileLoad(ref xdProfile))
                            {
								iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrErrorFailedFileLoad);
                                _odSystemInfo = null;
                                return Return.retError;
                            }

                            string strXPath, strXPath2;
                            // typeDM carries over the Author id and AuthorInformation; the only
                            // other modes that reach here carry over the Transcriptionist id and
                            // TranscriptionInformation, since typeMT is excluded above. Each XPath
                            // is copied in turn, and a failure at any step returns retError.
                            if (emSysMode_ == ModuleType.typeDM)
                            {
                                strXPath = "/Profile/IdInformation/Property/Author";
                                strXPath2 = "/Profile/AuthorInformation";
                            }
                            else
                            {
                                strXPath = "/Profile/IdInformation/Property/Transcriptionist";
                                strXPath2 = "/Profile/TranscriptionInformation";
                            }

                            //プロファイルの任意Idのみリポジトリにコピーしxmlファイルとして読み込む
                            if (!CopyConfigData(strXPath, ref xdRepo, ref xdProfile))
                            {
								iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrErrorFailedFileLoad);
                                _odSystemInfo = null;
                                return Return.retError;
                            }
                            if (!CopyConfigData(strXPath2, ref xdRepo, ref xdProfile))
                            {
								iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrErrorFailedFileLoad);
                                _odSystemInfo = null;
                                return Return.retError;
                            }
                            // リポジトリファイルを上書き保存
                            if (!odOptionXml.FileSave(xdRepo))
                            {
								iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrErrorFailedFileLoad);
                                _odSystemInfo = null;
                                return Return.retError;
                            }
                            try
                            {
                                // A failed replica refresh is only logged; the repository has
                                // already been saved, and the branch still returns retSuccess.
                                File.Copy(strPathRepository, strProfileName_ + cstrExtRepo, true);
                            }
                            catch (Exception e)
                            {
								iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrFatalFileCopy);
                            }

							iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrInfoMethodEnd);
                            _odSystemInfo = null;
                            return Return.retSuccess;
                        }
                        else
                        {
							// Any other failure state, or an empty path, is reported as an error;
							// the finally block still releases the loaded documents.
							iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrErrorFailedGetRepositoryConfigFilePath);
                            return Return.retError;
                        }
                    }

                    // リポジトリの更新情報分を業務環境へマージして上書きする

                    // リポジトリファイルを読み込んで
                    XmlDocument xdRepo2 = new XmlDocument();
                    // The merge uses three documents: the repository file, the local profile, and
                    // the local replica that this method refreshes after each seed or merge.
                    XmlDocument xdProfile2 = new XmlDocument();
                    XmlDocument xdLocalrp2 = new XmlDocument();

                    OptionXml odOptionXml3 = new OptionXml(strPathRepository);
                    OptionXml odOptionXml4 = new OptionXml(strProfileName_);
                    OptionXml odOptionXml5 = new OptionXml(strProfileName_ + cstrExtRepo);

                    // All three loads run before the check, so each file is attempted even when an
                    // earlier load has failed.
                    bool iRet1 = odOptionXml3.FileLoad(ref xdRepo2);
                    bool iRet2 = odOptionXml4.FileLoad(ref xdProfile2);
                    bool iRet3 = odOptionXml5.FileLoad(ref xdLocalrp2);

                    if (!iRet1 || !iRet2 || !iRet3)
                    {
						iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrErrorFailedFileLoad);
                        return Return.retError;
                    }

                    bool bMerge = false;
                    // MergeTerminateProfile works on xdProfile2 and xdRepo2 in place and reports
                    // through bMerge whether anything changed; a false return leaves both files
                    // untouched on disk.
                    if (!MergeTerminateProfile(ref xdProfile2, ref xdRepo2, ref xdLocalrp2, out bMerge))
                    {
						iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrErrorFailedMergeTerminateProfile);
                        return Return.retError;
                    }

                    // マージ正常終了
                    if (bMerge == true)     // ファイル更新された
                    {
                        // 業務環境へ保存
                        if (!odOptionXml3.FileSave(xdRepo2))
                        {
							iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrErrorFailedFileSave);
                            _odSystemInfo = null;
                            return Return.retError;
                        }
                        // The repository is saved before the profile, so if the profile save fails
                        // the repository already holds the merged data.
                        if (!odOptionXml4.FileSave(xdProfile2))
                        {
							iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrErrorFailedFileSave);
                            _odSystemInfo = null;
                            return Return.retError;
                        }
                        try
                        {
                            // After a merge the replica is refreshed from the saved repository;
                            // when bMerge is false no file is written and the replica stays as it
                            // was.
                            File.Copy(strPathRepository, strProfileName_ + cstrExtRepo, true);
                        }
                        catch (Exception e)
                        {
							iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrFatalFileCopy);
                        }
                    }
                }
            }
            finally
            {
                // This runs on every exit from the try block. Afterwards the window setters see a
                // null odAppliData and return retError.
                odProfileData = null;
                odAppliData = null;
                odDefaultData = null;
                odRepoLocalData = null;
            }
			iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameTerminate, cstrInfoMethodEnd);
            // Cleared after the finally block, so the normal path also drops the system folder
            // information.
            _odSystemInfo = null;
            return Return.retSuccess;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// エイリアスパスからディレクトリパスへ変換する。
        /// </summary>
        /// <param name="strAliasPath">エイリアスパス</param>
        /// <param name="strDirPath">ディレクトリパス</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public bool Alias2Dir(string strAliasPath, out string strDirPath)
        {
			// Looks for a registered alias key that occurs anywhere in strAliasPath (Contains, not
			// only at the start) and swaps it for its folder. If several keys occur, the one used
			// depends on the Hashtable's enumeration order.
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameAlias2Dir, cstrInfoMethodStart);
            // strDirPath is empty on every false return: no table, no key found, or a matching key
            // whose folder is itself empty.
            strDirPath = string.Empty;
            if (_hstAliasToFolder == null)
            {
                return false;
            }

            string strKey = string.Empty;
            foreach (DictionaryEntry pair in _hstAliasToFolder)
            {
                if (strAliasPath.Contains(pair.Key.ToString()))
                {
                    strKey = pair.Key.ToString();
                    strDirPath = pair.Value.ToString();
                    break;
                }
            }
            if (strDirPath == string.Empty)
            {
                return false;
            }

            // strAliasPathが"[RecordingData]\\20140407191739.dss" で登録Keyが"[RecordingData]"のとき戻り値テンプレートは
            // strDirPath = Folder["[RecordingData]"] + "\\" で20140407191739.dssを付加すると次のようになり完成。
            if (strAliasPath.Length > strKey.Length)
            {
                // A backslash is added only when the folder lacks one, so "D:\\Rec" and
                // "D:\\Rec\\" both give "D:\\Rec\\". An alias equal to the key skips this block,
                // and the folder is returned exactly as stored.
                if (!strDirPath.EndsWith("\\"))
                {
                    strDirPath = strDirPath + "\\";
                }
                // Leading backslashes after the key are stripped, so "[K]a.dss" and "[K]\\a.dss"
                // both map to "D:\\Rec\\a.dss" when [K] points at "D:\\Rec"; Dir2Alias produces
                // the first form.
                strDirPath = strDirPath + Regex.Replace(strAliasPath.Substring(strKey.Length), @"^\\+", string.Empty);
            }
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameAlias2Dir, cstrInfoMethodEnd);
            return true;
        }

        /// <summary>
        /// ディレクトリパスからエイリアスパスへ変換する
        /// </summary>
        /// <param name="strDirPath">ディレクトリパス</param>
        /// <param name="strAliasPath">エイリアスパス</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public bool Dir2Alias(string strDirPath, out string strAliasPath)
        {
			// Reverse of Alias2Dir: finds the registered folder that matches strDirPath and swaps
			// it for its alias key.
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameDir2Alias, cstrInfoMethodStart);
            strAliasPath = string.Empty;
            if (_hstAliasToFolder == null)
            {
                return false;
            }

            string strValue = string.Empty;
            // iMatch holds the untrimmed length of the best folder found so far; starting at 0
            // lets the first match be taken.
            int iMatch = 0; // 最長マッチを見る
            foreach (DictionaryEntry pair in _hstAliasToFolder)
            {
                // The longest matching folder wins, so a nested folder is preferred over its
                // parent. For example, with "C:\\A" and "C:\\A\\B", the path "C:\\A\\B\\f" maps to
                // the alias of "C:\\A\\B". Among folders of equal length, the first one seen is
                // kept.
                // The folder has to end at a separator or at the end of the path, so a sibling
                // folder such as "C:\\A2" does not match "C:\\A".
                if (Regex.IsMatch(strDirPath, Regex.Escape(pair.Value.ToString().TrimEnd('\\', '/')) + @"([\\/]|$)") &&
                    iMatch < pair.Value.ToString().Length)
                {
                    // strValue keeps the stored folder text, trailing separator included, because
                    // its length decides where the remainder starts below.
                    iMatch = pair.Value.ToString().Length;
                    strValue = pair.Value.ToString();
                    strAliasPath = pair.Key.ToString();
                }
            }
            // No folder matched, so false is returned with an empty alias.
            if (strAliasPath == string.Empty)
            {
                return false;
            }

            // In a StandaloneSystemAllUser system, a match on [CommonAppDataFolder] is reported as
            // [AppDataFolder]; the remainder is appended after this swap.
            if (_emSystemManagementType == SystemManagementType.StandaloneSystemAllUser &&
                strAliasPath.CompareTo("[CommonAppDataFolder]") == 0)
            {
                strAliasPath = "[AppDataFolder]";
            }

            // The remainder starts at the stored folder's length, and no separator is put after
            // the key. For example, folder "C:\\Rec" with alias "[RecordingData]" turns
            // "C:\\Rec\\f.dss" into "[RecordingData]f.dss", and a path equal to the folder gives
            // the bare key.
            if (strDirPath.Length > strValue.Length)
            {
                const char cValue = '\\';
                string strCadd = strDirPath.Substring(strValue.Length);  // "\\20110623105828.dss"
                // Only leading backslashes are removed; a leading forward slash stays in the
                // alias.
                while (strCadd.Length > 0 && strCadd[0] == cValue)
                {
                    strCadd = strCadd.Substring(1);
                }
                strAliasPath = strAliasPath + strCadd;
            }
			iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameDir2Alias, cstrInfoMethodEnd);
            return true;
        }

        /// <summary>
        /// ルーティングルールのメールアドレス情報をチェック
        /// </summary>
        public bool AppropriateRoutingRuleMailAddress()
        {
            // DM側は特に問題なしなので。
            if (emSysMode_ != ModuleType.typeTM)
            {
                // Every module other than typeTM passes without the rules being read.
                return true;
            }

            // ルーティングルールを取得
            CfgWfAuthorRule StruCfgWfAuthorRule = null;
            // The outcome is judged from the out value alone: a null rule set or a null rule list
            // makes the whole check fail.
            GetCfgWfAuthorRule(out StruCfgWfAuthorRule);

            if (StruCfgWfAuthorRule == null || StruCfgWfAuthorRule.cntAuthorRuleList == null)
            {
                return false;
            }

            // Each rule's To, Cc and Bcc lists are checked in that order, and null lists are
            // skipped. The first address that contains a comma ends the scan with false.
            foreach (CfgWfAuthorRuleDetail Struct in StruCfgWfAuthorRule.cntAuthorRuleList)
            {
                if (Struct.arrMailToReceiver != null)
                {
                    if (!CheckMailAddressInfoList(Struct.arrMailToReceiver)) return false;
                }
                if (Struct.arrMailCcReceiver != null)
                {
                    if (!CheckMailAddressInfoList(Struct.arrMailCcReceiver)) return false;
                }
                if (Struct.arrMailBccReceiver != null)
                {
                    if (!CheckMailAddressInfoList(Struct.arrMailBccReceiver)) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// メールアドレス情報リストの中に、","の文字がいないかチェックする
        /// </summary>
        /// <param name="arrMailAddressInfo">メールアッドレスリスト</param>
        /// <returns>true 問題なしの場合/false 問題の場合</returns>
        private bool CheckMailAddressInfoList(System.Collections.ArrayList arrMailAddressInfo)
        {
            // A null list counts as valid. foreach casts each ArrayList element to
            // CfgWfMailAddressInfo, so an element of any other type throws InvalidCastException.
            if (arrMailAddressInfo == null) return true;

            foreach (CfgWfMailAddressInfo StruMailAddressInfo in arrMailAddressInfo)
            {
                string strMailAddress = StruMailAddressInfo.strEmailAddress;

                // A comma anywhere rejects the list; for example "a@b,c@d" fails. Other separators
                // are not looked at here.
                int iIndex = strMailAddress.IndexOf(",");

                if (iIndex != -1)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Initialize

        /// <summary>
        /// オプションを前回保存時の状態で初期化する
        /// </summary>
        /// <param name="emUserCategory">ユーザ種別</param>
        /// <param name="emUserType">アカウント種別</param>
        /// <param name="strProfileName">プロファイル名</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return Initialize(UserManagementCategory emUserCategory, UserType emUserType, string strProfileName)
        {
			iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodStart);
            // This overload opens an existing profile. _emProfileKind and emSysMode_ are set
            // before anything can fail, so they keep these values even when retError is returned.
            _emProfileKind = ProfileKind.Existing;
            emSysMode_ = ModuleType.typeMT;

            // CreateOdSystemInfo runs first; if it fails, nothing else is set up and retError is
            // returned.
            if (!CreateOdSystemInfo())
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedCreateOdSystemInfo);
                return Return.retError;
            }

            // Only an exactly empty name selects the default profile. Under string.Compare, null
            // is not equal to string.Empty, so a null name is passed on unchanged.
            if (string.Compare(strProfileName, string.Empty) == 0)
            {
                strProfileName = GetDefaultConfigFilePath();   // デフォルトプロファイルを指定する
            }

			iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodEnd);

            // The rest of the work, including the loading, is done by the overload that takes the
            // user type as uint.
            return Initialize(emUserCategory, (uint)emUserType, strProfileName);
        }

        /// <summary>
        /// オプションを新規作成時の状態で初期化する
        /// </summary>
        /// <param name="emUserCategory">ユーザ種別</param>
        /// <param name="emUserType">アカウント種別</param>
        /// <param name="strProfileName">プロファイル名(out)</param>
        /// <returns>Return value (true: success, false: failed)</returns>
        public Return Initialize(UserManagementCategory emUserCategory, UserType emUserType, out string strProfileName, string strGroupName)
        {
			iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodStart);
            // This overload creates a new profile file and then loads it through the same uint
            // overload; strProfileName stays empty unless the copy succeeds.
            _emProfileKind = ProfileKind.New;
            emSysMode_ = ModuleType.typeMT;
            strProfileName = string.Empty;

            if (!CreateOdSystemInfo())
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedCreateOdSystemInfo);
                return Return.retError;
            }
            DateTime dtTime = DateTime.Now;
            string strUserCategory = (emUserCategory == UserManagementCategory.User) ? "U" : "G";
            string strUserType = (emUserType == UserType.Author) ? "A" : "T";

            StringBuilder strFileName = new StringBuilder();
            // The name has the form NewProfile-<U|G><A|T>-<time>, with zero-padded fields. For
            // example, 2014-4-7 9:05:03 gives "20140407090503". Two calls within one second
            // collide, and that case is rejected just below as an existing file.
            strFileName.AppendFormat
                ("NewProfile-{6}{7}-{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}.xml",
                    dtTime.Year,
                    dtTime.Month,
                    dtTime.Day,
                    dtTime.Hour,
                    dtTime.Minute,
                    dtTime.Second,
                    strUserCategory,
                    strUserType);

            // The check looks in _odSystemInfo.strPath, the folder where the copy below puts the
            // file.
            if (File.Exists(_odSystemInfo.strPath + "\\" + strFileName.ToString()))
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorSameFileExists);
                return Return.retError;
            }

            string strCopySource = string.Empty;
            // With no group name, the source is the default profile, which must exist. With a
            // group name, the source is the group's file in the repository, and a missing group
            // file is reported only through the copy below.
            if (string.Compare(strGroupName, string.Empty) == 0)
            {
                if (!File.Exists(GetDefaultConfigFilePath()))
                {
					iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFileNotExists);
                    return Return.retError;
                }
                strCopySource = GetDefaultConfigFilePath();
            }
            else
            {
                strCopySource = _odSystemInfo.strRepository + cstrGroupProfilePath + strGroupName + cstrExtension;
            }

            try
            {
                // Without the overwrite flag the copy throws IOException if the target already
                // exists. The catch clauses list derived types first (ArgumentNullException before
                // ArgumentException, and the specific IO errors before IOException), as C#
                // requires; each one logs its own fatal message and returns retError.
                File.Copy(strCopySource, _odSystemInfo.strPath + "\\" + strFileName.ToString());
            }
            catch (UnauthorizedAccessException e)
            {
				iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrFatalUnauthorizedAccess);
                return Return.retError;
            }
            catch (ArgumentNullException e)
            {
				iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrFatalArgumentNull);
                return Return.retError;
            }
            catch (ArgumentException e)
            {
				iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrFatalArgument);
                return Return.retError;
            }
            catch (PathTooLongException e)
            {
				iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrFatalPathTooLong);
                return Return.retError;
            }
            catch (DirectoryNotFoundException e)
            {
				iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrFatalDirectoryNotFound);
                return Return.retError;
            }
            catch (FileNotFoundException e)
            {
				iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrFatalFileNotFound);
                return Return.retError;
            }
            catch (IOException e)
            {
				iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrFatalIO);
                return Return.retError;
            }
            catch (NotSupportedException e)
            {
				iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrFatalNotSupported);
                return Return.retError;
            }

            // File.Copy keeps the source's attributes, so a read-only default or group profile
            // would give a read-only copy that later saves could fail to write; the flag is
            // cleared here.
            FileInfo fileinfoTmp = new FileInfo(_odSystemInfo.strPath + "\\" + strFileName.ToString());
            fileinfoTmp.IsReadOnly = false;

            strProfileName = strFileName.ToString(); // out
            // The uint overload loads the new file by name. If it fails, its own code is returned
            // and the copied file stays on disk.
            Return iRes = Initialize(emUserCategory, (uint)emUserType, strProfileName);
            if (iRes != Return.retSuccess)
            {
				iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodEnd);
                return iRes;
            }

            // User profiles always inherit, groups only when a group name was given. string.Empty
            // is passed as the group, so CopyOtherSuccession uses the default data as its source
            // in both cases.
            if ((emUserCategory == UserManagementCategory.User) ||
                !string.IsNullOrEmpty(strGroupName))
            {
                /* ユーザの場合は必ず、グループの場合は明示的に継承filterに従って継承する */
                iRes = CopyOtherSuccession(emUserCategory, emUserType, string.Empty);
            }

            // 任意ID取得
            CfgIdAuthorIdentifier StruCfgIdAuthorIdentifier;
            // Both identifiers are read, updated and written back: the one matching emUserType is
            // enabled, the other disabled, and both get the category as uiType. For example, a
            // User Author gets Author uiEnable 1 and Transcriptionist uiEnable 0, both with uiType
            // (uint)UserManagementCategory.User.
            CfgIdTranscriptionistIdentifier StruCfgIdTranscriptionistIdentifier;
            // 任意Idをセットする
            if (GetCfgIdAuthorIdentifier(out StruCfgIdAuthorIdentifier) != Return.retSuccess)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedGetCfgIdAuthorIdentifier);
                return Return.retError;
            }
            if (GetCfgIdTranscriptionistIdentifier(out StruCfgIdTranscriptionistIdentifier) != Return.retSuccess)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedGetCfgIdTranscriptionistIdentifier);
                return Return.retError;
            }
            if (emUserType == UserType.Author)
            {
                StruCfgIdAuthorIdentifier.uiEnable = 1;
                StruCfgIdAuthorIdentifier.uiType = (uint)emUserCategory;
                StruCfgIdTranscriptionistIdentifier.uiEnable = 0;
                StruCfgIdTranscriptionistIdentifier.uiType = (uint)emUserCategory;
            }
            else
            {
                StruCfgIdAuthorIdentifier.uiEnable = 0;
                StruCfgIdAuthorIdentifier.uiType = (uint)emUserCategory;
                StruCfgIdTranscriptionistIdentifier.uiEnable = 1;
                StruCfgIdTranscriptionistIdentifier.uiType = (uint)emUserCategory;
            }
            // Author is written before Transcriptionist, so if the second write fails the first
            // change has already been applied.
            if (SetCfgIdAuthorIdentifier(StruCfgIdAuthorIdentifier) != Return.retSuccess)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedSetCfgIdAuthorIdentifier);
                return Return.retError;
            }
            if (SetCfgIdTranscriptionistIdentifier(StruCfgIdTranscriptionistIdentifier) != Return.retSuccess)
            {
				iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrErrorFailedSetCfgIdTranscriptionistIdentifier);
                return Return.retError;
            }
			iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitialize, cstrInfoMethodEnd);
            return Return.retSuccess;
        }
        #endregion

        /// <summary>
        /// groupで規定された継承ポリシーに従ってグローバルの内容を引き継ぐ
        /// </summary>
        /// <param name="emUserCategory"></param>
        /// <param name="emUserType"></param>
        private Return CopyOtherSuccession(UserManagementCategory emUserCategory, UserType emUserType, string strGroupName)
        {
            // ユーザーのプロファイルをすべて継承して良いかなどおおざっぱな抽象化の状態をグルーピングしたものがグループ
            // グループはユーザーを複数もつ形態になるが、グループでは当面情報を使用することはなく、グループに反映されたユーザーのパラメータはそのまま活用される
            // グループをADとマップする機能は実装しない。

            // ユーザー、またはグループの場合、defaultに設定されたファイルを継承する。
            // ユーザーの場合はグローバルプロファイルをそのまま読み込んでグループを計算する
            //   グループの場合はグローバルプロファイルをそのまま読み込んでユーザーの情報を読み込んで継承の確認を求める
            // 上書きするユーザーのプロファイルは/Profile/etc/Privilege/Group/GroupNameで分かる


            // 継承元
            XmlDocument xdDefaultDataXmlDocument = null;
            // 継承先
            XmlDocument xdProfileXmlDocument = odProfileData.XML;

            // odProfileData and odDefaultData are dereferenced here without checks, so both must
            // be loaded. With no group name the source is odDefaultData; otherwise the group's
            // profile is loaded from the repository under cstrGroupProfilePath.
            if (string.IsNullOrEmpty(strGroupName))
            {
                // ユーザーが対象の場合
                xdDefaultDataXmlDocument = odDefaultData.XML;
            }
            else
            {
                // 対象はグループ。そもそものグループはユーザーの情報を所持して作られているのでグループ自身では強力な力はないが、
                // とりあえずグループをユーザーと同列に扱う。
                string strGroupProfilePath = _odSystemInfo.strRepository + cstrGroupProfilePath + strGroupName + cstrExtension;
                OptionXml odOptionXmlDef = new OptionXml(strGroupProfilePath);
                xdDefaultDataXmlDocument = new XmlDocument();
                if (!odOptionXmlDef.FileLoad(ref xdDefaultDataXmlDocument))
                {
					iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCopyOtherSuccession, cstrErrorFailedFileLoad);
                    return Return.retError;
                }
                // This check only logs; execution goes on to the merge.
                if (xdDefaultDataXmlDocument == null)
                {
					iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCopyOtherSuccession, "FileLoad is failed2");
                }
            }

            // The inheritance is applied to xdProfileXmlDocument, which is odProfileData.XML
            // itself, so the loaded profile changes in memory and this method writes no file.
            // odDefaultData.XML is passed alongside the chosen source, so for a user both
            // arguments are the same document.
            OptionMerge.CopyOtherSuccession(emUserCategory, emUserType, odDefaultData.XML, xdProfileXmlDocument, xdDefaultDataXmlDocument, true);
			iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameCopyOtherSuccession, cstrInfoMethodEnd);
            return Return.retSuccess;
        }
    }
}
