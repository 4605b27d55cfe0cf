/*
 * Keeps a shared list of status hotkeys in step with the registry and with the system hotkey
 * registrations, and reacts to incoming window messages. On first use the static constructor loads
 * every subkey under "HotKeys" as a hotkey and registers it, or writes and registers eight
 * defaults when that key is absent. Deleting and factory reset release registrations before
 * touching the registry or the list. A hotkey press lights the matching entry, copied-data text
 * from other senders goes to the busylight manager, and a "Policy" setting change refreshes the
 * properties.
 */
using Busylight;
using melsaTor.BusylightManager;
using melsaTor.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using static melsaTor.Model.Hotkey;

namespace melsaTor.ViewModel
{
    public class ViewModelHotKeys
    {
        private const int WM_HOTKEY = 0x0312;
        internal const int WM_COPYDATA = 0x004A;
        private const int WM_USER = 0x0400;
        private const int WM_SETTINGCHANGE = 0x001A;
        /// <summary>
        /// Compared with the WParam of a WM_COPYDATA message; messages carrying this value are
        /// logged and not forwarded as commands.
        /// </summary>
        internal const int HotkeyRequestId = 35209;

        internal static MessageHandler messageHandler = new MessageHandler();

        /// <summary>
        /// Entries loaded at startup are registered as they are added, while AddNewHotKey adds one
        /// that is neither saved nor registered.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<Hotkey> hotkeys { get; set; }= new System.Collections.ObjectModel.ObservableCollection<Hotkey>();
        /// <summary>
        /// Runs once, before the first use of any static member, so the list is filled and its keys
        /// registered before callers can read it; each registry subkey name becomes the hotkey's
        /// label.
        /// </summary>
        static ViewModelHotKeys()
        {
            if (melsaTor.Registry.KeyExists(String.Empty, "HotKeys"))
            {
                string[] hotkeynamelist = melsaTor.Registry.GetSubkeyList("HotKeys");
                foreach (String one in hotkeynamelist)
                {
                    Hotkey hk = ReadHotKeyFromRegistry(one);
                    hotkeys.Add(hk);
                    hk.RegisterHotKey();
                }
            }
            else
                CreateDefaultHotkeys();
        }

        private static void CreateDefaultHotkeys()
        {
            Registry.CreateKey(String.Empty, "HotKeys");

            // necessary to make this multilanguage-able.
            System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

            Icons icons = new Icons();

            icons.InitializeComponent();

            // Eight defaults on consecutive key codes 49 to 56, all with Ctrl and all
            // inactive. busylightcolor is the device colour, and color is the Icons brush as text.
            hotkeys.Add(new Hotkey() { label = melsaTor.Properties.Resources.status_Available, color = GetCol(icons["Brush_Available"]), busylightcolor = "#006400", keycode = 49, modifier = CTRL, Active = false });
            hotkeys.Add(new Hotkey() { label = melsaTor.Properties.Resources.status_Away, color = GetCol(icons["Brush_Away"]), busylightcolor = "#646400", keycode = 50, modifier = CTRL, Active = false });
            hotkeys.Add(new Hotkey() { label = melsaTor.Properties.Resources.status_Busy, color = GetCol(icons["Brush_Busy"]), busylightcolor = "#640000", keycode = 51, modifier = CTRL, Active = false });
            hotkeys.Add(new Hotkey() { label = melsaTor.Properties.Resources.status_DND, color = GetCol(icons["Brush_DND"]), busylightcolor = "#b400e1", keycode = 52, modifier = CTRL, Active = false });
            hotkeys.Add(new Hotkey() { label = melsaTor.Properties.Resources.status_LTM, color = GetCol(icons["Brush_LTM"]), busylightcolor = "#ff2800", keycode = 53, modifier = CTRL, Active = false });
            hotkeys.Add(new Hotkey() { label = melsaTor.Properties.Resources.status_Lunch, color = GetCol(icons["Brush_Lunch"]), busylightcolor = "#0000ff", keycode = 54, modifier = CTRL, Active = false });
            hotkeys.Add(new Hotkey() { label = melsaTor.Properties.Resources.status_NAW, color = GetCol(icons["Brush_NAW"]), busylightcolor = "#ff203C", keycode = 55, modifier = CTRL, Active = false });
            hotkeys.Add(new Hotkey() { label = melsaTor.Properties.Resources.status_Off, color = GetCol(icons["Brush_Off"]), busylightcolor = "#000000", keycode = 56, modifier = CTRL, Active = false });

            // The defaults above were only added to the list; this loop persists and registers
            // each one, so all eight survive a restart.
            foreach (var sampleitem in hotkeys)
            {
                sampleitem.SaveToRegistry();
                sampleitem.RegisterHotKey();
            }
        }

        public static void FactoryReset()
        {
            // Unregistering must come first, because after Clear the list no longer holds the
            // entries whose registrations need releasing.
            TerminateHotKeys();
            hotkeys.Clear();

            // delete all hotkeys
            Registry.RemoveKey(String.Empty, "HotKeys");

            // Recreates the key removed above and refills the now empty list with the eight
            // defaults.
            CreateDefaultHotkeys();
        }

        public static void TerminateHotKeys()
        {
            foreach (Hotkey hk in hotkeys)
            {
                hk.UnRegisterHotKey();
            }
        }

