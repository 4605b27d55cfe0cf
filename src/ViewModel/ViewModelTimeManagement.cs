/*
 * Runs a timed cycle of work intervals and breaks that lights the busylight in a chosen colour per
 * phase and can play a jingle when a phase ends. Durations, colours, sounds and the number of sets
 * are read from and written to one registry key on each property access. A BackgroundWorker walks
 * through the phases, blocking on one AutoResetEvent per phase, while a one-second DispatcherTimer
 * counts down the current phase's remaining time and sets that event when it runs out. Stop
 * cancels the worker and sets all events so the waiting phase wakes; completion resets the
 * countdowns and switches the lights off.
 */
using Busylight;
using melsaTor.BusylightManager;
using melsaTor.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace melsaTor.ViewModel
{
    public class ViewModelTimeManagement : ViewModelBase
    {
        /// <summary>
        /// DataSourceName and EventTypeName accompany every busylight manager call made here;
        /// RegistryKeyName is the key holding each setting below.
        /// </summary>
        internal const string DataSourceName = @"daldebex TIMER";
        internal const string EventTypeName = @"Presence";
        private const string RegistryKeyName = "daldebex_TIMER";

        BackgroundWorker worker = new BackgroundWorker();

        static TimeManagementColor pc_red;
        static TimeManagementColor pc_green;
        static TimeManagementColor pc_yellow;
        static TimeManagementColor pc_blue;
        static TimeManagementColor pc_purple;
        static TimeManagementColor pc_orange;
        static TimeManagementColor pc_pink;

        /// <summary>
        /// Choices shared by all three durations; the 5, 15 and 25 minute entries are the static
        /// objects below, which are already initialized when this instance initializer runs.
        /// </summary>
        private List<TimeManagementMinute> worktimelist = new List<TimeManagementMinute>()
        {
            {new TimeManagementMinute(1) },
            {new TimeManagementMinute(2) },
            {new TimeManagementMinute(3) },
            {new TimeManagementMinute(4) },
            { pmin05 },
            {new TimeManagementMinute(10) },
            { pmin15 },
            {new TimeManagementMinute(20) },
            { pmin25 },
            {new TimeManagementMinute(30) },
            {new TimeManagementMinute(45) },
            {new TimeManagementMinute(60) }
        };

        static TimeManagementMinute pmin05 = new TimeManagementMinute(5);
        static TimeManagementMinute pmin15 = new TimeManagementMinute(15);
        static TimeManagementMinute pmin25 = new TimeManagementMinute(25);

        /// <summary>
        /// Filled by the static constructor with the seven colours; FindTimeManagementColor
        /// searches it by name.
        /// </summary>
        private static List<TimeManagementColor> colorlist = null;

        static TimeManagementSet set2 = new TimeManagementSet(2);
        static TimeManagementSet set3 = new TimeManagementSet(3);
        static TimeManagementSet set4 = new TimeManagementSet(4);
        static TimeManagementSet set5 = new TimeManagementSet(5);
        static TimeManagementSet set6 = new TimeManagementSet(6);

        private List<TimeManagementSet> setlist = new List<TimeManagementSet>()
        {
            { set2 },
            { set3 },
            { set4 },
            { set5 },
            { set6 },
        };

        private Boolean timerrunning = false;

        /// <summary>
        /// Sets still to run in the current cycle; WorktimeWorker decrements it, and Reset restores
        /// it from setproperty while the timer is not started.
        /// </summary>
        private TimeManagementSet _setcounter = new TimeManagementSet( 4 );

        /// <summary>
        /// Remaining time of each phase, counted down by the tick handler; Reset replaces these
        /// starting values with the stored minutes.
        /// </summary>
        private TimeSpan _worktime = TimeSpan.FromMinutes(25);
        private TimeSpan _shortbreaktime = TimeSpan.FromMinutes(5);
        private TimeSpan _longbreaktime = TimeSpan.FromMinutes(15);

        private enum TimeManagementstate { stopped, Workinterval, ShortBreak, LongBreak }
        /// <summary>
        /// The phase the tick handler counts down; only the worker's phase methods and the
        /// completion handler change it.
        /// </summary>
        private TimeManagementstate currentstate = TimeManagementstate.stopped;
        private Boolean timemanagementpause = false;

        private System.Windows.Threading.DispatcherTimer TimeManagementTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// One event per phase: the worker waits on the current phase's event, and the tick handler
        /// or Stop sets it to end that wait.
        /// </summary>
        private System.Threading.AutoResetEvent workEvent = new System.Threading.AutoResetEvent(false);
        private System.Threading.AutoResetEvent shortbreakEvent = new System.Threading.AutoResetEvent(false);
        private System.Threading.AutoResetEvent longbreakEvent = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// Reset loads durations and the set count before the worker and timer are wired; the timer
        /// ticks every second from construction on but counts nothing while the state is stopped.
        /// </summary>
        public ViewModelTimeManagement()
        {
            // init properties
            Reset();

            // background worker
            worker.DoWork += new DoWorkEventHandler(WorktimeWorker);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TimeManagementWorker_RunWorkerCompleted);
            worker.WorkerSupportsCancellation = true;

            TimeManagementTimer.Tick += TimeManagementTimer_Tick;
            TimeManagementTimer.Interval = TimeSpan.FromSeconds(1);

            TimeManagementTimer.Start();
        }

        // static constructor
        static ViewModelTimeManagement()
        {
            // necessary to make this multilanguage-able.
            Thread.CurrentThread.CurrentUICulture = App.myculture;

            // Each colour pairs a device colour with the brush of one status from the Icons
            // resources; the colour settings store it by the name FindTimeManagementColor
            // compares.
            Icons icons = new Icons();

            icons.InitializeComponent();

            pc_red = new TimeManagementColor("red", melsaTor.Properties.Resources.label_red, "#ff0000", GetCol(icons["Brush_Busy"]));
            pc_green = new TimeManagementColor("green", melsaTor.Properties.Resources.label_green, "#00ff00", GetCol(icons["Brush_Available"]));
            pc_yellow = new TimeManagementColor("yellow", melsaTor.Properties.Resources.label_yellow, "#ffff00", GetCol(icons["Brush_Away"]));
            pc_blue = new TimeManagementColor("blue", melsaTor.Properties.Resources.label_blue, "#0000ff", GetCol(icons["Brush_Lunch"]));
            pc_purple = new TimeManagementColor("purple", melsaTor.Properties.Resources.label_purple, "#b400e1", GetCol(icons["Brush_DND"]));
            pc_orange = new TimeManagementColor("orange", melsaTor.Properties.Resources.label_orange, "#ff2800", GetCol(icons["Brush_LTM"]));
            pc_pink = new TimeManagementColor("pink", melsaTor.Properties.Resources.label_pink, "#ff203C", GetCol(icons["Brush_NAW"]));

            colorlist = new List<TimeManagementColor>()
            {
                { pc_red },
                { pc_green },
                { pc_yellow },
                { pc_blue },
                { pc_purple },
                { pc_orange },
                { pc_pink },
            };
        }

        /// <summary>
        /// Linear search of the duration choices; a stored value with no matching entry, such as 7,
        /// gives null.
        /// </summary>
        private TimeManagementMinute FindWorkMinute(int minutes)
        {
            foreach (TimeManagementMinute tmm in worktimelist)
            {
                if (tmm.minutes == minutes)
                    return tmm;
            }

            return null;
        }

        internal static TimeManagementColor FindTimeManagementColor(string color)
        {
            foreach (TimeManagementColor tmmc in colorlist)
            {
                if (tmmc.name == color)
                    return tmmc;
            }

            return null;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the choices; assignments are discarded.
        /// </summary>
        public List<TimeManagementMinute> worktimes { get => worktimelist.ToList(); set { } }

        public Boolean IsTimerStarted
        {
            get => timerrunning;
            // IsTimerStopped is derived from the same flag, so both change notifications are
            // raised.
            set
            {
                timerrunning = value;
                RaisePropertyChanged("IsTimerStarted");
                RaisePropertyChanged("IsTimerStopped");
            }
        }

        public Boolean IsTimerStopped { get => !timerrunning; }

        public TimeManagementMinute worktimeproperty
        {
            get
            {
                // Reads the stored minutes on every get, 30 when none are stored; the short and
                // long break getters below search the same worktimelist.
                int tm = melsaTor.Registry.GetDwordValue(RegistryKeyName, "worktimeminutes", 30);
                return FindWorkMinute(tm);
            }
            // Besides saving, this replaces worktime, the countdown the tick handler decrements,
            // so a change during a work interval restarts its remaining time at the new length.
            set
            {
                melsaTor.Registry.SetDwordValue(RegistryKeyName, "worktimeminutes", value.minutes);
                worktime = TimeSpan.FromMinutes(value.minutes);
                RaisePropertyChanged("worktimeproperty");
            }
        }

        public TimeManagementMinute shortbreaktimeproperty
        {
            get
            {
                int tm = melsaTor.Registry.GetDwordValue(RegistryKeyName, "shortbreakminutes", 5);
                return FindWorkMinute(tm);
            }
            set
            {
                melsaTor.Registry.SetDwordValue(RegistryKeyName, "shortbreakminutes", value.minutes);
                shortbreaktime = TimeSpan.FromMinutes(value.minutes);
                RaisePropertyChanged("shortbreaktimeproperty");
            }
        }

        public TimeManagementMinute longbreaktimeproperty
        {
            get
            {
                int tm = melsaTor.Registry.GetDwordValue(RegistryKeyName, "longbreakminutes", 15);
                return FindWorkMinute(tm);
            }
            set
            {
                melsaTor.Registry.SetDwordValue(RegistryKeyName, "longbreakminutes", value.minutes);
                longbreaktime = TimeSpan.FromMinutes(value.minutes);
                RaisePropertyChanged("longbreaktimeproperty");
            }
        }

        public static List<TimeManagementColor> colors { get => colorlist.ToList(); set { } }

        /// <summary>
        /// Colours are stored by name, defaulting to red, green and yellow for work, short break
        /// and long break; a name not in the list gives null.
        /// </summary>
        public TimeManagementColor workcolorproperty
        {
            get
            {
                string color = melsaTor.Registry.GetStringValue(RegistryKeyName, "workcolor", "red");
                return FindTimeManagementColor(color);
            }
            set
            {
                melsaTor.Registry.SetStringValue(RegistryKeyName, "workcolor", value.name);
                RaisePropertyChanged("workcolorproperty");
            }
        }

        public TimeManagementColor shortbreakcolorproperty
        {
            get
            {
                string color = melsaTor.Registry.GetStringValue(RegistryKeyName, "shortbreakcolor", "green");
                return FindTimeManagementColor(color);
            }
            set
            {
                melsaTor.Registry.SetStringValue(RegistryKeyName, "shortbreakcolor", value.name);
                RaisePropertyChanged("shortbreakcolorproperty");
            }
        }

        public TimeManagementColor longbreakcolorproperty
        {
            get
            {
                string color = melsaTor.Registry.GetStringValue(RegistryKeyName, "longbreakcolor", "yellow");
                return FindTimeManagementColor(color);
            }
            set
            {
                melsaTor.Registry.SetStringValue(RegistryKeyName, "longbreakcolor", value.name);
                RaisePropertyChanged("longbreakcolorproperty");
            }
        }

        public static List<BusylightJingleModel> sounds { get => BLProperties.busylightJingleSounds; set { } }

        /// <summary>
        /// Matches the stored number against each jingle's clip value, where a missing clip counts
        /// as 0; a stored 0 therefore picks the first entry whose clip is null or 0.
        /// </summary>
        internal static BusylightJingleModel FindBusylightJingleModel(int sound)
        {
            foreach (BusylightJingleModel item in sounds)
            {
                if (sound == (int)item.JingleClip.GetValueOrDefault())
                    return item;
            }

            return null;
        }

        public BusylightJingleModel worksoundproperty
        {
            get
            {
                int sound = melsaTor.Registry.GetDwordValue(RegistryKeyName, "worksound", 0);
                return FindBusylightJingleModel(sound);
            }
            // A sound without a clip is stored as 0; unlike the other settings, no change
            // notification is raised.
            set
            {
                melsaTor.Registry.SetDwordValue(RegistryKeyName, "worksound", (int)value.JingleClip.GetValueOrDefault());
            }
        }

        public BusylightJingleModel shortbreaksoundproperty
        {
            get
            {
                int sound = melsaTor.Registry.GetDwordValue(RegistryKeyName, "shortbreaksound", 0);
                return FindBusylightJingleModel(sound);
            }
            set
            {
                melsaTor.Registry.SetDwordValue(RegistryKeyName, "shortbreaksound", (int)value.JingleClip.GetValueOrDefault());
            }
        }

        public BusylightJingleModel longbreaksoundproperty
        {
            get
            {
                int sound = melsaTor.Registry.GetDwordValue(RegistryKeyName, "longbreaksound", 0);
                return FindBusylightJingleModel(sound);
            }
            set
            {
                melsaTor.Registry.SetDwordValue(RegistryKeyName, "longbreaksound", (int)value.JingleClip.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Returns the list itself rather than a copy; assignments are discarded.
        /// </summary>
        public List<TimeManagementSet> sets { get => setlist; set { } }

        private TimeManagementSet FindTimeManagementSet(int num)
        {
            foreach (TimeManagementSet tms in sets)
            {
                if (tms.sets == num)
                    return tms;
            }

            return null;
        }

        public TimeManagementSet setproperty
        {
            get
            {
                // Number of work intervals per cycle, 4 when nothing is stored; read fresh each
                // time, so the loop bound in WorktimeWorker follows changes made while running.
                int sets = melsaTor.Registry.GetDwordValue(RegistryKeyName, "numsets", 4);
                return FindTimeManagementSet(sets);
            }
            set
            {
                melsaTor.Registry.SetDwordValue(RegistryKeyName, "numsets", value.sets);
                // Also restarts the remaining-set counter at the new count.
                setcounter = new TimeManagementSet(value.sets);
                RaisePropertyChanged("setproperty");
            }
        }

        public TimeManagementSet setcounter
        {
            get
            {
                return _setcounter;
            }
            set
            {
                // Copies the count into the existing object instead of replacing it, so
                // _setcounter keeps the same object and only its count changes.
                _setcounter.sets = value.sets;
                RaisePropertyChanged("setcounter");
            }
        }

        public TimeSpan worktime
        {
            get
            {
                return _worktime;
            }
            set
            {
                _worktime = value;
                RaisePropertyChanged("worktime");
            }
        }

        public TimeSpan shortbreaktime
        {
            get
            {
                return _shortbreaktime;
            }
            set
            {
                _shortbreaktime = value;
                RaisePropertyChanged("shortbreaktime");
            }
        }

        public TimeSpan longbreaktime
        {
            get
            {
                return _longbreaktime;
            }
            set
            {
                _longbreaktime = value;
                RaisePropertyChanged("longbreaktime");
            }
        }

        public void StartStopTimeManagement()
        {
            // worker thread already running?
            if (worker.IsBusy)
                Stop();
            else
                Start();
        }

        /// <summary>
        /// A start request is ignored while the timer runs or is still being cancelled.
        /// </summary>
        private void Start()
        {
            if (!worker.IsBusy)
                worker.RunWorkerAsync();
        }

        private void Stop()
        {
            // CancelAsync only raises CancellationPending; setting all three events wakes
            // whichever phase is blocked in WaitOne so it can see the flag and return, and
            // clearing the pause keeps the next run from starting paused.
            worker.CancelAsync();
            workEvent.Set();
            shortbreakEvent.Set();
            longbreakEvent.Set();
            IsTimeManagementPaused = false;
        }

        /// <summary>
        /// Restores the three countdowns to their stored lengths, e.g. 25 stored minutes give a
        /// worktime of 00:25:00, and clears every pending phase signal.
        /// </summary>
        public void Reset()
        {
            // reset current items only if the action button was not pressed. Otherwise reset will reset the current progress of the timer
            // becasue the property are listend by the worker task.
            if (!IsTimerStarted)
                setcounter = new TimeManagementSet(setproperty.sets);

            worktime = TimeSpan.FromMinutes(worktimeproperty.minutes);
            longbreaktime = TimeSpan.FromMinutes(longbreaktimeproperty.minutes);
            shortbreaktime = TimeSpan.FromMinutes(shortbreaktimeproperty.minutes);

            // The tick handler keeps setting a finished phase's event each second, for example
            // during the 2-second jingle pause, so each phase calls Reset before waiting to drop
            // such leftover signals.
            workEvent.Reset();
            shortbreakEvent.Reset();
            longbreakEvent.Reset();
        }


        public Boolean IsTimeManagementPaused
        {
            get => timemanagementpause;
            set
            {
                timemanagementpause = value;
                RaisePropertyChanged("IsTimeManagementPaused");
            }
        }

        /// <summary>
        /// Pausing only stops the tick handler from counting; the worker stays blocked on its
        /// current event.
        /// </summary>
        public void PauseContinueTimeManagement()
        {
            IsTimeManagementPaused = !IsTimeManagementPaused;
        }

        private void Pause()
        {
            IsTimeManagementPaused = true;
        }

        private void Continue()
        {
            IsTimeManagementPaused = false;
        }

        private void TimeManagementWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Setting the state to stopped first means the tick handler counts nothing further.
            currentstate = TimeManagementstate.stopped;

            // IsTimerStarted is cleared before Reset so that Reset also restores the set counter;
            // all three phase lights are then switched off, whichever phase was active.
            IsTimerStarted = false;

            Reset();

            BusylightManager.BusylightManager.Off(DataSourceName, EventTypeName, "Work Time");
            BusylightManager.BusylightManager.Off(DataSourceName, EventTypeName, "Short Break");
            BusylightManager.BusylightManager.Off(DataSourceName, EventTypeName, "Long Break");
            BusylightManager.BusylightManager.Logout(DataSourceName);
        }

        private void TimeManagementTimer_Tick(object sender, EventArgs e)
        {
            // Counts down only the current phase, by one second per tick, and does nothing while
            // paused or stopped.
            if (!IsTimeManagementPaused)
            {
                var timeTogo = TimeSpan.Zero;

                switch (currentstate)
                {
                    case TimeManagementstate.Workinterval:
                        // When a jingle will play, the phase is signalled 2 seconds early to match
                        // the 2000 ms sleep after the jingle: a 25-minute work interval signals
                        // once 00:00:02 remains, otherwise it runs down to 00:00:00 and signals on
                        // the next tick.
                        if ((BLProperties.ActualBusylightVolume > 0) && (int)worksoundproperty.JingleClip.GetValueOrDefault() > 0)
                        timeTogo = new TimeSpan(0, 0, 2);

                        if (worktime > timeTogo)
                            worktime -= TimeSpan.FromSeconds(1);
                        else
                            workEvent.Set();

                        break;

                    case TimeManagementstate.ShortBreak:
                        if ((BLProperties.ActualBusylightVolume > 0) && (int)shortbreaksoundproperty.JingleClip.GetValueOrDefault() > 0)
                            timeTogo = new TimeSpan(0, 0, 2);

                        if (shortbreaktime > timeTogo)
                            shortbreaktime -= TimeSpan.FromSeconds(1);
                        else
                            shortbreakEvent.Set();

                        break;

                    case TimeManagementstate.LongBreak:
                        if ((BLProperties.ActualBusylightVolume > 0) && (int)longbreaksoundproperty.JingleClip.GetValueOrDefault() > 0)
                            timeTogo = new TimeSpan(0, 0, 2);

                        if (longbreaktime > timeTogo)
                            longbreaktime -= TimeSpan.FromSeconds(1);
                        else
                            longbreakEvent.Set();

                        break;
                }
            }
        }
        /// <summary>
        /// Runs on the worker thread. For n sets the order is a work interval, then a short break
        /// and a work interval n−1 times, then one long break; with 4 sets that is W, S, W, S, W,
        /// S, W, L.
        /// </summary>
        private void WorktimeWorker(object sender, DoWorkEventArgs e)
        {
            IsTimerStarted = true;

            for (int i = 0; i < setproperty.sets; i += 1)
            {
                // Decrementing at the start of each set shows 3, 2, 1, 0 over a cycle of 4; the
                // notification is raised here because changing the count on the object bypasses
                // the setcounter setter.
                setcounter.sets--;
                RaisePropertyChanged("setcounter");

                // Checked between steps because a phase method that wakes on cancellation returns
                // without telling the loop.
                if (worker.CancellationPending)
                    return;

                if (i > 0)
                    ShortBreak();

                if (worker.CancellationPending)
                    return;

                WorkInterval();
            }

            if (worker.CancellationPending)
                return;

            LongBreak();

            // The completion handler, which runs after this method returns, also switches the
            // lights off and logs out.
            BusylightManager.BusylightManager.Off(DataSourceName, EventTypeName, "Long Break");
            BusylightManager.BusylightManager.Logout(DataSourceName);
        }

        private void WorkInterval()
        {
            // The phase switch happens in one Invoke on BLPropertyBase.dispatcher: it resets the
            // countdowns, sets the state the tick handler reads and lights the work colour,
            // passing the device colour and the background colour as text.
            BLPropertyBase.dispatcher.Invoke((Action)(() =>
            {
                Reset();
                currentstate = TimeManagementstate.Workinterval;
                string s_bl = workcolorproperty.blcolor;
                string s_bg = workcolorproperty.background.Color.ToString();
                BusylightManager.BusylightManager.Light(DataSourceName, EventTypeName, "Work Time", s_bl, s_bg);
            }));

            // Blocks the worker until the tick handler signals the end of the work time or Stop
            // signals cancellation.
            workEvent.WaitOne();

            if (worker.CancellationPending)
                return;

            // With volume and a work sound set, the jingle plays and the worker sleeps 2 seconds,
            // the lead the tick handler left before signalling.
            if ((BLProperties.ActualBusylightVolume > 0) && (int)worksoundproperty.JingleClip.GetValueOrDefault() > 0)
            {
                BLPropertyBase.dispatcher.Invoke((Action)(() =>
                {
                    BusylightManager.BusylightManager.Jingle(DataSourceName, EventTypeName, "Work Time", workcolorproperty.blcolor, workcolorproperty.background.Color.ToString(), (int)worksoundproperty.JingleClip.GetValueOrDefault(), BLProperties.ActualBusylightVolume);
                }));

                System.Threading.Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Same sequence as WorkInterval with the short break colour and sound; here the state is
        /// set before Reset, within the same Invoke.
        /// </summary>
        private void ShortBreak()
        {
            BLPropertyBase.dispatcher.Invoke((Action)(() =>
            {
                currentstate = TimeManagementstate.ShortBreak;
                Reset();
                BusylightManager.BusylightManager.Light(DataSourceName, EventTypeName, "Short Break", shortbreakcolorproperty.blcolor, shortbreakcolorproperty.background.Color.ToString());
            }));

            shortbreakEvent.WaitOne();

            if (worker.CancellationPending)
                return;

            if ((BLProperties.ActualBusylightVolume > 0) && (int)shortbreaksoundproperty.JingleClip.GetValueOrDefault() > 0)
            {
                BLPropertyBase.dispatcher.Invoke((Action)(() =>
                {
                    BusylightManager.BusylightManager.Jingle(DataSourceName, EventTypeName, "Short Break", shortbreakcolorproperty.blcolor, shortbreakcolorproperty.background.Color.ToString(), (int)shortbreaksoundproperty.JingleClip.GetValueOrDefault(), BLProperties.ActualBusylightVolume);
                }));

                System.Threading.Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Same sequence for the long break, which WorktimeWorker runs once after the last set.
        /// </summary>
        private void LongBreak()
        {
            BLPropertyBase.dispatcher.Invoke((Action)(() =>
            {
                currentstate = TimeManagementstate.LongBreak;
                Reset();
                BusylightManager.BusylightManager.Light(DataSourceName, EventTypeName, "Long Break", longbreakcolorproperty.blcolor, longbreakcolorproperty.background.Color.ToString());
            }));

            longbreakEvent.WaitOne();

            if (worker.CancellationPending)
                return;

            if ((BLProperties.ActualBusylightVolume > 0) && (int)longbreaksoundproperty.JingleClip.GetValueOrDefault() > 0)
            {
                BLPropertyBase.dispatcher.Invoke((Action)(() =>
                {
                    BusylightManager.BusylightManager.Jingle(DataSourceName, EventTypeName, "Long Break", longbreakcolorproperty.blcolor, longbreakcolorproperty.background.Color.ToString(), (int)longbreaksoundproperty.JingleClip.GetValueOrDefault(), BLProperties.ActualBusylightVolume);
                }));

                System.Threading.Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Casts the resource to its brush so each colour keeps the brush itself, not text.
        /// </summary>
        private static SolidColorBrush GetCol(Object resobj)
        {
            return ((SolidColorBrush)resobj);
        }

        /// <summary>
        /// Maps a command word, compared in lower case, to the matching control method;
        /// unrecognised words are ignored, and "start" while the worker is busy has no effect
        /// because Start checks it.
        /// </summary>
        internal void Action(string action)
        {
            switch (action.ToLower())
            {
                case "start":
                    Start();
                    break;

                case "stop":
                    Stop();
                    break;

                case "reset":
                    Reset();
                    break;

                case "pause":
                    Pause();
                    break;

                case "continue":
                    Continue();
                    break;
            }
        }
    }
}
