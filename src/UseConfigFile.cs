/*
 * Selects which config file is used; None is 0, so it is the enum's default value.
 */
namespace OptionManagement
{
    public enum UseConfigFile
    {
        None = 0,
        Default = 1,
        LoginUser = 2,
        ComputerName = 3,
        Repository = 4,
        Custom = 5
    }
}
