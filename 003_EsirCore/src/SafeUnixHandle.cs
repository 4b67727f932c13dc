/*
 * Wraps a Unix file descriptor returned by the libc open import, treats -1 as invalid, and
 * releases it through libc close.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class SafeUnixHandle : SafeHandle
{
    private SafeUnixHandle()
        : base(new IntPtr(-1), true)
    {
    }

    public override bool IsInvalid
    {
        get { return handle == new IntPtr(-1); }
    }

    protected override bool ReleaseHandle()
    {
        return UnsafeNativeMethods.Close(handle) != -1;
    }
}
