/*
 * xUnit tests that drive OptionManager through opening, creating and saving profiles, using files
 * and registry keys prepared by Setup. Each test first calls a Setup method that prepares a
 * standalone or workgroup install. It builds profiles from Setup.DefaultProfile, changing single
 * values by XPath. It then checks the result through the manager's Get methods, the saved XML
 * files or registry values. Several tests also check failure codes on the same set-up, so later
 * assertions depend on the state left by earlier calls.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace OptionManagement.Tests
{
    public class ManagerProfileTests
    {
        [Fact]
        public void ManagerOpensASavedProfileByPath()
        {
            // The profile is saved outside the profile folders and opened by its full path. The
            // changed value 9 proves that this file was read rather than a default.
            Setup.Standalone(0);
            XmlDocument xdSaved = Setup.DefaultProfile();
            Setup.SetText(xdSaved, "/Profile/TranscriptionInformation/Workflow/General/Enabled", "9");
            string strPath = Path.Combine(Setup.Root, "saved.xml");
            Setup.Save(xdSaved, strPath);

            OptionManager manager = Setup.Open(strPath, UserType.Transcriptionist);

            CfgWfGeneral clsGeneral;
            Assert.Equal(Return.retSuccess, manager.GetCfgWfGeneral(out clsGeneral));
            // GetCfgWfGeneral returns the section rooted at General, so the XPath starts there and
            // not at /Profile.
            Assert.Equal("9", clsGeneral.XML.SelectSingleNode("/General/Enabled").InnerText);
        }

        [Fact]
        public void ManagerOpensAProfileByTitleFollowingARedirectFile()
        {
            Setup.Workgroup();
            string strMoved = Path.Combine(Setup.Root, "moved");
            XmlDocument xdRedirect = new XmlDocument();
            // The redirect file in the repository names a new location. The user profile exists
            // only there, so success shows that the manager followed the redirect.
            xdRedirect.LoadXml("<Redirect><NewRepository>" + strMoved + "</NewRepository></Redirect>");
            Setup.Save(xdRedirect, Path.Combine(Setup.Repository, "Redirect.xml"));
            XmlDocument xdUser = Setup.DefaultProfile();
            Setup.SetText(xdUser, "/Profile/AuthorInformation/Workflow/General/Enabled", "8");
            Setup.Save(xdUser, Path.Combine(strMoved, "Users", "alice.xml"));

            OptionManager manager = new OptionManager();
            Assert.Equal(Return.retSuccess, manager.Initialize(UserManagementCategory.User, UserType.Author, "alice"));

            CfgWfGeneral clsGeneral;
            manager.GetCfgWfGeneral(out clsGeneral);
            Assert.Equal("8", clsGeneral.XML.SelectSingleNode("/General/Enabled").InnerText);
            // After following the redirect, the manager is expected to store the new location in
            // the machine registry.
            Assert.Equal(strMoved, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Minoza\ManagerToolRepository").GetValue("Path"));
            // A user with no file in either place gives retNoFile, not retError.
            Assert.Equal(Return.retNoFile, new OptionManager().Initialize(UserManagementCategory.User, UserType.Author, "bob"));
        }

        [Fact]
        public void ManagerCreatesANewProfileFromTheDefaultWithOneIdEnabled()
        {
            Setup.Standalone(0);
            OptionManager manager = new OptionManager();
            string strName;

            // An empty title with the out overload creates a new profile. The returned name is
            // relative to Setup.ProfileFolder, as the existence check shows.
            Assert.Equal(Return.retSuccess, manager.Initialize(UserManagementCategory.User, UserType.Transcriptionist, out strName, string.Empty));

            Assert.StartsWith("NewProfile-UT-", strName);
            Assert.True(File.Exists(Setup.ProfileFolder + strName));
            CfgIdAuthorIdentifier clsAuthor;
            CfgIdTranscriptionistIdentifier clsTranscriptionist;
            manager.GetCfgIdAuthorIdentifier(out clsAuthor);
            manager.GetCfgIdTranscriptionistIdentifier(out clsTranscriptionist);
            // Only the identifier of the requested user type is enabled, and uiType carries the
            // management category as a number.
            Assert.Equal(0u, clsAuthor.uiEnable);
            Assert.Equal(1u, clsTranscriptionist.uiEnable);
            Assert.Equal((uint)UserManagementCategory.User, clsTranscriptionist.uiType);
        }

        [Fact]
        public void NewProfileFromAGroupKeepsTheGroupSettingsAndTakesTheUserSettingsFromTheDefault()
        {
            Setup.Workgroup();
            XmlDocument xdGroup = Setup.DefaultProfile();
            // The group file changes one workflow value and one user setting. The new profile
            // keeps the first but takes the second from the default, so the language comes back as
            // ENU, not FRA.
            Setup.SetText(xdGroup, "/Profile/AuthorInformation/Workflow/General/Enabled", "6");
            Setup.SetText(xdGroup, "/Profile/AuthorInformation/UserSetting/General/LanguageSelection/Language", "FRA");
            Setup.Save(xdGroup, Path.Combine(Setup.Repository, "Groups", "Sales.xml"));
            OptionManager manager = new OptionManager();
            string strName;

            Assert.Equal(Return.retSuccess, manager.Initialize(UserManagementCategory.User, UserType.Author, out strName, "Sales"));

            CfgWfGeneral clsGeneral;
            manager.GetCfgWfGeneral(out clsGeneral);
            Assert.Equal("6", clsGeneral.XML.SelectSingleNode("/General/Enabled").InnerText);
            CfgUsGeneral clsUser;
            manager.GetCfgUsGeneral(out clsUser);
            Assert.Equal("ENU", clsUser.strLanguageSelectionLanguage);
            CfgIdAuthorIdentifier clsAuthor;
            manager.GetCfgIdAuthorIdentifier(out clsAuthor);
            Assert.Equal(1u, clsAuthor.uiEnable);

            // A missing group title gives retError. With ConfigInit.fda deleted from the install
            // folder, even an empty title fails, so creating a profile needs that file.
            Assert.Equal(Return.retError, new OptionManager().Initialize(UserManagementCategory.Group, UserType.Author, out strName, "Missing"));
            File.Delete(Path.Combine(Setup.InstallFolder, "ConfigInit.fda"));
            Assert.Equal(Return.retError, new OptionManager().Initialize(UserManagementCategory.Group, UserType.Author, out strName, string.Empty));
        }

        [Fact]
        public void ApplicationStatusIsSavedToTheProfile()
        {
            Setup.Standalone(0);
            OptionManager manager = new OptionManager();
            manager.Initialize(ModuleType.typeDM, false);
            CfgApplicationStatus clsStatus = new CfgApplicationStatus();
            clsStatus.XML.LoadXml("<ApplicationStatus group=\"\" fixed=\"\"><LastFolder>2</LastFolder></ApplicationStatus>");

            Assert.Equal(Return.retSuccess, manager.SetCfgApplicationStatus(clsStatus));

            // The save goes to the local profile and also fills the author LoginID with the
            // current Windows user. The .bak still holds the earlier value 1.
            XmlDocument xdProfile = Setup.Load(Setup.LocalProfile);
            Assert.Equal("2", Setup.Text(xdProfile, "/Profile/AuthorInformation/ApplicationStatus/LastFolder"));
            Assert.Equal(Environment.UserName, Setup.Text(xdProfile, "/Profile/IdInformation/Property/Author/UserIdentifier/LoginID"));
            Assert.Equal("1", Setup.Text(Setup.Load(Setup.LocalProfile + ".bak"), "/Profile/AuthorInformation/ApplicationStatus/LastFolder"));
        }

        [Fact]
        public void WindowLayoutsAreSavedToThePreferenceOfTheModelsBranch()
        {
            Setup.Standalone(0);
            UsrWcTranscribeBar clsBar = new UsrWcTranscribeBar();
            clsBar.XML.LoadXml("<bar><Left>33</Left></bar>");
            OptionManager manager = new OptionManager();
            // Before Initialize, the set call fails with retError.
            Assert.Equal(Return.retError, manager.SetUsrWcTranscribeBar(clsBar));
            // With typeTM the layout lands in the Model2 branch of the preference file, while
            // Model1 keeps its 0.
            manager.Initialize(ModuleType.typeTM, false);

            Assert.Equal(Return.retSuccess, manager.SetUsrWcTranscribeBar(clsBar));

            XmlDocument xdPreference = Setup.Load(Setup.Preference);
            Assert.Equal("33", Setup.Text(xdPreference, "/Preference/Model2/transcribe_bar/Left"));
            Assert.Equal("0", Setup.Text(xdPreference, "/Preference/Model1/transcribe_bar/Left"));
        }

        [Fact]
        public void SystemInfoIsWrittenToTheRegistry()
        {
            Setup.Workgroup();
            // The OLE key under the current user must exist beforehand; after it is deleted, the
            // same call returns retError.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Minoza\OLE");
            OptionManager manager = new OptionManager();
            manager.Initialize(ModuleType.typeDM, false);

            Assert.Equal(Return.retSuccess, manager.SetSystemInfo(new OdSystemInfo { strRepository = @"\\server\share", uiOLE = 2 }));

            Assert.Equal(@"\\server\share", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Minoza\Repository").GetValue("Path"));
            // OLEType must be stored as an int, because a boxed int compares equal to 2 here and a
            // uint would not.
            Assert.Equal(2, Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Minoza\OLE").GetValue("OLEType"));
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Minoza\OLE");
            Assert.Equal(Return.retError, manager.SetSystemInfo(new OdSystemInfo { strRepository = "x", uiOLE = 1 }));
        }
    }
}
