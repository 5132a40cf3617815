/*
 * Two server model values with the explicit codes 1 and 2.
 */
namespace OptionManagement
{
    public enum ServerModelType
    {
        Author = 1,
        Transcriptionist = 2
    }
}
