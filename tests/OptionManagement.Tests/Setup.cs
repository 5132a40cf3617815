/*
 * Sets up the registry values and files an installer would leave for the OptionManager, and offers
 * small XML and reflection helpers for the tests. Install deletes the product's registry keys
 * under both hives and its folders under the temp root and both application data folders. It then
 * recreates the install folder with the default files and registry values; Standalone and
 * Workgroup are its two presets. Every test rewrites the same keys and folders, so test
 * parallelization is turned off for the assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace OptionManagement.Tests
{
    /// <summary>
    /// Does the installer's part before each test: fresh registry values, install folder with the
    /// default files, and no profile left from an earlier test.
    /// </summary>
    internal static class Setup
    {
        /// <summary>
        /// Everything the tests create lives under this temp folder, so one delete in Install
        /// removes it all.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "MinozaTests");
        public static readonly string InstallFolder = Path.Combine(Root, "install");
        public static readonly string Repository = Path.Combine(Root, "repository");
        public static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public static readonly string CommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// The profile paths are built by plain string concatenation, which relies on the base path
        /// from GetMinozaProfileBasePath ending in a separator.
        /// </summary>
        public static string ProfileFolder { get { return OptionManager.GetMinozaProfileBasePath("Profile"); } }
        public static string LocalProfile { get { return ProfileFolder + Environment.UserName + ".xml"; } }
        public static string Preference { get { return ProfileFolder + "Preference.xml"; } }
        /// <summary>
        /// The repository keeps one profile per user in its Users folder, named after the login
        /// name.
        /// </summary>
        public static string RepositoryProfile { get { return Path.Combine(Repository, "Users", Environment.UserName + ".xml"); } }

        public static void Standalone(int iConfigMode)
        {
            Install(0, iConfigMode, null);
        }

        public static void Workgroup()
        {
            // The repository folder is created after Install, because Install deletes the temp
            // root that contains it.
            Install(1, 10, Repository);
            Directory.CreateDirectory(Repository);
        }

        public static void Install(int iInstallMode, int iConfigMode, string strRepository)
        {
            // Passing false keeps the deletes quiet when the keys don't exist yet.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Minoza", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Minoza", false);
            foreach (string strDir in new[] { Root, Path.Combine(AppData, "Minoza"), Path.Combine(CommonAppData, "Minoza") })
            {
                if (Directory.Exists(strDir))
                {
                    Directory.Delete(strDir, true);
                }
            }
            Directory.CreateDirectory(InstallFolder);
            // Both default files must be in the test output folder, or File.Copy throws.
            foreach (string strFile in new[] { "ConfigInit.fda", "PreferenceInit.fda" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFile), Path.Combine(InstallFolder, strFile));
            }
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Minoza\Install"))
            {
                regKey.SetValue("InstallMode", iInstallMode, RegistryValueKind.DWord);
                regKey.SetValue("ConfigManagementMode", iConfigMode, RegistryValueKind.DWord);
                regKey.SetValue("Language", "DEU");
            }
            // Each module's install path points at the same folder that holds the default files.
            foreach (string strKey in new[] { "DictationModule", "TranscriptionModule", "ManagerTool" })
            {
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Minoza\" + strKey).SetValue("Path", InstallFolder);
            }
            // Only the workgroup preset writes repository paths; with null, both keys stay absent.
            if (strRepository != null)
            {
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Minoza\Repository").SetValue("Path", strRepository);
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Minoza\ManagerToolRepository").SetValue("Path", strRepository);
            }
        }

        /// <summary>The default profile as installed.</summary>
        public static XmlDocument DefaultProfile()
        {
            return Load(Path.Combine(InstallFolder, "ConfigInit.fda"));
        }

        public static XmlDocument Load(string strPath)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(strPath);
            return xdoc;
        }

        public static void Save(XmlDocument xdoc, string strPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            xdoc.Save(strPath);
        }

        public static string Text(XmlDocument xdoc, string strXPath)
        {
            // SelectSingleNode returns null when nothing matches, so a wrong path fails here with
            // a NullReferenceException.
            return xdoc.SelectSingleNode(strXPath).InnerText;
        }

        public static void SetText(XmlDocument xdoc, string strXPath, string strValue)
        {
            xdoc.SelectSingleNode(strXPath).InnerText = strValue;
        }

        /// <summary>A manager opened on a profile file, as the manager tool opens one.</summary>
        public static OptionManager Open(string strPath, UserType emUserType)
        {
            OptionManager manager = new OptionManager();
            Xunit.Assert.Equal(Return.retSuccess, manager.Initialize(UserManagementCategory.User, emUserType, strPath));
            return manager;
        }

        /// <summary>A private status field of the manager, which the library keeps for its modules.</summary>
        public static object Field(OptionManager manager, string strName)
        {
            // GetField returns null for an unknown name, so a renamed field makes this fail with a
            // NullReferenceException.
            return typeof(OptionManager).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        }
    }
}
