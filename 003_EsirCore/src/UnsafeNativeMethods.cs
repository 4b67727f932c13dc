/*
 * Declares libc imports for open, ioctl and close, together with flag constants to pass to them.
 * Open returns a SafeUnixHandle, which Ioctl takes so the descriptor stays owned during the call
 * and is closed through Close. Strerror turns an error number into text through MonoPosixHelper
 * and returns null if that fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public static class UnixConsts
{
    public static uint O_RDONLY = 0;
    public static uint O_WRONLY = 1;
    public static uint O_RDWR = 2;
    public static uint O_ACCMODE = 3;
    public static uint O_NONBLOCK = 4;
    public static uint HDIO_GET_IDENTITY = 0x0000030d;
}

internal static class UnsafeNativeMethods
{
    [DllImport("libc", EntryPoint = "close", SetLastError = true)]
    internal static extern int Close(IntPtr handle);

    [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
    internal static extern int Ioctl(SafeUnixHandle handle, uint request, ref HdDriveId hdDriveId);

    [DllImport("libc", EntryPoint = "open", SetLastError = true)]
    internal static extern SafeUnixHandle Open(string path, uint flag, int mode);

    [DllImport("MonoPosixHelper", EntryPoint = "Mono_Posix_Syscall_strerror_r", SetLastError = true)]
    private static extern int Strerror(int error, [Out] StringBuilder buffer, ulong length);

    internal static string Strerror(int error)
    {
        try
        {
            StringBuilder errorSb = new StringBuilder(256);
            // A buffer of 256 characters is offered. A return value of -1 means no message was
            // written, so null is returned.
            bool result = Strerror(error, errorSb, (ulong)errorSb.Capacity) != -1;
            return result ? errorSb.ToString() : null;
        }
        catch (EntryPointNotFoundException)
        {
            return null;
        }
    }
}
