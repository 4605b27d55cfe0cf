/*
 * Imports the IUnknown-based IClassFactory COM interface; PreserveSig makes both methods return
 * the raw HRESULT as int instead of throwing on failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace melsaTor.COMServer
{
    [ComImport]
    [ComVisible(false)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000001-0000-0000-C000-000000000046")]
    internal interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref System.Guid riid,
            out IntPtr ppvObject);

        [PreserveSig]
        int LockServer(bool fLock);
    }
}
