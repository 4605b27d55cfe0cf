using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using melsaTor.ViewModel;

namespace melsaTor
{
    /// <summary>
    /// Win32 calls for the domain check of the registry logging and for the status broadcast to
    /// SDK clients.
    /// </summary>
    internal static class Win32Helper
    {
        private const uint SMTO_ABORTIFHUNG = 0x0002;
        private const uint BroadcastTimeout = 200;
        private const int NERR_Success = 0;

        private enum NETSETUP_JOIN_STATUS
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetGetJoinInformation(string lpServer, out IntPtr lpNameBuffer, out NETSETUP_JOIN_STATUS BufferType);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam,
            uint fuFlags, uint uTimeout, out IntPtr lpdwResult);

        /// <summary>
        /// True when the local machine is joined to a domain (not a workgroup).
        /// </summary>
        public static bool ISDomainJoined()
        {
            IntPtr name;
            NETSETUP_JOIN_STATUS status;
            if (NetGetJoinInformation(null, out name, out status) != NERR_Success)
                return false;
            NetApiBufferFree(name);
            return status == NETSETUP_JOIN_STATUS.NetSetupDomainName;
        }

        /// <summary>
        /// Sends the status JSON as WM_COPYDATA (ASCII, wParam and dwData 35209) to every top-level
        /// window of the other processes. Does nothing where user32 is missing.
        /// </summary>
        public static void BroadCastTokuandoSDK(string message)
        {
            byte[] data = Encoding.ASCII.GetBytes(message);
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, buffer, data.Length);
                COPYDATASTRUCT cds = new COPYDATASTRUCT();
                cds.dwData = (IntPtr)ViewModelHotKeys.HotkeyRequestId;
                cds.cbData = (IntPtr)data.Length;
                cds.lpData = buffer;
                uint ownProcessId = (uint)Process.GetCurrentProcess().Id;

                EnumWindows(delegate (IntPtr hWnd, IntPtr lParam)
                {
                    uint processId;
                    GetWindowThreadProcessId(hWnd, out processId);
                    if (processId != ownProcessId)
                    {
                        // A hung or slow window is skipped, so one client cannot block the status.
                        IntPtr result;
                        SendMessageTimeout(hWnd, ViewModelHotKeys.WM_COPYDATA, (IntPtr)ViewModelHotKeys.HotkeyRequestId, ref cds,
                            SMTO_ABORTIFHUNG, BroadcastTimeout, out result);
                    }
                    return true;
                }, IntPtr.Zero);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
