/*
 * Separates user entries from group entries in user management, numbered 1 and 2.
 */
namespace OptionManagement
{
    public enum UserManagementCategory
    {
        User = 1,
        Group = 2
    }
}
