/*
 * Two-valued transmission format option, Contain (1) or NotContain (2), with no zero member.
 */
namespace OptionManagement
{
    public enum TransmissionFormat
    {
        Contain = 1,
        NotContain = 2
    }
}
