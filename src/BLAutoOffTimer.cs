using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace melsaTor
{
    /// <summary>
    /// Countdown that switches the manual light off. The length is stored in the registry in
    /// seconds; setters raise StaticPropertyChanged with the property name so bindings refresh.
    /// </summary>
    public static class BLAutoOffTimer
    {
        private const int defaultSeconds = 3600;

        private static DispatcherTimer timer = null;
        private static TimeSpan _Auto_Off_Value = Auto_Off_Setting;
        private static bool _IsEnabled = false;
        private static bool _Pop_Hours_Open = false;
        private static bool _Pop_Minutes_Open = false;
        private static bool _Pop_Seconds_Open = false;

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// The numbers the hours, minutes and seconds popups offer.
        /// </summary>
        public static List<int> HoursList { get; } = Enumerable.Range(0, 24).ToList();
        public static List<int> MinutesList { get; } = Enumerable.Range(0, 60).ToList();
        public static List<int> SecondsList { get; } = Enumerable.Range(0, 60).ToList();

        /// <summary>
        /// The configured countdown length; Reset copies it into Auto_Off_Value.
        /// </summary>
        public static TimeSpan Auto_Off_Setting
        {
            get
            {
                return TimeSpan.FromSeconds(Registry.GetDwordValue("Auto_Off_Setting", defaultSeconds));
            }
            set
            {
                Registry.SetDwordValue("Auto_Off_Setting", (int)value.TotalSeconds);
                RaiseStaticPropertyChanged("Auto_Off_Setting");
            }
        }

        /// <summary>
        /// The time left.
        /// </summary>
        public static TimeSpan Auto_Off_Value
        {
            get
            {
                return _Auto_Off_Value;
            }
            set
            {
                _Auto_Off_Value = value;
                RaiseStaticPropertyChanged("Auto_Off_Value");
            }
        }

        /// <summary>
        /// True while the countdown runs.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            private set
            {
                _IsEnabled = value;
                RaiseStaticPropertyChanged("IsEnabled");
            }
        }

        public static bool Pop_Hours_Open
        {
            get
            {
                return _Pop_Hours_Open;
            }
            set
            {
                _Pop_Hours_Open = value;
                RaiseStaticPropertyChanged("Pop_Hours_Open");
            }
        }

        public static bool Pop_Minutes_Open
        {
            get
            {
                return _Pop_Minutes_Open;
            }
            set
            {
                _Pop_Minutes_Open = value;
                RaiseStaticPropertyChanged("Pop_Minutes_Open");
            }
        }

        public static bool Pop_Seconds_Open
        {
            get
            {
                return _Pop_Seconds_Open;
            }
            set
            {
                _Pop_Seconds_Open = value;
                RaiseStaticPropertyChanged("Pop_Seconds_Open");
            }
        }

        /// <summary>
        /// Starts counting down from the current value. The timer is made on first start, so it
        /// belongs to the calling (UI) thread.
        /// </summary>
        public static void Start()
        {
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += Timer_Tick;
            }
            timer.Start();
            IsEnabled = true;
        }

        /// <summary>
        /// Stops counting down; the time left is kept.
        /// </summary>
        public static void Stop()
        {
            if (timer != null)
                timer.Stop();
            IsEnabled = false;
        }

        /// <summary>
        /// Sets the time left back to the setting.
        /// </summary>
        public static void Reset()
        {
            Auto_Off_Value = Auto_Off_Setting;
        }

        /// <summary>
        /// One second less per tick; at zero the countdown stops and the manual light goes off.
        /// </summary>
        private static void Timer_Tick(object sender, EventArgs e)
        {
            if (Auto_Off_Value > TimeSpan.FromSeconds(1))
            {
                Auto_Off_Value -= TimeSpan.FromSeconds(1);
            }
            else
            {
                Auto_Off_Value = TimeSpan.Zero;
                Stop();
                BusylightManager.BusylightManager.Logout("Manual Changer");
            }
        }

        private static void RaiseStaticPropertyChanged(string propertyName)
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
    }
}
