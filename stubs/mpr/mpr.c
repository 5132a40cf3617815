/*
 * Stand-in for Windows' network-connection library mpr.dll, built into libmpr.so off Windows.
 * No network share can be connected on this machine: the connect call answers
 * ERROR_BAD_NET_NAME, and the look-up of a drive's share answers ERROR_NOT_CONNECTED with an
 * empty buffer.
 */
#define ERROR_BAD_NET_NAME 67
#define ERROR_NOT_CONNECTED 2250

typedef struct
{
    unsigned int dwScope;
    unsigned int dwType;
    unsigned int dwDisplayType;
    unsigned int dwUsage;
    char *lpLocalName;
    char *lpRemoteName;
    char *lpComment;
    char *lpProvider;
} NETRESOURCE;

int WNetUseConnection(void *hwndOwner, NETRESOURCE *lpNetResource, const char *lpPassword, const char *lpUserID,
                      unsigned int dwFlags, char *lpAccessName, int *lpBufferSize, unsigned int *lpResult)
{
    if (lpResult != 0)
    {
        *lpResult = 0;
    }
    return ERROR_BAD_NET_NAME;
}

int WNetGetConnection(const char *lpLocalName, char *lpRemoteName, unsigned int *lpnLength)
{
    if (lpRemoteName != 0 && lpnLength != 0 && *lpnLength > 0)
    {
        lpRemoteName[0] = '\0';
    }
    return ERROR_NOT_CONNECTED;
}
