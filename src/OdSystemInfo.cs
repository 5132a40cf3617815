namespace OptionManagement
{
    /// <summary>
    /// システムフォルダパス情報
    /// </summary>
    public class OdSystemInfo
    {
        /// <summary>プロファイルの作業フォルダ</summary>
        public string strPath;
        /// <summary>リポジトリフォルダ</summary>
        public string strRepository;
        /// <summary>OLE種別</summary>
        public uint uiOLE;
    }
}
