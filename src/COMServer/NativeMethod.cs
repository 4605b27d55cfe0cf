using System;
using System.Runtime.InteropServices;

namespace melsaTor.COMServer
{
    /// <summary>
    /// user32 and kernel32 calls for the message loop of the COM server thread.
    /// </summary>
    internal static class NativeMethod
    {
        public const uint WM_QUIT = 0x0012;

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// Returns false when it retrieves WM_QUIT.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll")]
        public static extern bool TranslateMessage([In] ref MSG lpMsg);

        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessage([In] ref MSG lpMsg);

        [DllImport("user32.dll")]
        public static extern bool PostThreadMessage(uint idThread, uint Msg, UIntPtr wParam, IntPtr lParam);
    }
}
