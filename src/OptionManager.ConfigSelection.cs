/*
 * Chooses which configuration profile file the option manager works from and works out the
 * registry and file-system locations involved. The install paths for the custom and default
 * preference files come from an HKLM key picked by emSysMode_. The repository path has its own
 * key: GetUri turns a mapped drive into a UNC path, CheckExistence tests whether it can be
 * reached, and ShowLogin may be called to connect. GetRepositoryConfigFilePath then follows any
 * redirect file, finds the per-user or per-group profile, probes write access and validates the
 * profile, after which SelectRepositoryConfigFile copies it and merges it into the local profile.
 * Each Select method that succeeds records its source in _emUseConfigFile and the file to open in
 * strProfileName_, and steps pass outcomes through shared fields such as _emInitializeState,
 * folderExist, firstLogin and repositoryWriteEnabled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Text;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Security.Principal;


namespace OptionManagement
{
    /// <summary>
    /// オプションマネージャのインスタンスを提供
    /// this class provide instance of OptionManager.
    /// </summary>
    public partial class OptionManager : IOptionManager
    {
        #region PrivateMethods
        /// <summary>
        /// 現在はレジストリを用いてます、将来use configファイルなどに変えるかも知れません。
        /// </summary>
        private string GetCustomConfigFilePath()
        {
            /* モジュール稼働時特化
             * デスクトップ版	    v076のレコーダサーバインストールパス 	+Custom.fda
             * デスクトップ版スタンドアロン版 v076のレコーダインストールパス 		+Custom.fda
             * デスクトップ版StandardOption v076のレコーダインストールパス 		+Custom.fda
             */
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetCustomConfigFilePath, cstrInfoMethodStart);
            // Builds the custom profile path from the install folder read from HKLM, a backslash
            // and cstrCustomConfigFile. An empty string means no path is known, and
            // SelectCustomConfigFile then sees File.Exists fail and skips the custom profile.
            try
            {
                RegistryKey delegateKey;

                // Dictation mode (typeDM) reads the dictation module's install key; every other
                // mode, transcription and notification included, reads the transcription module
                // key.
                if (emSysMode_ == ModuleType.typeDM)
                {
                    delegateKey = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerDictationModuleInstall);
                }
                else
                {
                    delegateKey = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerTranscriptionModuleInstall);
                }

                // A key that could not be opened, or a value that is not a string, makes this line
                // throw; the catch below logs it and returns an empty string instead of passing
                // the exception on.
                string strValue = (string)delegateKey.GetValue(cstrRegValPath);
                if (string.IsNullOrEmpty(strValue))
                {
                    return string.Empty;
                }

                // Example: an install value of "C:\App" gives "C:\App\" followed by
                // cstrCustomConfigFile. A value that already ends with a backslash is not trimmed,
                // so the separator would appear twice.
                StringBuilder sb = new StringBuilder();
                sb.Append(strValue);
                sb.Append(@"\");
                sb.Append(cstrCustomConfigFile);

                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetCustomConfigFilePath, cstrInfoMethodEnd);
                return sb.ToString();
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameGetCustomConfigFilePath, cstrFatalRegistry);
                return string.Empty;
            }
        }

        /// <summary>
        /// ApplicationData\Olympus以下のプロファイルフォルダにあるPreferenceファイルのパスを返す。
        /// </summary>
        private string GetPreferenceFilePath()
        {
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetPreferenceFilePath, cstrInfoMethodStart);

            // The preference file lives under the roaming profile base folder for
            // cstrProfileLocationFolderName, and that folder is created on demand so callers can
            // write the file straight away.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(GetMinozaProfileBasePath(cstrProfileLocationFolderName));
                if (!Directory.Exists(sb.ToString()))
                {
                    Directory.CreateDirectory(sb.ToString());
                }
                // Appending the file name directly works because GetMinozaProfileBasePath returns
                // a path that ends with a backslash.
                sb.Append(cstrPreferenceFile);

                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetPreferenceFilePath, cstrInfoMethodEnd);
                return sb.ToString();
            }
            catch (Exception)
            {
                // A failure such as missing rights to create the folder is logged and turned into
                // an empty string rather than an exception.
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameGetPreferenceFilePath, cstrFatalPreferenceAccess);
                return string.Empty;
            }
        }

        /// <summary>
        /// インストールパス配下のデフォルトPreferenceファイルのパスを返す。
        /// </summary>
        private string GetDefaultPreferenceFilePath()
        {
            // Same registry lookup as GetCustomConfigFilePath, except that the file name appended
            // is cstrDefaultPreferenceFile.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetDefaultPreferenceFilePath, cstrInfoMethodStart);

            // モジュールの種類で読むレジストリを分ける
            // デスクトップ版	       v076のレコーダサーバインストールパス 	+PreferenceInit.fda
            // デスクトップ版スタンドアロン版 v076のレコーダインストールパス 	+PreferenceInit.fda
            // デスクトップ版StandardOption v076のレコーダインストールパス 	+PreferenceInit.fda

            try
            {
                RegistryKey delegateKey;

                if (emSysMode_ == ModuleType.typeDM)
                {
                    delegateKey = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerDictationModuleInstall);
                }
                else
                {
                    delegateKey = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerTranscriptionModuleInstall);
                }

                string strValue = (string)delegateKey.GetValue(cstrRegValPath);
                if (string.IsNullOrEmpty(strValue))
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();
                sb.Append(strValue);
                sb.Append(@"\");
                sb.Append(cstrDefaultPreferenceFile);

                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetDefaultPreferenceFilePath, cstrInfoMethodEnd);
                return sb.ToString();
            }
            catch (Exception)
            {
                // Any failure here, including a registry key that could not be opened, yields an
                // empty string.
                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetDefaultPreferenceFilePath, cstrFatalPreferenceAccess);
                return string.Empty;
            }
        }

        private void ShowLogin(string remotePath)
        {
            // Asks the Windows networking API to connect to remotePath with no local device name
            // and empty user name and password strings, using the flags in connFlags. An empty
            // path does nothing.
            if (remotePath.Length == 0)
            {
                return;
            }
            // sb and capacity form the output buffer the API call requires, sized for 64
            // characters.
            int capacity = 64;
            uint resultFlags = 0;
            uint connFlags = 8;
            StringBuilder sb = new StringBuilder(capacity);
            NETRESOURCE netResource = new NETRESOURCE();
            netResource.dwType = 1;
            netResource.lpLocalName = null;
            netResource.lpRemoteName = remotePath;
            // A trailing backslash is stripped before the call, so "\\srv\share\" is passed as
            // "\\srv\share".
            if (remotePath[remotePath.Length - 1] == '\\')
            {
                netResource.lpRemoteName = remotePath.Substring(0, remotePath.Length - 1);
            }
            netResource.lpProvider = null;
            // CheckExistence checks Directory.Exists again after this call to learn whether the
            // connection made the folder reachable.
            WNetUseConnection(IntPtr.Zero, ref netResource, string.Empty, string.Empty, connFlags, sb, ref capacity, out resultFlags);
        }

        private string GetUri(string remotePath)
        {
            // Rewrites a path on a mapped network drive into its UNC form and returns any other
            // path as given; empty input gives an empty string.
            if (remotePath.Length == 0)
            {
                return string.Empty;
            }
            // sb starts out holding remotePath, so a local path, a UNC path or any exit through
            // the catch returns the input unchanged.
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(remotePath);

            try
            {
                // A relative or otherwise unparsable path makes the Uri constructor throw; the
                // catch logs the message and the original path is returned.
                Uri uri = new Uri(remotePath);

                if (string.IsNullOrEmpty(uri.Host))
                {
                    // Uri.Host is empty for a drive path. The drive letter is checked to see
                    // whether it is a mapped network drive (or one not connected) rather than a
                    // local root.
                    DriveInfo di = new DriveInfo(uri.LocalPath.Substring(0, 1));
                    // NoRootDirectory is accepted as well as Network, so a drive letter that is
                    // mapped but currently disconnected is still resolved.
                    if (di.DriveType == DriveType.Network || di.DriveType == DriveType.NoRootDirectory)
                    {
                        // 割当ドライブの場合
                        uint bufferSize = (uint)sb.Capacity;
                        // WNetGetConnection replaces the contents of sb with the remote name of
                        // the drive given as letter and colon, for example "\\srv\share" for "Z:".
                        WNetGetConnection(uri.LocalPath.Substring(0, 2), sb, ref bufferSize);
                        // Example: "Z:\data\prof" on a drive mapped to "\\srv\share" becomes
                        // "\\srv\share" plus "\data\prof", giving "\\srv\share\data\prof". If the
                        // buffer does not start with two backslashes, the lookup is treated as
                        // failed and the original path is put back.
                        if (sb.ToString().Substring(0, 2) == "\\\\")
                        {
                            sb.Append(uri.LocalPath.Substring(2, uri.LocalPath.Length - 2));
                        }
                        else
                        {
                            iDssLog_.Fatal(cstrClassNameOptionManager, "ShowLogin", "WNetGetConnectionが失敗した。");
                            sb.Remove(0, sb.Length);
                            sb.Append(remotePath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, "ShowLogin", e.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// フォルダパスがUNCパスか。
        /// </summary>
        /// <param name="strDirPath">チェックするフォルダパス</param>
        /// <returns>true=UNCパス</returns>
        private bool CheckPathIsUnc(string strDirPath)
        {
            // A null or empty path is never UNC.
            if (string.IsNullOrEmpty(strDirPath))
            {
                return false;
            }

            try
            {
                // Example: "\\srv\share" gives IsUnc true and "C:\data" gives false; a relative
                // path such as "data" fails to parse and also ends as false through the catches.
                Uri uri = new Uri(strDirPath);
                return uri.IsUnc;
            }
            catch (System.ArgumentException)
            {
                return false;
            }
            catch (System.UriFormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// UNCパスを返す。
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="uncPath">返却するUNCパス</param>
        /// <returns>true=有効なUNCパス</returns>
        private bool GetUNCPath(string path, ref string uncPath)
        {
            // A path that is already UNC is returned as given, without a trailing backslash being
            // added.
            if (CheckPathIsUnc(path))
            {
                uncPath = path;
                return true;
            }

            StringBuilder sb = new StringBuilder(1024);
            // 割当ドライブの場合
            uint bufferSize = (uint)sb.Capacity;
            // Only the first two characters, drive letter and colon, are looked up, so path needs
            // at least two characters, and the folders after the drive are not carried into the
            // result.
            WNetGetConnection(path.Substring(0, 2), sb, ref bufferSize);

            // Example: "Z:\data" on a drive mapped to "\\srv\share" gives "\\srv\share\", the
            // share root with exactly one trailing backslash, and true. A local or unmapped drive
            // leaves no UNC path in the buffer, so the input comes back with false.
            if (CheckPathIsUnc(sb.ToString()))
            {
                uncPath = sb.ToString().TrimEnd('\\');
                uncPath += '\\';
                return true;
            }

            uncPath = path;
            return false;
        }

        /// <summary>
        /// ネットワーク接続が存在するかチェックする。
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>true=ネットワーク接続が存在する</returns>
        private bool CheckExistence(string path)
        {
            // Dictation and transcription modes check the path without any connection attempt;
            // every other mode falls through to the login attempt further down.
            if (emSysMode_ == ModuleType.typeDM || emSysMode_ == ModuleType.typeTM)
            {
                //最上位フォルダのアクセス権が全員読み取り専用の場合に、ディレクトリ作成に失敗しログインダイアログが出続ける問題
                if (IsNetwork(path))
                {
                    string uncPath = string.Empty;
                    if (GetUNCPath(path, ref uncPath))
                    {
                        // Example with uncPath "\\srv\share\dir": Substring(2) is "srv\share\dir",
                        // so nextIndex is 3; the text after that separator is "share\dir", so
                        // nextIndex2 is 5; the cut length 2+3+5+1 = 11 gives "\\srv\share", the
                        // server and share root.
                        int nextIndex = uncPath.Substring(2).IndexOf('\\');
                        // "\\srv" with no further separator names only a server, which cannot be
                        // checked as a folder.
                        if (nextIndex < 0)
                        {
                            //サーバ名のみ指定されている場合
                            iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, cstrErrorNotAccess);
                            return false;
                        }
                        int nextIndex2 = uncPath.Substring(2 + nextIndex + 1).IndexOf('\\');
                        // With no separator after the share, as in "\\srv\share" or "\\srv\share"
                        // from the mapped-drive form, the whole remainder is the share name; an
                        // empty remainder, as in "\\srv\", is rejected.
                        if (nextIndex2 < 0)
                        {
                            string strPath = uncPath.Substring(2 + nextIndex + 1);
                            if (strPath.Length > 0)
                            {
                                nextIndex2 = strPath.Length;
                            }
                            else
                            {
                                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, "Not Access2");
                                return false;
                            }
                        }
                        string Server_PhysicalPath = uncPath.Substring(0, 2 + nextIndex + nextIndex2 + 1);
                        // The share root itself must be reachable; otherwise the path is reported
                        // as not accessible with false.
                        if (!Directory.Exists(Server_PhysicalPath))
                        {
                            //サーバのフォルダにアクセス権がない場合
                            iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, "Not Access3");
                            return false;
                        }
                        else if (!Directory.Exists(uncPath))
                        {
                            //無い場合作成する
                            //ディレクトリの作成権限が無い場合、IOExceptionがでるが上記までの条件はクリアの為ディレクトリを見つけれなかったとして通常処理にもどす
                            folderExist = false;
                            iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, cstrErrorDirectoryNotExists);
                        }
                        // Reached both when the full folder exists and when only the share root
                        // does; folderExist is cleared only in the second case, and true is
                        // returned either way so the caller carries on.
                        return true;
                    }
                    else
                    {
                        // No UNC form could be found for a path that IsNetwork reported as a
                        // network path.
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, "Not Access4");
                        return false;
                    }
                }
                else if (!Directory.Exists(path))
                {
                    //ローカル内のアクセスのない場所の場合は作成できないのでエラー
                    folderExist = false;
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameCheckExistence, "directory not exists2");
                    // A missing local folder is a failure in these modes; clearing folderExist
                    // makes GetRepositoryConfigFilePath report retNoFile rather than retErrAccess.
                    return false;
                }
                else
                {
                    return true;
                }
            }
            // ディレクトリが存在するか？
            if (!Directory.Exists(path))
            {
                // 存在しない場合、接続できるかのチェックを行う
                // 通知起動、及び同じログインユーザが第2回目以降の読込の場合は接続チェックしない。
                bool ret = false;
                // Other modes try to connect at most once per instance, because firstLogin is set
                // after the first attempt, and never during notification start-up. When neither
                // allows it, a missing folder fails at once.
                if (_bNotification == false && firstLogin == false)
                {
                    ShowLogin(path);
                    // After ShowLogin the folder is checked again; if the share became reachable
                    // but the folder is missing it is created, and a creation failure is swallowed
                    // so ret stays false.
                    if (Directory.Exists(path))
                    {
                        ret = true;
                    }
                    else
                    {
                        //ログインできたのにフォルダが無い場合作成する
                        try
                        {
                            Directory.CreateDirectory(path);
                            ret = true;
                        }
                        catch
                        {

                        }

                    }
                    firstLogin = true;
                }
                // ディレクトリが存在しないか､接続できない場合はエラーを返却
                if (!ret)
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorNotAccess);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// レポジトリのパスをレジストリから読み、configファイルの有無をチェックする.
        /// </summary>
        private bool GetRepositoryConfigFilePath(string strTargetName, out string strRepositoryConfigPath)
        {
            // Finds and validates this user's or group's profile in the shared repository. On
            // true, strRepositoryConfigPath names a profile that loaded and is enabled. On false
            // it is empty or still holds the profile path when the profile is missing, was deleted
            // as unreadable, or is disabled, and _emInitializeState records which of these
            // happened.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrInfoMethodStart);

            strRepositoryConfigPath = string.Empty;

            try
            {
                RegistryKey delegateKey;

                try
                {
                    // The key is first opened writable so that a redirect can update the stored
                    // path; if that throws it is reopened read-only, and a later SetValue then
                    // fails instead.
                    delegateKey = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerProInstallRepository, true);
                }
                catch
                {
                    // 書き込み権限が無い場合はfalseしか返ってこないので
                    // 上の取得で失敗した場合は、falseで開きます
                    delegateKey = Registry.LocalMachine.OpenSubKey(cstrRegKeyDSSPlayerProInstallRepository);
                }

                // A key that could not be opened makes this line throw, and the outer catch logs
                // it and returns false.
                string strValue = (string)delegateKey.GetValue(cstrRegValPath);

                if (string.IsNullOrEmpty(strValue))
                {
                    return false;
                }

                //内部で使用しているパス形態がファイルパスのため、UNCパスに補正する。
                //指定したパスが存在しない場合、falseを返しています。
                strValue = GetUri(strValue);
                // The path is put into UNC form before the existence check, so the check and every
                // later path use the server name rather than a drive letter.
                if (CheckExistence(strValue) == false)
                {
                    // folderExist picks the state: still set means the location was there but not
                    // usable (retErrAccess); cleared by CheckExistence means the folder itself was
                    // missing (retNoFile).
                    if (folderExist == true)
                    {
                        _emInitializeState = Return.retErrAccess;
                    }
                    else
                    {
                        _emInitializeState = Return.retNoFile;
                    }
                    return false;
                }

                StringBuilder sb = new StringBuilder(strValue);
                sb.Append(@"\");
                // The redirect file is looked for in the repository root.
                sb.Append(cstrRedirectFile);

                // 旧のリダイレクトファイルが存在している場合には新のレポジトリパスに置き換える
                if (File.Exists(sb.ToString()))
                {
                    // XML ファイルを読込む
                    XmlDocument xml = new XmlDocument();
                    // With XmlResolver null, loading the redirect file does not fetch external
                    // entities or DTDs.
                    xml.XmlResolver = null;
                    xml.Load(sb.ToString());

                    // リダイレクトファイル内の新レポジトリのパス
                    string strNewRepository = xml.SelectSingleNode(cstrNewRepositoryXPath).InnerText;

                    // 空の場合、レジストリを変更しない
                    if (string.IsNullOrEmpty(strNewRepository))
                    {
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorInvalidstrNewRepositoryPath);
                        return false;
                    }

                    // レジストリの書き換え
                    try
                    {
                        // The new path replaces the registry value and the method calls itself, so
                        // the whole lookup, including this redirect check, runs again against the
                        // new repository; each level of redirection adds one recursive call.
                        delegateKey.SetValue(cstrRegValPath, strNewRepository);
                        delegateKey.Close();

                        iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrInfoMethodEnd);
                        return GetRepositoryConfigFilePath(strTargetName, out strRepositoryConfigPath);
                    }
                    catch
                    {
                        // A read-only key makes SetValue throw; repositoryPathChangeSuccess is
                        // cleared and the method returns false instead of carrying on with the old
                        // path.
                        repositoryPathChangeSuccess = false;
                        return false;
                    }
                }

                // 問題なくレポジトリに接続できた場合、ユーザフォルダ内のファイルの処理を行う
                // 該当ユーザーのフォルダが無い場合は、作成して、configファイルがないので、新規作成で接続する
                // ユーザー単位でプロファイルを作るように変更
                sb = new StringBuilder(strValue);

                // Group management uses the group profile folder and every other category the user
                // profile folder, both appended to the repository root.
                if (_emUserManagementCategory == UserManagementCategory.Group)
                {
                    sb.Append(cstrGroupProfilePath);
                }
                else
                {
                    sb.Append(cstrUserProfilePath);
                }
                string strUserProf = sb.ToString();

                bool userDirFlg = true;
                if (Directory.Exists(strUserProf) == false)
                {
                    try
                    {
                        // If the profile folder cannot be created, userDirFlg records it and
                        // repositoryWriteEnabled is cleared, but the lookup continues so the
                        // intended path can still be reported.
                        Directory.CreateDirectory(strUserProf);
                    }
                    catch
                    {
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorFileIO);
                        repositoryWriteEnabled = false;
                        userDirFlg = false;
                    }
                }

                // Example: repository root "\\srv\repo", folder part P and target name "T" give
                // "\\srv\repo" + P + "T" + cstrExtension.
                sb.Append(strTargetName);
                sb.Append(cstrExtension);

                // A folder that could not be created and a profile file that does not exist both
                // end in retNoFile with the intended path returned, so the caller can start from a
                // new profile.
                if (!userDirFlg || File.Exists(sb.ToString()) == false)
                {

                    if (userDirFlg)
                    {
                        try
                        {
                            // Write access to the profile folder is probed by creating and
                            // deleting an empty file; a failure clears repositoryWriteEnabled but
                            // does not change the result.
                            var strAccessRightFilePath = $"{strUserProf}\\AccessRight.dat";
                            var accessRightWriter = File.CreateText(strAccessRightFilePath);
                            accessRightWriter.Close();
                            File.Delete(strAccessRightFilePath);
                        }
                        catch
                        {
                            iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorFileIO);
                            repositoryWriteEnabled = false;
                        }
                    }

                    _emInitializeState = Return.retNoFile;
                    strRepositoryConfigPath = sb.ToString();
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorFileNotExsistsConfigurationFile);
                    return false;
                }

                FileAttributes attr;
                try
                {
                    // The read-only attribute is removed from an existing profile; if that fails
                    // the profile is still used, but repositoryWriteEnabled is cleared.
                    attr = File.GetAttributes(sb.ToString());
                    attr = attr & ~FileAttributes.ReadOnly;
                    File.SetAttributes(sb.ToString(), attr);
                    repositoryWriteEnabled = true;
                }
                catch
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrErrorFileIO);
                    repositoryWriteEnabled = false;
                }
                //ファイルの書き込み権限が有るかどうか
                writeOpenFileSuccess = WriteCheck(sb.ToString());
                if (!writeOpenFileSuccess)
                {
                    repositoryWriteEnabled = false;
                }
                //このユーザーのプロファイルに破損がないか確認する
                XmlDocument repositoryProfile = new XmlDocument();
                OptionXML.OptionXml repositoryXml = new OptionXML.OptionXml(sb.ToString());
                // A profile that OptionXml cannot load is deleted from the repository and reported
                // as retNoFile with its path, just like a missing profile.
                if (!repositoryXml.FileLoad(ref repositoryProfile))
                {
                    //読み込みに失敗した場合このユーザーのプロファイル自体が破損していると判断
                    //破損したプロファイルを削除する
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, "Repository上のProfileが壊れていると判断し削除する");
                    File.Delete(sb.ToString());
                    _emInitializeState = Return.retNoFile;
                    strRepositoryConfigPath = sb.ToString();
                    return false;
                }
                XmlNode authorNode;
                //モジュールが二重起動してしまった際に、初回作成時にユーザーIDがenable=0になっているとアプリケーションが起動しないことがある為、本チェックを渡すように追記
                if (emSysMode_ == ModuleType.typeDM)
                {
                    // Dictation mode reads the Author identifier node and transcription mode the
                    // Transcriptionist node; any other mode returns false with no state change.
                    authorNode = repositoryProfile.SelectSingleNode("/Profile/IdInformation/Property/Author");
                }
                else if (emSysMode_ == ModuleType.typeTM)
                {
                    authorNode = repositoryProfile.SelectSingleNode("/Profile/IdInformation/Property/Transcriptionist");
                }
                else
                {
                    return false;
                }

                // A missing node throws on this access and the outer catch returns false; a node
                // without an enable attribute also gives false.
                var attribute = authorNode.Attributes["enable"];
                if (attribute == null)
                    return false;
                // enable="0" marks the ID as disabled, giving retErrParam with the path still
                // returned. Any other value, including "1" or text that is not a number, passes.
                if (string.Compare(attribute.Value, "0") == 0)
                {
                    //起動する権限を持っていない。
                    _emInitializeState = Return.retErrParam;
                    strRepositoryConfigPath = sb.ToString();
                    return false;
                }
                strRepositoryConfigPath = sb.ToString();

                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrInfoMethodEnd);
                return true;
            }
            catch (Exception e)
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameGetRepositoryConfigFilePath, cstrFatalRegistry, e);
                return false;
            }
        }

        /// <summary>
        /// Repositoryのconfigファイルをコピーする。
        /// コンフィグファイルをロールバックするためのファイル(_DefaultRollback.xml)は作らない
        /// 上記を作る為にログインユーザー専用のコンフィグファイルにした場合、ログイン出来なければ
        /// ライセンスの抜き刺しによる再ログインも出来なくなってしまう
        /// </summary>
        private bool SelectRepositoryConfigFile(string strRepositoryConfigPath)
        {
            // Works with two local files: the working profile at GetUserLocalConfigFilePath() and
            // a copy of the repository profile at that path plus cstrExtRepo. The copy is made
            // here only when absent, so an existing copy still holds the repository profile from
            // the previous run.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectRepositoryConfigFile, cstrInfoMethodStart);

            try
            {
                if (!File.Exists(GetUserLocalConfigFilePath() + cstrExtRepo))
                {
                    File.Copy(strRepositoryConfigPath, GetUserLocalConfigFilePath() + cstrExtRepo, true);
                }
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameSelectRepositoryConfigFile, cstrFatalFileCopy);

                return false;
            }
            //ローカルプロファイルが存在するか確認する
            if (!File.Exists(GetUserLocalConfigFilePath()))
            {
                //ローカルプロファイルが存在しない場合一旦レポジトリプロファイルをコピーする
                try
                {
                    // A missing working profile is seeded from the repository copy, and no merge
                    // is done in that case.
                    File.Copy(GetUserLocalConfigFilePath() + cstrExtRepo, GetUserLocalConfigFilePath());
                }
                catch (Exception)
                {
                    iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameSelectRepositoryConfigFile, cstrFatalFileCopy);
                    return false;
                }
            }
            else if (!_bNotification)
            {
                //通知起動ではマージ処理を行わない
                //両IDのマージ処理
                var cfgDataRepository = new XmlDocument();
                // The three documents are the current repository profile, the working profile and
                // the earlier repository copy; all three must load or the method fails before
                // anything is written.
                var cfgDataLocal = new XmlDocument();
                var cfgDataLocalRepository = new XmlDocument();
                var xmlRepository = new OptionXML.OptionXml(strRepositoryConfigPath);
                var xmlLocal = new OptionXML.OptionXml(GetUserLocalConfigFilePath());
                var xmlLocalRepository = new OptionXML.OptionXml(GetUserLocalConfigFilePath() + cstrExtRepo);
                //ファイルロードの結果を別々に保持しておく
                bool blnRepositoryLoad = xmlRepository.FileLoad(ref cfgDataRepository);
                bool blnLocalLoad = xmlLocal.FileLoad(ref cfgDataLocal);
                bool blnLocalRepositoryLoad = xmlLocalRepository.FileLoad(ref cfgDataLocalRepository);

                if (!blnRepositoryLoad || !blnLocalLoad || !blnLocalRepositoryLoad)
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSelectRepositoryConfigFile, cstrErrorFailedFileLoad);
                    return false;
                }

                bool bMergeChanged = false;

                // MergeStartupProfile updates cfgDataLocal in place and reports through
                // bMergeChanged whether it changed anything.
                if (!MergeStartupProfile(ref cfgDataLocal, ref cfgDataRepository, ref cfgDataLocalRepository, out bMergeChanged))
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSelectRepositoryConfigFile, "MergeStartupProfile is failed");
                    return false;
                }
                //マージで変更があった場合のみローカルプロファイルを保存する
                if (bMergeChanged)
                {
                    // Saving only on change leaves the working file untouched when the merge found
                    // nothing to apply.
                    xmlLocal.FileSave(cfgDataLocal);
                }

                try
                {
                    // The copy is refreshed only after the merge has read the old one, so the next
                    // start compares against this run's repository profile; a failed refresh is
                    // logged but the method still succeeds.
                    File.Copy(strRepositoryConfigPath, GetUserLocalConfigFilePath() + cstrExtRepo, true);
                }
                catch (Exception)
                {
                    iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameSelectRepositoryConfigFile, cstrFatalFileCopy);
                }
            }

            // Even in repository mode, the profile that is opened is the local working file, not
            // the file in the repository.
            _emUseConfigFile = UseConfigFile.Repository;
            strProfileName_ = GetUserLocalConfigFilePath();
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectRepositoryConfigFile, cstrInfoMethodEnd);
            return true;
        }




        /// <summary>
        /// ユーザーローコールプロファイルの使用を決める。
        /// </summary>
        private bool SelectUserLocalConfigFile()
        {
            // Succeeds only if the per-user local profile already exists; nothing is copied or
            // created.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectUserLocalConfigFile, cstrInfoMethodStart);

            if (!File.Exists(GetUserLocalConfigFilePath()))
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSelectUserLocalConfigFile, cstrErrorFileNotExists);
                return false;
            }

            _emUseConfigFile = UseConfigFile.LoginUser;
            strProfileName_ = GetUserLocalConfigFilePath();

            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectUserLocalConfigFile, cstrInfoMethodEnd);
            return true;
        }

        /// <summary>
        /// 端末共通プロファイルの使用を決める
        /// </summary>
        private bool SelectAllUserLocalConfigFile()
        {
            // Same existence check against the profile shared by all users of the computer,
            // recorded as ComputerName.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectAllUserLocalConfigFile, cstrInfoMethodStart);

            if (!File.Exists(GetAllUserLocalConfigFilePath()))
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSelectAllUserLocalConfigFile, cstrErrorFileNotExists);
                return false;
            }

            _emUseConfigFile = UseConfigFile.ComputerName;
            strProfileName_ = GetAllUserLocalConfigFilePath();

            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectAllUserLocalConfigFile, cstrInfoMethodEnd);
            return true;
        }

        /// <summary>
        /// DefaultConfigファイルをコピーする
        /// </summary>
        private bool SelectDefaultConfigFile(string strConfigFilePath)
        {
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectDefaultConfigFile, cstrInfoMethodStart);

            // Copies the install's default profile to strConfigFilePath, failing if the default
            // profile is not there.
            if (!File.Exists(GetDefaultConfigFilePath()))
            {
                iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSelectDefaultConfigFile, cstrErrorFileNotExists);
                return false;
            }

            try
            {
                // The copy does not overwrite, so an existing file at strConfigFilePath makes it
                // throw and the method return false without changing the recorded profile.
                File.Copy(GetDefaultConfigFilePath(), strConfigFilePath);
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameSelectDefaultConfigFile, cstrFatalFileCopy);

                return false;
            }

            _emUseConfigFile = UseConfigFile.Default;
            strProfileName_ = strConfigFilePath;
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectDefaultConfigFile, cstrInfoMethodEnd);

            return true;
        }

        /// <summary>
        /// カスタムConfigファイルをコピーする
        /// </summary>
        private bool SelectCustomConfigFile(string strConfigFilePath)
        {
            // Applies the custom profile only when it is newer than the last one applied. The
            // file's last write time is compared with the date kept in the registry, and after a
            // successful copy that write time is stored so that the same file is not applied
            // twice.
            iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectCustomConfigFile, cstrInfoMethodStart);

            try
            {
                // カスタムConfigファイルが存在するかをチェックする
                if (!File.Exists(GetCustomConfigFilePath()))
                {
                    // Also reached when GetCustomConfigFilePath returned an empty string, because
                    // File.Exists is false for it; a missing custom profile is logged only at Info
                    // level.
                    iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameSelectCustomConfigFile, cstrErrorFileNotExists);
                    return false;
                }

                // カスタムConfigファイルの更新日時をチェックする
                DateTime dtLastWrite = File.GetLastWriteTime(GetCustomConfigFilePath());

                // カスタムConfigファイルの更新日時が更新済みかをチェックする
                RegistryKey rk;

                // The apply date is kept under HKCU for a per-user standalone system and under
                // HKLM for an all-users one; any other management type never applies a custom
                // profile. CreateSubKey creates the key if absent, and without rights to HKLM it
                // throws into the outer catch.
                if (_emSystemManagementType == SystemManagementType.StandaloneSystemIndividual)
                {
                    rk = Registry.CurrentUser.CreateSubKey(cstrRegKeyDSSPlayerCustomConfig);
                }
                else if (_emSystemManagementType == SystemManagementType.StandaloneSystemAllUser)
                {
                    rk = Registry.LocalMachine.CreateSubKey(cstrRegKeyDSSPlayerCustomConfig);
                }
                else
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSelectCustomConfigFile, cstrErrorNotFoundRegistry);
                    return false;
                }

                if (rk == null)
                {
                    return false;
                }

                // No stored date means the custom file has never been applied, so it is copied.
                object obj = rk.GetValue(cstrRegValApplyDate);
                if (obj != null)
                {
                    // Example: a stored 10:00:05 and a file written at 10:00:05.7 are equal to the
                    // second, so the file is skipped; written at 10:00:06 it is applied. An
                    // unreadable stored date becomes the smallest DateTime and so never blocks
                    // applying.
                    DateTime dtOld = CnvStrToDtByCustomConfigApplyDate(obj.ToString());
                    if (!CompareCustomConfigApplyDate(dtOld, dtLastWrite))
                    {
                        rk.Close();
                        return false;
                    }
                }
                // デスクトップ版スタンドアロン版	  Administrator権限を持つ　　OK
                // 						            Administrator権限を持たない　　NG（適用されない）
                // デスクトップ版						Administrator権限を持つ　　OK
                //                                  Administrator権限を持たない		OK
                if (_emSystemManagementType == SystemManagementType.StandaloneSystemAllUser)
                {
                    // For an all-users system, which writes its apply date under HKLM, a user
                    // without administrator rights does not get the custom profile applied;
                    // per-user systems skip this check.
                    if (!CheckAuthority())
                    {
                        // 管理者権限がない場合は、カスタムConfigファイルを適用しない
                        iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameSelectCustomConfigFile, cstrErrorFailedCheckAuthority);
                        rk.Close();
                        return false;
                    }
                }

                // カスタムConfigファイルをコピーする
                try
                {
                    // This copy overwrites strConfigFilePath, unlike the one in
                    // SelectDefaultConfigFile.
                    File.Copy(GetCustomConfigFilePath(), strConfigFilePath, true);
                }
                catch (Exception)
                {
                    iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameSelectCustomConfigFile, cstrFatalFileCopy);
                    rk.Close();
                    return false;
                }

                // カスタムConfigファイルの適用日時を更新する
                string strDate = CnvDtToStrByCustomConfigApplyDate(dtLastWrite);
                // The file's own write time is stored rather than the current time, so the next
                // comparison is against exactly this version of the file.
                rk.SetValue(cstrRegValApplyDate, strDate, RegistryValueKind.String);
                rk.Close();

                _emUseConfigFile = UseConfigFile.Custom;
                strProfileName_ = strConfigFilePath;

                iDssLog_.Debug(cstrClassNameOptionManager, cstrMethodNameSelectCustomConfigFile, cstrInfoMethodEnd);
                return true;
            }
            catch (Exception)
            {
                iDssLog_.Fatal(cstrClassNameOptionManager, cstrMethodNameSelectCustomConfigFile, cstrFatalRegistry);
                return false;
            }
        }

        /// <summary>
        /// 現在のログインユーザーに管理者権限があるかチェックします。
        /// </summary>
        private bool CheckAuthority()
        {
            // IsInRole checks the current process token; with UAC, a process that is not elevated
            // reports false even for a member of the Administrators group.
            try
            {
                // 現在の Windows ユーザーを取得してWindowsPrincipal オブジェクトを作成
                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                WindowsPrincipal wp = new WindowsPrincipal(currentUser);

                // 管理者権限で実行中か
                return wp.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
                // 例外発生時は管理者権限を行使出来ないと判断
                return false;
            }
        }

        /// <summary>
        /// CustomConfig.fda用日時文字列を日付時刻へ変換.
        /// </summary>
        private DateTime CnvStrToDtByCustomConfigApplyDate(string strSrc)
        {
            try
            {
                // ParseExact with a null provider uses the current culture, and cstrCnvFormat must
                // match the format used by CnvDtToStrByCustomConfigApplyDate so stored values read
                // back. On failure DateTime.FromBinary(0), the smallest DateTime, is returned.
                return DateTime.ParseExact(strSrc, cstrCnvFormat, null);
            }
            catch (Exception)
            {
                // 変換失敗の場合は最小日時が返る。
                return DateTime.FromBinary(0);
            }
        }

        /// <summary>
        /// CustomConfig.fda用日付時刻を日時文字列へ変換.
        /// </summary>
        private string CnvDtToStrByCustomConfigApplyDate(DateTime dtSrc)
        {
            try
            {
                // A failed format gives an empty string; once stored, it fails to parse on the
                // next read and counts as the smallest date, so the custom profile is applied
                // again.
                return dtSrc.ToString(cstrCnvFormat);
            }
            catch (Exception)
            {
                // 変換失敗の場合は空文字列が返る。
                return string.Empty;
            }
        }

        /// <summary>
        /// 日付比較.
        /// 秒まで比較する
        /// 戻り値の意義：dtSrc > dtDst がtrueになるとき、> 0  dtSrc < dtDst がtrueになるとき、 < 0
        /// </summary>
        private int CompareDateTime(DateTime dtSrc, DateTime dtDst)
        {
            // Compares field by field from year down to second, so milliseconds and smaller ticks
            // are ignored and DateTimeKind plays no part. Example: 12:30:59.9 against 12:31:00.0
            // gives -1 at the minute step, while 12:30:59.1 against 12:30:59.9 gives 0.
            if (dtSrc.Year > dtDst.Year)
            {
                return 1;
            }
            else if (dtSrc.Year < dtDst.Year)
            {
                return -1;
            }
            else
            {
                if (dtSrc.Month > dtDst.Month)
                {
                    return 1;
                }
                else if (dtSrc.Month < dtDst.Month)
                {
                    return -1;
                }
                else
                {
                    if (dtSrc.Day > dtDst.Day)
                    {
                        return 1;
                    }
                    else if (dtSrc.Day < dtDst.Day)
                    {
                        return -1;
                    }
                    else
                    {
                        if (dtSrc.Hour > dtDst.Hour)
                        {
                            return 1;
                        }
                        else if (dtSrc.Hour < dtDst.Hour)
                        {
                            return -1;
                        }
                        else
                        {
                            if (dtSrc.Minute > dtDst.Minute)
                            {
                                return 1;
                            }
                            else if (dtSrc.Minute < dtDst.Minute)
                            {
                                return -1;
                            }
                            else
                            {
                                if (dtSrc.Second > dtDst.Second)
                                {
                                    return 1;
                                }
                                else if (dtSrc.Second < dtDst.Second)
                                {
                                    return -1;
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CustomConfig用日時比較.
        /// dtSrcがdtDstより前ならばtrue
        /// レジストリ保存日時とCustom.fda更新日時の比較用
        /// </summary>
        private bool CompareCustomConfigApplyDate(DateTime dtSrc, DateTime dtDst)
        {
            try
            {
                // True only when dtSrc is strictly earlier; an equal second, as after storing the
                // date of this same file, means no reapply.
                if (CompareDateTime(dtSrc, dtDst) >= 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// フォルダの属性制御情報を保存.
        /// </summary>
        private bool SetFolderAttribute(CfgFdFolder clsFolder)
        {
            // A folder without a path needs no attribute file and counts as success.
            if (string.IsNullOrEmpty(clsFolder.strPath))
            {
                return true;
            }
            // Transcription and notification modes write no attribute file but still report
            // success.
            if (emSysMode_ == ModuleType.typeTM || emSysMode_ == ModuleType.typeNotification)
            {
                // TMの動作の場合は書きこまない。
                return true;
            }

            // The XML is assembled as text: the top fragment, one tag for each flag equal to
            // exactly 1, then the bottom fragment; any other flag value, 2 included, adds no tag.
            StringBuilder sbXml = new StringBuilder(cstrFolderAttribureTop);

            if (clsFolder.uiEncryption == 1)
            {
                sbXml.Append(cstrTagEncryption);
            }

            if (clsFolder.uiOwnership == 1)
            {
                sbXml.Append(cstrTagOwnership);
            }

            sbXml.Append(cstrFolderAttribureBottom);
            string strFullPath;
            // The stored path may be an alias; when Alias2Dir cannot resolve it, the stored text
            // is used as the folder path as it stands.
            if (!Alias2Dir(clsFolder.strPath, out strFullPath))
            {
                strFullPath = clsFolder.strPath;
            }
            string strFile = Path.Combine(strFullPath, cstrFolderAttriFile);

            // xmlファイルを取得する
            XmlDocument doc = new XmlDocument();
            // LoadXml throws on malformed text, and that exception is not caught here, so it
            // reaches the caller.
            doc.LoadXml(sbXml.ToString());

            OptionXML.OptionXml xmlFolAttr = new OptionXML.OptionXml(strFile);
            // The attribute file is written inside the folder itself, and the result depends only
            // on OptionXml.FileSave.
            if (!xmlFolAttr.FileSave(doc))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// IDENTIFIER情報の初期化
        /// 管理者用ログインで口授後の情報をユーザー用ログインでログイン出来るようにする為に、申請者情報と録音機能署名者情報を初期化
        /// </summary>
        private bool InitIdentifierData()
        {
            // This resets the ID to enabled, the User category and the current Windows user name,
            // so that a profile used by an admin login also works for a normal user login.
            iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitIdentifierData, cstrInfoMethodStart);
            // Modes other than dictation and transcription change nothing and return true. Each
            // branch reads the identifier, changes three fields and writes it back, and a failed
            // read stops before anything is written.
            if (emSysMode_ == ModuleType.typeDM)
            {
                CfgIdAuthorIdentifier clsAuthorId;
                if (GetCfgIdAuthorIdentifier(out clsAuthorId) != Return.retSuccess)
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitIdentifierData, cstrErrorFailedGetCfgIdAuthorIdentifier);
                    return false;
                }
                clsAuthorId.uiEnable = 1;
                clsAuthorId.uiType = (uint)UserManagementCategory.User;
                // Environment.UserName is the current Windows logon name without the domain part.
                clsAuthorId.strLoginID = Environment.UserName;
                if (SetCfgIdAuthorIdentifier(clsAuthorId) != Return.retSuccess)
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitIdentifierData, cstrErrorFailedSetCfgIdAuthorIdentifier);
                    return false;
                }
            }
            else if (emSysMode_ == ModuleType.typeTM)
            {
                CfgIdTranscriptionistIdentifier clsStenoId;
                if (GetCfgIdTranscriptionistIdentifier(out clsStenoId) != Return.retSuccess)
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitIdentifierData, cstrErrorFailedGetCfgIdTranscriptionistIdentifier);
                    return false;
                }
                clsStenoId.uiEnable = 1;
                clsStenoId.uiType = (uint)UserManagementCategory.User;
                clsStenoId.strLoginID = Environment.UserName;
                if (SetCfgIdTranscriptionistIdentifier(clsStenoId) != Return.retSuccess)
                {
                    iDssLog_.Error(cstrClassNameOptionManager, cstrMethodNameInitIdentifierData, cstrErrorFailedSetCfgIdTranscriptionistIdentifier);
                    return false;
                }
            }
            iDssLog_.Info(cstrClassNameOptionManager, cstrMethodNameInitIdentifierData, cstrInfoMethodEnd);
            return true;
        }
        /// <summary>
        /// strTargetのノードをxdSrcからxdDstへコピーする。
        /// </summary>
        private bool CopyConfigData(string strTarget, ref XmlDocument xdDst, ref XmlDocument xdSrc)
        {
            // Both documents must contain strTarget; otherwise false is returned and neither
            // document changes.
            XmlNode xnDst = xdDst.SelectSingleNode(strTarget);
            XmlNode xnSrc = xdSrc.SelectSingleNode(strTarget);
            if (xnDst == null || xnSrc == null)
            {
                return false;
            }

            // Child content is replaced wholesale, but attribute values are copied only where the
            // destination already has an attribute of that name: attributes found only in the
            // source are not added, and those found only in the destination are kept.
            xnDst.InnerXml = xnSrc.InnerXml;
            foreach (XmlAttribute xaSrc in xnSrc.Attributes)
            {
                XmlAttribute xaDst = xnDst.Attributes[xaSrc.Name];
                if (xaDst != null)
                {
                    xaDst.Value = xaSrc.Value;
                }
            }
            return true;
        }

        /// <summary>
        /// ApplicationData配下のプロファイル基底フォルダのパスを返す。
        /// </summary>
        public static string GetMinozaProfileBasePath(string subFolderName)
        {
            // The current user's roaming application data folder is the root for every profile
            // location built here.
            var myRoamingFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var minozaFolderPath = Path.Combine(myRoamingFolderPath, "Minoza");
            // Example: subFolderName "Prof" gives "<AppData>\<fixed folder>\Prof\"; null or empty
            // stops at the fixed folder. The trailing backslash is added when missing so callers
            // such as GetPreferenceFilePath can append a file name directly.
            if (!String.IsNullOrEmpty(subFolderName))
            {
                minozaFolderPath = Path.Combine(minozaFolderPath, subFolderName);
            }

            if (!minozaFolderPath.EndsWith("\\"))
            {
                minozaFolderPath += "\\";
            }

            return minozaFolderPath;
        }
        #endregion
    }
}
