/*
 * Handles COM activation: CreateInstance builds a new ApplicationObject and returns a pointer for
 * the interface that was asked for. LockServer forwards lock and unlock calls to the ExeCOMServer
 * singleton.
 */
using System;
using System.Runtime.InteropServices;

namespace melsaTor.COMServer
{
    /// <summary>
    /// Class object that ExeCOMServer registers; it creates a new ApplicationObject for every
    /// activation.
    /// </summary>
    internal class ApplicationObjectClassFactory : IClassFactory
    {
        private const int S_OK = 0;
        /// <summary>
        /// Standard HRESULT values, returned as they are to the COM caller.
        /// </summary>
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");

        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;

            // The object cannot be aggregated.
            if (pUnkOuter != IntPtr.Zero)
                return CLASS_E_NOAGGREGATION;

            // Three interface IDs are served; for any other, ppvObject stays zero and
            // E_NOINTERFACE is returned.
            if (riid == IID_IUnknown)
            {
                ppvObject = Marshal.GetIUnknownForObject(new ApplicationObject());
            }
            else if (riid == IID_IDispatch)
            {
                ppvObject = Marshal.GetIDispatchForObject(new ApplicationObject());
            }
            else if (riid == typeof(IApplicationObject).GUID)
            {
                // typeof(...).GUID reads the interface's Guid attribute.
                ppvObject = Marshal.GetComInterfaceForObject(new ApplicationObject(), typeof(IApplicationObject));
            }
            else
            {
                return E_NOINTERFACE;
            }

            return S_OK;
        }

        /// <summary>
        /// Each true call from a client is expected to be matched by a later false call, so the
        /// server's lock count returns to its start.
        /// </summary>
        public int LockServer(bool fLock)
        {
            if (fLock)
                ExeCOMServer.Instance.Lock();
            else
                ExeCOMServer.Instance.Unlock();

            return S_OK;
        }
    }
}
