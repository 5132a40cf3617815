/*
 * Model enumeration with a single member whose value is fixed at 1.
 */
namespace OptionManagement
{
    public enum ModelType
    {
        DssPlayerStandard = 1
    }
}
