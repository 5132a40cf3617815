/*
 * xUnit tests of OptionManager.Initialize with typeDM and typeTM. They cover where the profile and
 * preference files are created, how a custom configuration file in the install folder is applied,
 * how old files are upgraded, how a damaged profile is recovered and how a failed save is reported
 * at the next start. Each test prepares an install through Setup and runs Initialize one or more
 * times with fresh managers. It then inspects files, registry keys and the private field
 * _openUserProfileStatus, read by name through Setup.Field. A later run depends on the files left
 * by the earlier one.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace OptionManagement.Tests
{
    public class ModuleStartTests
    {
        [Fact]
        public void DictationModuleStartsFromTheDefaultAndResetsItsIdToTheLoginUser()
        {
            Setup.Standalone(0);
            OptionManager manager = new OptionManager();

            // Mode 0 with no profile yet: Initialize creates both the local profile and the
            // preference file.
            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));

            Assert.True(File.Exists(Setup.LocalProfile));
            Assert.True(File.Exists(Setup.Preference));
            CfgIdAuthorIdentifier clsId;
            Assert.Equal(Return.retSuccess, manager.GetCfgIdAuthorIdentifier(out clsId));
            // The author identifier is enabled, and its login ID is reset to Environment.UserName.
            Assert.Equal(1u, clsId.uiEnable);
            Assert.Equal(Environment.UserName, clsId.strLoginID);
            CfgUsGeneral clsGeneral;
            manager.GetCfgUsGeneral(out clsGeneral);
            Assert.Equal("DEU", clsGeneral.strLanguageSelectionLanguage);
        }

        [Fact]
        public void TranscriptionModuleInAllUserModeUsesTheMachineProfile()
        {
            // Mode 1 keeps the profile per machine under the common application data folder, named
            // after the machine, and writes no local profile.
            Setup.Standalone(1);
            OptionManager manager = new OptionManager();

            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeTM, false));

            Assert.True(File.Exists(Path.Combine(Setup.CommonAppData, "Minoza", "Profile", Environment.MachineName + ".xml")));
            Assert.False(File.Exists(Setup.LocalProfile));
            CfgIdTranscriptionistIdentifier clsId;
            manager.GetCfgIdTranscriptionistIdentifier(out clsId);
            Assert.Equal(1u, clsId.uiEnable);
            Assert.Equal(Environment.UserName, clsId.strLoginID);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void CustomConfigIsAppliedOncePerChangeOfItsFile(int iConfigMode)
        {
            Setup.Standalone(iConfigMode);
            // The custom file is a full profile with one value changed to 7. It is dated ten
            // minutes back so that a later touch makes it newer.
            string strCustom = Path.Combine(Setup.InstallFolder, "Custom.fda");
            XmlDocument xdCustom = Setup.DefaultProfile();
            Setup.SetText(xdCustom, "/Profile/AuthorInformation/Workflow/General/Enabled", "7");
            Setup.Save(xdCustom, strCustom);
            File.SetLastWriteTime(strCustom, DateTime.Now.AddMinutes(-10));

            // An administrator (this run is one) gets the custom file in either mode.
            Assert.Equal("7", General(new OptionManager()));
            // The same file is not applied again: the local change stays.
            string strProfile = (iConfigMode == 0) ? Setup.LocalProfile
                : Path.Combine(Setup.CommonAppData, "Minoza", "Profile", Environment.MachineName + ".xml");
            // The value 5 is written straight into the saved profile, bypassing the manager, so
            // only the custom file could turn it back into 7.
            XmlDocument xdLocal = Setup.Load(strProfile);
            Setup.SetText(xdLocal, "/Profile/AuthorInformation/Workflow/General/Enabled", "5");
            xdLocal.Save(strProfile);
            Assert.Equal("5", General(new OptionManager()));
            // A newer file is applied again.
            File.SetLastWriteTime(strCustom, DateTime.Now);
            // Only the write time changed, not the content, so the write time decides whether the
            // file is applied.
            Assert.Equal("7", General(new OptionManager()));
        }

        private static string General(OptionManager manager)
        {
            // A fresh manager each time means the value reflects what Initialize loaded from disk.
            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));
            CfgWfGeneral clsGeneral;
            manager.GetCfgWfGeneral(out clsGeneral);
            return clsGeneral.XML.SelectSingleNode("/General/Enabled").InnerText;
        }

        [Fact]
        public void StartFailsWithoutTheInstallKeyOrAManagementType()
        {
            Setup.Standalone(0);
            // Without the module's install key in the machine registry, Initialize fails with
            // retError.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Minoza\DictationModule");
            Assert.Equal(Return.retError, new OptionManager().Initialize(ModuleType.typeDM, false));

            // Config mode 5 of a standalone install names no management type.
            Setup.Install(0, 5, null);
            Assert.Equal(Return.retError, new OptionManager().Initialize(ModuleType.typeDM, false));
        }

        [Fact]
        public void OldProfileAndPreferenceAreUpgradedOnLoadAndACurrentOneIsNotRewritten()
        {
            Setup.Standalone(0);
            XmlDocument xdOld = Setup.DefaultProfile();
            xdOld.DocumentElement.SetAttribute("version", "1.0.5.0");
            XmlNode xnStatus = xdOld.SelectSingleNode("/Profile/AuthorInformation/ApplicationStatus");
            xnStatus.ParentNode.RemoveChild(xnStatus);
            Setup.SetText(xdOld, "/Profile/AuthorInformation/Workflow/General/Enabled", "4");
            Setup.Save(xdOld, Setup.LocalProfile);
            XmlDocument xdPref = Setup.Load(Path.Combine(Setup.InstallFolder, "PreferenceInit.fda"));
            // The preference loses its version attribute and its Model2 branch, and the upgrade
            // must restore both.
            xdPref.DocumentElement.RemoveAttribute("version");
            xdPref.DocumentElement.RemoveChild(xdPref.SelectSingleNode("/Preference/Model2"));
            Setup.Save(xdPref, Setup.Preference);

            Assert.Equal(Return.retSuccess, new OptionManager().Initialize(ModuleType.typeDM, false));

            XmlDocument xdProfile = Setup.Load(Setup.LocalProfile);
            Assert.Equal("1.1.0.0", xdProfile.DocumentElement.GetAttribute("version"));
            Assert.NotNull(xdProfile.SelectSingleNode("/Profile/AuthorInformation/ApplicationStatus"));
            Assert.Equal("4", Setup.Text(xdProfile, "/Profile/AuthorInformation/Workflow/General/Enabled"));
            XmlDocument xdPreference = Setup.Load(Setup.Preference);
            Assert.Equal("1.0.4.0", xdPreference.DocumentElement.GetAttribute("version"));
            Assert.NotNull(xdPreference.SelectSingleNode("/Preference/Model2/main_window"));

            // The backups are deleted first. A save copies the old file to .bak, as the earlier
            // save test shows, so no .bak after the second start means current files are not saved
            // again.
            File.Delete(Setup.LocalProfile + ".bak");
            File.Delete(Setup.Preference + ".bak");
            Assert.Equal(Return.retSuccess, new OptionManager().Initialize(ModuleType.typeDM, false));
            Assert.False(File.Exists(Setup.LocalProfile + ".bak"));
            Assert.False(File.Exists(Setup.Preference + ".bak"));
        }

        [Fact]
        public void DamagedProfileIsReplacedByItsBackupElseByTheDefault()
        {
            Setup.Standalone(0);
            XmlDocument xdBackup = Setup.DefaultProfile();
            Setup.SetText(xdBackup, "/Profile/AuthorInformation/Workflow/General/Enabled", "3");
            Setup.Save(xdBackup, Setup.LocalProfile + ".bak");
            // The profile holds unparsable XML, while a valid backup with the value 3 exists.
            File.WriteAllText(Setup.LocalProfile, "<Profile><broken");

            OptionManager manager = new OptionManager();
            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));
            Assert.Equal(OpenProfileStatusCode.LOAD_BACKUPFILE, Setup.Field(manager, "_openUserProfileStatus"));
            // The damaged content is kept under the .failed extension, and the backup's content
            // becomes the profile.
            Assert.Equal("<Profile><broken", File.ReadAllText(Setup.LocalProfile + ".failed"));
            Assert.Equal("3", Setup.Text(Setup.Load(Setup.LocalProfile), "/Profile/AuthorInformation/Workflow/General/Enabled"));

            File.Delete(Setup.LocalProfile + ".bak");
            File.WriteAllText(Setup.LocalProfile, "<Profile><broken");
            manager = new OptionManager();
            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));
            Assert.Equal(OpenProfileStatusCode.LOAD_DEFAULTFILE, Setup.Field(manager, "_openUserProfileStatus"));
            // Without a backup the default takes over, with its value 1.
            Assert.Equal("1", Setup.Text(Setup.Load(Setup.LocalProfile), "/Profile/AuthorInformation/Workflow/General/Enabled"));
        }

        [Fact]
        public void SaveThatFailedLastTimeIsReportedOnce()
        {
            Setup.Standalone(0);
            OptionManager manager = new OptionManager();
            manager.Initialize(ModuleType.typeDM, false);
            // The profile can't be written while a folder stands in its place.
            File.Delete(Setup.LocalProfile);
            // With a folder at the profile's path the save throws, so the call returns retError.
            Directory.CreateDirectory(Setup.LocalProfile);
            CfgApplicationStatus clsStatus = new CfgApplicationStatus();
            clsStatus.XML.LoadXml("<ApplicationStatus><LastFolder>2</LastFolder></ApplicationStatus>");
            Assert.Equal(Return.retError, manager.SetCfgApplicationStatus(clsStatus));
            Directory.Delete(Setup.LocalProfile);

            manager = new OptionManager();
            manager.Initialize(ModuleType.typeDM, false);
            // The next start reports LASTTIME_SETTINGWASFAILED and leaves a .error.done file, the
            // path that OptionXml derives from the error path.
            Assert.Equal(OpenProfileStatusCode.LASTTIME_SETTINGWASFAILED, Setup.Field(manager, "_openUserProfileStatus"));
            Assert.True(File.Exists(Setup.LocalProfile + ".error.done"));

            manager = new OptionManager();
            manager.Initialize(ModuleType.typeDM, false);
            // A third start finds no pending failure and the status is zero, so the failure is
            // reported only once.
            Assert.Equal((OpenProfileStatusCode)0, Setup.Field(manager, "_openUserProfileStatus"));
        }
    }
}
