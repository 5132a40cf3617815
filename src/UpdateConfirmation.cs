/*
 * Three choices for how updates are confirmed, numbered 1 to 3.
 */
namespace OptionManagement
{
    public enum UpdateConfirmation
    {
        MinozaUpdateService = 1,
        ManagerTool = 2,
        NotConfirmation = 3
    }
}
