/*
 * Exposes the user section's display language, read from and written to LanguageSelection/Language
 * under General.
 */
namespace OptionManagement
{
    /// <summary>
    /// ユーザー設定_一般(UserSetting/General)
    /// </summary>
    public class CfgUsGeneral : CfgElementBase
    {
        public string strLanguageSelectionLanguage
        {
            get { return GetValue("LanguageSelection/Language"); }
            set { SetValue("LanguageSelection/Language", value); }
        }
    }
}
