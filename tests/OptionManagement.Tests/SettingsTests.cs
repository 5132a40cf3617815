/*
 * Tests the OptionManager in standalone mode against a freshly installed profile. The tests read
 * and store profile sections, add folders, convert between alias paths and real folders, and check
 * the mail addresses in routing rules. Each test begins with Start, which wipes and reinstalls
 * everything through Setup, so a second Start inside one test discards all that the first manager
 * wrote.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Xunit;

namespace OptionManagement.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Resets the registry and folders for the given config mode, then initializes the module
        /// with false as its second argument, and fails the test unless Initialize returns
        /// retSuccess.
        /// </summary>
        private static OptionManager Start(ModuleType emModule, int iConfigMode)
        {
            Setup.Standalone(iConfigMode);
            OptionManager manager = new OptionManager();
            Assert.Equal(Return.retSuccess, manager.Initialize(emModule, false));
            return manager;
        }

        [Fact]
        public void SectionsAreReadAndChangedInTheLoadedProfile()
        {
            OptionManager manager = Start(ModuleType.typeDM, 0);
            CfgWfGeneral clsGeneral;
            manager.GetCfgWfGeneral(out clsGeneral);
            clsGeneral.XML.SelectSingleNode("/General/Enabled").InnerText = "0";
            Assert.Equal(Return.retSuccess, manager.SetCfgWfGeneral(clsGeneral));
            CfgDvDevice clsDevice;
            Assert.Equal(Return.retSuccess, manager.GetCfgDvDevice("DS-5000/5000iD", out clsDevice));
            ((CfgElementBase)clsDevice.hstElementList["113"]).XML.SelectSingleNode("/Element/Value").InnerText = "1";
            Assert.Equal(Return.retSuccess, manager.SetCfgDvDevice(clsDevice));

            // Both edits land under AuthorInformation, while the same General node under
            // TranscriptionInformation keeps its value of "1".
            Assert.Equal("0", manager.OdProfileData.getXmlNode("/Profile/AuthorInformation/Workflow/General/Enabled").InnerText);
            Assert.Equal("1", manager.OdProfileData.getXmlNode("/Profile/AuthorInformation/Device/DeviceList/Device/ElementList/Element/Value").InnerText);
            Assert.Equal("1", manager.OdProfileData.getXmlNode("/Profile/TranscriptionInformation/Workflow/General/Enabled").InnerText);
            // A device name that isn't in the profile yields retError and sets the out value to
            // null.
            Assert.Equal(Return.retError, manager.GetCfgDvDevice("DS-1", out clsDevice));
            Assert.Null(clsDevice);
        }

        [Fact]
        public void NewFolderIsAddedAndTheDictationModuleWritesItsAttributeFile()
        {
            OptionManager manager = Start(ModuleType.typeDM, 0);
            string strFolder = Path.Combine(Setup.Root, "custom");
            Directory.CreateDirectory(strFolder);
            ArrayList arrFolders;
            // The fresh profile holds three folders: after one is appended the list has four, and
            // the new folder sits at index 3.
            manager.GetCfgFdFolderList(out arrFolders);
            CfgFdFolder clsFolder;
            manager.CreateCfgFdFolder(out clsFolder);
            clsFolder.uiType = 1000;
            clsFolder.strName = "Custom";
            clsFolder.strPath = strFolder;
            clsFolder.uiEncryption = 1;
            clsFolder.uiOwnership = 1;
            arrFolders.Add(clsFolder);

            Assert.Equal(Return.retSuccess, manager.SetCfgFdFolders(arrFolders));

            manager.GetCfgFdFolderList(out arrFolders);
            Assert.Equal(4, arrFolders.Count);
            Assert.Equal("Custom", ((CfgFdFolder)arrFolders[3]).strName);
            // The dictation module writes FolderAttribute.xml into the new folder, with Encryption
            // and Ownership nodes.
            XmlDocument xdAttribute = Setup.Load(Path.Combine(strFolder, "FolderAttribute.xml"));
            Assert.NotNull(xdAttribute.SelectSingleNode("/FolderAttribute/Encryption"));
            Assert.NotNull(xdAttribute.SelectSingleNode("/FolderAttribute/Ownership"));

            // Start deletes the temp root and the custom folder with it, so the folder is created
            // again before the transcription module points its first folder there; this module
            // writes no attribute file.
            manager = Start(ModuleType.typeTM, 0);
            Directory.CreateDirectory(strFolder);
            manager.GetCfgFdFolderList(out arrFolders);
            ((CfgFdFolder)arrFolders[0]).strPath = strFolder;
            Assert.Equal(Return.retSuccess, manager.SetCfgFdFolders(arrFolders));
            Assert.False(File.Exists(Path.Combine(strFolder, "FolderAttribute.xml")));
        }

        [Fact]
        public void AliasesAreTurnedIntoFoldersAndBack()
        {
            OptionManager manager = Start(ModuleType.typeDM, 0);
            string strDir, strAlias;

            // Alias2Dir replaces a known alias with its folder, so "[AppDataFolder]\Minoza\a.dss"
            // becomes AppData + "\Minoza\a.dss". It returns false for an alias it doesn't know.
            Assert.True(manager.Alias2Dir(@"[AppDataFolder]\Minoza\a.dss", out strDir));
            Assert.Equal(Setup.AppData + @"\Minoza\a.dss", strDir);
            Assert.False(manager.Alias2Dir(@"[RecordingData]\a.dss", out strDir));
            // Dir2Alias works the other way and drops the separator after the folder:
            // CommonAppData + "\a.dss" becomes "[CommonAppDataFolder]a.dss".
            Assert.True(manager.Dir2Alias(Setup.CommonAppData + @"\a.dss", out strAlias));
            Assert.Equal("[CommonAppDataFolder]a.dss", strAlias);

            // In all-user mode the common folder is written as the per-user alias.
            manager = Start(ModuleType.typeDM, 1);
            Assert.True(manager.Dir2Alias(Setup.CommonAppData + @"\a.dss", out strAlias));
            Assert.Equal("[AppDataFolder]a.dss", strAlias);
        }

        [Fact]
        public void NestedAliasFolderWinsByTheLongestMatch()
        {
            // Pointing this variable at a folder inside CommonAppData makes a per-user path nested
            // in the common one; the expected per-user alias shows that the longer folder is
            // matched.
            string strNested = Path.Combine(Setup.CommonAppData, "MinozaTestsConfig");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", strNested);
            try
            {
                OptionManager manager = Start(ModuleType.typeDM, 0);
                string strAlias;
                Assert.True(manager.Dir2Alias(strNested + @"\a.dss", out strAlias));
                Assert.Equal("[AppDataFolder]a.dss", strAlias);
            }
            finally
            {
                // Clearing the variable and deleting the folder keeps the nested path out of later
                // tests.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                Directory.Delete(strNested, true);
            }
        }

        [Fact]
        public void RoutingRuleAddressWithACommaIsRejectedInTheTranscriptionModule()
        {
            Assert.True(Start(ModuleType.typeDM, 0).AppropriateRoutingRuleMailAddress());
            OptionManager manager = Start(ModuleType.typeTM, 0);
            Assert.True(manager.AppropriateRoutingRuleMailAddress());

            SetRule(manager, "<Rule><MailTo><Address>a@example.org</Address></MailTo><MailBcc><Address>b@example.org</Address></MailBcc></Rule>");
            Assert.True(manager.AppropriateRoutingRuleMailAddress());
            // Single addresses in To and Bcc pass, but two addresses joined by a comma in one Cc
            // entry make the transcription module reject the rules.
            SetRule(manager, "<Rule><MailCc><Address>a@example.org,b@example.org</Address></MailCc></Rule>");
            Assert.False(manager.AppropriateRoutingRuleMailAddress());
        }

        /// <summary>
        /// Replaces the whole author rule list with the given XML and stores the routing section,
        /// so each call discards the rule set by the call before it.
        /// </summary>
        private static void SetRule(OptionManager manager, string strRule)
        {
            CfgWfRouting clsRouting;
            manager.GetCfgWfRouting(out clsRouting);
            clsRouting.XML.SelectSingleNode("/Routing/AuthorRule/RuleList").InnerXml = strRule;
            Assert.Equal(Return.retSuccess, manager.SetCfgWfRouting(clsRouting));
        }
    }
}
