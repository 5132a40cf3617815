/*
 * xUnit tests of OptionMerge and GroupApplyProfile, which combine a destination profile with a
 * source profile held by two OptionManager instances. Open saves a prepared document under
 * Setup.Root and opens it by path. Value reads a node's text from the manager's in-memory profile.
 * Append adds raw XML under an existing node. Each test changes a few nodes of default profiles,
 * runs one merge and checks the destination in memory. The assertions show which source nodes a
 * merge takes, which destination nodes it keeps, and how group and fixed attributes steer it.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Xunit;

namespace OptionManagement.Tests
{
    public class MergeTests
    {
        /// <summary>
        /// Root of the author section, where most paths in these tests start.
        /// </summary>
        private const string cstrUser = "/Profile/AuthorInformation";

        /// <summary>Saves the profile and opens it with the manager.</summary>
        private static OptionManager Open(XmlDocument xdProfile, string strName)
        {
            string strPath = Path.Combine(Setup.Root, strName + ".xml");
            Setup.Save(xdProfile, strPath);
            // Every profile goes to the same folder, so the profiles of one test need different
            // names.
            return Setup.Open(strPath, UserType.Author);
        }

        private static string Value(OptionManager manager, string strXPath)
        {
            // If getXmlNode gives null, reading InnerText throws and the test fails.
            return manager.OdProfileData.getXmlNode(strXPath).InnerText;
        }

        private static void Append(XmlDocument xdoc, string strXPath, string strXml)
        {
            XmlNode xn = xdoc.SelectSingleNode(strXPath);
            // Appending to InnerXml reparses the node's whole content, so strXml must be
            // well-formed there.
            xn.InnerXml += strXml;
        }

        [Fact]
        public void MergeAddsWhatTheDestinationLacksAndTakesGroupLockedNodes()
        {
            Setup.Standalone(0);
            XmlDocument xdSrc = Setup.DefaultProfile();
            // The source gains items that the destination lacks: a folder of a new type and a
            // second mail profile and FTP profile.
            Append(xdSrc, cstrUser + "/FolderDesign/FolderList", "<Folder type=\"1000\" parent=\"0\"><Name><Name>Custom</Name></Name></Folder>");
            Append(xdSrc, cstrUser + "/MailFtp/Email/Email/ProfileList", "<Profile id=\"2\"><Account>sales</Account></Profile>");
            Append(xdSrc, cstrUser + "/MailFtp/FTP/FTP/ProfileList", "<Profile id=\"2\"><Server>ftp</Server></Profile>");
            // ButtonColor and ProfileLock carry a group attribute and new values, which the merge
            // must bring into the destination.
            XmlElement xeColor = (XmlElement)xdSrc.SelectSingleNode(cstrUser + "/FolderDesign/ButtonColor");
            xeColor.SetAttribute("group", "Sales");
            xeColor.InnerText = "5";
            XmlElement xeLock = (XmlElement)xdSrc.SelectSingleNode("/Profile/IdInformation/Management/ProfileLock");
            xeLock.SetAttribute("group", "Sales");
            xeLock.InnerText = "1";
            // A group node is found by its names and ids alone: a slash in the device name, and
            // an ancestor whose lock differs from the destination's.
            ((XmlElement)xdSrc.SelectSingleNode(cstrUser + "/Device/DeviceList/Device")).SetAttribute("group", "Sales");
            ((XmlElement)xdSrc.SelectSingleNode(cstrUser + "/UserSetting")).SetAttribute("group", "Sales");
            XmlElement xeLanguage = (XmlElement)xdSrc.SelectSingleNode(cstrUser + "/UserSetting/General/LanguageSelection/Language");
            xeLanguage.SetAttribute("group", "Sales");
            xeLanguage.SetAttribute("fixed", "");
            xeLanguage.InnerText = "FRA";
            XmlDocument xdDst = Setup.DefaultProfile();
            ((XmlElement)xdDst.SelectSingleNode(cstrUser + "/UserSetting/General/LanguageSelection/Language")).SetAttribute("fixed", "");
            OptionManager dst = Open(xdDst, "dst");

            // Merge returns true, and the results are read from dst's in-memory profile, not from
            // the saved file.
            Assert.True(new OptionMerge().Merge(dst, Open(xdSrc, "src")));

            Assert.Equal("Custom", Value(dst, cstrUser + "/FolderDesign/FolderList/Folder[@type='1000']/Name"));
            Assert.Equal("sales", Value(dst, cstrUser + "/MailFtp/Email/Email/ProfileList/Profile[@id='2']"));
            Assert.Equal("ftp", Value(dst, cstrUser + "/MailFtp/FTP/FTP/ProfileList/Profile[@id='2']"));
            Assert.Equal("5", Value(dst, cstrUser + "/FolderDesign/ButtonColor[@group='Sales']"));
            Assert.Equal("1", Value(dst, "/Profile/IdInformation/Management/ProfileLock[@group='Sales']"));
            // A count of two shows the added profile with id 2 was not duplicated by the merge.
            Assert.Equal(2, dst.OdProfileData.XML.SelectNodes(cstrUser + "/MailFtp/Email/Email/ProfileList/Profile").Count);
            Assert.NotNull(dst.OdProfileData.getXmlNode(cstrUser + "/Device/DeviceList/Device[@group='Sales']"));
            // The source's group-marked language FRA is expected in the destination, although the
            // destination had its own language node.
            Assert.Equal("FRA", Value(dst, cstrUser + "/UserSetting/General/LanguageSelection/Language[@group='Sales']"));
        }

        [Fact]
        public void ReplaceTakesTheSourceSectionKeepingTheUsersOwnSettingsAndCopiesTheLocks()
        {
            Setup.Standalone(0);
            XmlDocument xdDst = Setup.DefaultProfile();
            // FRA is the user's own setting, which Replace must keep. The workflow value 0 is
            // meant to be overwritten by the source's 3.
            Setup.SetText(xdDst, cstrUser + "/UserSetting/General/LanguageSelection/Language", "FRA");
            Setup.SetText(xdDst, cstrUser + "/Workflow/General/Enabled", "0");
            XmlDocument xdSrc = Setup.DefaultProfile();
            Setup.SetText(xdSrc, cstrUser + "/Workflow/General/Enabled", "3");
            // The group and fixed attributes on these source nodes are the locks that Replace must
            // copy.
            XmlElement xeAuthor = (XmlElement)xdSrc.SelectSingleNode(cstrUser + "/Workflow/Author/Enabled");
            xeAuthor.SetAttribute("group", "Sales");
            xeAuthor.SetAttribute("fixed", "1");
            ((XmlElement)xdSrc.SelectSingleNode("/Profile/IdInformation/Property/Author/UserIdentifier")).SetAttribute("group", "Sales");
            OptionManager dst = Open(xdDst, "dst");
            OptionMerge merge = new OptionMerge();

            Assert.True(merge.Replace(dst, Open(xdSrc, "src")));

            Assert.Equal("3", Value(dst, cstrUser + "/Workflow/General/Enabled"));
            Assert.Equal("FRA", Value(dst, cstrUser + "/UserSetting/General/LanguageSelection/Language"));
            Assert.NotNull(dst.OdProfileData.getXmlNode(cstrUser + "/Workflow/Author/Enabled[@group='Sales'][@fixed='1']"));
            Assert.NotNull(dst.OdProfileData.getXmlNode("/Profile/IdInformation/Property/Author/UserIdentifier[@group='Sales']"));

            // With no source the default's section is taken.
            Assert.True(merge.ReplaceXXX(dst, null));
            // The workflow value becomes the default's 1 instead of the source's 3, while FRA
            // still survives as a user setting.
            Assert.Equal("1", Value(dst, cstrUser + "/Workflow/General/Enabled"));
            Assert.Equal("FRA", Value(dst, cstrUser + "/UserSetting/General/LanguageSelection/Language"));
        }

        [Fact]
        public void InitTellsWhetherTheUserSectionIsThere()
        {
            Setup.Standalone(0);
            XmlDocument xdProfile = Setup.DefaultProfile();
            OptionMerge merge = new OptionMerge();
            // Init returns true while the AuthorInformation section exists.
            Assert.True(merge.Init(Open(xdProfile, "with")));

            // The same document is reused with that section removed and saved under another name.
            xdProfile.DocumentElement.RemoveChild(xdProfile.SelectSingleNode(cstrUser));
            Assert.False(merge.Init(Open(xdProfile, "without")));
        }

        [Fact]
        public void CopyOtherSuccessionCarriesThePerUserNodes()
        {
            Setup.Standalone(0);
            // There are three separate default documents, and only the source is changed.
            XmlDocument xdDefault = Setup.DefaultProfile();
            XmlDocument xdDest = Setup.DefaultProfile();
            XmlDocument xdSrc = Setup.DefaultProfile();
            // Each changed source value is a per-user setting: login ID, language, received-mail
            // switch, last folder, a folder's auto-send and a device element.
            Setup.SetText(xdSrc, "/Profile/IdInformation/Property/Author/UserIdentifier/LoginID", "carol");
            Setup.SetText(xdSrc, cstrUser + "/UserSetting/General/LanguageSelection/Language", "FRA");
            Setup.SetText(xdSrc, cstrUser + "/Workflow/Receive/ReceivedDocument/Email/Enabled", "1");
            Setup.SetText(xdSrc, cstrUser + "/ApplicationStatus/LastFolder", "3");
            Setup.SetText(xdSrc, cstrUser + "/FolderDesign/FolderList/Folder[@type='2']/Actions/AutoSendViaEmail/Enabled", "1");
            Setup.SetText(xdSrc, cstrUser + "/Device/DeviceList/Device/ElementList/Element/Value", "1");
            // The source sets General to 0, but the destination is expected to keep 1, so this
            // node is not carried over.
            Setup.SetText(xdSrc, cstrUser + "/Workflow/General/Enabled", "0");

            // The method is static, works on raw XmlDocuments and changes xdDest in place.
            Assert.Equal(Return.retSuccess, OptionMerge.CopyOtherSuccession(UserManagementCategory.User, UserType.Author, xdDefault, xdDest, xdSrc, true));

            Assert.Equal("carol", Setup.Text(xdDest, "/Profile/IdInformation/Property/Author/UserIdentifier/LoginID"));
            Assert.Equal("FRA", Setup.Text(xdDest, cstrUser + "/UserSetting/General/LanguageSelection/Language"));
            Assert.Equal("1", Setup.Text(xdDest, cstrUser + "/Workflow/Receive/ReceivedDocument/Email/Enabled"));
            Assert.Equal("3", Setup.Text(xdDest, cstrUser + "/ApplicationStatus/LastFolder"));
            Assert.Equal("1", Setup.Text(xdDest, cstrUser + "/FolderDesign/FolderList/Folder[@type='2']/Actions/AutoSendViaEmail/Enabled"));
            Assert.Equal("1", Setup.Text(xdDest, cstrUser + "/Device/DeviceList/Device/ElementList/Element/Value"));
            Assert.Equal("1", Setup.Text(xdDest, cstrUser + "/Workflow/General/Enabled"));
        }

        [Fact]
        public void GroupApplyChangesExactlyTheListedSettings()
        {
            Setup.Standalone(0);
            XmlDocument xdSrc = Setup.DefaultProfile();
            // Most keys concern folder type 2. Folder 3's name change has no key, so the
            // destination keeps its own name, Finished.
            string strFolder2 = cstrUser + "/FolderDesign/FolderList/Folder[@type='2']";
            Setup.SetText(xdSrc, strFolder2 + "/Name/Name", "Shared");
            Setup.SetText(xdSrc, strFolder2 + "/Enabled/Enabled", "0");
            ((XmlElement)xdSrc.SelectSingleNode(strFolder2 + "/Enabled")).SetAttribute("group", "Sales");
            // The keys name MP3 and WAV only. MP3 is in the source and is added, and WAV is not
            // and would be removed. Types with no key keep the destination's state, as in
            // OptionMergeList.DocumentTypes.
            Setup.SetText(xdSrc, strFolder2 + "/DocumentType/DocumentType", "DSS,MP3");
            Setup.SetText(xdSrc, cstrUser + "/FolderDesign/FolderList/Folder[@type='3']/Name/Name", "Other");
            // Five settings are set to 0, but keys exist only for General, AutoUpdate and Logging,
            // so Download and Permission keep their destination value 1.
            foreach (string strSetting in new[] { "/Workflow/General/Enabled", "/Workflow/Download/Enabled",
                "/Update/DictationModule/AutoUpdate", "/Management/Logging/Enabled", "/Management/Permission/Enabled" })
            {
                Setup.SetText(xdSrc, cstrUser + strSetting, "0");
            }
            // The list is replaced by a group-marked list that holds only id 7, which its Locked
            // key must carry over as a whole.
            XmlElement xeList = (XmlElement)xdSrc.SelectSingleNode(cstrUser + "/MailFtp/Email/Email/ProfileList");
            xeList.SetAttribute("group", "Sales");
            xeList.InnerXml = "<Profile id=\"7\" />";
            Setup.SetText(xdSrc, cstrUser + "/Device/DeviceList/Device/ElementList/Element/Value", "1");
            // A second model whose name begins with the first one's.
            string strDevice2 = "<Device name=\"DS-5000/5000iD2\"><ElementList><Element type=\"114\" id=\"14\"><Value>{0}</Value></Element></ElementList></Device>";
            Append(xdSrc, cstrUser + "/Device/DeviceList", string.Format(strDevice2, 1));
            XmlDocument xdDst = Setup.DefaultProfile();
            // The destination already has the second model with 0, so the value 1 can come only
            // through that model's own key.
            Append(xdDst, cstrUser + "/Device/DeviceList", string.Format(strDevice2, 0));
            OptionManager dst = Open(xdDst, "dst");
            Hashtable tbl = new Hashtable();
            // Device keys join the model name, the element type number and Value. Because one
            // model name begins with the other, the keys must be told apart by the full name.
            foreach (string strKey in new[] { "Folder.2.Name.Name", "Folder.2.Enabled.Locked",
                "Folder.2.DocumentType.DocumentType.MP3", "Folder.2.DocumentType.DocumentType.WAV",
                "WORKFLOW.General.Enabled", "EmailFTP.EMail.Email.ProfileList.Locked", "DEVICE.DS-5000/5000iD.113.Value", "DEVICE.DS-5000/5000iD2.114.Value",
                "UPDATE.DictationModule.AutoUpdate", "MANAGEMENT.Logging.Enabled" })
            {
                tbl[strKey] = true;
            }

            Assert.True(GroupApplyProfile.Exec(dst, Open(xdSrc, "src"), tbl));

            Assert.Equal("Shared", Value(dst, strFolder2 + "/Name/Name"));
            Assert.Equal("0", Value(dst, strFolder2 + "/Enabled[@group='Sales']/Enabled"));
            // Sorting makes the check independent of list order, since added types are appended.
            Assert.Equal(new[] { "DS2", "DSS", "MP3" }, Sorted(Value(dst, strFolder2 + "/DocumentType/DocumentType")));
            Assert.Equal("Finished", Value(dst, cstrUser + "/FolderDesign/FolderList/Folder[@type='3']/Name/Name"));
            Assert.Equal("0", Value(dst, cstrUser + "/Workflow/General/Enabled"));
            Assert.Equal("1", Value(dst, cstrUser + "/Workflow/Download/Enabled"));
            Assert.NotNull(dst.OdProfileData.getXmlNode(cstrUser + "/MailFtp/Email/Email/ProfileList[@group='Sales']/Profile[@id='7']"));
            Assert.Equal("1", Value(dst, cstrUser + "/Device/DeviceList/Device/ElementList/Element/Value"));
            // The second model gets its own value, and the first model's element is unaffected by
            // the longer name.
            Assert.Equal("1", Value(dst, cstrUser + "/Device/DeviceList/Device[@name='DS-5000/5000iD2']/ElementList/Element/Value"));
            Assert.Equal("0", Value(dst, cstrUser + "/Update/DictationModule/AutoUpdate"));
            Assert.Equal("0", Value(dst, cstrUser + "/Management/Logging/Enabled"));
            Assert.Equal("1", Value(dst, cstrUser + "/Management/Permission/Enabled"));
        }

        private static string[] Sorted(string strList)
        {
            string[] arr = strList.Split(',');
            // The ordinal sort gives a fixed order, whatever the current culture.
            Array.Sort(arr, StringComparer.Ordinal);
            return arr;
        }

        [Fact]
        public void FolderGroupApplyMergeTakesAUserFolderOnlyWhenItAppliesToTheMembersElseTheDefault()
        {
            Setup.Standalone(0);
            ArrayList arrDefault;
            // Both folder lists are read from default profiles and start with the same content.
            Open(Setup.DefaultProfile(), "default").GetCfgFdFolderList(out arrDefault);
            ArrayList arrUser;
            Open(Setup.DefaultProfile(), "user").GetCfgFdFolderList(out arrUser);
            // The user list drops its first folder and marks its new first item as applying to the
            // members.
            arrUser.RemoveAt(0);
            ((CfgFdFolder)arrUser[0]).uiApplytothemembers = 1;

            ArrayList arrMerged = GroupApplyProfile.FolderGroupApplyMerge(arrUser, arrDefault);

            // Expected result: the default's first and third folders, with the marked user folder
            // in the second place. An unmarked user folder gives way to the default.
            Assert.Equal(new object[] { arrDefault[0], arrUser[0], arrDefault[2] }, arrMerged.ToArray());
        }
    }
}
