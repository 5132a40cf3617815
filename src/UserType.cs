/*
 * Kind of user, Author (1) or Transcriptionist (2); default(UserType) is 0, which matches neither.
 */
namespace OptionManagement
{
    public enum UserType
    {
        Author = 1,
        Transcriptionist = 2
    }
}