        /// <summary>
        /// Builds a hotkey from the values under HotKeys\label; missing values fall back to empty
        /// text or zero, and the result is marked as saved.
        /// </summary>
        public static Hotkey ReadHotKeyFromRegistry(String label)
        {
            Hotkey hk = new Hotkey();

            hk.label = label;
            hk.color = GetHotKeyValue(label, "color", String.Empty);
            hk.busylightcolor = GetHotKeyValue(label, "busylightcolor", string.Empty);
            int sound = GetHotKeyValue(label, "busylightsound", 0);

            // A stored sound of zero or below means no clip, so the property is left null rather
            // than cast.
            if (sound > 0)
                hk.busylightsound = (BusylightSoundClip)sound;
            else
                hk.busylightsound = null;

            // The cast keeps only the low eight bits of the stored number, so a stored 305 would
            // become 49; any stored Active above zero counts as active.
            hk.keycode = ((Byte)GetHotKeyValue(label, "keycode", 0));
            hk.modifier = ((Byte)GetHotKeyValue(label, "modifier", 0));
            hk.Active = (GetHotKeyValue(label, "Active", 0) > 0);
            hk.IsSaved = true;

            return hk;
        }

        private static String GetHotKeyValue(String label, String valname, String defaultvalue)
        {
            Boolean readonlymode;

            // The read-only flag reported by the registry read is discarded; the value is cast to
            // the requested type.
            return (String)Registry.GetValue("HotKeys" + @"\" + label, valname, defaultvalue, out readonlymode);
        }

        private static int GetHotKeyValue(String label, String valname, int defaultvalue)
        {
            Boolean readonlymode;
            return (int)Registry.GetValue("HotKeys" + @"\" + label, valname, defaultvalue, out readonlymode);
        }

        /// <summary>
        /// Releases the system registration and the stored values before the entry leaves the list.
        /// </summary>
        public static void DeleteHotkey(Hotkey todelete)
        {
            todelete.UnRegisterHotKey();
            todelete.RemoveFromRegistry();

            hotkeys.Remove(todelete);
        }

        public static void AddNewHotKey()
        {
            // The new entry gets only a placeholder label; saving and registering are not done
            // here.
            hotkeys.Add(new Hotkey() { label = melsaTor.Properties.Resources.label_New_Hotkeys });
        }

        /// <summary>
        /// Counts case-insensitive label matches across the whole list and reports true only from
        /// two upward, so a label held by just one entry returns false; with "Away" and "away" both
        /// present, found is 2 and the result is true.
        /// </summary>
        public static Boolean HotKeyEsists(string newlabel)
        {
            int found = 0;

            foreach (Hotkey hk in hotkeys)
            {
                if (hk.label.ToLower() == newlabel.ToLower())
                    found++;
            }

            return (found > 1);
        }

        internal static void MessageHandler_MessageReceived(object sender, MsgEventArgs e)
        {
            // For WM_HOTKEY the WParam carries the id the hotkey was registered with; the first
            // entry whose id matches sets the busylight and the search stops.
            if (e.msg.Msg == WM_HOTKEY)
            {
                Logger.WriteLine("WndProc: HotKey Pressed. ID: " + e.msg.WParam.ToString());
                foreach (Hotkey hk in hotkeys)
                {
                    if ((IntPtr)hk.id == e.msg.WParam)
                    {
                        hk.SetBusylight();
                        break;
                    }
                }
            }
            else if (e.msg.Msg == WM_COPYDATA)
            {
                // The LParam points to a COPYDATASTRUCT; its payload of cbData bytes is copied out
                // and read as ASCII text.
                COPYDATASTRUCT cdata = (COPYDATASTRUCT)Marshal.PtrToStructure(e.msg.LParam, typeof(COPYDATASTRUCT));

                if (cdata.cbData.ToInt32() > 0)
                {
                    byte[] bData = new byte[cdata.cbData.ToInt32()];
                    Marshal.Copy(cdata.lpData, bData, 0, cdata.cbData.ToInt32());
                    char[] chars = Encoding.ASCII.GetChars(bData);
                    string command = new string(chars);

                    if (e.msg.WParam != (IntPtr)HotkeyRequestId)
                    {
                        BusylightManager.BusylightManager.ExternalMessageReceived(command);
                    }
                    else
                    {
                        Logger.WriteLine("MessageHandler_MessageReceived: Own message ignored. (" + command + ")");
                    }
                }

                // The result is set to 1 for every WM_COPYDATA, including one with an empty
                // payload.
                e.msg.Result = new IntPtr(1);
            }
            else if (e.msg.Msg == WM_USER)
            {
                // WM_USER messages need no handling here.
                return;
            }
            else if (e.msg.Msg == WM_SETTINGCHANGE)
            {
                // For WM_SETTINGCHANGE the LParam is read as the name of the changed setting area;
                // only "Policy" triggers a property refresh.
                string msgparam = Marshal.PtrToStringAuto(e.msg.LParam);
                Logger.WriteLine("WndProc: WM_SETTINGCHANGE: " + msgparam);
                if (msgparam == "Policy")
                {
                    // this might mean at least one application changed a policy value.
                    Logger.WriteLine("WndProc: Refresh Menus");
                    BLProperties.UpdateProperties();
                }
            }
        }

        private static String GetCol(Object resobj)
        {
            // Color.ToString yields text in #AARRGGBB form, which the default entries store as
            // their colour.
            return ((SolidColorBrush)resobj).Color.ToString();
        }
    }
}
