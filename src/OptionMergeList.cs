/*
 * Merges comma-separated lists of document types under the control of a checklist table.
 * DocumentTypes splits both lists with SplitList. For every table key that starts with the prefix
 * and a dot, it makes the destination list agree with the source about that one type. Types with
 * no key keep their destination state, and the result is joined with commas again.
 */
using System.Collections;
using System.Collections.Generic;

namespace OptionManagement
{
    /// <summary>
    /// カンマ区切りリストのマージ
    /// </summary>
    public static class OptionMergeList
    {
        /// <summary>
        /// チェックリストのキー「strKey.種類」が指す文書種類を、取得元にあれば加え、無ければ除く。
        /// キーの無い種類は取得先のまま
        /// </summary>
        /// <param name="strKey">キーの接頭辞</param>
        /// <param name="strDst">取得先の文書種類リスト</param>
        /// <param name="strSrc">取得元の文書種類リスト</param>
        /// <param name="tbl">チェックリスト</param>
        /// <returns>マージした文書種類リスト</returns>
        public static string DocumentTypes(string strKey, string strDst, string strSrc, Hashtable tbl)
        {
            List<string> lstDst = SplitList(strDst);
            List<string> lstSrc = SplitList(strSrc);
            // The dot keeps a prefix such as "A" from matching a key such as "AB.x".
            string strPrefix = strKey + ".";
            foreach (string strTblKey in tbl.Keys)
            {
                if (!strTblKey.StartsWith(strPrefix))
                {
                    continue;
                }
                // With prefix "Folder.2.DocumentType.DocumentType", the key
                // "Folder.2.DocumentType.DocumentType.MP3" yields "MP3". Only the presence of a
                // key counts; its table value is never read.
                string strType = strTblKey.Substring(strPrefix.Length);
                // Example: destination "X,W", source "X,M", keys for M and W gives "X,M". W is not
                // in the source and is removed, and M is appended. Added types go to the end in
                // the Hashtable's enumeration order, which is not defined.
                if (!lstSrc.Contains(strType))
                {
                    lstDst.Remove(strType);
                }
                else if (!lstDst.Contains(strType))
                {
                    lstDst.Add(strType);
                }
            }
            return string.Join(",", lstDst.ToArray());
        }

        private static List<string> SplitList(string strList)
        {
            List<string> lst = new List<string>();
            // A null list counts as empty. Items are trimmed and blank ones are dropped, so "a,
            // ,b," gives a and b.
            foreach (string strItem in (strList ?? string.Empty).Split(','))
            {
                if (strItem.Trim().Length > 0)
                {
                    lst.Add(strItem.Trim());
                }
            }
            return lst;
        }
    }
}
