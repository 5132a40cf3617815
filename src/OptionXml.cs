/*
 * Reads and writes one XML settings file. FileLoad parses into a new document and hands it to the
 * caller only on success, so a missing or unreadable file leaves the caller's document as it was
 * and returns false. FileSave first copies the current file to the backup extension and then
 * saves. On any failure it tries to write the content to the error path instead and returns false.
 * The constructor derives the error path from the file path.
 */
using System;
using System.IO;
using System.Xml;

namespace OptionXML
{
    /// <summary>
    /// 設定ファイル(XML)の読み書き
    /// </summary>
    public class OptionXml
    {
        /// <summary>対象ファイルのパス</summary>
        public string strFilePath;
        /// <summary>保存前のファイルを控えるバックアップの拡張子</summary>
        public string strBackupExtension = ".bak";
        /// <summary>読み込めなかったファイルを退避する拡張子</summary>
        public string strErrorExtension2 = ".failed";
        /// <summary>保存に失敗した内容の書き出し先</summary>
        public string strErrorFilePath;
        /// <summary>保存失敗を利用者に知らせた後の書き出し先</summary>
        public string strErrorFilePathMesDone;

        public OptionXml(string strPath)
        {
            strFilePath = strPath;
            // For "p.xml" this gives "p.xml.error", and then "p.xml.error.done".
            strErrorFilePath = strPath + ".error";
            strErrorFilePathMesDone = strErrorFilePath + ".done";
        }

        /// <summary>
        /// ファイルを読み込む。ファイルがない、または読めない場合はfalse
        /// </summary>
        public bool FileLoad(ref XmlDocument xdoc)
        {
            if (!File.Exists(strFilePath))
            {
                return false;
            }
            try
            {
                XmlDocument xdocLoad = new XmlDocument();
                // Parsing into a local document means xdoc stays unchanged when Load throws on bad
                // XML.
                xdocLoad.Load(strFilePath);
                xdoc = xdocLoad;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 前のファイルをバックアップに控えてから保存する。失敗した場合は内容をエラーファイルに書き出しfalse
        /// </summary>
        public bool FileSave(XmlDocument xdoc)
        {
            try
            {
                if (File.Exists(strFilePath))
                {
                    // The backup is overwritten on every save, so it holds only the file as it
                    // stood before this save.
                    File.Copy(strFilePath, strFilePath + strBackupExtension, true);
                }
                xdoc.Save(strFilePath);
                return true;
            }
            catch (Exception)
            {
                try
                {
                    // A failure here is swallowed, and the caller gets false either way.
                    xdoc.Save(strErrorFilePath);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
    }
}
