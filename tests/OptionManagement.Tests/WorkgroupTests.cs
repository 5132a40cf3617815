/*
 * Checks how a workgroup OptionManager keeps the local profile, its ".repo" replica and the
 * repository copy in step. Initialize pulls repository changes into the local profile and the
 * replica. Terminate merges local changes into the repository. SyncedProfile starts all three
 * copies equal, and each test then alters the repository or the local status before it calls
 * Initialize or Terminate.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace OptionManagement.Tests
{
    public class WorkgroupTests
    {
        private const string cstrGeneral = "/Profile/AuthorInformation/Workflow/General/Enabled";
        private const string cstrLastFolder = "/Profile/AuthorInformation/ApplicationStatus/LastFolder";

        /// <summary>A profile of this user that the repository, the local folder and the replica share.</summary>
        private static XmlDocument SyncedProfile()
        {
            // Saves one document to all three places, so no copy counts as changed. The Author id
            // is enabled and its LoginID is set to the current user. The document is returned so a
            // test can alter it and save it to the repository alone.
            Setup.Workgroup();
            XmlDocument xdBase = Setup.DefaultProfile();
            XmlElement xeAuthor = (XmlElement)xdBase.SelectSingleNode("/Profile/IdInformation/Property/Author");
            xeAuthor.SetAttribute("enable", "1");
            Setup.SetText(xdBase, "/Profile/IdInformation/Property/Author/UserIdentifier/LoginID", Environment.UserName);
            Setup.Save(xdBase, Setup.RepositoryProfile);
            Setup.Save(xdBase, Setup.LocalProfile);
            Setup.Save(xdBase, Setup.LocalProfile + ".repo");
            return xdBase;
        }

        private static void SaveStatus(OptionManager manager, string strLastFolder)
        {
            // Stores a status section that holds only LastFolder, with empty group and fixed
            // attributes.
            CfgApplicationStatus clsStatus = new CfgApplicationStatus();
            clsStatus.XML.LoadXml("<ApplicationStatus group=\"\" fixed=\"\"><LastFolder>" + strLastFolder + "</LastFolder></ApplicationStatus>");
            Assert.Equal(Return.retSuccess, manager.SetCfgApplicationStatus(clsStatus));
        }

        [Fact]
        public void FirstStartPublishesTheLocalProfileAtTerminate()
        {
            // No profile exists yet in either place. Terminate creates the repository profile with
            // the stored status and an enabled id, and the replica matches that file character for
            // character.
            Setup.Workgroup();
            OptionManager manager = new OptionManager();
            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));
            SaveStatus(manager, "2");

            Assert.Equal(Return.retSuccess, manager.Terminate());

            XmlDocument xdRepository = Setup.Load(Setup.RepositoryProfile);
            Assert.Equal("2", Setup.Text(xdRepository, cstrLastFolder));
            Assert.Equal("1", xdRepository.SelectSingleNode("/Profile/IdInformation/Property/Author/@enable").Value);
            Assert.Equal(File.ReadAllText(Setup.RepositoryProfile), File.ReadAllText(Setup.LocalProfile + ".repo"));
        }

        [Fact]
        public void StartTakesTheRepositorysChangesAndAnUnchangedTerminateWritesNothing()
        {
            XmlDocument xdRepository = SyncedProfile();
            // Only the repository changes General to "2"; Initialize copies the change into both
            // the local profile and the replica.
            Setup.SetText(xdRepository, cstrGeneral, "2");
            xdRepository.Save(Setup.RepositoryProfile);
            OptionManager manager = new OptionManager();

            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));

            Assert.Equal("2", Setup.Text(Setup.Load(Setup.LocalProfile), cstrGeneral));
            Assert.Equal("2", Setup.Text(Setup.Load(Setup.LocalProfile + ".repo"), cstrGeneral));
            Assert.Equal(Return.retSuccess, manager.Terminate());
            // Nothing changed locally, and Terminate leaves no .bak file beside the repository
            // profile.
            Assert.False(File.Exists(Setup.RepositoryProfile + ".bak"));

            // A repository profile that cannot be opened for writing is flagged not writable.
            using (new FileStream(Setup.RepositoryProfile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                manager = new OptionManager();
                Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));
                Assert.False((bool)Setup.Field(manager, "repositoryWriteEnabled"));
            }
        }

        [Fact]
        public void TerminateSendsLocalChangesAndTakesTheRepositorysOthers()
        {
            SyncedProfile();
            OptionManager manager = new OptionManager();
            manager.Initialize(ModuleType.typeDM, false);
            // Locally LastFolder becomes "2", while the repository sets General to "3" and
            // LastFolder to "5". After Terminate both copies hold LastFolder "2" and General "3":
            // where both sides changed a node the local value wins, and the repository's other
            // changes come back into the local profile.
            SaveStatus(manager, "2");
            // Meanwhile another machine changes the repository, once in the same node.
            XmlDocument xdRepository = Setup.Load(Setup.RepositoryProfile);
            Setup.SetText(xdRepository, cstrGeneral, "3");
            Setup.SetText(xdRepository, cstrLastFolder, "5");
            xdRepository.Save(Setup.RepositoryProfile);

            Assert.Equal(Return.retSuccess, manager.Terminate());

            xdRepository = Setup.Load(Setup.RepositoryProfile);
            XmlDocument xdLocal = Setup.Load(Setup.LocalProfile);
            Assert.Equal("2", Setup.Text(xdRepository, cstrLastFolder));
            Assert.Equal("2", Setup.Text(xdLocal, cstrLastFolder));
            Assert.Equal("3", Setup.Text(xdLocal, cstrGeneral));
            Assert.Equal("3", Setup.Text(xdRepository, cstrGeneral));
        }

        [Fact]
        public void RepositoryProfileWithItsIdDisabledIsRepairedAtTerminate()
        {
            // The repository copy has enable="0" on its Author id; Terminate writes it back with
            // enable="1" and with the local status "4".
            XmlDocument xdRepository = SyncedProfile();
            ((XmlElement)xdRepository.SelectSingleNode("/Profile/IdInformation/Property/Author")).SetAttribute("enable", "0");
            xdRepository.Save(Setup.RepositoryProfile);
            OptionManager manager = new OptionManager();
            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));
            SaveStatus(manager, "4");

            Assert.Equal(Return.retSuccess, manager.Terminate());

            xdRepository = Setup.Load(Setup.RepositoryProfile);
            Assert.Equal("1", xdRepository.SelectSingleNode("/Profile/IdInformation/Property/Author/@enable").Value);
            Assert.Equal("4", Setup.Text(xdRepository, cstrLastFolder));
        }

        [Fact]
        public void RepositoryProfileThatDoesNotParseIsDeletedAndPublishedAgain()
        {
            SyncedProfile();
            // With truncated XML, Initialize still succeeds but removes the unreadable repository
            // profile; Terminate then publishes a new one that carries the current login name.
            File.WriteAllText(Setup.RepositoryProfile, "<Profile><broken");
            OptionManager manager = new OptionManager();

            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));
            Assert.False(File.Exists(Setup.RepositoryProfile));

            Assert.Equal(Return.retSuccess, manager.Terminate());
            Assert.Equal(Environment.UserName, Setup.Text(Setup.Load(Setup.RepositoryProfile), "/Profile/IdInformation/Property/Author/UserIdentifier/LoginID"));
        }

        [Fact]
        public void RedirectFilePointsTheRegistryAtTheMovedRepository()
        {
            // The moved repository holds a profile with General "6", and Redirect.xml in the old
            // repository names the moved folder. Initialize rewrites the registry repository path
            // to the moved folder and loads that profile into the local one.
            XmlDocument xdMoved = SyncedProfile();
            string strMoved = Path.Combine(Setup.Root, "moved");
            Setup.SetText(xdMoved, cstrGeneral, "6");
            Setup.Save(xdMoved, Path.Combine(strMoved, "Users", Environment.UserName + ".xml"));
            XmlDocument xdRedirect = new XmlDocument();
            xdRedirect.LoadXml("<Redirect><NewRepository>" + strMoved + "</NewRepository></Redirect>");
            xdRedirect.Save(Path.Combine(Setup.Repository, "Redirect.xml"));

            Assert.Equal(Return.retSuccess, new OptionManager().Initialize(ModuleType.typeDM, false));

            Assert.Equal(strMoved, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Minoza\Repository").GetValue("Path"));
            Assert.Equal("6", Setup.Text(Setup.Load(Setup.LocalProfile), cstrGeneral));
        }

        [Fact]
        public void MissingRepositoryFolderFallsBackToTheLocalProfileAndTerminateFails()
        {
            // Without the repository folder, Initialize works from the local profile, but
            // Terminate returns retError and doesn't create the folder.
            SyncedProfile();
            Directory.Delete(Setup.Repository, true);
            OptionManager manager = new OptionManager();

            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, false));
            SaveStatus(manager, "2");

            Assert.Equal(Return.retError, manager.Terminate());
            Assert.False(Directory.Exists(Setup.Repository));
        }

        [Fact]
        public void NotificationModeMergesNothingAndWritesNothing()
        {
            XmlDocument xdRepository = SyncedProfile();
            Setup.SetText(xdRepository, cstrGeneral, "2");
            xdRepository.Save(Setup.RepositoryProfile);
            OptionManager manager = new OptionManager();

            // With true as the second argument, the repository's "2" is never merged: the local
            // profile keeps "1" after both Initialize and Terminate, and no .bak file is written.
            Assert.Equal(Return.retSuccess, manager.Initialize(ModuleType.typeDM, true));
            Assert.Equal("1", Setup.Text(Setup.Load(Setup.LocalProfile), cstrGeneral));

            Assert.Equal(Return.retSuccess, manager.Terminate());
            Assert.Equal("1", Setup.Text(Setup.Load(Setup.LocalProfile), cstrGeneral));
            Assert.False(File.Exists(Setup.RepositoryProfile + ".bak"));
        }
    }
}
