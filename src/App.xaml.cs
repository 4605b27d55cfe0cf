/*
 * Startup runs in a fixed order. The UI dispatcher is handed over first. Then the light manager
 * and time view model start, the hotkey messages are hooked up, and the stored HTTP and Outlook
 * settings are applied. After that the COM server thread starts, the last manual colour is
 * restored, and finally the tray icon and main window appear. Application_Exit undoes these steps,
 * reaching the shared static httpServer only when something has assigned it.
 */
using melsaTor.COMServer;
using melsaTor.ViewModel;
using Microsoft.Win32;
using System.Globalization;
using System.Threading;
using System.Windows;
using Forms = System.Windows.Forms;

namespace melsaTor
{
    /// <summary>
    /// The start: sets each part going, keeps the program in the notification area while the
    /// window is closed, and stops the parts on exit.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Not assigned in this file; Application_Exit stops it only when it is not null.
        /// </summary>
        internal static HttpServer.HttpServer httpServer = null;
        internal static ViewModelTimeManagement vmTimeManagement = null;
        /// <summary>
        /// The culture the program started in.
        /// </summary>
        internal static CultureInfo myculture = CultureInfo.CurrentCulture;

        private Forms.NotifyIcon notifyIcon;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Set before any other part starts, so the later steps find the dispatcher in place.
            BLPropertyBase.dispatcher = Dispatcher;
            BusylightManager.BusylightManager.Start();
            vmTimeManagement = new ViewModelTimeManagement();

            // Registers the hotkeys and receives WM_HOTKEY and the WM_COPYDATA commands of other
            // programs.
            ViewModelHotKeys.messageHandler.MessageReceived += ViewModelHotKeys.MessageHandler_MessageReceived;

            // The stored values are applied once at startup; for Outlook this starts the
            // integration only when the setting is true and it has not yet been started.
            BLPropertyBase.process_http_enabled_changed(BLPropertyBase.http_enabled);
            BLProperties.process_outlook_enabled_changed(BLProperties.outlook_enabled);

            // IsBackground lets the process end without waiting for the COM server's message loop
            // on this thread.
            Thread comserver = new Thread(ExeCOMServer.Instance.Run);
            comserver.IsBackground = true;
            comserver.Start();

            // SystemEvents is static and keeps this handler alive, so Application_Exit removes it
            // again.
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;

            // The last manual colour comes back, unless it was Off.
            if (!string.IsNullOrEmpty(BLProperties.ManualBusylightColor) &&
                BLProperties.ManualBusylightAction != melsaTor.Properties.Resources.status_Off)
            {
                // "Manual Changer" is the same sender that BLAutoOffTimer logs out when its
                // countdown reaches zero.
                BusylightManager.BusylightManager.Light("Manual Changer", "Color+Sound", BLProperties.ManualBusylightAction,
                    BLProperties.ManualBusylightColor, BLProperties.ManualBusylightGUIColor, "");
            }

            notifyIcon = new Forms.NotifyIcon();
            notifyIcon.Icon = melsaTor.Properties.Resources.melsaTor;
            notifyIcon.Text = "melsaTor";
            notifyIcon.ContextMenuStrip = new Forms.ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add(melsaTor.Properties.Resources.ni_Label_Settings, null,
                (s, a) => BusylightManager.BusylightManager.ShowProgram());
            // Shutdown raises Exit, which runs Application_Exit and disposes this icon.
            notifyIcon.ContextMenuStrip.Items.Add(melsaTor.Properties.Resources.ni_Label_Exit, null, (s, a) => Shutdown());
            notifyIcon.Visible = true;

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Other switch reasons are ignored; only an unlock brings the last light state back.
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                BLProperties.Session_Locked = true;
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                BLProperties.Session_Locked = false;
                BusylightManager.BusylightManager.RestoreLastBLState();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
            BusylightManager.BusylightManager.Stop();
            if (httpServer != null)
            {
                httpServer.Stop();
            }
            BLOutlookIntegration.Stop();
            ViewModelHotKeys.TerminateHotKeys();
            // Disposing removes the icon from the notification area.
            notifyIcon.Dispose();
        }
    }
}
