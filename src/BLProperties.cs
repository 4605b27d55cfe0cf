using Busylight;
using melsaTor.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace melsaTor
{
    /// <summary>
    /// A page of the main window: its path below /Pages/ and the header and hint shown above it.
    /// </summary>
    public class PageInfo
    {
        public string path { get; set; }
        public string Header { get; set; }
        public string Hint { get; set; }
    }

    /// <summary>
    /// The program's further settings, stored through Registry like BLPropertyBase's; setters raise
    /// StaticPropertyChanged with the property name so bindings refresh.
    /// </summary>
    public class BLProperties : BLPropertyBase
    {
        public static new event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        private static SolidColorBrush actualcolor = new SolidColorBrush(Colors.Black);
        private static bool coloriconvisible = false;
        private static bool session_locked = false;
        private static bool outlookstarted = false;

        static BLProperties()
        {
            // The stored exclusions hold for the device calls from the start on.
            busylight.ExcludedDevicePaths = Registry.GetStringList("ExcludedDevices", out bool readOnly);
        }

        private static void RaiseStaticPropertyChanged(string propertyName)
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        public static int ActualBusylightVolume
        {
            get { return Registry.GetDwordValue("ActualBusylightVolume", (int)BusylightVolume.Middle); }
            set
            {
                Registry.SetDwordValue("ActualBusylightVolume", value);
                RaiseStaticPropertyChanged("ActualBusylightVolume");
            }
        }

        /// <summary>
        /// Seconds after which notification sounds stop.
        /// </summary>
        public static int ringtonelengthproperty
        {
            get { return Registry.GetDwordValue("ringtonelength", 10); }
            set
            {
                Registry.SetDwordValue("ringtonelength", value);
                RaiseStaticPropertyChanged("ringtonelengthproperty");
            }
        }

        /// <summary>
        /// The colour the light shows now, as the main window's colour circle shows it.
        /// </summary>
        public static SolidColorBrush ActualColor
        {
            get { return actualcolor; }
            set
            {
                // Frozen, so the UI thread may use a brush that a worker thread made.
                value.Freeze();
                actualcolor = value;
                RaiseStaticPropertyChanged("ActualColor");
            }
        }

        public static bool ColorIconVisible
        {
            get { return coloriconvisible; }
            set
            {
                coloriconvisible = value;
                RaiseStaticPropertyChanged("ColorIconVisible");
            }
        }

        public static string ManualBusylightAction
        {
            get { return Registry.GetStringValue("ManualBusylightAction", ""); }
            set
            {
                Registry.SetStringValue("ManualBusylightAction", value);
                RaiseStaticPropertyChanged("ManualBusylightAction");
            }
        }

        public static string ManualBusylightColor
        {
            get { return Registry.GetStringValue("ManualBusylightColor", ""); }
            set
            {
                Registry.SetStringValue("ManualBusylightColor", value);
                RaiseStaticPropertyChanged("ManualBusylightColor");
            }
        }

        public static string ManualBusylightGUIColor
        {
            get { return Registry.GetStringValue("ManualBusylightGUIColor", ""); }
            set
            {
                Registry.SetStringValue("ManualBusylightGUIColor", value);
                RaiseStaticPropertyChanged("ManualBusylightGUIColor");
            }
        }

        public static bool MultipleDevicesConnected
        {
            get { return busylight.GetAttachedBusylightDeviceList().Length > 1; }
        }

        /// <summary>
        /// Keeps the path once in the stored list of devices that the calls to all devices skip.
        /// </summary>
        public static void ExcludeDevice(string path)
        {
            List<string> excluded = Registry.GetStringList("ExcludedDevices", out bool readOnly);
            if (!excluded.Contains(path))
            {
                excluded.Add(path);
                Registry.SetStringListValue("ExcludedDevices", excluded.ToArray());
            }
            busylight.ExcludedDevicePaths = excluded;
        }

        public static void NewToken()
        {
            http_token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        }

        /// <summary>
        /// True when a policy holds the priorities, so the user may not change them.
        /// </summary>
        public static bool PrioritesPageReadOnly
        {
            get { return Registry.IsReadOnly("BusylightPriorities"); }
        }

        public static bool PrioritesPageWritable
        {
            get { return !PrioritesPageReadOnly; }
        }

        public static bool PrioritesReadOnlyWarningShown { get; set; } = false;

        public static bool Session_Locked
        {
            get { return session_locked; }
            set
            {
                session_locked = value;
                RaiseStaticPropertyChanged("Session_Locked");
            }
        }

        public static bool outlook_enabled
        {
            get { return Registry.GetDwordValue("Outlook", "outlook_enabled", 0) > 0; }
            set
            {
                bool isset = outlook_enabled;
                if (isset != value)
                {
                    Registry.SetDwordValue("Outlook", "outlook_enabled", value ? 1 : 0);
                    RaiseStaticPropertyChanged("outlook_enabled");
                }
                process_outlook_enabled_changed(value);
            }
        }

        /// <summary>
        /// Starts the Outlook integration once, when it is enabled.
        /// </summary>
        internal static void process_outlook_enabled_changed(bool newvalue)
        {
            if (newvalue && !outlookstarted)
            {
                outlookstarted = true;
                BLOutlookIntegration.Start();
            }
        }

        public static BusylightSoundModel SilentSound { get; } =
            new BusylightSoundModel { soundname = Properties.Resources.label_nosound, SoundClip = null };

        public static List<BusylightSoundModel> busylightSounds { get; } =
            new List<BusylightSoundModel> { SilentSound }.Concat(
                Enum.GetValues(typeof(BusylightSoundClip)).Cast<BusylightSoundClip>().Where(clip => clip != 0)
                    .Select(clip => new BusylightSoundModel { soundname = clip.ToString(), SoundClip = clip })).ToList();

        public static List<BusylightJingleModel> busylightJingleSounds { get; } =
            new List<BusylightJingleModel> { new BusylightJingleModel { soundname = Properties.Resources.label_none, JingleClip = null } }.Concat(
                Enum.GetValues(typeof(BusylightJingleClip)).Cast<BusylightJingleClip>().Where(clip => clip != 0)
                    .Select(clip => new BusylightJingleModel { soundname = clip.ToString(), JingleClip = clip })).ToList();

        /// <summary>
        /// The page the main window opens with; the Colors page unless the registry names another.
        /// </summary>
        public static PageInfo SelectedStartPage
        {
            get
            {
                return new PageInfo
                {
                    path = Registry.GetStringValue("StartPage", "ColorsPage.xaml"),
                    Header = Registry.GetStringValue("StartPageHeader", Properties.Resources.label_colors),
                    Hint = Registry.GetStringValue("StartPageHint", Properties.Resources.label_colors_hint)
                };
            }
        }

        public static PageInfo WelcomePageInfo { get; } = new PageInfo
        {
            path = "WelcomePage.xaml",
            Header = Properties.Resources.label_welcomepage,
            Hint = Properties.Resources.label_welcome_melsator1
        };

        /// <summary>
        /// A policy changed: every property may read another value now.
        /// </summary>
        public static void UpdateProperties()
        {
            RaiseStaticPropertyChanged(String.Empty);
        }
    }
}
