/*
 * Merges and replaces per-user option profiles held as XML documents. Merge takes the Author or
 * Transcription section of two profiles and adds source custom folders, email and FTP profiles
 * missing from the destination. It then copies group-locked nodes and the IdInformation locks from
 * source to destination. Replace builds a new destination document whose user section comes from
 * the source, or from the defaults when no source is given. CopyOtherSuccession then carries over
 * the old destination's identifiers, receive, mail and routing settings, and lock status is copied
 * last. Most lock helpers turn nodes into absolute XPaths with createXPath and listupXPath, then
 * strip the group and fixed predicates with filterXPath so the same path selects the matching node
 * in either document.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;
using DSS.DSSLogger;

namespace OptionManagement
{
    /// <summary>
    /// Holds no instance state; every instance method works only on the nodes and managers passed
    /// in, and the static helpers share only the logger.
    /// </summary>
    public class OptionMerge
    {
        /// <summary>
        /// Shared by the static helpers: ReplaceNode and ReplaceAutoSend log here when a path
        /// selects nothing, and CopyOtherSuccession logs its end.
        /// </summary>
        private static IDssLog iDssLog_ = LogManager.GetFileLogger(ComponentType.System);

        /// <summary>
        /// Formatted with AuthorInformation or TranscriptionInformation to give the root of one
        /// user's section, for example "/Profile/AuthorInformation".
        /// </summary>
        private const string cstrUserTopXPath = "/Profile/{0}";
        private const string cstrAuthorInfo = "AuthorInformation";
        private const string cstrTranscInfo = "TranscriptionInformation";
        private const string cstrAuthor = "Author";
        private const string cstrTransc = "Transcriptionist";
        /// <summary>
        /// Formatted with Author or Transcriptionist; the second form reaches only the
        /// UserIdentifier child, while the first copies the whole Property entry.
        /// </summary>
        private const string cstrIdTopXPath = "/Profile/IdInformation/Property/{0}";
        private const string cstrIdUserXPath = "/Profile/IdInformation/Property/{0}/UserIdentifier";
        /// <summary>
        /// Both searches start with "//", so even when run from a section node they cover the whole
        /// owner document; filterXPath later keeps only paths inside the wanted section.
        /// </summary>
        private const string cstrSearchGroupAtrbXPath = "//*[@group]";
        private const string cstrSearchFixedAtrbXPath = "//*[@fixed]";
        private const string cstrAttributeGroup = "group";
        private const string cstrAttributeFixed = "fixed";
        private const string cstrAttributeType = "type";
        private const string cstrAttributeParent = "parent";
        private const string cstrTagFolder = "Folder";
        private const string cstrTagProfileName = "ProfileName";
        private const string cstrTagProfile = "Profile";
        /// <summary>
        /// XmlDocument reports this as its Name, so createXPath stops its upward walk when it
        /// reaches the document node.
        /// </summary>
        private const string cstrRootNodeName = "#document";
        private const string cstrAttributeXPathFormat = "[@{0}={1}]";
        private const string cstrLockAttributeXPathPattern = @"\[@(group|fixed)=('[^']*'|concat\(('[^']*'|""'""|,)*\))\]";
        private const string cstrSlash = "/";
        private const string cstrAttributeStartChar = "[";
        /// <summary>
        /// XPath 1.0 turns both sides of &gt;= into numbers, so this selects Folder elements whose
        /// type is numerically 1000 or more, not a string comparison.
        /// </summary>
        private const string cstrCustomFolderXPath = "/Profile/{0}/FolderDesign/FolderList/Folder[@type>='1000']";
        private const string cstrEmailProfileXPath = "/Profile/{0}/MailFtp/Email/Email/ProfileList/Profile";
        private const string cstrFTPProfileXPath = "/Profile/{0}/MailFtp/FTP/FTP/ProfileList/Profile";
        private const string cstrTagFolderListXPath = "/Profile/{0}/FolderDesign/FolderList";
        private const string cstrTagEmailProfileListXPath = "/Profile/{0}/MailFtp/Email/Email/ProfileList";
        private const string cstrTagFtpProfileListXPath = "/Profile/{0}/MailFtp/FTP/FTP/ProfileList";
        private const string cstrIdInformationXPath = "/Profile/IdInformation";
        private const string cstrClassNameOptionMerge = "OptionMerge";
        private const string cstrMethodNameCopyOtherSuccession = "CopyOtherSuccession";
        private const string cstrErrorFailedSelectNodes = "SelectNodes is failed";
        private const string cstrMethodNameReplaceNode = "ReplaceNode";
        private const string cstrMethodNameReplaceAutoSend = "ReplaceAutoSend";
        private const string cstrInfoMethodEnd = "Method_End";

        public OptionMerge()
        {
        }

        /// <summary>
        /// Returns false on the first failed step; changes made by earlier steps stay in the
        /// destination document, as nothing is rolled back. The folder, email and FTP merges run
        /// before mergeGroupNode, which skips exactly those lists through IsMergeGroupNode.
        /// </summary>
        public bool Merge(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr)
        {
            if (clsDstOptMgr == null) { return false; }
            if (clsSrcOptMgr == null) { return false; }

            if (clsDstOptMgr.OdProfileData == null) { return false; }
            if (clsSrcOptMgr.OdProfileData == null) { return false; }

            StringBuilder strbXPathUserTop = new StringBuilder();
            // Any model type other than Author selects the Transcription section, and the same
            // section name is used for both profiles.
            strbXPathUserTop.AppendFormat(cstrUserTopXPath,
                (clsDstOptMgr.uiModelType == (uint)ServerModelType.Author) ? cstrAuthorInfo : cstrTranscInfo);
            
            XmlNode xnDst = clsDstOptMgr.OdProfileData.getXmlNode(strbXPathUserTop.ToString());
            XmlNode xnSrc = clsSrcOptMgr.OdProfileData.getXmlNode(strbXPathUserTop.ToString());
            if (xnDst == null || xnSrc == null) { return false; }

            // The section nodes passed down serve only to supply the section name and owner
            // document; the XPaths used below are absolute.
            if (!mergeFolder(xnDst, xnSrc)) { return false; }
            if (!mergeEmail(xnDst, xnSrc)) { return false; }
            if (!mergeFtp(xnDst, xnSrc)) { return false; }
            if (!mergeGroupNode(xnDst, xnSrc)) { return false; }

            // The IdInformation merge uses its own root, so filterXPath inside it keeps paths
            // containing "IdInformation" instead of the user section name.
            xnDst = clsDstOptMgr.OdProfileData.getXmlNode(cstrIdInformationXPath);
            xnSrc = clsSrcOptMgr.OdProfileData.getXmlNode(cstrIdInformationXPath);
            if (xnDst == null || xnSrc == null) { return false; }
            if (!mergeIdInformation(xnDst, xnSrc)) { return false; }

            return true;
        }

        /// <summary>
        /// Overload for the common case where source and destination share the same path.
        /// </summary>
        private static void ReplaceNode(string targetXPath, XmlDocument xdocSource, XmlDocument xdocDestination)
        {
            ReplaceNode(targetXPath, targetXPath, xdocSource, xdocDestination);
        }

        /// <summary>
        /// Only InnerXml is copied, so the destination element keeps its own attributes (including
        /// group and fixed) while its children are replaced. When either path selects nothing, the
        /// error is logged and the destination is left unchanged; no exception is raised.
        /// </summary>
        private static void ReplaceNode(string srcXPath, string destXPath, XmlDocument xdocSource, XmlDocument xdocDestination)
        {
            XmlNode destTarget = xdocDestination.SelectSingleNode(destXPath);
            XmlNode srcTarget = xdocSource.SelectSingleNode(srcXPath);
            if (destTarget == null || srcTarget == null) {
                string msg = string.Format("({0}, {1}) {2}", srcXPath, destXPath, cstrErrorFailedSelectNodes);
                iDssLog_.Error(cstrClassNameOptionMerge, cstrMethodNameReplaceNode, msg);
                return;
            }
            destTarget.InnerXml = srcTarget.InnerXml;
        }

        /// <summary>
        /// For each destination Folder, the four auto-send action nodes are taken from the source
        /// Folder with the same type, or from the default document's Folder with parent 2 and type
        /// 3 when the source has none. A type or parent value that is not an unsigned integer ends
        /// the whole method at once, leaving folders already processed updated.
        /// </summary>
        private static void ReplaceAutoSend(string targetXPath, XmlDocument xdocDefault, XmlDocument xdocSource, XmlDocument xdocDestination)
        {
            XmlNodeList xnlDest = xdocDestination.SelectNodes(targetXPath);
            XmlNodeList xnlSrc = xdocSource.SelectNodes(targetXPath);

            if (xnlSrc == null || xnlDest == null) {
                string msg = string.Format("({0}) {1}", targetXPath, cstrErrorFailedSelectNodes);
                iDssLog_.Error(cstrClassNameOptionMerge, cstrMethodNameReplaceAutoSend, msg);
                return;
            }

            // Fills in the folder list path, parent, type and action tail, e.g.
            // ".../Folder[@parent='1'][@type='1005']/Actions/AutoSendViaEmail".
            string strfmt = "{0}[@parent='{1}'][@type='{2}']{3}";
            StringBuilder strbDefault_ASE = new StringBuilder();
            StringBuilder strbDefault_ASM = new StringBuilder();
            StringBuilder strbDefault_ASF = new StringBuilder();
            StringBuilder strbDefault_ASB = new StringBuilder();
            // The default paths do not depend on the folder being processed, so they are built
            // once outside the loop.
            strbDefault_ASE.AppendFormat(strfmt, targetXPath, 2, 3, @"/Actions/AutoSendViaEmail");
            strbDefault_ASM.AppendFormat(strfmt, targetXPath, 2, 3, @"/Actions/AlternativeAutoMail");
            strbDefault_ASF.AppendFormat(strfmt, targetXPath, 2, 3, @"/Actions/AutoSendViaFTP");
            strbDefault_ASB.AppendFormat(strfmt, targetXPath, 2, 3, @"/Actions/AlternativeAutoFTP");

            StringBuilder strbDest_ASE = new StringBuilder();
            StringBuilder strbDest_ASM = new StringBuilder();
            StringBuilder strbDest_ASF = new StringBuilder();
            StringBuilder strbDest_ASB = new StringBuilder();
            // The destination builders are emptied and refilled for each folder instead of being
            // created again.
            foreach (XmlNode xnDest in xnlDest) {
                XmlAttributeCollection xac1 = xnDest.Attributes;

                uint uiType1;
                // The type and parent values are read from the destination folder; both are used
                // in the paths, but only type is compared with the source.
                if (!uint.TryParse(xac1[cstrAttributeType].Value, out uiType1)) { return; }

                uint uiParent;
                if (!uint.TryParse(xac1[cstrAttributeParent].Value, out uiParent)) { return; }

                strbDest_ASE.Remove(0, strbDest_ASE.Length);
                strbDest_ASM.Remove(0, strbDest_ASM.Length);
                strbDest_ASF.Remove(0, strbDest_ASF.Length);
                strbDest_ASB.Remove(0, strbDest_ASB.Length);

                // These paths are also used to read the source document, so the source Folder must
                // carry the same parent as well as the same type; otherwise ReplaceNode only logs
                // and copies nothing.
                strbDest_ASE.AppendFormat(strfmt, targetXPath, uiParent, uiType1, @"/Actions/AutoSendViaEmail");
                strbDest_ASM.AppendFormat(strfmt, targetXPath, uiParent, uiType1, @"/Actions/AlternativeAutoMail");
                strbDest_ASF.AppendFormat(strfmt, targetXPath, uiParent, uiType1, @"/Actions/AutoSendViaFTP");
                strbDest_ASB.AppendFormat(strfmt, targetXPath, uiParent, uiType1, @"/Actions/AlternativeAutoFTP");

                // Set when any source folder has a matching type; the first match wins and later
                // ones are not looked at.
                bool findHit = false;
                // element is found in "source"
                foreach (XmlNode xnSrc in xnlSrc) {
                    XmlAttributeCollection xac2 = xnSrc.Attributes;

                    uint uiType2;
                    if (!uint.TryParse(xac2[cstrAttributeType].Value, out uiType2)) { return; }

                    // Each ReplaceNode is followed by ReplaceLockAttribute because ReplaceNode
                    // leaves the destination element's own attributes untouched.
                    if (uiType2 == uiType1) {
                        // AutoSendViaEmail
                        ReplaceNode(strbDest_ASE.ToString(), xdocSource, xdocDestination);
                        ReplaceLockAttribute(strbDest_ASE.ToString(), xdocSource, xdocDestination);

                        // AlternativeAutoMail
                        ReplaceNode(strbDest_ASM.ToString(), xdocSource, xdocDestination);
                        ReplaceLockAttribute(strbDest_ASM.ToString(), xdocSource, xdocDestination);

                        // AutoSendViaFTP
                        ReplaceNode(strbDest_ASF.ToString(), xdocSource, xdocDestination);
                        ReplaceLockAttribute(strbDest_ASF.ToString(), xdocSource, xdocDestination);

                        // AlternativeAutoFTP
                        ReplaceNode(strbDest_ASB.ToString(), xdocSource, xdocDestination);
                        ReplaceLockAttribute(strbDest_ASB.ToString(), xdocSource, xdocDestination);

                        findHit = true;
                        break;
                    }
                }
                // Example: a destination folder with parent 1 and type 1005 that is absent from
                // the source gets its action children from the default document's
                // Folder[@parent='2'][@type='3'], copied into Folder[@parent='1'][@type='1005'].
                if (findHit == false) {
                    // AutoSendViaEmail
                    // element is not found in "source".
                    ReplaceNode(strbDefault_ASE.ToString(), strbDest_ASE.ToString(), xdocDefault, xdocDestination);
                    // The lock values here are read from the source document at the default-shaped
                    // path, not from the default document, so nothing changes when the source
                    // lacks that folder.
                    ReplaceLockAttribute(strbDefault_ASE.ToString(), strbDest_ASE.ToString(), xdocSource, xdocDestination);

                    // AlternativeAutoMail 
                    ReplaceNode(strbDefault_ASM.ToString(), strbDest_ASM.ToString(), xdocDefault, xdocDestination);
                    ReplaceLockAttribute(strbDefault_ASM.ToString(), strbDest_ASM.ToString(), xdocSource, xdocDestination);

                    // AutoSendViaFTP  
                    ReplaceNode(strbDefault_ASF.ToString(), strbDest_ASF.ToString(), xdocDefault, xdocDestination);
                    ReplaceLockAttribute(strbDefault_ASF.ToString(), strbDest_ASF.ToString(), xdocSource, xdocDestination);

                    // AlternativeAutoFTP
                    ReplaceNode(strbDefault_ASB.ToString(), strbDest_ASB.ToString(), xdocDefault, xdocDestination);
                    ReplaceLockAttribute(strbDefault_ASB.ToString(), strbDest_ASB.ToString(), xdocSource, xdocDestination);
                }
            }
        }

        /// <summary>
        /// Same-path overload used after copying a node whose path is the same in both documents.
        /// </summary>
        private static void ReplaceLockAttribute(string targetXPath, XmlDocument xdocSource, XmlDocument xdocDestination)
        {
            ReplaceLockAttribute(targetXPath, targetXPath, xdocSource, xdocDestination);
        }

        /// <summary>
        /// Only group and fixed values are copied, and only where both nodes already have that
        /// attribute; a missing attribute is neither added nor removed. Empty paths, null documents
        /// or unmatched nodes make it return without change.
        /// </summary>
        private static void ReplaceLockAttribute(string srcXPath, string destXPath, XmlDocument xdocSource, XmlDocument xdocDestination)
        {
            if (string.IsNullOrEmpty(srcXPath) || string.IsNullOrEmpty(destXPath)) { return; }
            if (xdocSource == null || xdocDestination == null) { return; }

            XmlNode xnSrc = xdocSource.SelectSingleNode(srcXPath);
            XmlNode xnDst = xdocDestination.SelectSingleNode(destXPath);

            // Group and fixed are handled separately, so one can be copied while the other is
            // skipped.
            if (xnSrc != null && xnDst != null) {
                XmlAttribute xaGroupSrc = xnSrc.Attributes[cstrAttributeGroup];
                XmlAttribute xaGroupDst = xnDst.Attributes[cstrAttributeGroup];
                if (xaGroupSrc != null && xaGroupDst != null) {
                    xaGroupDst.Value = xaGroupSrc.Value;
                }

                XmlAttribute xaFixedSrc = xnSrc.Attributes[cstrAttributeFixed];
                XmlAttribute xaFixedDst = xnDst.Attributes[cstrAttributeFixed];
                if (xaFixedSrc != null && xaFixedDst != null) {
                    xaFixedDst.Value = xaFixedSrc.Value;
                }
            }
        }

        /// <summary>
        /// Copies the GroupIdentifier entry under IdInformation for the chosen user type; note the
        /// parameters arrive as destination then source, while ReplaceNode takes source first.
        /// </summary>
        private static void ReplaceGroupProperty(UserType userType, XmlDocument xdocDest, XmlDocument xdocSrc)
        {
            StringBuilder strbUserTop = new StringBuilder();
            strbUserTop.AppendFormat(cstrUserTopXPath,
                (userType == UserType.Author) ? cstrAuthorInfo : cstrTranscInfo);

            StringBuilder strbUserTarget = new StringBuilder();
            strbUserTarget.AppendFormat(cstrIdTopXPath, (userType == UserType.Author) ? cstrAuthor : cstrTransc);
            strbUserTarget.Append(@"/GroupIdentifier");
            // Only GroupIdentifier is read or copied.
            ReplaceNode(strbUserTarget.ToString(), xdocSrc, xdocDest);
        }

        /// <summary>
        /// Copies the children of IdInformation/Management from the source document into the
        /// destination, keeping the destination element's attributes.
        /// </summary>
        private static void ReplaceIdInformationManagement(XmlDocument xdocDest, XmlDocument xdocSrc)
        {
            ReplaceNode(cstrIdInformationManagementXPath, xdocSrc, xdocDest);
        }

        private const string cstrIdInformationManagementXPath = "/Profile/IdInformation/Management";

        /// <summary>
        /// Copies a fixed list of per-user settings from xdocSrc into xdocDest node by node. Failed
        /// lookups are only logged by ReplaceNode, so the method always returns retSuccess. User
        /// types other than Author and Transcriptionist get nothing copied.
        /// </summary>
        public static Return CopyOtherSuccession(
              UserManagementCategory emUserCategory
            , UserType userType
            , XmlDocument xdocDefault
            , XmlDocument xdocDest
            , XmlDocument xdocSrc
            , bool profileCopy) 
        {
            // All user-section paths below are built on this prefix; strbXPath is cleared with
            // Remove before each new path and reused.
            StringBuilder strbUserTop = new StringBuilder();
            strbUserTop.AppendFormat(cstrUserTopXPath, (userType == UserType.Author) ? cstrAuthorInfo : cstrTranscInfo);

            StringBuilder strbXPath = new StringBuilder();

            // Identifier, receive, UserSetting, MailFtp and ApplicationStatus copies apply to both
            // user types; the auto-send, device and routing parts further down depend on the type.
            if (userType == UserType.Author || userType == UserType.Transcriptionist) {
                // Copy Profile Identifier 
                if (profileCopy) {
                    // The User category copies only the UserIdentifier child; any other category
                    // copies the whole Author or Transcriptionist property entry.
                    if (emUserCategory == UserManagementCategory.User) {
                        strbXPath.AppendFormat(cstrIdUserXPath, (userType == UserType.Author) ? cstrAuthor : cstrTransc);
                    }
                    else {
                        strbXPath.AppendFormat(cstrIdTopXPath, (userType == UserType.Author) ? cstrAuthor : cstrTransc);
                    }
                    // strbXPath is still empty before this branch, so no Remove is needed here.
                    ReplaceNode(strbXPath.ToString(), xdocSrc, xdocDest);
                }

                // Copy to Services that Receive Documents/Dictations
                StringBuilder strbReceive = new StringBuilder();
                strbReceive.Append(strbUserTop.ToString());
                strbReceive.Append(@"/Workflow/Receive");

                // Authors receive documents and transcriptionists receive dictations, so the
                // receive path ends in ReceivedDocument or ReceivedDictation.
                string strServerSection = string.Empty;
                if (userType == UserType.Author) {
                    strServerSection = @"/ReceivedDocument";
                }
                else if (userType == UserType.Transcriptionist) {
                    strServerSection = @"/ReceivedDictation";
                }
                strbReceive.Append(strServerSection);

                // Email
                strbXPath.Remove(0, strbXPath.Length);
                // Example for an Author:
                // "/Profile/AuthorInformation/Workflow/Receive/ReceivedDocument/Email".
                strbXPath.Append(strbReceive.ToString());
                strbXPath.Append(@"/Email");
                ReplaceNode(strbXPath.ToString(), xdocSrc, xdocDest);

                // FTP
                strbXPath.Remove(0, strbXPath.Length);
                strbXPath.Append(strbReceive.ToString());
                strbXPath.Append(@"/FTP");
                ReplaceNode(strbXPath.ToString(), xdocSrc, xdocDest);

                // UserSetting
                strbXPath.Remove(0, strbXPath.Length);
                strbXPath.Append(strbUserTop.ToString());
                strbXPath.Append(@"/UserSetting");
                ReplaceNode(strbXPath.ToString(), xdocSrc, xdocDest);

                // MailFtp Email
                strbXPath.Remove(0, strbXPath.Length);
                strbXPath.Append(strbUserTop.ToString());
                strbXPath.Append(@"/MailFtp/Email/Email");
                ReplaceNode(strbXPath.ToString(), xdocSrc, xdocDest);

                // MailFtp FTP
                strbXPath.Remove(0, strbXPath.Length);
                strbXPath.Append(strbUserTop.ToString());
                strbXPath.Append(@"/MailFtp/FTP/FTP");
                ReplaceNode(strbXPath.ToString(), xdocSrc, xdocDest);

                // ApplicationStatus
                strbXPath.Remove(0, strbXPath.Length);
                strbXPath.Append(strbUserTop.ToString());
                strbXPath.Append(@"/ApplicationStatus");
                ReplaceNode(strbXPath.ToString(), xdocSrc, xdocDest);
            }

            // AutoSend settings
            if (userType == UserType.Author) {
                // Auto-send actions live inside each folder, so they are handled per folder by
                // ReplaceAutoSend, which also uses the default document as a fallback.
                strbXPath.Remove(0, strbXPath.Length);
                strbXPath.Append(strbUserTop.ToString());
                strbXPath.Append(@"/FolderDesign/FolderList/Folder");
                ReplaceAutoSend(strbXPath.ToString(), xdocDefault, xdocSrc, xdocDest);

                strbXPath.Remove(0, strbXPath.Length);
                strbXPath.Append(strbUserTop.ToString());
                // The predicates are part of the path, so only the one device element with these
                // name, type and id values is copied.
                strbXPath.Append(@"/Device/DeviceList/Device[@name='DS-5000/5000iD']/ElementList/Element[@type='113'][@id='13']");
                ReplaceNode(strbXPath.ToString(), xdocSrc, xdocDest);
            } 
     
            // Routing rules are copied only for the Transcriptionist section.
            if (userType == UserType.Transcriptionist) {
                strbXPath.Remove(0, strbXPath.Length);
                strbXPath.Append(strbUserTop.ToString());
                strbXPath.Append(@"/Workflow/Routing/AuthorRule");
                ReplaceNode(strbXPath.ToString(), xdocSrc, xdocDest);
            }

            // Logged even when some of the copies above failed and were only logged as errors.
            iDssLog_.Info(cstrClassNameOptionMerge, cstrMethodNameCopyOtherSuccession, cstrInfoMethodEnd);
            return Return.retSuccess;
        }

        /// <summary>
        /// Follows the same steps as Replace below, on the same arguments.
        /// </summary>
        public bool ReplaceXXX(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr)
        {
            // arg chk
            if (clsDstOptMgr == null) { return false; }
            if (clsDstOptMgr.OdProfileData == null) { return false; }
            if (clsDstOptMgr.OdDefaultData == null) { return false; }
            if (clsSrcOptMgr != null) { if (clsSrcOptMgr.OdProfileData == null) { return false; } }

            // get user node top
            StringBuilder strbXPathUserTop = new StringBuilder();
            // Any model type other than Author selects the Transcription section.
            strbXPathUserTop.AppendFormat(cstrUserTopXPath, (clsDstOptMgr.uiModelType == (uint)ServerModelType.Author) ? cstrAuthorInfo : cstrTranscInfo);
            XmlNode xnDst = clsDstOptMgr.OdProfileData.getXmlNode(strbXPathUserTop.ToString());
            XmlNode xnSrc;
            if (clsSrcOptMgr != null) {
                xnSrc = clsSrcOptMgr.OdProfileData.getXmlNode(strbXPathUserTop.ToString());
            }
            else {
                xnSrc = clsDstOptMgr.OdDefaultData.getXmlNode(strbXPathUserTop.ToString());
            }
            if (xnDst == null || xnSrc == null) {
                return false;
            }

            // ReplaceNode
            XmlNode xnBuf = clsDstOptMgr.OdProfileData.XML.Clone();
            // Clone on an XmlDocument returns a deep copy, so the cast succeeds and the original
            // stays intact until the copy is assigned back.
            XmlDocument xdocBuf = (XmlDocument)xnBuf;
            XmlNode xnBufSpecific = xnBuf.SelectSingleNode(strbXPathUserTop.ToString());
            XmlNode xnBufParent = xnBufSpecific.ParentNode;
            // ImportNode is needed because the replacement section belongs to another document;
            // the earlier null check on xnDst makes sure the clone holds a section node at this
            // path.
            xnBufParent.ReplaceChild(xdocBuf.ImportNode(xnSrc, true), xnBufSpecific);

            // Passing the old destination document as the source keeps its identifiers, receive,
            // mail, status, auto-send, device and routing settings in the rebuilt document.
            CopyOtherSuccession(
                 UserManagementCategory.User
                , (UserType)clsDstOptMgr.uiModelType
                , clsDstOptMgr.OdDefaultData.XML
                , xdocBuf
                , clsDstOptMgr.OdProfileData.XML
                , true
                );

            // From here on OdProfileData.XML is the rebuilt document, which the following steps
            // read and change.
            clsDstOptMgr.OdProfileData.XML = xdocBuf;

            // Without a source manager, the Management entry of the old destination stays as is.
            if (clsSrcOptMgr != null) {
                ReplaceIdInformationManagement(clsDstOptMgr.OdProfileData.XML, clsSrcOptMgr.OdProfileData.XML);
            }

            XmlDocument xdSrc = null;
            if (clsSrcOptMgr != null) {
                xdSrc = clsSrcOptMgr.OdProfileData.XML;
            }
            else {
                xdSrc = clsDstOptMgr.OdDefaultData.XML;
            }
            // Lock status is taken from the source profile, or from the defaults when no source
            // manager was given.
            OptionLock.CopyLockStatus(
                  clsDstOptMgr.OdProfileData.XML
                , xdSrc
                , (UserType)clsDstOptMgr.uiModelType
                , true
                );

            return true;
        }

        /// <summary>
        /// Rebuilds the destination profile with the source's user section, or the default section
        /// when clsSrcOptMgr is null, and returns false only from the argument and section checks.
        /// </summary>
        public bool Replace(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr)
        {
            // arg chk
            if (clsDstOptMgr == null) { return false; }
            if (clsDstOptMgr.OdProfileData == null) { return false; }
            if (clsDstOptMgr.OdDefaultData == null) { return false; }
            if (clsSrcOptMgr != null) { if (clsSrcOptMgr.OdProfileData == null) { return false; } }

            // get user node top
            StringBuilder strbXPathUserTop = new StringBuilder();
            // The user section is chosen by the destination's model type and then looked up in
            // both documents.
            strbXPathUserTop.AppendFormat(cstrUserTopXPath, (clsDstOptMgr.uiModelType == (uint)ServerModelType.Author) ? cstrAuthorInfo : cstrTranscInfo);
            XmlNode xnDst = clsDstOptMgr.OdProfileData.getXmlNode(strbXPathUserTop.ToString());
            XmlNode xnSrc;
            if (clsSrcOptMgr != null) {
                xnSrc = clsSrcOptMgr.OdProfileData.getXmlNode(strbXPathUserTop.ToString());
            }
            else {
                xnSrc = clsDstOptMgr.OdDefaultData.getXmlNode(strbXPathUserTop.ToString());
            }
            if (xnDst == null || xnSrc == null) {
                return false;
            }

            // ReplaceNode
            XmlNode xnBuf = clsDstOptMgr.OdProfileData.XML.Clone();
            // The cast works because Clone on an XmlDocument yields an XmlDocument; all edits go
            // into this copy first.
            XmlDocument xdocBuf = (XmlDocument)xnBuf;
            XmlNode xnBufSpecific = xnBuf.SelectSingleNode(strbXPathUserTop.ToString());
            XmlNode xnBufParent = xnBufSpecific.ParentNode;
            // The imported copy of the source section takes the place of the clone's section,
            // under the same parent node.
            xnBufParent.ReplaceChild(xdocBuf.ImportNode(xnSrc, true), xnBufSpecific);

            // OdDefaultData is dereferenced here even when a source manager was given, so the
            // argument check above requires it.
            CopyOtherSuccession(
                 UserManagementCategory.User
                , (UserType)clsDstOptMgr.uiModelType
                , clsDstOptMgr.OdDefaultData.XML
                , xdocBuf
                , clsDstOptMgr.OdProfileData.XML
                , true
                );

            // The rebuilt copy becomes the destination's document only after CopyOtherSuccession
            // has filled it.
            clsDstOptMgr.OdProfileData.XML = xdocBuf;

            // The Management entry is copied from the source profile only; the defaults never
            // supply it.
            if (clsSrcOptMgr != null) {
                ReplaceIdInformationManagement(clsDstOptMgr.OdProfileData.XML, clsSrcOptMgr.OdProfileData.XML);
            }

            XmlDocument xdSrc = null;
            if (clsSrcOptMgr != null) {
                xdSrc = clsSrcOptMgr.OdProfileData.XML;
            }
            else {
                xdSrc = clsDstOptMgr.OdDefaultData.XML;
            }
            // Runs last, after the new document is in place and the Management entry is copied.
            OptionLock.CopyLockStatus(
                  clsDstOptMgr.OdProfileData.XML
                , xdSrc
                , (UserType)clsDstOptMgr.uiModelType
                , true
                );

            return true;
        }

        /// <summary>
        /// Changes nothing; reports whether the destination profile has the user section its model
        /// type needs.
        /// </summary>
        public bool Init(OptionManager clsDstOptMgr)
        {
            // arg chk
            if (clsDstOptMgr == null) { return false; }
            if (clsDstOptMgr.OdProfileData == null) { return false; }

            // get user node top
            StringBuilder strbXPathUserTop = new StringBuilder();
            strbXPathUserTop.AppendFormat(
                cstrUserTopXPath, (clsDstOptMgr.uiModelType == (uint)ServerModelType.Author) ? cstrAuthorInfo : cstrTranscInfo);
            XmlNode xnDst = clsDstOptMgr.OdProfileData.getXmlNode(strbXPathUserTop.ToString());
            if (xnDst == null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends each source custom folder whose type is not yet in the destination to the end of
        /// the destination FolderList; destination folders are left as they are. Two source folders
        /// with the same missing type are both appended.
        /// </summary>
        private bool mergeFolder(XmlNode xnDst, XmlNode xnSrc)
        {
            if (xnDst == null) { return false; }
            if (xnSrc == null) { return false; }

            // search custom folder by "ele"
            StringBuilder strbXPathDst = new StringBuilder();
            // The section name comes from xnDst, and the same absolute path is used on both sides,
            // so both profiles must share the user type.
            strbXPathDst.AppendFormat(cstrCustomFolderXPath, xnDst.Name);
            XmlNodeList xnlDst = xnDst.SelectNodes(strbXPathDst.ToString());
            XmlNodeList xnlSrc = xnSrc.SelectNodes(strbXPathDst.ToString());
            if (xnlDst == null || xnlSrc == null) { return false; }

            // A type or parent value that does not parse as an unsigned integer stops the merge
            // with false, leaving any folders already appended in place.
            foreach (XmlNode xn1 in xnlSrc) {
                XmlAttributeCollection xac1 = xn1.Attributes;

                uint uiType1;
                if (!uint.TryParse(xac1[cstrAttributeType].Value, out uiType1)) { return false; }

                uint uiParent;
                if (!uint.TryParse(xac1[cstrAttributeParent].Value, out uiParent)) { return false; }

                // element is found in "dest"
                bool bType = false;
                // Folders are matched by type only; the parsed parent value is not compared.
                foreach (XmlNode xn2 in xnlDst) {
                    XmlAttributeCollection xac2 = xn2.Attributes;

                    uint uiType2;
                    if (!uint.TryParse(xac2[cstrAttributeType].Value, out uiType2)) { return false; }

                    if (uiType1 == uiType2) {
                        bType = true;
                        break;
                    }
                }

                // The FolderList is looked up only when something has to be added, and its absence
                // fails the merge.
                if (bType == false) {
                    // "element" is not found in "dest".
                    // add element to "dest"
                    StringBuilder strbXPath = new StringBuilder();
                    strbXPath.AppendFormat(cstrTagFolderListXPath, xnDst.Name);
                    XmlNode xnDstFolderList = xnDst.SelectSingleNode(strbXPath.ToString());

                    if (xnDstFolderList == null) { return false; }

                    XmlDocument xdocOwn = xnDstFolderList.OwnerDocument;
                    // Imported into the destination's document first, as a node cannot be appended
                    // to a different document.
                    xnDstFolderList.AppendChild(xdocOwn.ImportNode(xn1, true));
                }

            }
            return true;
        }

        /// <summary>
        /// Adds source email profiles whose id is not yet among the destination profiles, by
        /// appending a copy to the destination ProfileList; existing profiles are not updated.
        /// </summary>
        private bool mergeEmail(XmlNode xnDst, XmlNode xnSrc)
        {
            if (xnDst == null) { return false; }
            if (xnSrc == null) { return false; }

            // search email profiles by "ele"
            StringBuilder strbXPathDst = new StringBuilder();
            // Profiles are found under the Email/Email/ProfileList path of the destination's
            // section name.
            strbXPathDst.AppendFormat(cstrEmailProfileXPath, xnDst.Name);
            XmlNodeList xnlDest = xnDst.SelectNodes(strbXPathDst.ToString());
            XmlNodeList xnlSrc = xnSrc.SelectNodes(strbXPathDst.ToString());
            if (xnlDest == null || xnlSrc == null) { return false; }

            // A profile without an id attribute on either side makes the whole merge return false.
            foreach (XmlNode xn1 in xnlSrc) {
                XmlAttribute xaId1 = xn1.Attributes["id"];
                if (xaId1 == null) { return false; }

                string strName1 = xaId1.Value;
                // iterate email profile in dest
                bool bName = false;
                foreach (XmlNode xn2 in xnlDest) {
                    XmlAttribute xaId2 = xn2.Attributes["id"];
                    if (xaId2 == null) { return false; }

                    string strName2 = xaId2.Value;
                    // string.Compare is case-sensitive, so ids differing only in letter case count
                    // as different profiles.
                    if (string.Compare(strName1, strName2) == 0) {
                        bName = true;
                        break;
                    }
                }

                // The new profile is appended at the end of the list, after existing entries.
                if (bName == false) {
                    // "EmailProfile" is not found in "dest".
                    // add element to "dest"
                    StringBuilder strbXPath = new StringBuilder();
                    strbXPath.AppendFormat(cstrTagEmailProfileListXPath, xnDst.Name);
                    XmlNode xnDstEmailProfileList = xnDst.SelectSingleNode(strbXPath.ToString());
                    if (xnDstEmailProfileList == null) { return false; }

                    XmlDocument xdocOwn = xnDstEmailProfileList.OwnerDocument;
                    // The copy is imported into the destination's owner document before being
                    // appended.
                    xnDstEmailProfileList.AppendChild(xdocOwn.ImportNode(xn1, true));
                }
            }
            return true;
        }

        /// <summary>
        /// Adds source FTP profiles whose id is not yet among the destination profiles, in the same
        /// way as mergeEmail, using the FTP/FTP/ProfileList path.
        /// </summary>
        private bool mergeFtp(XmlNode xnDst, XmlNode xnSrc)
        {
            if (xnDst == null) { return false; }
            if (xnSrc == null) { return false; }

            // search ftp profiles by "ele"
            StringBuilder strbXPathDst = new StringBuilder();
            strbXPathDst.AppendFormat(cstrFTPProfileXPath, xnDst.Name);
            XmlNodeList xnlDest = xnDst.SelectNodes(strbXPathDst.ToString());
            XmlNodeList xnlSrc = xnSrc.SelectNodes(strbXPathDst.ToString());
            if (xnlDest == null || xnlSrc == null) { return false; }

            foreach (XmlNode xn1 in xnlSrc) {
                XmlAttribute xaId1 = xn1.Attributes["id"];
                if (xaId1 == null) { return false; }

                string strName1 = xaId1.Value;
                // iterate ftp profile in dest
                bool bName = false;
                foreach (XmlNode xn2 in xnlDest) {
                    XmlAttribute xaId2 = xn2.Attributes["id"];
                    if (xaId2 == null) { return false; }

                    string strName2 = xaId2.Value;
                    if (string.Compare(strName1, strName2) == 0) {
                        bName = true;
                        break;
                    }
                }

                if (bName == false) {
                    // "FTPProfile" is not found in "dest".
                    // add element to "dest"
                    StringBuilder strbXPath = new StringBuilder();
                    strbXPath.AppendFormat(cstrTagFtpProfileListXPath, xnDst.Name);
                    XmlNode xnDstFtpProfile = xnDst.SelectSingleNode(strbXPath.ToString());
                    if (xnDstFtpProfile == null) { return false; }

                    XmlDocument xdocOwn = xnDstFtpProfile.OwnerDocument;
                    xnDstFtpProfile.AppendChild(xdocOwn.ImportNode(xn1, true));
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the fixed value of each source node in this section that carries a fixed
        /// attribute onto the node at the same path in the destination. A path that selects nothing
        /// on either side returns false.
        /// </summary>
        private bool mergeUserAttribute(XmlNode xnDst, XmlNode xnSrc)
        {
            if (xnDst == null) { return false; }
            if (xnSrc == null) { return false; }

            // The search covers the whole source document; filterXPath below limits it to paths
            // containing the section name.
            XmlNodeList xnList = xnSrc.SelectNodes(cstrSearchFixedAtrbXPath);
            if (xnList == null) { return false; }

            ArrayList arrAtrbXPath = new ArrayList();
            if (!listupXPath(xnList, ref arrAtrbXPath)) { return false; }

            // arrXPath -> filter UserProfile
            ArrayList arrUserProfile = new ArrayList();
            // After filtering, the path no longer holds group or fixed predicates, so it can match
            // a destination node whose lock values differ.
            if (!filterXPath(arrAtrbXPath, arrUserProfile, xnDst.Name, true)) { return false; }

            foreach (string strXPath in arrUserProfile) {
                XmlNode xnTarget = xnSrc.SelectSingleNode(strXPath);
                XmlNode xnReplace = xnDst.SelectSingleNode(strXPath);
                if (xnTarget == null || xnReplace == null) { return false; }

                // The destination node must already have a fixed attribute; only its value is set
                // here.
                string fixed_ = xnTarget.Attributes[cstrAttributeFixed].Value;

                // overwrite attribute
                xnReplace.Attributes[cstrAttributeFixed].Value = fixed_;
            }
            return true;
        }

        /// <summary>
        /// Replaces each destination node whose source counterpart has a non-empty fixed value with
        /// a full copy of the source node, attributes included.
        /// </summary>
        private bool mergeUserNode(XmlNode xnDst, XmlNode xnSrc)
        {
            if (xnDst == null) { return false; }
            if (xnSrc == null) { return false; }

            XmlNodeList xnList = xnSrc.SelectNodes(cstrSearchFixedAtrbXPath);
            if (xnList == null) { return false; }

            ArrayList arrAtrbXPath = new ArrayList();
            if (!listupXPath(xnList, ref arrAtrbXPath)) { return false; }

            // arrXPath -> filter UserProfile
            ArrayList arrUserProfile = new ArrayList();
            if (!filterXPath(arrAtrbXPath, arrUserProfile, xnDst.Name, true)) { return false; }

            foreach (string strXPath in arrUserProfile) {
                XmlNode xnTarget = xnSrc.SelectSingleNode(strXPath);
                XmlNode xnReplace = xnDst.SelectSingleNode(strXPath);
                if (xnTarget == null || xnReplace == null) { return false; }

                string fixed_ = xnTarget.Attributes[cstrAttributeFixed].Value;
                // Source nodes whose fixed value is empty leave the destination node as it is.
                if (fixed_.CompareTo(string.Empty) != 0) {
                    XmlDocument xdocRep = xnReplace.OwnerDocument;
                    XmlNode xnReplaceParent = xnReplace.ParentNode;
                    // The replaced node is imported into the destination's document and put in the
                    // same position under the same parent.
                    xnReplaceParent.ReplaceChild(xdocRep.ImportNode(xnTarget, true), xnReplace);
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the group value of each grouped source node in this section onto the destination
        /// node at the same path, which must already have a group attribute.
        /// </summary>
        private bool mergeGroupAttribute(XmlNode xnDst, XmlNode xnSrc)
        {
            if (xnDst == null) { return false; }
            if (xnSrc == null) { return false; }

            XmlNodeList xnList = xnSrc.SelectNodes(cstrSearchGroupAtrbXPath);
            if (xnList == null) { return false;}

            ArrayList arrAtrbXPath = new ArrayList();
            if (!listupXPath(xnList, ref arrAtrbXPath)) { return false; }
 
            // arrXPath -> filter UserProfile
            ArrayList arrUserProfile = new ArrayList();
            if (!filterXPath(arrAtrbXPath, arrUserProfile, xnDst.Name, true)) { return false; }
            
            foreach (string strXPath in arrUserProfile) {
                XmlNode xnTarget = xnSrc.SelectSingleNode(strXPath);
                XmlNode xnReplace = xnDst.SelectSingleNode(strXPath);
                if (xnTarget == null || xnReplace == null) { return false; }

                string group = xnTarget.Attributes[cstrAttributeGroup].Value;

                // overwrite attribute
                xnReplace.Attributes[cstrAttributeGroup].Value = group;
            }
            return true;
        }

        /// <summary>
        /// Replaces each destination node that is grouped in the source with a full copy of the
        /// source node, except for the paths IsMergeGroupNode excludes. Each path is looked up
        /// again after earlier replacements, so a grouped child inside a replaced parent is found
        /// in the imported copy.
        /// </summary>
        private bool mergeGroupNode(XmlNode xnDst, XmlNode xnSrc)
        {
            if (xnDst == null) { return false; }
            if (xnSrc == null) { return false; }

            // "//" searches the whole source document, so the section filter below is what limits
            // the merge to this user type.
            XmlNodeList xnList = xnSrc.SelectNodes(cstrSearchGroupAtrbXPath);
            if (xnList == null) { return false; }

            ArrayList arrAtrbXPath = new ArrayList();
            if (!listupXPath(xnList, ref arrAtrbXPath)) { return false; }

            // arrXPath -> filter UserProfile
            ArrayList arrUserProfile = new ArrayList();
            if (!filterXPath(arrAtrbXPath, arrUserProfile, xnDst.Name, true)) { return false; }
            
            // Paths come in document order, so a parent is replaced before any grouped
            // descendants.
            foreach (string strXPath in arrUserProfile) {
                // The check uses only the node's own path; a grouped ancestor still copies its
                // whole subtree, including any excluded children.
                if (IsMergeGroupNode(strXPath)) {
                    XmlNode xnTarget = xnSrc.SelectSingleNode(strXPath);
                    XmlNode xnReplace = xnDst.SelectSingleNode(strXPath);
                    if (xnTarget == null || xnReplace == null) { return false; }

                    // Both values are read but not used. A destination node without a "fixed"
                    // attribute gives null.
                    string fixed_ = xnReplace.Attributes[cstrAttributeFixed]?.Value;
                    string group = xnTarget.Attributes[cstrAttributeGroup].Value;

                    XmlDocument xdocRep = xnReplace.OwnerDocument;
                    XmlNode xnReplaceParent = xnReplace.ParentNode;
                    // The whole element is swapped, so the destination takes the source's group
                    // and fixed attributes along with its children.
                    xnReplaceParent.ReplaceChild(xdocRep.ImportNode(xnTarget, true), xnReplace);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false for paths whose content is merged by id or type elsewhere, or copied by
        /// CopyOtherSuccession, so mergeGroupNode leaves them alone; every other non-empty path
        /// returns true.
        /// </summary>
        private bool IsMergeGroupNode(string nodeXPath) 
        {
            if (string.IsNullOrEmpty(nodeXPath)) {
                return false;
            }
            // Any path inside a folder list matches, including folder actions, as this is a
            // substring test rather than an ending.
            if (nodeXPath.IndexOf("/FolderList/Folder") != -1) {
                return false;
            }
            if (nodeXPath.EndsWith("/Actions/AutoSendViaEmail")) {
                return false;
            }
            if (nodeXPath.EndsWith("/Actions/AlternativeAutoMail")) {
                return false;
            }
            if (nodeXPath.EndsWith("/Actions/AutoSendViaFTP")) {
                return false;
            }
            if (nodeXPath.EndsWith("/Actions/AlternativeAutoFTP")) {
                return false;
            }
            if (nodeXPath.EndsWith("/Workflow/Receive/ReceivedDocument/Email")) {
                return false;
            }
            if (nodeXPath.EndsWith("/Workflow/Receive/ReceivedDocument/FTP")) {
                return false;
            }
            if (nodeXPath.EndsWith("/Workflow/Receive/ReceivedDictation/Email")) {
                return false;
            }
            if (nodeXPath.EndsWith("/Workflow/Receive/ReceivedDictation/FTP")) {
                return false;
            }
            // Endings are compared after the lock predicates are removed, so a literal predicate
            // such as the device one below can still match.
            if (nodeXPath.EndsWith("/Workflow/Routing/AuthorRule/RuleList")) {
                return false;
            }
            if (nodeXPath.EndsWith("/UserSetting")) {
                return false;
            }
            if (nodeXPath.EndsWith("/MailFtp/Email/Email/ProfileList")) {
                return false;
            }
            if (nodeXPath.EndsWith("/MailFtp/FTP/FTP/ProfileList")) {
                return false;
            }
            if (nodeXPath.EndsWith("/Device/DeviceList/Device[@name='DS-5000/5000iD']/ElementList/Element[@type='113'][@id='13']")) {
                return false;
            }
            if (nodeXPath.EndsWith("/ApplicationStatus")) { return false; }

            return true;
        }

        /// <summary>
        /// Clears the group value of every grouped node in the section, deepest paths first; a path
        /// that selects nothing returns false after earlier nodes were already cleared.
        /// </summary>
        private bool unlockGroup(XmlNode xnDst)
        {
            if (xnDst == null) { return false; }

            XmlNodeList xnl = xnDst.SelectNodes(cstrSearchGroupAtrbXPath);
            if (xnl == null) { return false; }

            ArrayList arrAtrbXPath = new ArrayList();
            if (!listupXPath(xnl, ref arrAtrbXPath)) { return false; }

            ArrayList arrUnlock = new ArrayList();
            if (!filterXPath(arrAtrbXPath, arrUnlock, xnDst.Name, true)) { return false; }
            // Reorders by path depth, as worked through in changeOrderXPath.
            if (!changeOrderXPath(ref arrUnlock)) { return false; }

            foreach (string strXPath in arrUnlock) {
                XmlNode xnTarget = xnDst.SelectSingleNode(strXPath);
                if (xnTarget == null) { return false; }
                // The value becomes empty; the attribute itself stays on the node.
                xnTarget.Attributes[cstrAttributeGroup].Value = string.Empty;
            }

            return true;
        }

        /// <summary>
        /// Merges the lock state of grouped IdInformation entries. A source node with a non-empty
        /// group replaces the destination node, keeping the destination's own non-empty fixed
        /// value. A source node with an empty group only empties the destination's group value.
        /// </summary>
        private bool mergeIdInformation(XmlNode xnDst, XmlNode xnSrc)
        {
            if (xnDst == null) { return false; }
            if (xnSrc == null) { return false; }

            // Only nodes that have a group attribute take part; the value may be empty.
            XmlNodeList xnList = xnSrc.SelectNodes(cstrSearchGroupAtrbXPath);
            if (xnList == null) { return false; }

            ArrayList arrAtrbXPath = new ArrayList();
            if (!listupXPath(xnList, ref arrAtrbXPath)) { return false; }

            // arrXPath -> filter UserProfile
            ArrayList arrUserProfile = new ArrayList();
            // Here the filter key is "IdInformation", the name of the destination node.
            if (!filterXPath(arrAtrbXPath, arrUserProfile, xnDst.Name, true)) { return false; }
            
            foreach (string strXPath in arrUserProfile) {
                XmlNode xnTarget = xnSrc.SelectSingleNode(strXPath);
                XmlNode xnReplace = xnDst.SelectSingleNode(strXPath);
                if (xnTarget == null || xnReplace == null) { return false; }

                // This is read before the replacement so the destination's own lock survives the
                // copy. A node without a "fixed" attribute counts as empty.
                string fixed_ = xnReplace.Attributes[cstrAttributeFixed]?.Value ?? string.Empty;
                string group = xnTarget.Attributes[cstrAttributeGroup].Value;

                // Example: source group "g1" and destination fixed "1" give the source node with
                // group "g1" and fixed set to "1"; source group "" gives the destination node with
                // its group emptied and everything else kept.
                if (group.CompareTo(string.Empty) != 0) {
                    XmlDocument xdocRep = xnReplace.OwnerDocument;
                    XmlNode xnReplaceParent = xnReplace.ParentNode;
                    // After this call xnReplace is no longer in the document, which is why the
                    // node is looked up again by path before its fixed value is set.
                    xnReplaceParent.ReplaceChild(xdocRep.ImportNode(xnTarget, true), xnReplace);
                    {
                        // SetAttribute adds fixed when the imported node lacks it and overwrites
                        // it otherwise.
                        if (fixed_.CompareTo(string.Empty) != 0) {
                        // overwrite attribute
                        XmlNode xnAddRead = xnDst.SelectSingleNode(strXPath);
                        ((XmlElement)xnAddRead).SetAttribute(cstrAttributeFixed, fixed_);
                        }
                    }
                }
                else {
                    // overwrite attribute
                    xnReplace.Attributes[cstrAttributeGroup].Value = group;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one absolute XPath per node, in list order; any failure from createXPath stops it
        /// with false, though createXPath as written always returns true.
        /// </summary>
        private bool listupXPath(XmlNodeList xnl, ref ArrayList arr)
        {
            foreach (XmlNode xn in xnl) {
                StringBuilder strbXPath = new StringBuilder();
                if (!createXPath(xn, strbXPath)) { return false; }
                arr.Add(strbXPath.ToString());
            }
            return true;
        }

        /// <summary>
        /// Builds the path from the node up to the document, inserting each step at the front so
        /// the result reads root first. A null node or the document node ends the walk.
        /// </summary>
        private bool createXPath(XmlNode xmlNode, StringBuilder strbXPath)
        {
            if (xmlNode == null) { return true; }
            // Stopping at "#document" keeps the path starting with "/Profile" instead of a step
            // named after the document.
            if (string.Compare(xmlNode.Name, cstrRootNodeName) == 0) { return true; }

            XmlAttributeCollection xac = xmlNode.Attributes;
            // Each attribute predicate is inserted at position 0, so the attributes are walked
            // backwards to keep the document's order, as in "Element[@type='113'][@id='13']". A
            // value containing an apostrophe is quoted with concat().
            for (int i = xac.Count - 1; i >= 0; i--) {
                XmlAttribute xa = xac[i];
                // Example: the value a'b becomes concat('a',"'",'b'), because an XPath 1.0 literal
                // cannot contain its own quote character.
                string strValue = (xa.Value.IndexOf('\'') < 0) ? "'" + xa.Value + "'" : "concat('" + xa.Value.Replace("'", "',\"'\",'") + "')";
                StringBuilder strbBuf = new StringBuilder();
                strbBuf.AppendFormat(cstrAttributeXPathFormat, xa.Name, strValue);
                // Every attribute, including group and fixed, is written into the step here;
                // filterXPath removes the lock ones later.
                strbXPath.Insert(0, strbBuf.ToString());
            }
            // The element name goes in front of its predicates, then the slash in front of the
            // name, giving "/Element[@type='113'][@id='13']".
            strbXPath.Insert(0, xmlNode.Name);
            strbXPath.Insert(0, cstrSlash);
                
            // The result of the recursive call is not checked; the walk ends by itself at the
            // document node or a null parent.
            createXPath(xmlNode.ParentNode, strbXPath);

            return true;
        }

        /// <summary>
        /// Keeps the paths containing strKey as a plain substring, anywhere in the path, and when
        /// bDelAtrb is set removes the group and fixed predicates from them. Results are appended
        /// to arrFilter, which keeps whatever it held before.
        /// </summary>
        private bool filterXPath(ArrayList arrSrc, ArrayList arrFilter, string strKey, bool bDelAtrb)
        {
            ArrayList arrXpath = new ArrayList();
            foreach (string strXPath in arrSrc) {
                // A path matches when strKey appears anywhere, including inside an attribute
                // value.
                if (strXPath.Contains(strKey)) {
                    arrXpath.Add(strXPath);
                }
            }
            // Every caller here passes true, so the stripped form is what reaches the merges.
            if (bDelAtrb) {
                foreach (string strXPath in arrXpath) {
                    // The lock predicates ("group" and "fixed") are removed from every step, as
                    // their values differ between profiles. The names and ids stay, so the path
                    // selects the same node in both.
                    arrFilter.Add(Regex.Replace(strXPath, cstrLockAttributeXPathPattern, string.Empty));
                }
            }
            else {
                // Without stripping, paths are passed on with their lock predicates still in
                // place.
                arrFilter.AddRange(arrXpath);
            }
            return true;
        }

        /// <summary>
        /// Reorders the list in place so paths with more slash-separated parts come first; paths
        /// with the same count keep their earlier order.
        /// </summary>
        private bool changeOrderXPath(ref ArrayList arr)
        {
            SortedDictionary<int, ArrayList> sdic = new SortedDictionary<int, ArrayList>();
            ArrayList arrCp = new ArrayList(arr);
            arr.Clear();

            foreach (string strXPath in arrCp) {
                // Slashes inside predicate values count too: "/Profile/A/B" splits into 4 parts,
                // and the device path with 'DS-5000/5000iD' gains one extra part.
                int iLen = strXPath.Split(cstrSlash.ToCharArray()).Length;
                if (!sdic.ContainsKey(iLen)) {
                    sdic.Add(iLen, new ArrayList());
                }
                sdic[iLen].Add(strXPath);
            }

            // SortedDictionary keeps its keys in ascending order, so walking the copied keys from
            // the end takes the deepest group first.
            int iCount = sdic.Keys.Count;
            int[] keys = new int[iCount];
            sdic.Keys.CopyTo(keys, 0);
            // Example: lengths 4, 6 and 5 come out as the 6 group, then 5, then 4.
            for (int i = iCount - 1; i > -1; i--) {
                int iKey = keys[i];
                arr.AddRange(sdic[iKey]);
            }
            return true;
        }
    }
}
