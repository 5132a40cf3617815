/*
 * Status codes for the outcome of opening a profile, numbered upward from 1.
 */
namespace OptionManagement
{
    public enum OpenProfileStatusCode
    {
        LASTTIME_SETTINGWASFAILED = 1,
        LOAD_BACKUPFILE,
        LOAD_DEFAULTFILE,
        LOAD_FAIL
    }
}
