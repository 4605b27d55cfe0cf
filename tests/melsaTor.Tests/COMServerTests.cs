using System;
using System.Runtime.InteropServices;
using Xunit;
using melsaTor.COMServer;

namespace melsaTor.Tests
{
    public class COMServerTests
    {
        /// <summary>
        /// Only IClassFactory.LockServer counts against the server's lifetime; the objects the
        /// class factory hands to clients hold no lock, so releasing them cannot end the server.
        /// </summary>
        [Fact]
        public void OnlyLockServerHoldsTheServer()
        {
            var factory = new ApplicationObjectClassFactory();
            int before = ExeCOMServer.Instance.GetLockCount();
            Guid iid = typeof(IApplicationObject).GUID;
            Assert.Equal(0, factory.CreateInstance(IntPtr.Zero, ref iid, out IntPtr obj));
            Assert.NotEqual(IntPtr.Zero, obj);
            Assert.Equal(before, ExeCOMServer.Instance.GetLockCount());
            Marshal.Release(obj);

            factory.LockServer(true);
            factory.LockServer(true);
            factory.LockServer(false);
            Assert.Equal(before + 1, ExeCOMServer.Instance.GetLockCount());
        }
    }
}
