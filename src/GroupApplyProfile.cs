/*
 * Copies selected settings from a source OptionManager into a destination OptionManager, driven by
 * a Hashtable whose dot-separated keys name the items to apply. Exec runs the sections in a fixed
 * order: folders, workflow, email/FTP, devices, update and management, and it stops at the first
 * section that returns false. Most sections follow one pattern. ExtractionKey lists the selected
 * sub-areas, ExtractionTable cuts out each sub-area's keys with the prefix removed, the
 * destination config object's ApplyMerge takes values from the source object under that sub-table,
 * and the result is set back into the destination manager. Folder properties are copied field by
 * field here instead, and ApplyCheck treats a key's mere presence as selection. Each section
 * writes to the destination as it finishes, so a later false result does not undo earlier
 * sections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace OptionManagement
{
    /// <summary>
    /// 適用先からの読み込み
    /// </summary>
	public static class GroupApplyProfile
	{
		/// <summary>
		/// 適用先からの読み込み
		/// </summary>
		/// <param name="clsDstOptMgr">適用先のOptionManagerクラスオブジェクト</param>
		/// <param name="clsSrcOptMgr">取得元のOptionManagerクラスオブジェクト</param>
		/// <param name="tblGroupApply">ハッシュテーブル</param>
		/// <returns>成否</returns>
		public static bool Exec(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr, Hashtable tblGroupApply)
		{
            // クラスオブジェクトがNULLの場合はエラー
            if (clsDstOptMgr == null)
            {
                // A null manager returns false before either manager is read or written, so the
                // destination stays untouched. The table itself is not checked; a null table fails
                // at its first use in Folder with an exception, not with false.
                return false;
            }

            if (clsSrcOptMgr == null)
            {
                return false;
            }

            // フォルダの設定
            if (Folder(clsDstOptMgr, clsSrcOptMgr, tblGroupApply) == false)
            {
                // Once both managers are non-null, Folder is the only section here that can return
                // false. The workflow, email/FTP, device, update and management methods contain
                // only return true, so a later failure in them surfaces as an exception instead.
                return false;
            }

            // ワークフローの設定
            if (Workflow(clsDstOptMgr, clsSrcOptMgr, tblGroupApply) == false)
            {
                return false;
            }

			// メール・FTPの設定
			if (EmailFTP(clsDstOptMgr, clsSrcOptMgr, tblGroupApply) == false)
			{
				return false;
			}

			// 機材の設定
			if (Device(clsDstOptMgr, clsSrcOptMgr, tblGroupApply) == false)
			{
				return false;
			}

			// アップデートの設定
			if (Update(clsDstOptMgr, clsSrcOptMgr, tblGroupApply) == false)
			{
				return false;
			}

			// 管理の設定
			if (Management(clsDstOptMgr, clsSrcOptMgr, tblGroupApply) == false)
			{
				return false;
			}

			// Reaching this line means all six sections ran. Any sub-area the table selects but no
			// branch names was skipped without error.
			return true;
		}
 
         #region フォルダ
        /// <summary>
        /// フォルダの設定
        /// </summary>
        /// <param name="clsDstOptMgr">適用先OptionManager</param>
        /// <param name="clsSrcOptMgr">取得元OptionManager</param>
        /// <param name="tblGroupApply">適用対象ハッシュテーブル</param>
        /// <returns>成否</returns>
        private static bool Folder(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr, Hashtable tblGroupApply)
        {
            // ハッシュテーブルのキーをイテレータに格納
            ICollection iclKeys = tblGroupApply.Keys;
            String strKey = string.Empty;

            // キーの数だけ繰り返し
            foreach (string tblKey in iclKeys)
            {
                strKey = tblKey.ToString();
            }

            // フォルダプロパディの設定
            if (FolderPropaty(clsDstOptMgr, clsSrcOptMgr, tblGroupApply) == false)
            {
                // Properties are applied and written to the destination before the button layout
                // runs. If FolderButton then returns false, the folder list already set stays in
                // the destination.
                return false;
            }

            // フォルダボタンの設定
            if (FolderButton(clsDstOptMgr, clsSrcOptMgr, tblGroupApply) == false)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// フォルダボタンの設定
        /// </summary>
        /// <param name="clsDstOptMgr">適用先OptionManager</param>
        /// <param name="clsSrcOptMgr">取得元OptionManager</param>
        /// <param name="tblGroupApply">適用対象ハッシュテーブル</param>
        /// <returns>成否</returns>
        private static bool FolderButton(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr, Hashtable tblGroupApply)
        {
            // Mainフォルダの設定
            Hashtable tblFolder = ExtractionTable("Folder.Base", tblGroupApply);
            // ExtractionTable strips the "Folder.Base." prefix, so a key "Folder.Base.X" arrives
            // as "X". An empty table means no button settings were selected, and the step succeeds
            // without reading either manager.
            if (0 < tblFolder.Count)
            {
                CfgFdFolderDesign clsSrcFolderDesign;
                  clsSrcOptMgr.GetCfgFdFolderDesign(out clsSrcFolderDesign);
                  if(null == clsSrcFolderDesign)
                  {
                      // A missing design object on the source side ends the whole apply with
                      // false. The destination has not been read yet at this point.
                      return false;
                  }
                 CfgFdFolderDesign clsDstFolderDesign;
                  clsDstOptMgr.GetCfgFdFolderDesign(out clsDstFolderDesign);
                  if(null == clsDstFolderDesign)
                  {
                     // A missing destination design object also returns false, before any merge
                     // takes place.
                     return false;
                  }
                  // The destination object is merged in place and then set back. Which fields move
                  // is decided inside ApplyMerge from the stripped keys in tblFolder.
                  clsDstFolderDesign.ApplyMerge(clsSrcFolderDesign, tblFolder);
                  clsDstOptMgr.SetCfgFdFolderDesign(clsDstFolderDesign);
              }

            return true;
        }
        /// <summary>
        /// フォルダプロパティの設定
        /// </summary>
        /// <param name="clsDstOptMgr">適用先OptionManager</param>
        /// <param name="clsSrcOptMgr">取得元OptionManager</param>
        /// <param name="tblGroupApply">適用対象ハッシュテーブル</param>
        /// <returns>成否</returns>
        private static bool FolderPropaty(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr, Hashtable tblGroupApply)
        {
            // 取得元OptionManagerからフォルダのリストを取得
            ArrayList arySrcFolders = null;
            // The list is filled through the out parameter. A null list from either manager
            // returns false before any folder is changed.
            clsSrcOptMgr.GetCfgFdFolderList(out arySrcFolders);
            if (arySrcFolders == null)
            {
                return false;
            }

            // 適用先OptionManagerからフォルダのリストを取得
            ArrayList arryDstFolders = null;
            // This list is edited in place below, and the same list is written back at the end.
            clsDstOptMgr.GetCfgFdFolderList(out arryDstFolders);
            if (arryDstFolders == null)
            {
                return false;
            }

            // フォルダ毎に繰り返す
            // Every source folder is visited, whether or not the checklist names its type. Only
            // the ApplyCheck blocks decide which fields are copied.
            foreach (CfgFdFolder srcFolder in arySrcFolders)
            {
                // フォルダタイプを文字列に変換
                uint nType = srcFolder.uiType;
                // The type number becomes decimal text used in every key below. For example, type
                // 3 gives "Folder.3.Name.Name" and "Folder.3.Name.Locked".
                string strType = nType.ToString();
                // フォルダをリストから選択
                CfgFdFolder fldDst = null;
                // This is a linear search in which the first destination folder with the same
                // uiType wins. Any later destination folder with that type is left untouched.
                foreach (CfgFdFolder dstFolder in arryDstFolders)
                {
                    if (dstFolder.uiType == nType) 
                    {
                        fldDst = dstFolder;
                        break;
                    }
                }

                // 新規作成時
                if (fldDst == null)
                {
                    // 新規フォルダ設定を追加
                    clsDstOptMgr.CreateCfgFdFolder(out fldDst);
                    // The new folder gets the source type so that later lookups find it. If the
                    // source list holds two folders of one type, the second one finds and reuses
                    // the folder created for the first.
                    fldDst.uiType = nType;
                    // The folder is appended to the destination list, not to the source list being
                    // iterated, so the outer loop is unaffected.
                    arryDstFolders.Add(fldDst);
                }

                // 個別の設定項目
                // ApplyCheck only tests whether the key exists, so a checklist value such as false
                // still counts as selected.
                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Enabled.Enabled", strType)))
                {
                    fldDst.uiEnabled = srcFolder.uiEnabled;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Enabled.Locked", strType)))
                {
                    // A Locked key copies the value as well as its group string, so selecting only
                    // the lock still carries the value. Name, Path, Encryption, Password,
                    // Ownership, AutoDownload, Backup and Notification follow the same pattern.
                    fldDst.uiEnabled = srcFolder.uiEnabled;
                    fldDst.strEnabledGroup = srcFolder.strEnabledGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Name.Name", strType)))
                {
                    fldDst.strName = srcFolder.strName;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Name.Locked", strType)))
                {
                    fldDst.strName = srcFolder.strName;
                    fldDst.strNameGroup = srcFolder.strNameGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Path.Path", strType)))
                {
                    fldDst.strPath = srcFolder.strPath;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Path.Locked", strType)))
                {
                    fldDst.strPath = srcFolder.strPath;
                    fldDst.strPathGroup = srcFolder.strPathGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Encryption.Enabled", strType)))
                {
                    fldDst.uiEncryption = srcFolder.uiEncryption;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Encryption.Locked", strType)))
                {
                    fldDst.uiEncryption = srcFolder.uiEncryption;
                    fldDst.strEncryptionGroup = srcFolder.strEncryptionGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Password.Password", strType)))
                {
                    fldDst.strPassword = srcFolder.strPassword;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Password.Locked", strType)))
                {
                    fldDst.strPassword = srcFolder.strPassword;
                    fldDst.strPasswordGroup = srcFolder.strPasswordGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Ownership.Enabled", strType)))
                {
                    fldDst.uiOwnership = srcFolder.uiOwnership;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Ownership.Locked", strType)))
                {
                    fldDst.uiOwnership = srcFolder.uiOwnership;
                    fldDst.strOwnershipGroup = srcFolder.strOwnershipGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.AutoDownload.Enabled", strType)))
                {
                    fldDst.uiAutoDownload = srcFolder.uiAutoDownload;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.AutoDownload.Locked", strType)))
                {
                    fldDst.uiAutoDownload = srcFolder.uiAutoDownload;
                    fldDst.strAutoDownloadGroup = srcFolder.strAutoDownloadGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.FormatConversion.Enabled", strType)))
                {
                    fldDst.uiFormatConversion = srcFolder.uiFormatConversion;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.FormatConversion.Format", strType)))
                {
                    // Each of the format-conversion keys Enabled, Format and OriginalDeletion
                    // copies just its own field.
                    fldDst.uiFormatConversionAudioFormat = srcFolder.uiFormatConversionAudioFormat;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.FormatConversion.OriginalDeletion", strType)))
                {
                    fldDst.uiFormatConversionOriginalDeletion = srcFolder.uiFormatConversionOriginalDeletion;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.FormatConversion.Locked", strType)))
                {
                    // FormatConversion.Locked copies all three format-conversion fields together
                    // with the group string.
                    fldDst.uiFormatConversion = srcFolder.uiFormatConversion;
                    fldDst.uiFormatConversionAudioFormat = srcFolder.uiFormatConversionAudioFormat;
                    fldDst.uiFormatConversionOriginalDeletion = srcFolder.uiFormatConversionOriginalDeletion;
                    fldDst.strFormatConversionGroup = srcFolder.strFormatConversionGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Backup.Enabled", strType)))
                {
                    fldDst.uiBuckup = srcFolder.uiBuckup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Backup.Locked", strType)))
                {
                    fldDst.uiBuckup = srcFolder.uiBuckup;
                    fldDst.strBuckupGroup = srcFolder.strBuckupGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Cleaning.Enabled", strType)))
                {
                    fldDst.uiCleaning = srcFolder.uiCleaning;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Cleaning.Locked", strType)))
                {
                    // Cleaning.Locked copies only the group string. The cleaning flag itself comes
                    // from Cleaning.Enabled or Cleaning.Option.
                    fldDst.strCleaningGroup = srcFolder.strCleaningGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Cleaning.Period", strType)))
                {
                    fldDst.uiCleaningPeriod = srcFolder.uiCleaningPeriod;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Cleaning.Unit", strType)))
                {
                    fldDst.uiCleaningUnit = srcFolder.uiCleaningUnit;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Cleaning.Option", strType)))
                {
                    // Cleaning.Option copies the whole cleaning set: flag, group, period, unit and
                    // option. uiCleaningOption is copied by no other key.
                    fldDst.uiCleaning = srcFolder.uiCleaning;
                    fldDst.strCleaningGroup = srcFolder.strCleaningGroup;
                    fldDst.uiCleaningPeriod = srcFolder.uiCleaningPeriod;
                    fldDst.uiCleaningUnit = srcFolder.uiCleaningUnit;
                    fldDst.uiCleaningOption = srcFolder.uiCleaningOption;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Purge.Enabled", strType)))
                {
                    fldDst.uiPurge = srcFolder.uiPurge;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Purge.Locked", strType)))
                {
                    // As with cleaning, Purge.Locked copies only the group string.
                    fldDst.strPurgeGroup = srcFolder.strPurgeGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Purge.Period", strType)))
                {
                    fldDst.uiPurgePeriod = srcFolder.uiPurgePeriod;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Purge.Unit", strType)))
                {
                    // Purge.Unit copies all four purge fields. It is the only key that copies
                    // uiPurgeUnit.
                    fldDst.uiPurge = srcFolder.uiPurge;
                    fldDst.strPurgeGroup = srcFolder.strPurgeGroup;
                    fldDst.uiPurgePeriod = srcFolder.uiPurgePeriod;
                    fldDst.uiPurgeUnit = srcFolder.uiPurgeUnit;
                }

                // The braces below form a plain block with no ApplyCheck.
                // OptionMergeList.DocumentTypes is therefore called for every source folder, and
                // it receives the key and the whole table to decide the merge itself.
                string strKey = string.Format("Folder.{0}.DocumentType.DocumentType", strType);
                {
                    fldDst.strSupprotDocumentType = OptionMergeList.DocumentTypes(strKey, fldDst.strSupprotDocumentType, srcFolder.strSupprotDocumentType, tblGroupApply);
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.DocumentType.Locked", strType)))
                {
                    // This runs after the merge above, so a selected Locked key replaces whatever
                    // the merge produced with the source list and its group.
                    fldDst.strSupprotDocumentType = srcFolder.strSupprotDocumentType;
                    fldDst.strSupprotDocumentTypeGroup = srcFolder.strSupprotDocumentTypeGroup;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Notification.Enabled", strType)))
                {
                    fldDst.uiNotifiacation = srcFolder.uiNotifiacation;
                }

                if (ApplyCheck(tblGroupApply, string.Format("Folder.{0}.Notification.Locked", strType)))
                {
                    fldDst.uiNotifiacation = srcFolder.uiNotifiacation;
                    fldDst.strNotifiacationGroup = srcFolder.strNotifiacationGroup;
                }
            }

            // The whole list is written back once after the loop, including newly added folders.
            // Destination folders whose type appears in no source folder stay as they were.
            clsDstOptMgr.SetCfgFdFolders(arryDstFolders);
            return true;
        }
        /// <summary>
        /// フォルダグループのマージ
        /// </summary>
        /// <param name="aryUserFoldr">ユーザーフォルダのリスト</param>
        /// <param name="aryDefaultFoldr">デフォルトフォルダのリスト</param>
        /// <returns>ユーザー優先でマージされたフォルダのリスト</returns>
        public static ArrayList FolderGroupApplyMerge(ArrayList aryUserFoldr, ArrayList aryDefaultFoldr)
        {
            // The result holds the same folder objects as the input lists, not copies. Changing a
            // folder in the result therefore changes it in its input list too.
            ArrayList aryDst = new ArrayList();

            // フォルダ毎に繰り返す
            // The default list drives the result. Output order follows it, and a type present only
            // in the user list is dropped.
            foreach (CfgFdFolder aplFolder in aryDefaultFoldr)
            {
                uint nType = aplFolder.uiType;

                // ユーザーリストから同一フォルダを選択
                CfgFdFolder grpFolder = null;
                // The first user folder with a matching type is used. Later user folders of that
                // type are ignored.
                foreach (CfgFdFolder grvFolder in aryUserFoldr)
                {
                    if (grvFolder.uiType == nType)
                    {
                        grpFolder = grvFolder;
                        break;
                    }
                }

                // ユーザー設定がある場合
                if (grpFolder != null)
                {
                    // The user folder is chosen only when uiApplytothemembers is exactly 1, and
                    // any other value falls back to the default. With defaults of types {1,2,3}
                    // and user folders {2 (flag 1), 3 (flag 0)}, the result is [default 1, user
                    // 2, default 3].
                    if (grpFolder.uiApplytothemembers == 1)
                    {
                        // ユーザー設定を適用
                        aryDst.Add(grpFolder);
                    }
                    else
                    {
                        // デフォルト設定を適用
                        aryDst.Add(aplFolder);
                    }
                }
                else
                {
                    // ユーザー設定がない場合もデフォルト設定を適用
                    aryDst.Add(aplFolder);
                }
            }

            return aryDst;
        }
        #endregion フォルダ
		/// <summary>
		/// 適用チェックボックスが有効かどうかを判定
		/// </summary>
		/// <param name="tbl">適用チェックボックスを格納したハッシュテーブル</param>
		/// <param name="strKey">検索キー</param>
		/// <returns>判定</returns>
		public static bool ApplyCheck(Hashtable tbl, string strKey)
		{
			// Only key presence matters here, so the stored value is never read.
			return tbl.ContainsKey(strKey);
		}
		/// <summary>
		/// 指定文字列で始まるキーを格納するリストを抽出
		/// </summary>
		/// <param name="key">検索する文字列</param>
		/// <param name="countTab">タブの数</param>
		/// <param name="tblOriginal">検索元ハッシュテーブル</param>
		/// <returns>キー文字列のデータ</returns>
		private static string[] ExtractionKey(string key, int countTab, Hashtable tblOriginal)
		{
			// The method collects distinct prefixes made of the first countTab segments of every
			// key that starts with key plus a dot. For keys "DEVICE.A.B.c" and "DEVICE.A.D.e",
			// countTab 3 yields "DEVICE.A.B" and "DEVICE.A.D", while countTab 2 yields "DEVICE.A"
			// once.
			List<string> lst = new List<string>();

			// Results follow Hashtable enumeration order, which is not fixed. Sub-areas within one
			// section are therefore applied in no set order.
			foreach (DictionaryEntry de in tblOriginal)
			{
				// The cast requires every key in the table to be a string; any other key type
				// throws.
				string strKey = (string) de.Key;
				// The dot is appended as in ExtractionTable, so "DEVICE.DS-5000" does not match
				// "DEVICE.DS-5000X.1".
				if (strKey.IndexOf(key + ".") == 0)
				{
					// キーをドットで分割
					string[] strTabKey = strKey.Split('.');
					string strTemp = string.Empty;

					// A countTab of 0 yields empty strings, and values above 3 behave like 3. A
					// matching key with fewer segments than countTab throws
					// IndexOutOfRangeException.
					if (1 <= countTab)
						strTemp = strTabKey[0];
					if (2 <= countTab)
						strTemp = strTemp + '.' + strTabKey[1];
					if (3 <= countTab)
						strTemp = strTemp + '.' + strTabKey[2];

					// The linear Contains check keeps each prefix once, however many keys share
					// it.
					if (!lst.Contains(strTemp))
						lst.Add(strTemp);						
				}
			}			
			return lst.ToArray();
		}

		/// <summary>
		/// 指定文字列で始まるキーとその値を抽出
		/// </summary>
		/// <param name="key">検索する文字列</param>
		/// <param name="tblOriginal">検索元ハッシュテーブル</param>
		/// <returns>キーと値のハッシュテーブル</returns>
		public static Hashtable ExtractionTable(string key, Hashtable tblOriginal)
		{
			// The method returns a new table, so the caller's table is never changed. An empty
			// result means nothing matched.
			Hashtable tbl = new Hashtable();

			foreach (DictionaryEntry de in tblOriginal)
			{
				string strSearch = key + ".";
				string strKey = (string) de.Key;
				// Only keys that start with the prefix followed by a dot are taken. With key
				// "WORKFLOW.General", "WORKFLOW.General.X" matches and becomes "X", while
				// "WORKFLOW.GeneralX.Y" does not match.
				if (strKey.IndexOf(strSearch) == 0)
				{
					string strRes = strKey.Substring(strSearch.Length);
					// Add cannot collide here. The source keys are unique and all share the same
					// stripped prefix, so the remainders are unique too.
					tbl.Add(strRes, de.Value);
				}
			}
			return tbl;
		}

		/// <summary>
		/// キー(機材.型番.要素)から機材名を切り出す
		/// </summary>
		/// <param name="strKey">切り出す元の文字列</param>
		/// <returns>機材名</returns>
		private static string GetDeviceName(string strKey)
		{
			string[] arrayStr = strKey.Split('.');
			// For "DEVICE.M.E" this returns "M". A key without a second segment throws.
			return arrayStr[1];
		}

		/// <summary>
		/// キー(機材.型番.要素)から要素名を切り出す
		/// </summary>
		/// <param name="strKey">切り出す元の文字列</param>
		/// <returns>要素名</returns>
		private static string GetElementType(string strKey)
		{
			string[] arrayStr = strKey.Split('.');
			// For "DEVICE.M.E" this returns "E". A key with fewer than three segments throws.
			return arrayStr[2];
		}

		/// <summary>
		/// 指定した名称の型番のCfgDvDeviceクラスオブジェクトを取得
		/// </summary>
		/// <param name="manager">OptionManagerクラスオブジェクト</param>
		/// <param name="strKey">型番名</param>
		/// <returns>CfgDvDeviceクラスオブジェクト</returns>
		private static CfgDvDevice GetCfgDvDevice(OptionManager manager, string strKey)
		{
			string strDevName = GetDeviceName(strKey);

			CfgDvDevice cfg;
			// The device is looked up by the name segment, and whatever the out parameter holds is
			// returned unchecked.
			manager.GetCfgDvDevice(strDevName, out cfg);
			return cfg;
		}

		#region ワークフロー
		/// <summary>
		/// ワークフローの設定
		/// </summary>
		/// <param name="clsDstOptMgr">適用先OptionManager</param>
		/// <param name="clsSrcOptMgr">取得元OptionManager</param>
		/// <param name="tblGroupApply">適用対象ハッシュテーブル</param>
		/// <returns>成否</returns>
		private static bool Workflow(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr, Hashtable tblGroupApply)
		{
            // Each entry has the form "WORKFLOW.<area>". An area that no branch below names is
            // skipped without error.
            string[] strWorkflowKeys = ExtractionKey("WORKFLOW", 2, tblGroupApply);

            // ワークフローのキーからインスタンスを作成
            foreach (string strKey in strWorkflowKeys)
            {
                // 一般の設定
                if (strKey == "WORKFLOW.General")
                {
                    // Every branch in this method repeats one pattern: cut out the area's keys,
                    // get the destination and source objects, merge the source into the
                    // destination, and set the destination back. Unlike FolderButton, nothing here
                    // checks the objects for null.
                    Hashtable tblWorkflowGeneral = ExtractionTable(strKey, tblGroupApply);
                    CfgWfGeneral clsCfgWfGeneral;
                    clsDstOptMgr.GetCfgWfGeneral(out clsCfgWfGeneral);
                    CfgWfGeneral clsCfgWfGeneral2;
                    clsSrcOptMgr.GetCfgWfGeneral(out clsCfgWfGeneral2);
                    clsCfgWfGeneral.ApplyMerge(clsCfgWfGeneral2, tblWorkflowGeneral);
                    // Each area is written to the destination as soon as it is merged, so areas
                    // that follow see the updated manager.
                    clsDstOptMgr.SetCfgWfGeneral(clsCfgWfGeneral);
                }
                // ダウンロードの設定
                else if (strKey == "WORKFLOW.Download")
                {
                    Hashtable tblDownload = ExtractionTable(strKey, tblGroupApply);
                    CfgWfDownload clsCfgWfDownload;
                    clsDstOptMgr.GetCfgWfDownload(out clsCfgWfDownload);
                    CfgWfDownload clsCfgWfDownload2;
                    clsSrcOptMgr.GetCfgWfDownload(out clsCfgWfDownload2);
                    clsCfgWfDownload.ApplyMerge(clsCfgWfDownload2, tblDownload);
                    clsDstOptMgr.SetCfgWfDownload(clsCfgWfDownload);
                }
                // インポートの設定
                else if (strKey == "WORKFLOW.Import")
                {
                    Hashtable tblImport = ExtractionTable(strKey, tblGroupApply);
                    CfgWfImport clsCfgWfImport;
                    clsDstOptMgr.GetCfgWfImport(out clsCfgWfImport);
                    CfgWfImport clsCfgWfImport2;
                    clsSrcOptMgr.GetCfgWfImport(out clsCfgWfImport2);
                    clsCfgWfImport.ApplyMerge(clsCfgWfImport2, tblImport);
                    clsDstOptMgr.SetCfgWfImport(clsCfgWfImport);
                }
                // 自動仕分けの設定
                else if (strKey == "WORKFLOW.AutoClassification")
                {
                    Hashtable tblRouting = ExtractionTable(strKey, tblGroupApply);
                    CfgWfRouting clsCfgWfRouting;
                    clsDstOptMgr.GetCfgWfRouting(out clsCfgWfRouting);
                    CfgWfRouting clsCfgWfRouting2;
                    clsSrcOptMgr.GetCfgWfRouting(out clsCfgWfRouting2);
                    clsCfgWfRouting.ApplyMerge(clsCfgWfRouting2, tblRouting);
                    clsDstOptMgr.SetCfgWfRouting(clsCfgWfRouting);
                }
                // 作成/修正担当者の設定
                else if (strKey == "WORKFLOW.Author")
                {
                    Hashtable tblAuthor = ExtractionTable(strKey, tblGroupApply);
                    CfgWfAuthor clsCfgWfAuthor;
                    clsDstOptMgr.GetCfgWfAuthor(out clsCfgWfAuthor);
                    CfgWfAuthor clsCfgWfAuthor2;
                    clsSrcOptMgr.GetCfgWfAuthor(out clsCfgWfAuthor2);
                    clsCfgWfAuthor.ApplyMerge(clsCfgWfAuthor2, tblAuthor);
                    clsDstOptMgr.SetCfgWfAuthor(clsCfgWfAuthor);
                }
                // ワークタイプの設定
                else if (strKey == "WORKFLOW.Worktype")
                {
                    Hashtable tblWorktype = ExtractionTable(strKey, tblGroupApply);
                    CfgWfWorktype clsCfgWfWorktype;
                    clsDstOptMgr.GetCfgWfWorktype(out clsCfgWfWorktype);
                    CfgWfWorktype clsCfgWfWorktype2;
                    clsSrcOptMgr.GetCfgWfWorktype(out clsCfgWfWorktype2);
                    clsCfgWfWorktype.ApplyMerge(clsCfgWfWorktype2, tblWorktype);
                    clsDstOptMgr.SetCfgWfWorktype(clsCfgWfWorktype);
                }
                // 直接録音の設定
                else if (strKey == "WORKFLOW.DirectRecording")
                {
                    Hashtable tblDirectRecording = ExtractionTable(strKey, tblGroupApply);
                    CfgWfDirectRecording clsCfgWfDirectRecording;
                    clsDstOptMgr.GetCfgWfDirectRecording(out clsCfgWfDirectRecording);
                    CfgWfDirectRecording clsCfgWfDirectRecording2;
                    clsSrcOptMgr.GetCfgWfDirectRecording(out clsCfgWfDirectRecording2);
                    clsCfgWfDirectRecording.ApplyMerge(clsCfgWfDirectRecording2, tblDirectRecording);
                    clsDstOptMgr.SetCfgWfDirectRecording(clsCfgWfDirectRecording);
                }
                // 音声認識の設定
                else if (strKey == "WORKFLOW.VoiceRecognition")
                {
                    Hashtable tblVoiceRecognition = ExtractionTable(strKey, tblGroupApply);
                    CfgWfVoiceRecognition clsCfgWfVoiceRecognition;
                    clsDstOptMgr.GetCfgWfVoiceRecognition(out clsCfgWfVoiceRecognition);
                    CfgWfVoiceRecognition clsCfgWfVoiceRecognition2;
                    clsSrcOptMgr.GetCfgWfVoiceRecognition(out clsCfgWfVoiceRecognition2);
                    clsCfgWfVoiceRecognition.ApplyMerge(clsCfgWfVoiceRecognition2, tblVoiceRecognition);
                    clsDstOptMgr.SetCfgWfVoiceRecognition(clsCfgWfVoiceRecognition);
                }
                // レシーブの設定
                else if (strKey == "WORKFLOW.Receive")
                {
                    Hashtable tblReceive = ExtractionTable(strKey, tblGroupApply);
                    CfgWfReceive clsCfgWfReceive;
                    clsDstOptMgr.GetCfgWfReceive(out clsCfgWfReceive);
                    CfgWfReceive clsCfgWfReceive2;
                    clsSrcOptMgr.GetCfgWfReceive(out clsCfgWfReceive2);
                    clsCfgWfReceive.ApplyMerge(clsCfgWfReceive2, tblReceive);
                    clsDstOptMgr.SetCfgWfReceive(clsCfgWfReceive);
                }
                // ファイライズの設定
                else if (strKey == "WORKFLOW.AutoCollection")
                {
                    Hashtable tblAutoCollection = ExtractionTable(strKey, tblGroupApply);
                    CfgWfAutoCollection clsCfgWfAutoCollection;
                    clsDstOptMgr.GetCfgWfAutoCollection(out clsCfgWfAutoCollection);
                    CfgWfAutoCollection clsCfgWfAutoCollection2;
                    clsSrcOptMgr.GetCfgWfAutoCollection(out clsCfgWfAutoCollection2);
                    clsCfgWfAutoCollection.ApplyMerge(clsCfgWfAutoCollection2, tblAutoCollection);
                    clsDstOptMgr.SetCfgWfAutoCollection(clsCfgWfAutoCollection);
                }
                // ログの設定
                else if (strKey == "WORKFLOW.Logging")
                {
                    Hashtable tblLogging = ExtractionTable(strKey, tblGroupApply);
                    CfgWfLogging clsCfgWfLogging;
                    clsDstOptMgr.GetCfgWfLogging(out clsCfgWfLogging);
                    CfgWfLogging clsCfgWfLogging2;
                    clsSrcOptMgr.GetCfgWfLogging(out clsCfgWfLogging2);
                    clsCfgWfLogging.ApplyMerge(clsCfgWfLogging2, tblLogging);
                    clsDstOptMgr.SetCfgWfLogging(clsCfgWfLogging);
                }
                // 通知の設定
                else if (strKey == "WORKFLOW.Notification")
                {
                    Hashtable tblNotification = ExtractionTable(strKey, tblGroupApply);
                    CfgWfNotification clsCfgWfNotification;
                    clsDstOptMgr.GetCfgWfNotification(out clsCfgWfNotification);
                    CfgWfNotification clsCfgWfNotification2;
                    clsSrcOptMgr.GetCfgWfNotification(out clsCfgWfNotification2);
                    clsCfgWfNotification.ApplyMerge(clsCfgWfNotification2, tblNotification);
                    clsDstOptMgr.SetCfgWfNotification(clsCfgWfNotification);
                }

				// トランスクリプションの設定
				else if (strKey == "WORKFLOW.Transcription")
				{
					// The Transcription branch uses the same merge-and-set pattern as the workflow
					// areas above.
					Hashtable tblTransctiption = ExtractionTable(strKey, tblGroupApply);
					CfgWfTransctiption clsCfgWfTransctiption;
					clsDstOptMgr.GetCfgWfTransctiption(out clsCfgWfTransctiption);
					CfgWfTransctiption clsCfgWfTransctiption2;
					clsSrcOptMgr.GetCfgWfTransctiption(out clsCfgWfTransctiption2);
					clsCfgWfTransctiption.ApplyMerge(clsCfgWfTransctiption2, tblTransctiption);
					clsDstOptMgr.SetCfgWfTransctiption(clsCfgWfTransctiption);
				}

            }

            return true;
		}
		#endregion ワークフロー

		#region メール・ＦＴＰ
		/// <summary>
		/// メール・FTPの設定
		/// </summary>
		/// <param name="clsDstOptMgr">適用先OptionManager</param>
		/// <param name="clsSrcOptMgr">取得元OptionManager</param>
		/// <param name="tblGroupApply">適用対象ハッシュテーブル</param>
		/// <returns>成否</returns>
		private static bool EmailFTP(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr, Hashtable tblGroupApply)
		{
			// Area names are compared with == and are therefore case-sensitive. "EmailFTP.Email"
			// would match no branch and be skipped.
			string[] strEmailFTPKeys = ExtractionKey("EmailFTP", 2, tblGroupApply);

			// メール・FTPのキーからインスタンスを作成
			foreach (string strKey in strEmailFTPKeys)
			{
				// E-mailの設定
				if (strKey == "EmailFTP.EMail")
				{
					Hashtable tblEmail = ExtractionTable(strKey, tblGroupApply);
					CfgMfEmail clsCfgMfEmail;
					clsDstOptMgr.GetCfgMfEmail(out clsCfgMfEmail);
					CfgMfEmail clsCfgMfEmail2;
					clsSrcOptMgr.GetCfgMfEmail(out clsCfgMfEmail2);
					clsCfgMfEmail.ApplyMerge(clsCfgMfEmail2, tblEmail);
					clsDstOptMgr.SetCfgMfEmail(clsCfgMfEmail);
				}
				// 送信/受信の設定
				else if (strKey == "EmailFTP.SendReceive")
				{
					Hashtable tblSendReceive = ExtractionTable(strKey, tblGroupApply);
					CfgMfSendReceive clsCfgMfSendReceive;
					clsDstOptMgr.GetCfgMfSendReceive(out clsCfgMfSendReceive);
					CfgMfSendReceive clsCfgMfSendReceive2;
					clsSrcOptMgr.GetCfgMfSendReceive(out clsCfgMfSendReceive2);
					clsCfgMfSendReceive.ApplyMerge(clsCfgMfSendReceive2, tblSendReceive);
					clsDstOptMgr.SetCfgMfSendReceive(clsCfgMfSendReceive);
				}
				// プロキシの設定
				else if (strKey == "EmailFTP.Proxy")
				{
					Hashtable tblProxy = ExtractionTable(strKey, tblGroupApply);
					CfgMfProxy clsCfgMfProxy;
					clsDstOptMgr.GetCfgMfProxy(out clsCfgMfProxy);
					CfgMfProxy clsCfgMfProxy2;
					clsSrcOptMgr.GetCfgMfProxy(out clsCfgMfProxy2);
					clsCfgMfProxy.ApplyMerge(clsCfgMfProxy2, tblProxy);
					clsDstOptMgr.SetCfgMfProxy(clsCfgMfProxy);
				}
			}
			return true;
		}
		#endregion メール・ＦＴＰ

		#region 機材
		/// <summary>
		/// 機材の設定
		/// </summary>
		/// <param name="clsDstOptMgr">適用先OptionManager</param>
		/// <param name="clsSrcOptMgr">取得元OptionManager</param>
		/// <param name="tblGroupApply">適用対象ハッシュテーブル</param>
		/// <returns>成否</returns>
		private static bool Device(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr, Hashtable tblGroupApply)
		{
			// Entries take the form "DEVICE.<model>". Each model is handled independently and
			// written back on its own.
			string[] strDeviceKeys = ExtractionKey("DEVICE", 2, tblGroupApply);

			// 機材のキーからインスタンスを作成
			foreach (string strKey in strDeviceKeys)
			{
				// Both devices are fetched by the model segment and used without a null check.
				CfgDvDevice cfgSrcDevice = GetCfgDvDevice(clsSrcOptMgr, strKey);
				CfgDvDevice cfgDstDevice = GetCfgDvDevice(clsDstOptMgr, strKey);

				Hashtable hstSrcList = cfgSrcDevice.hstElementList;
				Hashtable hstDstList = cfgDstDevice.hstElementList;

				// Because ExtractionKey requires the prefix "DEVICE.<model>." to match, every
				// element key found here has at least three segments. GetElementType can therefore
				// always read the element name.
				string[] strElementKeys = ExtractionKey(strKey, 3, tblGroupApply);
				foreach (string strElementKey in strElementKeys)
				{
					string strType = GetElementType(strElementKey);
					// Elements are looked up by name in each device's element list and cast to
					// CfgElementBase, which is the type ApplyMerge is called on.
					CfgElementBase cfgSrcBase = (CfgElementBase) hstSrcList[strType];
					CfgElementBase cfgDstBase = (CfgElementBase) hstDstList[strType];

					Hashtable tblElement = ExtractionTable(strElementKey, tblGroupApply);
					cfgDstBase.ApplyMerge(cfgSrcBase, tblElement);

					// The merged element is stored back under the same name.
					hstDstList[strType] = cfgDstBase;
				}
				cfgDstDevice.hstElementList = hstDstList;
				// The device is written once per model, after all its selected elements have been
				// merged.
				clsDstOptMgr.SetCfgDvDevice(cfgDstDevice);
			}
			return true;
		}
		#endregion 機材

		#region アップデート
		/// <summary>
		/// アップデートの設定
		/// </summary>
		/// <param name="clsDstOptMgr">適用先OptionManager</param>
		/// <param name="clsSrcOptMgr">取得元OptionManager</param>
		/// <param name="tblGroupApply">適用対象ハッシュテーブル</param>
		/// <returns>成否</returns>
		private static bool Update(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr, Hashtable tblGroupApply)
		{
			// These branches use separate if statements rather than else if. Because a key can
			// equal at most one literal, at most one branch runs per key.
			string[] strUpdateKeys = ExtractionKey("UPDATE", 2, tblGroupApply);

			// アップデートのキーからインスタンスを作成
			foreach (string strKey in strUpdateKeys)
			{
				// 音声認識モデルのアップデートの設定
				if (strKey == "UPDATE.DictationModule")
				{
					Hashtable tblDictation = ExtractionTable(strKey, tblGroupApply);
					CfgUdDictationModule cfgAuModule;
					clsDstOptMgr.GetCfgUdDictationModule(out cfgAuModule);
					CfgUdDictationModule cfgAuModule2;
					clsSrcOptMgr.GetCfgUdDictationModule(out cfgAuModule2);
					cfgAuModule.ApplyMerge(cfgAuModule2, tblDictation);
					clsDstOptMgr.SetCfgUdDictationModule(cfgAuModule);
				}
				// トランスクリプションモジュールの設定
				if (strKey == "UPDATE.TranscriptionModule")
				{
					Hashtable tblTranscription = ExtractionTable(strKey, tblGroupApply);
					CfgUdTranscriptionModule cfgAuModule;
					clsDstOptMgr.GetCfgUdTranscriptionModule(out cfgAuModule);
					CfgUdTranscriptionModule cfgAuModule2;
					clsSrcOptMgr.GetCfgUdTranscriptionModule(out cfgAuModule2);
					cfgAuModule.ApplyMerge(cfgAuModule2, tblTranscription);
					clsDstOptMgr.SetCfgUdTranscriptionModule(cfgAuModule);
				}
				// デバイスファームウェアのアップデートの設定
				if (strKey == "UPDATE.DeviceFirmware")
				{
					Hashtable tblFirmware = ExtractionTable(strKey, tblGroupApply);
					CfgUdDeviceFirmware cfgFwModule;
					clsDstOptMgr.GetCfgUdDeviceFirmware(out cfgFwModule);
					CfgUdDeviceFirmware cfgFwModule2;
					clsSrcOptMgr.GetCfgUdDeviceFirmware(out cfgFwModule2);
					cfgFwModule.ApplyMerge(cfgFwModule2, tblFirmware);
					clsDstOptMgr.SetCfgUdDeviceFirmware(cfgFwModule);
				}
			}
			return true;
		}
		#endregion アップデート

		#region 管理
		/// <summary>
		/// 管理の設定
		/// </summary>
		/// <param name="clsDstOptMgr">適用先OptionManager</param>
		/// <param name="clsSrcOptMgr">取得元OptionManager</param>
		/// <param name="tblGroupApply">適用対象ハッシュテーブル</param>
		/// <returns>成否</returns>
		private static bool Management(OptionManager clsDstOptMgr, OptionManager clsSrcOptMgr, Hashtable tblGroupApply)
		{
			// Entries take the form "MANAGEMENT.<area>", and unnamed areas are skipped.
			string[] strManagementKeys = ExtractionKey("MANAGEMENT", 2, tblGroupApply);

			// 管理のキーからインスタンスを作成
			foreach (string strKey in strManagementKeys)
			{
				// 機材の権限の設定
				if (strKey == "MANAGEMENT.DeviceSettings")
				{
					// The DeviceSettings key selects the CfgMnPermission object. Its sub-table
					// keys are what come after "MANAGEMENT.DeviceSettings.".
					Hashtable tblPermission = ExtractionTable(strKey, tblGroupApply);
					CfgMnPermission clsCfgMnPermission;
					clsDstOptMgr.GetCfgMnPermission(out clsCfgMnPermission);
					CfgMnPermission clsCfgMnPermission2;
					clsSrcOptMgr.GetCfgMnPermission(out clsCfgMnPermission2);
					clsCfgMnPermission.ApplyMerge(clsCfgMnPermission2, tblPermission);
					clsDstOptMgr.SetCfgMnPermission(clsCfgMnPermission);
				}
				// ログの設定
				else if (strKey == "MANAGEMENT.Logging")
				{
					Hashtable tblLogging = ExtractionTable(strKey, tblGroupApply);
					CfgMnLogging clsCfgMnLogging;
					clsDstOptMgr.GetCfgMnLogging(out clsCfgMnLogging);
					CfgMnLogging clsCfgMnLogging2;
					clsSrcOptMgr.GetCfgMnLogging(out clsCfgMnLogging2);
					clsCfgMnLogging.ApplyMerge(clsCfgMnLogging2, tblLogging);
					clsDstOptMgr.SetCfgMnLogging(clsCfgMnLogging);
				}
				// ソフトウェアのアップデートの設定
				else if (strKey == "MANAGEMENT.SoftwareUpdate")
				{
					Hashtable tblSoftware = ExtractionTable(strKey, tblGroupApply);
					CfgMnSoftwareUpdate clsCfgMnSoftwareUpdate;
					clsDstOptMgr.GetCfgMnSoftwareUpdate(out clsCfgMnSoftwareUpdate);
					CfgMnSoftwareUpdate clsCfgMnSoftwareUpdate2;
					clsSrcOptMgr.GetCfgMnSoftwareUpdate(out clsCfgMnSoftwareUpdate2);
					clsCfgMnSoftwareUpdate.ApplyMerge(clsCfgMnSoftwareUpdate2, tblSoftware);
					clsDstOptMgr.SetCfgMnSoftwareUpdate(clsCfgMnSoftwareUpdate);
				}
				// ファームウェアの設定
				else if (strKey == "MANAGEMENT.FirmwareUpdate")
				{
					Hashtable tblFirmware = ExtractionTable(strKey, tblGroupApply);
					CfgMnFirmwareUpdate clsCfgMnFirmwareUpdate;
					clsDstOptMgr.GetCfgMnFirmwareUpdate(out clsCfgMnFirmwareUpdate);
					CfgMnFirmwareUpdate clsCfgMnFirmwareUpdate2;
					clsSrcOptMgr.GetCfgMnFirmwareUpdate(out clsCfgMnFirmwareUpdate2);
					clsCfgMnFirmwareUpdate.ApplyMerge(clsCfgMnFirmwareUpdate2, tblFirmware);
					clsDstOptMgr.SetCfgMnFirmwareUpdate(clsCfgMnFirmwareUpdate);
				}
				// デバイスの検出の設定
				else if (strKey == "MANAGEMENT.DeviceDetector")
				{
					Hashtable tblDeviceDetector = ExtractionTable(strKey, tblGroupApply);
					CfgMnDeviceDetector clsCfgMnDeviceDetector;
					clsDstOptMgr.GetCfgMnDeviceDetector(out clsCfgMnDeviceDetector);
					CfgMnDeviceDetector clsCfgMnDeviceDetector2;
					clsSrcOptMgr.GetCfgMnDeviceDetector(out clsCfgMnDeviceDetector2);
					clsCfgMnDeviceDetector.ApplyMerge(clsCfgMnDeviceDetector2, tblDeviceDetector);
					clsDstOptMgr.SetCfgMnDeviceDetector(clsCfgMnDeviceDetector);
				}
			}
			return true;
		}
		#endregion 管理

		/// <summary>
		/// グループ名が設定されているか判定
		/// </summary>
		/// <param name="str">判定したい文字列</param>
		/// <returns>空でない文字列ならtrue</returns>
		private static bool IsGroup(string str)
		{
			// This returns true for any non-empty string, including one made only of spaces.
			return !string.IsNullOrEmpty(str);
		}
    }
}
