/*
 * None is zero, and the other four management types follow as 1 to 4.
 */
namespace OptionManagement
{
    public enum SystemManagementType
    {
        None = 0,
        StandaloneSystemIndividual,
        StandaloneSystemAllUser,
        WorkgroupSystem,
        CentralSystem
    }
}
