using System;
using System.Runtime.InteropServices;

namespace melsaTor.COMServer
{
    /// <summary>
    /// ole32 calls that register and revoke the class object; each returns an HRESULT, 0 on
    /// success.
    /// </summary>
    internal static class COMNative
    {
        [DllImport("ole32.dll")]
        public static extern int CoRegisterClassObject(
            ref Guid rclsid,
            [MarshalAs(UnmanagedType.Interface)] IClassFactory pUnk,
            CLSCTX dwClsContext,
            REGCLS flags,
            out uint lpdwRegister);

        /// <summary>
        /// Lets clients activate the class objects that were registered with REGCLS.SUSPENDED.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CoResumeClassObjects();

        [DllImport("ole32.dll")]
        public static extern int CoRevokeClassObject(uint dwRegister);
    }
}
