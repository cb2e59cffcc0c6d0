/*
 * Returns the process's real user id through libc getuid, or 0 if the native call throws.
 */
using System.Runtime.InteropServices;

namespace Agent.Common;

public class UserHelper
{
    [DllImport("libc", SetLastError = true, EntryPoint="getuid")]
    private static extern uint getuid();
    
    public static uint GetUid()
    {
        try
        {
            return getuid();
        }
        catch
        {
            return 0;
        }
    }
}
