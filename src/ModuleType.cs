/*
 * Module kinds, numbered from 1, one of which Program passes to Initialize.
 */
namespace OptionManagement
{
    public enum ModuleType
    {
        typeDM = 1,
        typeTM,
        typeMT,
        typeNotification
    }
}
