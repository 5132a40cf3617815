/*
 * Sets up what an install would leave behind, then runs the option manager through one session and
 * prints each result. A temporary folder receives the two default files copied from the program's
 * own directory. Registry values under HKEY_LOCAL_MACHINE record the mode settings, the language
 * and that folder as the module path. The manager is then initialized for ModuleType.typeDM, read
 * from, written to and terminated, with every other call made between Initialize and Terminate.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using OptionManagement;

namespace Example
{
    /// <summary>
    /// The library's start: does the installer's part for a standalone, individual install of the
    /// dictation module, then calls the library the way the module does.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            // Installer's part: an install folder holding the default files, and the registry values.
            string strInstall = Path.Combine(Path.GetTempPath(), "MinozaExample");
            // CreateDirectory does nothing when the folder already exists, and the overwrite flag
            // on Copy lets the program run again over an earlier copy.
            Directory.CreateDirectory(strInstall);
            foreach (string strFile in new[] { "ConfigInit.fda", "PreferenceInit.fda" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFile), Path.Combine(strInstall, strFile), true);
            }
            // CreateSubKey opens the key when it already exists, so a repeated run overwrites
            // these values instead of failing; writing under HKEY_LOCAL_MACHINE needs rights to
            // create keys there.
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Minoza\Install"))
            {
                regKey.SetValue("InstallMode", 0, RegistryValueKind.DWord);
                regKey.SetValue("ConfigManagementMode", 0, RegistryValueKind.DWord);
                regKey.SetValue("Language", "ENU");
            }
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Minoza\DictationModule"))
            {
                regKey.SetValue("Path", strInstall);
            }

            OptionManager manager = new OptionManager();
            Console.WriteLine("Initialize(typeDM): " + manager.Initialize(ModuleType.typeDM, false));

            ArrayList arrFolders;
            manager.GetCfgFdFolderList(out arrFolders);
            foreach (CfgFdFolder clsFolder in arrFolders)
            {
                Console.WriteLine("  folder " + clsFolder.uiType + ": " + clsFolder.strName);
            }
            CfgUsGeneral clsGeneral;
            manager.GetCfgUsGeneral(out clsGeneral);
            Console.WriteLine("  language: " + clsGeneral.strLanguageSelectionLanguage);

            ((CfgFdFolder)arrFolders[0]).strName = "Inbox";
            // The rename above touched only a copy of the folder node; this call drops the
            // profile's Folder elements and imports these copies in their place.
            Console.WriteLine("SetCfgFdFolders (folder 1 renamed Inbox): " + manager.SetCfgFdFolders(arrFolders));

            CfgApplicationStatus clsStatus = new CfgApplicationStatus();
            // The root must be named ApplicationStatus, because setting the section puts this
            // element in place of the profile's ApplicationStatus node.
            clsStatus.XML.LoadXml("<ApplicationStatus group=\"\" fixed=\"\"><LastFolder>2</LastFolder></ApplicationStatus>");
            Console.WriteLine("SetCfgApplicationStatus (saves the profile): " + manager.SetCfgApplicationStatus(clsStatus));

            string strAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string strAlias, strDir;
            // The alias returned here is fed straight into Alias2Dir, so the two printed lines
            // show a round trip of the same path.
            bool bRet = manager.Dir2Alias(strAppData + "\\Minoza\\a.dss", out strAlias);
            Console.WriteLine("Dir2Alias: " + bRet + " " + strAlias);
            bRet = manager.Alias2Dir(strAlias, out strDir);
            Console.WriteLine("Alias2Dir: " + bRet + " " + strDir);

            UsrWcMainWindow clsWindow = new UsrWcMainWindow();
            clsWindow.XML.LoadXml("<main_window><Left>10</Left><Top>20</Top><Width>800</Width><Height>600</Height></main_window>");
            Console.WriteLine("SetUsrWcMainWindow: " + manager.SetUsrWcMainWindow(clsWindow));

            Console.WriteLine("Terminate: " + manager.Terminate());
            return 0;
        }
    }
}
