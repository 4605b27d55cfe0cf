/*
 * Mirrors the Win32 COPYDATASTRUCT; field order must stay as declared for marshalling.
 */
using System;

public struct COPYDATASTRUCT
{
    public IntPtr dwData;
    public IntPtr cbData;
    public IntPtr lpData;
}
