/*
 * Picks, loads, version-upgrades and saves the XML profile and preference files, choosing the
 * profile by install and management settings read from the registry. ApplyDefaultConfigFile and
 * ApplyDefaultPreferenceFile fill odDefaultData and odDefaultAppliData. UpdateProfile,
 * UpdatePreferenceFile and InitConfigFile read those defaults and return an error without them.
 * ApplyConfigFile and ApplyPreferenceFile select a file and load it through LoadUserProfile or
 * LoadUserPreference, which fall back to a backup copy and then to the default file, and record
 * the outcome in a severity-ordered status. The loaded data objects and file paths are instance
 * fields shared by the load, upgrade and save methods.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using OptionXML;

namespace OptionManagement
{
    /// <summary>
    /// OptionManagerクラス
    /// </summary>
    public partial class OptionManager : IOptionManager
    {
        #region メソッド
        /// <summary>
        /// 引数でもらったプロファイルデータをバージョンアップする、親メソッド
        /// </summary>
        /// <param name="odProfile">プロファイルデータ</param>
        /// <param name="odDefault">デフォルトプロファイルデータ</param>
        /// <returns>処理結果</returns>
        private Return UpdateProfile( ref OdProfileData odProfile, OdDefaultData odDefault )
        {
            // odProfile is passed by ref, so a step method may replace the object and the caller's
            // field (odProfileData or odRepoLocalData) then refers to the upgraded data. Nothing
            // is written to disk here; saving is left to the callers, which check the returned
            // code first.
            iDssLog_.Debug( cstrClassNameOptionManager, "UpdateProfile", cstrInfoMethodStart );
            // Both inputs are needed before any version is read, because every step method
            // receives the default data. A missing one ends the method with retError and leaves
            // the profile untouched.
            if( odProfile == null )
            {
                iDssLog_.Error( cstrClassNameOptionManager, "UpdateProfile", cstrErrorNullodProfileData );
                return Return.retError;
            }

            if( odDefault == null )
            {
                iDssLog_.Error( cstrClassNameOptionManager, "UpdateProfile", cstrErrorNullodProfileData );
                return Return.retError;
            }

            // バージョンを取得
            string strVersion = string.Empty;
            // The starting version is read from the profile passed in. If it cannot be read, no
            // step runs and retError is returned, so callers do not save.
            if( GetProfileVersion( odProfile, out strVersion ) != Return.retSuccess )
            {
                iDssLog_.Error( cstrClassNameOptionManager, "UpdateProfile", cstrErrorNullxNode );
                return Return.retError;
            }

            // 各段階のバージョンの更新を実施
            Return ret = Return.retError;
            // Each step method rewrites strVersion to the version it produced, so the loop chains
            // steps until the version matches no case. An unknown or already-current version ends
            // the loop on the first pass with ret still retError, so callers skip saving when
            // nothing was upgraded.
            bool bUpdate = true;
            while( bUpdate )
            {
                switch( strVersion )
                {
                    case "0.0.1":
                        ret = UpdateConfigFile_0_0_1( ref strVersion, ref odProfile, odDefault );
                        break;
                    case "1.0.1.0":
                        ret = UpdateConfigFile_1_0_1_0( ref strVersion, ref odProfile, odDefault );
                        break;
                    case "1.0.2.0":
                        ret = UpdateConfigFile_1_0_2_0( ref strVersion, ref odProfile, odDefault );
                        break;
                    case "1.0.3.0":
                        ret = UpdateConfigFile_1_0_3_0( ref strVersion, ref odProfile, odDefault );
                        break;
                    case "1.0.4.0":
                        ret = UpdateConfigFile_1_0_4_0( ref strVersion, ref odProfile, odDefault );
                        break;
                    case "1.0.5.0":
                        ret = UpdateConfigFile_1_0_5_0( ref strVersion, ref odProfile, odDefault );
                        break;
                    case "1.0.6.0":
                        ret = UpdateConfigFile_1_0_6_0( ref strVersion, ref odProfile, odDefault );
                        break;
                    case "1.0.8.0":
                        ret = UpdateConfigFile_1_0_8_0( ref strVersion, ref odProfile, odDefault );
                        break;
                    case "1.0.9.0":
                        ret = UpdateConfigFile_1_0_9_0( ref strVersion, ref odProfile, odDefault );
                        break;
                    // The default case is the stop condition. A newly added upgrade step needs its
                    // source version added here, or files at that version are never carried
                    // forward.
                    default:
                        bUpdate = false;
                        break;
                }

                // エラーが発生したら、処理を抜ける
                if( ret != Return.retSuccess )
                {
                    // A failed step stops the chain at once. strVersion and the profile are left
                    // as that step left them, and no later step is tried.
                    bUpdate = false;
                }
            }


            iDssLog_.Debug( cstrClassNameOptionManager, "UpdateProfile", cstrInfoMethodEnd );
            // ret holds the result of the last step that ran. When successful steps are followed
            // by the default case, that pass does not touch ret, so retSuccess from the previous
            // pass survives and tells the caller to save. A failed step returns its own error code
            // instead.
            return ret;
        }
        /// <summary>
        /// リポジトリローカル設定ファイル書き込み
        /// </summary> 
        /// <returns>結果</returns>
        private bool UpdateRepoLocalFile()
        {

            // Upgrades the .repo copy held in odRepoLocalData and writes it back to
            // repoLocalFileName_. ApplyConfigFile sets both in workgroup mode. When either is
            // unset, the method returns true without doing any work.
            iDssLog_.Debug( cstrClassNameOptionManager, "UpdateRepoLocalFile", cstrInfoMethodStart );
            // ファイル更新対象チェック

            if( odRepoLocalData == null || string.IsNullOrEmpty( repoLocalFileName_ ) )
            {
                // 未取得時や、リポジトリなしの場合は、何もせずに終了
                return true;
            }

            // UpdateProfile also returns an error when no upgrade step ran, so an up-to-date .repo
            // file is left unwritten while the method still returns true.
            Return ret = UpdateProfile( ref odRepoLocalData, odDefaultData );
            // バージョンアップに成功したら、ファイル更新
            if( ret == Return.retSuccess )
            {
                // A new OptionXml is built on the target path for each save. FileSave receives the
                // XML held by the data object, so the file gets the upgraded in-memory state
                // rather than the state that was on disk.
                OptionXML.OptionXml optx = new OptionXML.OptionXml( repoLocalFileName_ );
                // 書き込み
                if( !( optx.FileSave( odRepoLocalData.XML ) ) )
                {
                    iDssLog_.Error( cstrClassNameOptionManager, "UpdateRepoLocalFile", cstrErrorFailedFileSave );
                    return false;
                }
            }


            iDssLog_.Debug( cstrClassNameOptionManager, "UpdateRepoLocalFile", cstrInfoMethodEnd );
            return true;
        }
        /// <summary>
        /// コンフィグファイル更新
        /// </summary> 
        /// <returns>結果</returns>
        private bool UpdateConfigFile()
        {
            // Upgrades odProfileData against odDefaultData and writes the result to
            // strProfileName_, the path ApplyConfigFile loaded it from. The method returns false
            // only when that save fails.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameUpdateConfigFile, cstrInfoMethodStart );
            // Only a profile that went through at least one upgrade step is written back. A
            // failure inside UpdateProfile is not reported to the caller, which still gets true.
            Return ret = UpdateProfile( ref odProfileData, odDefaultData );
            // バージョンアップに成功したら、ファイル更新
            if( ret == Return.retSuccess )
            {
                OptionXML.OptionXml optx = new OptionXML.OptionXml( strProfileName_ );
                // 書き込み
                if( !( optx.FileSave( odProfileData.XML ) ) )
                {
                    iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameUpdateConfigFile, cstrErrorFailedFileSave );
                    return false;
                }
            }

            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameUpdateConfigFile, cstrInfoMethodEnd );
            return true;
        }
        /// <summary>preferenceファイルを更新</summary>
        /// <returns>成否</returns>
        private bool UpdatePreferenceFile()
        {
            // Preference counterpart of UpdateProfile. It upgrades odAppliData and saves it to
            // _strUserFileName, which ApplyPreferenceFile sets. odAppliData and odDefaultAppliData
            // must both be loaded first, or the method returns false before reading any version.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameUpdatePreferenceFile, cstrInfoMethodStart );
            if( odAppliData == null )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameUpdatePreferenceFile, cstrErrorNullodProfileData );
                return false;
            }

            if( odDefaultAppliData == null )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameUpdatePreferenceFile, cstrErrorNullodProfileData );
                return false;
            }

            // バージョンを取得
            string strVersion = string.Empty;
            // GetPreferenceVersion takes no data argument, so it reads the version from instance
            // state. If it fails, the method returns false and nothing is saved.
            if( GetPreferenceVersion( out strVersion ) != Return.retSuccess )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameUpdatePreferenceFile, cstrErrorNullxNode );
                return false;
            }

            // 各段階のバージョンの更新を実施
            Return ret = Return.retError;
            // Same chaining as UpdateProfile. An empty version string means a preference file with
            // no version, and UpdatePreferenceFile_0 is expected to move strVersion onward, or the
            // loop would call it again.
            bool bUpdate = true;
            while( bUpdate )
            {
                switch( strVersion )
                {
                    case "":
                        ret = UpdatePreferenceFile_0( ref strVersion );
                        break;
                    case "1.0.3.0":
                        ret = UpdatePreferenceFile_1_0_3_0( ref strVersion );
                        break;
                    default:
                        bUpdate = false;
                        break;
                }

                // エラーが発生したら、処理を抜ける
                if( ret != Return.retSuccess )
                {
                    // A failed step ends the loop with ret holding its error. The save below is
                    // then skipped, while the method itself still returns true.
                    bUpdate = false;
                }
            }

            // The file is saved only when the last step succeeded. A preference file already at
            // the current version reaches here with ret still retError and is not rewritten.
            if( ret == Return.retSuccess )
            {
                // The file written is _strUserFileName, the same preference file
                // ApplyPreferenceFile loaded, so the upgrade replaces that file in place.
                OptionXML.OptionXml optx = new OptionXML.OptionXml( _strUserFileName );
                // 書き込み
                if( !( optx.FileSave( odAppliData.XML ) ) )
                {
                    iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameUpdatePreferenceFile, cstrErrorFailedFileSave );
                    return false;
                }
            }

            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameUpdatePreferenceFile, cstrInfoMethodEnd );
            return true;
        }

        /// <summary>TMやDMのプロファイルデータを、SCP用に初期化する</summary>
        /// <param name="module">TMもしくはDM</param>
        /// <returns>成否</returns>
        private bool InitConfigFile( ModuleType module )
        {
            // Resets one section of the loaded profile from the default data: the author section
            // for DM and the transcription section for TM. The copy goes through InnerXml, so the
            // section's children and text are replaced while the section element itself and its
            // attributes stay as they were in the profile.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameInitConfigFile, cstrInfoMethodStart );
            // 引数チェック
            if( odProfileData == null )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameInitConfigFile, cstrErrorNullodProfileData );
                return false;
            }
            if( odDefaultData == null )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameInitConfigFile, cstrErrorNullodProfileData );
                return false;
            }


            // Only DM and TM profiles have a section to reset. Any other module returns false
            // before the XML is touched.
            if( ( module != ModuleType.typeDM ) && ( module != ModuleType.typeTM ) )
            {
                return false;
            }


            string strData = string.Empty;
            // Example: for typeDM the XPath is /Profile/AuthorInformation, and both the default
            // and the profile document must contain a node at that path for the reset to happen.
            if( module == ModuleType.typeDM )
            {
                // DMのフォルダ部分
                strData = "/Profile/AuthorInformation";

            }
            else if( module == ModuleType.typeTM )
            {
                // TMのフォルダ部分
                strData = "/Profile/TranscriptionInformation";
            }

            try
            {
                // プロファイルデータを、指定の部分だけ取得
                XmlNode xnodeDefault = odDefaultData.getXmlNode( strData );
                // The same XPath is looked up in each document. A section missing in either one
                // ends the method with false before anything in the profile is changed.
                if( xnodeDefault == null )
                {
                    // エラー
                    iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameInitConfigFile, cstrErrorNullxNode );
                    return false;
                }

                XmlNode xnodeProfile = odProfileData.getXmlNode( strData );
                if( xnodeProfile == null )
                {
                    // エラー
                    iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameInitConfigFile, cstrErrorNullxNode );
                    return false;
                }

                // そのノードから読み込んだ文字列が文字数0の場合は、エラー
                if( string.IsNullOrEmpty( xnodeDefault.InnerXml ) )
                {
                    // エラー
                    iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameInitConfigFile, cstrErrorNullxNode );
                    // Refusing an empty default section means this reset never clears the profile
                    // section to nothing. The profile keeps its current content in that case.
                    return false;
                }

                // プロファイルデータに、デフォルトデータを上書き
                xnodeProfile.InnerXml = xnodeDefault.InnerXml;

                #region 通知モードでは、情報更新、保存は行わない
                // In notification mode the reset stays in memory only, so the file on disk keeps
                // its previous section.
                if( !_bNotification )
                {
                    // 保存
                    OptionXML.OptionXml optx = new OptionXML.OptionXml( strProfileName_ );
                    // 書き込み
                    if( !( optx.FileSave( odProfileData.XML ) ) )
                    {
                        iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameInitConfigFile, cstrErrorFailedFileSave );
                        return false;
                    }
                }
                #endregion

            }
            catch( System.Exception e )
            {
                // Any exception is logged as fatal and turned into false, including malformed
                // markup rejected by the InnerXml setter. An exception raised after the assignment
                // leaves the new section in memory even though false is returned.
                iDssLog_.Fatal( cstrClassNameOptionManager, cstrMethodNameInitConfigFile, e.Message );
                return false;
            }

            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameInitConfigFile, cstrInfoMethodEnd );
            return true;
        }
        /// <summary>リポジトリ上のプロファイルファイル位置を調べる</summary>
        /// <param name="strRepoPath">リポジトリ共有フォルダパス</param>
        /// <param name="emUserCategory">ユーザ型</param>
        /// <param name="strFileTitle">ファイル名</param>
        /// <param name="strProfile">ファイルパス</param>
        /// <returns>処理の成否コード</returns>
        private Return GetProfilePath( string strRepoPath, UserManagementCategory emUserCategory, string strFileTitle, out string strProfile )
        {
            // Builds the profile path as strRepoPath, then the group or user folder constant, then
            // strFileTitle and cstrExtension, with no separator inserted between them. The
            // redirect-file path below adds its own backslash. A missing repository folder is
            // reported as retErrAccess before any file is checked.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetProfilePath, cstrInfoMethodStart );
            if( !( Directory.Exists( strRepoPath ) ) )
            {
                strProfile = string.Empty;
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameGetProfilePath, cstrErrorDirectoryNotExists );
                return Return.retErrAccess;
            }

            StringBuilder strBuilder = new StringBuilder( strRepoPath );
            // Every category other than Group takes this else branch, not only the user and admin
            // categories.
            if( emUserCategory == UserManagementCategory.Group )
            {
                // グループ
                strBuilder.Append( cstrGroupProfilePath );
            }
            else
            {
                // ユーザーかAdmin（同じ場所を見る）
                strBuilder.Append( cstrUserProfilePath );
            }

            strBuilder.Append( strFileTitle );
            strBuilder.Append( cstrExtension );

            // The redirect file is looked for directly inside the repository folder. Its presence
            // takes priority over any profile file that exists at the computed path.
            StringBuilder strCfgFile = new StringBuilder( strRepoPath );
            strCfgFile.Append( "\\" + cstrRedirectFile );

            // A redirect file in the repository means the repository has moved. The new path is
            // stored in the system info and the lookup is repeated there, so every redirect that
            // points onward adds one more level of recursion.
            if( File.Exists( strCfgFile.ToString() ) )
            {
                XmlDocument xdocument = new XmlDocument();
                XmlNode xnNewRepository = null;
                try
                {
                    // Only XmlException is caught here, so a redirect file that is not valid XML
                    // just yields no node. Other exceptions, such as file access errors, are not
                    // caught in this method and propagate to the caller.
                    xdocument.Load( strCfgFile.ToString() );
                    xnNewRepository = xdocument.SelectSingleNode( cstrNewRepositoryXPath );
                }
                catch( XmlException )
                {
                }

                // A redirect file that does not parse or lacks the node gives an empty path, which
                // is reported as an error below.
                string strPath = ( xnNewRepository != null ) ? xnNewRepository.InnerText : string.Empty;

                if( strPath.Length > 0 )
                {
                    // 新ディレクトリのパスをシステム情報に書く。
                    _odSystemInfo.strRepository = strPath;

                    // The new path is written into _odSystemInfo before SetSystemInfo is called.
                    // If that call fails, the in-memory system info already holds the new
                    // repository path while the method returns retError.
                    if( SetSystemInfo( _odSystemInfo ) != Return.retSuccess )
                    {

                        iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameGetProfilePath, cstrErrorFailedSetSystemInfo );
                        strProfile = string.Empty;
                        return Return.retError;
                    }
                    iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetProfilePath, cstrInfoMethodEnd );
                    // The recursive call starts over at strPath: the folder check, the redirect
                    // check and the file check all run again there. The result code and strProfile
                    // of the innermost level are returned unchanged.
                    return GetProfilePath( strPath, emUserCategory, strFileTitle, out strProfile );
                }

                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameGetProfilePath, cstrErrorFailedSelectSingleNode );
                strProfile = string.Empty;
                return Return.retError;
            }

            // Once no redirect is found, retNoFile means the repository folder exists but this
            // user or group has no profile in it. retErrAccess at the top means the folder itself
            // could not be found.
            if( !( File.Exists( strBuilder.ToString() ) ) )
            {
                strProfile = string.Empty;
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameGetProfilePath, cstrErrorFileNotExists );
                // strProfile is set to empty on every failure path, so callers never receive a
                // partial path alongside an error code.
                return Return.retNoFile;
            }

            strProfile = strBuilder.ToString();

            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetProfilePath, cstrInfoMethodEnd );
            return Return.retSuccess;

        }

        /// <summary>引数で与えられたプロファイルに書き込みを試してみる</summary>
        /// <param name="profileName">プロファイルパス</param>
        /// <returns>書き込みが成功したらtrue</returns>
        private bool WriteCheck( string profileName )
        {
            // The write probe is done only for DM and TM. Other modes always report the profile as
            // writable.
            if( ( emSysMode_ != ModuleType.typeDM ) && ( emSysMode_ != ModuleType.typeTM ) )
            {
                return true;
            }

            // For DM and TM the check opens the real profile file for writing, and the check
            // counts as passed once the open succeeds.
            FileStream fs = null;

            try
            {
                // OpenWrite opens the file or creates it if it is missing, without truncating it,
                // so a successful probe can leave behind a new empty file.
                fs = File.OpenWrite( profileName );
                // Any exception from the open counts as not writable. This includes access denied,
                // a sharing lock held by another process, and a missing folder.
                fs.Close();
            }
            catch( System.Exception )
            {
                return false;
            }
            return true;
        }

        /// <summary>コンフィグファイルをプログラムに適用</summary>
        /// <returns>適用成功</returns>
        private bool ApplyConfigFile()
        {
            // Chooses the profile file for the current management type, then loads it into
            // odProfileData and refreshes the cached data that depends on it. strProfileName_ is
            // read after the selection, so the chosen path must be there by then. CentralSystem
            // matches no branch below, so for it no file is selected here and the existing
            // strProfileName_ is used.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrInfoMethodStart );

            // システム管理型定義ファイルを取得
            if( !( GetSystemManagementType( out _emSystemManagementType ) ) )
            {
                // A failed registry read ends the apply before any file is chosen.
                // _emInitializeState is left as it was.
                return false;
            }

            // ロードするプロファイル名を決定する
            string strRepoProfileName = "";

            OptionXML.OptionXml optx;
            XmlDocument xdoc;

            // In workgroup mode the repository profile is preferred, then the user's local file,
            // then the default. When the repository path cannot be resolved, the repository is
            // tried only after local selection fails and the previous initialization ended with
            // retErrParam.
            if( _emSystemManagementType == SystemManagementType.WorkgroupSystem )
            {
                // The repository profile path is looked up by the Windows user name. When the
                // lookup fails, the path output is still passed to SelectRepositoryConfigFile in
                // the fallback below.
                if( !GetRepositoryConfigFilePath( Environment.UserName, out strRepoProfileName ) )
                {
                    // repositoryから取得できない場合は、ローカルファイルを探す
                    if( SelectUserLocalConfigFile() == false )
                    {
                        // The repository is used as a fallback only when the previous apply left
                        // _emInitializeState at retErrParam. Otherwise a missing local profile
                        // goes straight to the default file.
                        if( ( _emInitializeState == Return.retErrParam ) && ( SelectRepositoryConfigFile( strRepoProfileName ) == true ) )
                        {
                            ; // ローカルにユーザファイルが存在しないかつ、リポ設定ファイルが存在するときは、リポ接続状態になった場合はリポジトリから取得
                        }
                        else if( SelectDefaultConfigFile( GetUserLocalConfigFilePath() ) == false )
                        {
                            // ローカルがだめなら、デフォルトファイル
                            iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedSelectDefaultConfigFile );
                            return false;
                        }
                    }
                }
                else
                {
                    if( SelectRepositoryConfigFile( strRepoProfileName ) == false )
                    {
                        if( SelectUserLocalConfigFile() == false )
                        {
                            // ローカルがだめなら、デフォルトファイル
                            if( SelectDefaultConfigFile( GetUserLocalConfigFilePath() ) == false )
                            {
                                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedSelectDefaultConfigFile );
                                return false;
                            }
                        }
                    }
                }

                // リポジトリにつないだので、ローカルファイルもきれいにしておく。
                // ローカルファイルがないと、もしリポジトリにきたときにユーザリストが見えなくなるため（通常なら先に.repoが来るはず）
                repoLocalFileName_ = GetUserLocalConfigFilePath() + cstrExtRepo;
                // The copy from the local profile runs only while the .repo file is missing, so an
                // existing .repo file is never overwritten here. If the local profile itself does
                // not exist, File.Copy throws and the whole apply returns false.
                if( !File.Exists( repoLocalFileName_ ) )
                {
                    try
                    {
                        File.Copy( GetUserLocalConfigFilePath(), repoLocalFileName_, true );
                    }
                    catch( System.Exception e )
                    {
                        iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, "exception:File.Copy " + e.Message );
                        return false;
                    }
                }

                // After the copy above, this check fails only if the copy was skipped and the file
                // vanished in between. The .repo content is read here but only kept if
                // odRepoLocalData is still null.
                if( File.Exists( repoLocalFileName_ ) )
                {
                    // .repoの読み込み
                    optx = new OptionXML.OptionXml( repoLocalFileName_ );

                    xdoc = new XmlDocument();
                    if( !( optx.FileLoad( ref xdoc ) ) )
                    {
                        iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyDefaultConfigFile, ".repoの読み込み失敗" );
                        return false;
                    }

                    // Cached data objects are created only when they are null. A second apply
                    // keeps the earlier in-memory data even after a different file was selected
                    // and loaded.
                    if( odRepoLocalData == null )
                    {
                        odRepoLocalData = new OdProfileData( xdoc );
                    }
                }
                // 環境をはかって、リポジトリへの接続をしにいくかをきめる
                if( string.IsNullOrEmpty( strRepoProfileName ) )
                {
                    // This block only clears repositorySuccess. It is left unchanged when a
                    // repository profile path exists and its parent folder is reachable.
                    repositorySuccess = false;
                }
                else
                {
                    // 取得したリポジトリパスの上のディレクトリの存在確認を行う
                    string strParentDir = Directory.GetParent( strRepoProfileName ).FullName;
                    // Example: for a profile path X\Y\file, the folder checked is X\Y. An
                    // unreachable share therefore marks the repository as not connected even
                    // though a profile path was returned.
                    if( !Directory.Exists( strParentDir ) )
                    {
                        repositorySuccess = false;
                    }
                }
            }
            else if( _emSystemManagementType == SystemManagementType.StandaloneSystemIndividual )
            {
                // Both standalone modes try the same three sources in the same order: custom, then
                // local, then default. They differ only in the base path: the user's own profile
                // here, and the machine-named shared profile in the all-user branch.
                if( SelectCustomConfigFile( GetUserLocalConfigFilePath() ) == false )
                {
                    // カスタム
                    if( SelectUserLocalConfigFile() == false )
                    {
                        // カスタムできないんだったら、ローカルファイル
                        if( SelectDefaultConfigFile( GetUserLocalConfigFilePath() ) == false )
                        {
                            // カスタムもローカルもだめなら、デフォルト
                            iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedSelectDefaultConfigFile );
                            return false;
                        }
                    }
                }
            }
            else if( _emSystemManagementType == SystemManagementType.StandaloneSystemAllUser )
            {
                // 全ユーザ共通
                if( SelectCustomConfigFile( GetAllUserLocalConfigFilePath() ) == false )
                {
                    // カスタム
                    if( SelectAllUserLocalConfigFile() == false )
                    {
                        // カスタムできないんだったら、ローカルファイル
                        if( SelectDefaultConfigFile( GetAllUserLocalConfigFilePath() ) == false )
                        {
                            // カスタムもローカルもだめなら、デフォルト
                            iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedSelectDefaultConfigFile );
                            return false;
                        }
                    }
                }
            }
            else if( _emSystemManagementType == SystemManagementType.None )
            {
                // None is what GetSystemManagementType leaves for registry combinations it does
                // not map. It stops the apply here, while CentralSystem falls through with the
                // current strProfileName_.
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorInvalidemSystemManagementType );
                return false;
            }

            // Once the probe has failed, writeOpenFileSuccess stays false for every later apply.
            if( writeOpenFileSuccess == true )
            {
                // プロファイル書き込み確認
                writeOpenFileSuccess = WriteCheck( strProfileName_ );
            }

            // コンフィグファイルをここで読み込む
            File.SetAttributes( strProfileName_, FileAttributes.Normal );
            // Setting the attributes to Normal clears read-only and similar flags on the chosen
            // profile before loading, so later saves are not blocked by them. SetAttributes throws
            // if the file does not exist, and that exception is not caught in this method.
            optx = new OptionXML.OptionXml( strProfileName_ );

            xdoc = new XmlDocument();
            // LoadUserProfile may replace the file on disk with its backup or the default before
            // it succeeds. xdoc then holds whichever of those loaded.
            if( !( LoadUserProfile( ref optx, ref xdoc ) ) )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedFileLoad );
                return false;
            }

            // The same create-once rule as for the .repo data applies here. UpdateConfigFile later
            // upgrades this object and saves it to strProfileName_.
            if( odProfileData == null )
            {
                odProfileData = new OdProfileData( xdoc );
            }

            // グローバルで持っておくデータの更新
            CfgIdAuthorIdentifier cfgIAi;
            // Both lookups failing are only logged. If a getter leaves its output null, the ID
            // reset and language steps below are skipped entirely.
            if( GetCfgIdAuthorIdentifier( out cfgIAi ) != Return.retSuccess )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameInitIdentifierData, cstrErrorFailedGetCfgIdAuthorIdentifier );
            }
            CfgIdTranscriptionistIdentifier cfgITi;
            if( GetCfgIdTranscriptionistIdentifier( out cfgITi ) != Return.retSuccess )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameInitIdentifierData, cstrErrorFailedGetCfgIdTranscriptionistIdentifier );
            }

            // 末端ユーザ起動時、DMのIDを持ってないとき、あるいは、TMのIDを持ってないときは、Configファイルを持ってくる。
            if( ( cfgIAi != null ) && ( cfgITi != null ) )
            {
                // A missing author ID in DM, or a missing transcriptionist ID in TM outside
                // notification mode, resets that section from the default, but only in workgroup
                // mode. The language step below runs for every management type.
                if( ( ( cfgIAi.uiEnable == 0 ) && ( emSysMode_ == ModuleType.typeDM ) ) ||
                    ( ( cfgITi.uiEnable == 0 ) && ( emSysMode_ == ModuleType.typeTM ) && ( !_bNotification ) ) )
                {
                    // The result of InitConfigFile is ignored, so a failed section reset does not
                    // stop the apply.
                    if( _emSystemManagementType == SystemManagementType.WorkgroupSystem )
                    {
                        InitConfigFile( emSysMode_ );
                    }

                    // 通知モードでも起動時だけ、言語を決定する処理を行う
                    // 言語切替のため言語をconfigに設定する
                    String strLang = "ENU";
                    // Example: a registry Language value that is null or empty becomes ENU. When
                    // the key itself is missing, the config language is not changed at all,
                    // because the assignment sits inside the key check.
                    try
                    {
                        // インストールされた言語定義を参照する
                        RegistryKey regkeyDssPlayer = Registry.LocalMachine.OpenSubKey( cstrRegKeyDSSPlayerProInstall );
                        if( regkeyDssPlayer != null )
                        {
                            // This cast throws if the Language value is not a string, and the
                            // catch then makes the whole apply fail.
                            strLang = (String)regkeyDssPlayer.GetValue( "Language" );
                            regkeyDssPlayer.Close();

                            if( ( strLang == null ) || ( strLang == "" ) )
                            {
                                strLang = "ENU";
                            }

                            // コンフィグにある言語定義を上書きする
                            CfgUsGeneral cfgGeneral;
                            // The language is changed only when the general section can be read.
                            // The result of SetCfgUsGeneral is not checked.
                            if( GetCfgUsGeneral( out cfgGeneral ) == Return.retSuccess )
                            {
                                cfgGeneral.strLanguageSelectionLanguage = strLang;

                                SetCfgUsGeneral( cfgGeneral );
                            }
                        }

                    }
                    catch( System.Exception )
                    {
                        iDssLog_.Fatal( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, "Language" );
                        return false;
                    }
                }
            }

            // データキャッシュの更新
            if( !_bNotification )
            {
                // In notification mode the identifier cache is not refreshed, and the method goes
                // on to report success with the previous cache.
                if( !( InitIdentifierData() ) )
                {
                    iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorInitIdentifierData );
                    // ここで、リポジトリとローカルを切り替えて戻ってこない場合に前の状態が継続してしまう
                    _emInitializeState = Return.retError;
                    return false;
                }
            }

            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrInfoMethodEnd );
            // ここで、リポジトリとローカルを切り替えて戻ってこない場合に前の状態が継続してしまう
            _emInitializeState = Return.retSuccess;
            // Only a full run sets retSuccess. Early returns before this point leave
            // _emInitializeState unchanged, except the InitIdentifierData failure, which sets
            // retError. That value steers the repository fallback at the next workgroup apply.
            return true;
        }
        /// <summary>ファイルコピー</summary>
        /// <param name="strSrcFileName">コピー元のファイル名</param>
        /// <param name="strDestination">コピー先のファイル名</param>
        /// <param name="move">コピーの場合、falseにして、切り取りの場合true</param>
        /// <returns>成否</returns>
        private bool MyFileCopy( string strSrcFileName, string strDestination, bool move )
        {
            // A missing source returns false without throwing, and any copy or delete error also
            // gives false. The destination is always overwritten when the source exists.
            try
            {
                if( !( File.Exists( strSrcFileName ) ) )
                {
                    return false;
                }
                File.Copy( strSrcFileName, strDestination, true );
                if( move )
                {
                    // With move set, the source is deleted only after a successful overwrite copy,
                    // so a failed copy leaves the source in place.
                    File.Delete( strSrcFileName );
                }
            }
            catch( System.Exception )
            {
                return false;
            }

            return true;
        }

        /// <summary> コンフィグファイルオープンステータス更新 </summary>
        /// <param name="status"> オープン結果 </param>
        /// <param name="strFilePath"> 設定ファイルエラー退避場所 </param>
        private bool SetUserProfileStatus( OpenProfileStatusCode status, string strFilePath )
        {
            // The status and its error path are changed as a pair under ProfileStatusSync. An
            // equal code replaces the stored path with the newer one. Example: after
            // LOAD_BACKUPFILE is recorded, a later LASTTIME_SETTINGWASFAILED is kept only if its
            // enum value is not lower.
            lock( ProfileStatusSync )
            {
                // The status only rises in severity: a lower-ranked code arriving after a higher
                // one is dropped together with its path. This assumes the OpenProfileStatusCode
                // values are ordered by severity.
                if( _openUserProfileStatus <= status )
                {
                    _openUserProfileStatus = status;
                    _strProfileErrorPath = strFilePath;
                    return true;
                }
            }

            return false;
        }

        /// <summary>コンフィグファイルロード</summary>
        /// <param name="optxConfig">OptionXmlクラス</param>
        /// <param name="xdocConfig">XmlDocumentクラス</param>
        /// <returns> 読込結果 </returns>
        private bool LoadUserProfile( ref OptionXML.OptionXml optxConfig, ref XmlDocument xdocConfig )
        {
            // 前回読込に失敗したファイルを控えておく
            if( MyFileCopy( optxConfig.strErrorFilePath, optxConfig.strErrorFilePathMesDone, true ) )
            {
                // A file at strErrorFilePath marks a load that failed in an earlier run. Moving it
                // deletes the source, so the LASTTIME_SETTINGWASFAILED status is recorded once per
                // such file rather than on every start.
                SetUserProfileStatus( OpenProfileStatusCode.LASTTIME_SETTINGWASFAILED, optxConfig.strErrorFilePathMesDone );
            }

            // コンフィグファイル読込
            if( optxConfig.FileLoad( ref xdocConfig ) )
            {
                // A clean load returns at once without recording any status.
                return true;
            }

            // メインファイル読込失敗→ファイル退避
            string strFailedFile = optxConfig.strFilePath + optxConfig.strErrorExtension2;
            // The unreadable main file is kept as a copy before the backup or default overwrites
            // it. Its path is what gets reported to the user.
            MyFileCopy( optxConfig.strFilePath, strFailedFile, false );

            //読込失敗、バックアップファイル読込
            string strBackup = optxConfig.strFilePath + optxConfig.strBackupExtension;
            // The backup is copied over the main file and the main file is loaded again, so on
            // success the backup's content becomes the main file on disk. If the copy fails, &&
            // skips FileLoad and the default is tried next.
            if( MyFileCopy( strBackup, optxConfig.strFilePath, false ) && optxConfig.FileLoad( ref xdocConfig ) )
            {
                SetUserProfileStatus( OpenProfileStatusCode.LOAD_BACKUPFILE, strFailedFile );
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedFileLoadUseBackup );
                return true;
            }

            // バックアップファイル読込も失敗、デフォルト読込
            if( MyFileCopy( GetDefaultConfigFilePath(), optxConfig.strFilePath, false ) && optxConfig.FileLoad( ref xdocConfig ) )
            {
                // _emUseConfigFile is set to Default only in this branch. A restore from the
                // backup leaves it unchanged.
                _emUseConfigFile = UseConfigFile.Default;
                SetUserProfileStatus( OpenProfileStatusCode.LOAD_DEFAULTFILE, strFailedFile );
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedFileLoadUseDefault );
                return true;
            }

            // すべて失敗
            SetUserProfileStatus( OpenProfileStatusCode.LOAD_FAIL, null );
            iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyConfigFile, cstrErrorFailedFileLoadAllFailed );
            return false;
        }

        /// <summary>環境プロファイルファイルをプログラムに適用</summary>
        /// <returns>適用成功</returns>
        private bool ApplyPreferenceFile()
        {
            // A missing preference file is seeded from the default with a copy that does not
            // overwrite. It is then loaded with the same backup and default fallback as the
            // profile, through LoadUserPreference.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrInfoMethodStart );
            // なかったら、デフォルトをコピーする
            if( !( File.Exists( GetPreferenceFilePath() ) ) )
            {
                try
                {
                    File.Copy( GetDefaultPreferenceFilePath(), GetPreferenceFilePath() );
                }
                catch( System.Exception )
                {
                    iDssLog_.Fatal( cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrFatalFileCopy );
                    return false;
                }
            }

            // This is the path UpdatePreferenceFile saves to, so it must be set here before any
            // preference upgrade runs.
            _strUserFileName = GetPreferenceFilePath();

            File.SetAttributes( _strUserFileName, FileAttributes.Normal );
            OptionXML.OptionXml optx = new OptionXML.OptionXml( _strUserFileName );

            XmlDocument xdoc = new XmlDocument();
            if( !( LoadUserPreference( ref optx, ref xdoc ) ) )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrErrorFailedFileLoad );
                return false;
            }

            // 値の更新の可否はメーカー環境インターフェースが行うので、
            // ここでは、とにかく値を格納だけしておきます。
            if( odAppliData == null )
            {
                // Created only once. A later apply reloads the file but keeps the earlier
                // in-memory preference data.
                odAppliData = new OdAppliData( xdoc );
            }

            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrInfoMethodEnd );

            return true;
        }

        /// <summary> ユーザー環境プロファイルオープンステータス更新 </summary>
        /// <param name="status"> オープン結果 </param>
        /// <param name="strFilePath"> 設定ファイルエラー退避場所 </param>
        private bool SetUserPreferenceStatus( OpenProfileStatusCode status, string strFilePath )
        {
            lock( PreferenceStatusSync )
            {
                // Same rule as SetUserProfileStatus: the code only rises in severity, and an equal
                // code replaces the stored path.
                if( _openUserPreferenceStatus <= status )
                {
                    _openUserPreferenceStatus = status;
                    _strPreferenceErrorPath = strFilePath;
                    return true;
                }
            }

            return false;
        }

        /// <summary>環境プロファイルファイルロード</summary>
        /// <param name="optxPrefer">OptionXMLクラス</param>
        /// <param name="xdocPrefer">XmlDocumentクラス</param>
        /// <returns> 読込結果 </returns>
        private bool LoadUserPreference( ref OptionXML.OptionXml optxPrefer, ref XmlDocument xdocPrefer )
        {
            // 前回読込に失敗したファイルを控えておく
            if( MyFileCopy( optxPrefer.strErrorFilePath, optxPrefer.strErrorFilePathMesDone, true ) )
            {
                // Mirrors LoadUserProfile step for step. The difference is the default branch,
                // which does not change _emUseConfigFile.
                SetUserPreferenceStatus( OpenProfileStatusCode.LASTTIME_SETTINGWASFAILED, optxPrefer.strErrorFilePathMesDone );
            }

            // 環境プロファイルファイル読込
            if( optxPrefer.FileLoad( ref xdocPrefer ) )
            {
                return true;
            }

            // メインファイル読込失敗→ファイル退避
            string strFailedFile = optxPrefer.strFilePath + optxPrefer.strErrorExtension2;
            // The unreadable preference file is copied aside before the backup or default
            // overwrites it. Its copy is the path reported in the status.
            MyFileCopy( optxPrefer.strFilePath, strFailedFile, false );

            // 読込失敗、バックアップファイル読込
            string strBackup = optxPrefer.strFilePath + optxPrefer.strBackupExtension;
            if( MyFileCopy( strBackup, optxPrefer.strFilePath, false ) && optxPrefer.FileLoad( ref xdocPrefer ) )
            {
                SetUserPreferenceStatus( OpenProfileStatusCode.LOAD_BACKUPFILE, strFailedFile );
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrErrorFailedFileLoadUseBackup );
                return true;
            }

            // バックアップファイル読込も失敗、デフォルト読込
            if( MyFileCopy( GetDefaultPreferenceFilePath(), optxPrefer.strFilePath, false ) && optxPrefer.FileLoad( ref xdocPrefer ) )
            {
                SetUserPreferenceStatus( OpenProfileStatusCode.LOAD_DEFAULTFILE, strFailedFile );
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrErrorFailedFileLoadUseDefault );
                return true;
            }

            // すべて失敗
            SetUserPreferenceStatus( OpenProfileStatusCode.LOAD_FAIL, null );
            iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyPreferenceFile, cstrErrorFailedFileLoadAllFailed );
            return false;
        }

        /// <summary>デフォルトのコンフィグファイルをプログラムに適用</summary>
        /// <returns>適用成功</returns>
        private bool ApplyDefaultConfigFile()
        {
            // Loads the installed default profile into odDefaultData, which UpdateProfile,
            // InitConfigFile and the reset in ApplyConfigFile read. GetDefaultConfigFilePath
            // returns empty for an unmapped module or a missing registry entry, and File.Exists on
            // an empty path is false, so that case ends here.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameApplyDefaultConfigFile, cstrInfoMethodStart );

            if( !( File.Exists( GetDefaultConfigFilePath() ) ) )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyDefaultConfigFile, cstrErrorFileNotExists );
                return false;
            }

            OptionXML.OptionXml optx = new OptionXML.OptionXml( GetDefaultConfigFilePath() );

            XmlDocument xdoc = new XmlDocument();
            if( !( optx.FileLoad( ref xdoc ) ) )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyDefaultConfigFile, cstrErrorFailedFileLoad );
                return false;
            }

            if( odDefaultData == null )
            {
                // Created only once, so repeated applies keep the first default data that was
                // loaded.
                odDefaultData = new OdDefaultData( xdoc );
            }

            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameApplyDefaultConfigFile, cstrInfoMethodEnd );
            return true;
        }

        /// <summary>デフォルトの環境プロファイルファイルをプログラムに適用</summary>
        /// <returns>適用成功</returns>
        private bool ApplyDefaultPreferenceFile()
        {
            // Loads the installed default preference file into odDefaultAppliData, which
            // UpdatePreferenceFile needs before it runs any preference upgrade step.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameApplyDefaultPreferenceFile, cstrInfoMethodStart );

            if( !( File.Exists( GetDefaultPreferenceFilePath() ) ) )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyDefaultPreferenceFile, cstrErrorFileNotExists );
                return false;
            }

            OptionXML.OptionXml optx = new OptionXML.OptionXml( GetDefaultPreferenceFilePath() );

            XmlDocument xdoc = new XmlDocument();
            if( !( optx.FileLoad( ref xdoc ) ) )
            {
                iDssLog_.Error( cstrClassNameOptionManager, cstrMethodNameApplyDefaultPreferenceFile, cstrErrorFailedFileLoad );
                return false;
            }

            // Created only once, like the other cached data objects in this file.
            if( odDefaultAppliData == null )
            {
                odDefaultAppliData = new OdDefaultAppliData( xdoc );
            }

            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameApplyDefaultPreferenceFile, cstrInfoMethodEnd );
            return true;
        }
        /// <summary>システム管理型定義ファイルの定義から、システム管理型の取得及び必要ファイルのパスの設定</summary>
        /// <param name="emSysMgt">システム管理型</param>
        /// <returns>成否</returns>
        private bool GetSystemManagementType( out SystemManagementType emSysMgt )
        {
            // Reads the install mode and the config management mode from the install key under
            // HKEY_LOCAL_MACHINE and maps the pair to a management type. It returns false when the
            // key is missing or a value is not an unsigned number. True means the read worked, not
            // that a type was found.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetSystemManagementType, cstrInfoMethodStart );
            emSysMgt = SystemManagementType.None;
            try
            {
                RegistryKey regkeyDssPlayer = Registry.LocalMachine.OpenSubKey( cstrRegKeyDSSPlayerProInstall );
                if( regkeyDssPlayer == null )
                {
                    return false;
                }

                // uint.TryParse rejects negative and non-numeric text, so such a value returns
                // false rather than being mapped.
                uint ui = 0;
                // GetValue returns null when the value is missing, so ToString throws and the
                // catch returns false. This is the same result as a non-numeric value.
                if( !( uint.TryParse( regkeyDssPlayer.GetValue( "InstallMode" ).ToString(), out ui ) ) )
                {
                    regkeyDssPlayer.Close();
                    return false;
                }

                uint uiMode = 0;
                if( !( uint.TryParse( regkeyDssPlayer.GetValue( cstrRegValConfigManagementMode ).ToString(), out uiMode ) ) )
                {
                    regkeyDssPlayer.Close();
                    return false;
                }
                // Example trace: InstallMode 1 with config mode 10 gives WorkgroupSystem.
                // InstallMode 1 with config mode 0 gives StandaloneSystemIndividual. InstallMode 3
                // with config mode 5 returns true with None.
                regkeyDssPlayer.Close();

                // Install mode 2 means central regardless of the config mode. Mode 1 needs config
                // mode 10 for a workgroup. Any other combination with a config mode other than 0
                // or 1 returns true while emSysMgt stays None, which ApplyConfigFile rejects.
                if( ui == 2 )
                {
                    // CentralSystem
                    emSysMgt = SystemManagementType.CentralSystem;
                }
                else if( ( ui == 1 ) && ( uiMode == 10 ) )
                {
                    // WorkgroupSystem
                    emSysMgt = SystemManagementType.WorkgroupSystem;
                }
                else if( uiMode == 0 )
                {
                    // StandaloneSystem
                    emSysMgt = SystemManagementType.StandaloneSystemIndividual;
                }
                else if( uiMode == 1 )
                {
                    // StandaloneSystem
                    emSysMgt = SystemManagementType.StandaloneSystemAllUser;
                }

                iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetSystemManagementType, cstrInfoMethodEnd );
                return true;
            }
            catch( System.Exception )
            {
                // レジストリアクセスでエラーが発生した
                iDssLog_.Fatal( cstrClassNameOptionManager, cstrMethodNameGetSystemManagementType, cstrFatalRegistry );
                return false;
            }
        }

        /// <summary>デフォルトコンフィグ設定ファイルのパス取得</summary>
        /// <returns> デフォルトコンフィグ設定ファイルのパス </returns>
        private string GetDefaultConfigFilePath()
        {
            // Picks the install key from emSysMode_ and joins its path value to
            // cstrDefaultConfigFile with a backslash. Example: a path value P gives P\ followed by
            // that file name. The registry is read again on every call.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetDefaultConfigFilePath, cstrInfoMethodStart );
            try
            {
                // レジストリキーを書く
                RegistryKey regkeyDssPlayer = null;
                // A module type not listed here leaves the key null, so an empty path is returned.
                if( emSysMode_ == ModuleType.typeDM )
                {
                    regkeyDssPlayer = Registry.LocalMachine.OpenSubKey( cstrRegKeyDSSPlayerDictationModuleInstall );
                }
                else if( emSysMode_ == ModuleType.typeTM )
                {
                    regkeyDssPlayer = Registry.LocalMachine.OpenSubKey( cstrRegKeyDSSPlayerTranscriptionModuleInstall );
                }
                else if( emSysMode_ == ModuleType.typeMT )
                {
                    regkeyDssPlayer = Registry.LocalMachine.OpenSubKey( cstrRegKeySCPInstall );
                }

                if( regkeyDssPlayer == null )
                {
                    return string.Empty;
                }

                // A path value stored as a non-string type makes this cast throw. The catch then
                // returns an empty path, the same as a missing key.
                string strPath = (string)regkeyDssPlayer.GetValue( cstrRegValPath );
                regkeyDssPlayer.Close();
                if( string.IsNullOrEmpty( strPath ) )
                {
                    return string.Empty;
                }

                StringBuilder strDefault = new StringBuilder();
                strDefault.Append( strPath );
                strDefault.Append( "\\" );
                strDefault.Append( cstrDefaultConfigFile );

                iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetDefaultConfigFilePath, cstrInfoMethodEnd );
                return strDefault.ToString();
            }
            catch( System.Exception )
            {
                iDssLog_.Fatal( cstrClassNameOptionManager, cstrMethodNameGetDefaultConfigFilePath, cstrFatalRegistry );
                return string.Empty;
            }
        }

        /// <summary>ユーザーローカルのコンフィグ設定ファイルのパス取得</summary>
        /// <returns> ユーザーローカルのコンフィグ設定ファイルのパス </returns>
        private string GetUserLocalConfigFilePath()
        {
            // The path is the profile base folder, then the Windows user name, then cstrExtension,
            // with no separator added before the user name. Any exception, including from folder
            // creation, gives an empty string.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetUserLocalConfigFilePath, cstrInfoMethodStart );
            try
            {
                // プロファイル作成場所
                // 新規やコンバートの場合は、このディレクトリにプロファイルを作成する
                StringBuilder strLocalProfile = new StringBuilder();
                strLocalProfile.Append( GetMinozaProfileBasePath( cstrProfileLocationFolderName ) );
                if( !( Directory.Exists( strLocalProfile.ToString() ) ) )
                {
                    // The folder is created before the file name is appended, so only the
                    // directory is made here and the profile file itself is not.
                    Directory.CreateDirectory( strLocalProfile.ToString() );
                }
                // Each call may create the base folder, so calling this method has a side effect
                // on disk even when only the path is wanted.
                strLocalProfile.Append( Environment.UserName );
                strLocalProfile.Append( cstrExtension );

                iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetUserLocalConfigFilePath, cstrInfoMethodEnd );
                return strLocalProfile.ToString();
            }
            catch( System.Exception )
            {
                iDssLog_.Fatal( cstrClassNameOptionManager, cstrMethodNameGetUserLocalConfigFilePath, cstrFatalCfgAccess );
                return string.Empty;
            }
        }

        /// <summary>全ユーザー共通コンフィグ設定ファイルのパス取得</summary>
        /// <returns> ユーザー共通のコンフィグ設定ファイルのパス </returns>
        private string GetAllUserLocalConfigFilePath()
        {
            // The path is the common application data folder, then cstrApplicationPath, then the
            // machine name and cstrExtension. The folder is created when missing. Any failure
            // returns an empty string.
            iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetAllUserLocalConfigFilePath, cstrInfoMethodStart );
            try
            {
                // プロファイル作成場所
                // 新規やコンバートの場合は、このディレクトリにプロファイルを作成する
                StringBuilder strLocalProfile = new StringBuilder();
                strLocalProfile.Append( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ) );
                strLocalProfile.Append( cstrApplicationPath );
                if( !( Directory.Exists( strLocalProfile.ToString() ) ) )
                {
                    Directory.CreateDirectory( strLocalProfile.ToString() );
                }
                // The all-user profile is named after the machine instead of the user, so every
                // account on the PC shares it.
                strLocalProfile.Append( Environment.MachineName );
                strLocalProfile.Append( cstrExtension );

                iDssLog_.Debug( cstrClassNameOptionManager, cstrMethodNameGetAllUserLocalConfigFilePath, cstrInfoMethodEnd );
                return strLocalProfile.ToString();
            }
            catch( System.Exception )
            {
                iDssLog_.Fatal( cstrClassNameOptionManager, cstrMethodNameGetAllUserLocalConfigFilePath, cstrFatalCfgAccess );
                return string.Empty;
            }
        }
        #endregion

    }
}
