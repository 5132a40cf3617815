/*
 * Result codes numbered from 1; the tests expect retSuccess, retError and retNoFile from manager
 * calls.
 */
namespace OptionManagement
{
    public enum Return
    {
        retSuccess = 1,
        retError,
        retNoFile,
        retErrAccess,
        retErrParam
    }
}
