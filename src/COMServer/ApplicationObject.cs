using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace melsaTor.COMServer
{
    /// <summary>
    /// Matches IApplicationObjectEvents.FloatPropertyChanging; a handler sets Cancel to keep the
    /// old value.
    /// </summary>
    [ComVisible(false)]
    public delegate void FloatPropertyChangingEventHandler(float NewValue, ref bool Cancel);

    /// <summary>
    /// The object COM clients get from the server. The GUID is the CLSID that ExeCOMServer
    /// registers.
    /// </summary>
    [ComVisible(true)]
    [Guid("0E52FED9-6FFE-4037-833E-57C838622203")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IApplicationObjectEvents))]
    public class ApplicationObject : IApplicationObject
    {
        private float fField = 0;

        /// <summary>
        /// Raised before FloatProperty changes; the name must match the event interface's member.
        /// </summary>
        public event FloatPropertyChangingEventHandler FloatPropertyChanging;

        public float FloatProperty
        {
            get
            {
                return fField;
            }
            set
            {
                bool cancel = false;
                FloatPropertyChanging?.Invoke(value, ref cancel);
                if (!cancel)
                    fField = value;
            }
        }

        public string HelloWorld()
        {
            return "Hello World!";
        }

        public void GetProcessThreadID(out uint processId, out uint threadId)
        {
            processId = (uint)Process.GetCurrentProcess().Id;
            threadId = NativeMethod.GetCurrentThreadId();
        }
    }
}
