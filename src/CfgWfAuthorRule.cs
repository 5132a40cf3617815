/*
 * Reads routing rules out of an AuthorRule section copy into plain objects holding To, Cc and Bcc
 * address lists.
 */
using System.Collections;
using System.Xml;

namespace OptionManagement
{
    /// <summary>
    /// ルーティングルール(Workflow/Routing/AuthorRule)
    /// </summary>
    public class CfgWfAuthorRule : CfgElementBase
    {
        /// <summary>RuleListのルール毎のCfgWfAuthorRuleDetail</summary>
        public ArrayList cntAuthorRuleList
        {
            get
            {
                ArrayList arrRule = new ArrayList();
                // Every child of RuleList counts as a rule whatever its name, and a new list is
                // built on each get, so editing the results never changes the XML.
                foreach (XmlNode xnRule in XML.DocumentElement.SelectNodes("RuleList/*"))
                {
                    CfgWfAuthorRuleDetail clsDetail = new CfgWfAuthorRuleDetail();
                    clsDetail.arrMailToReceiver = ReadAddressList(xnRule, "MailTo");
                    clsDetail.arrMailCcReceiver = ReadAddressList(xnRule, "MailCc");
                    clsDetail.arrMailBccReceiver = ReadAddressList(xnRule, "MailBcc");
                    arrRule.Add(clsDetail);
                }
                return arrRule;
            }
        }

        private static ArrayList ReadAddressList(XmlNode xnRule, string strList)
        {
            ArrayList arrAddress = new ArrayList();
            // Each child of a MailTo, MailCc or MailBcc element is one address taken from its
            // text. Children of repeated list elements are joined, and a rule without the list
            // gets an empty list, not null.
            foreach (XmlNode xnAddress in xnRule.SelectNodes(strList + "/*"))
            {
                CfgWfMailAddressInfo clsInfo = new CfgWfMailAddressInfo();
                clsInfo.strEmailAddress = xnAddress.InnerText;
                arrAddress.Add(clsInfo);
            }
            return arrAddress;
        }
    }

    /// <summary>ルーティングルール1件の宛先</summary>
    public class CfgWfAuthorRuleDetail
    {
        public ArrayList arrMailToReceiver;
        public ArrayList arrMailCcReceiver;
        public ArrayList arrMailBccReceiver;
    }

    /// <summary>メールアドレス情報</summary>
    public class CfgWfMailAddressInfo
    {
        public string strEmailAddress;
    }
}
