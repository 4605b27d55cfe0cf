/*
 * Declares a COM-visible application interface with a float property, a string method and an
 * out-parameter process and thread ID query. A dispatch event interface passes the new value and a
 * ref Cancel flag.
 */
using System.Runtime.InteropServices;

namespace melsaTor.COMServer
{
    [Guid("C73A9DC6-7A05-48EF-AE28-6634D251FF57"), ComVisible(true)]
    public interface IApplicationObject
    {
        float FloatProperty { get; set; }

        string HelloWorld();

        void GetProcessThreadID(out uint processId, out uint threadId);
    }

    [Guid("05622E0F-9D77-405B-A8F1-6EC3994EB438"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true)]
    public interface IApplicationObjectEvents
    {
        [DispId(1)]
        void FloatPropertyChanging(float NewValue, ref bool Cancel);
    }
}
