/*
 * Two profile kinds numbered from 1, so the default value zero matches neither.
 */
namespace OptionManagement
{
    public enum ProfileKind
    {
        New = 1,
        Existing
    }
}
