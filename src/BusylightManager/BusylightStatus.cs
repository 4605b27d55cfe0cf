/*
 * Holds the current output state for the Busylight, including color, sound, volume, timing and the
 * event that set it, and turns it into one device call. ExecuteBusylightCommand does nothing while
 * the session is locked. Otherwise it broadcasts a JSON record pairing this status's source and
 * event with those of the highest running priority. It then dispatches on ActualBusylightCommand
 * to BLPropertyBase.busylight and updates the GUI brush, and a null command switches the light
 * off. Clear resets the command and event fields and notifies web socket clients on a background
 * task.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

using melsaTor.Model;

using Busylight;

namespace melsaTor.BusylightManager
{
    public class BusylightStatus : ViewModelBase
    {
        /// <summary>
        /// Plain wrapper with no change notification; null means no command, which
        /// ExecuteBusylightCommand turns into lights off.
        /// </summary>
        public BusylightCommand? ActualBusylightCommand
        {
            get => _ActualBusylightCommand;
            set
            {
                _ActualBusylightCommand = value;
            }
        }
        public byte[] binarycommand { get; set; } = null;

        public string ActualGUIColor { get; set; } = string.Empty;
        /// <summary>
        /// Parsed by string2blcolor before every execution, including the null-command path, so it
        /// must stay a string ColorConverter accepts.
        /// </summary>
        public string ActualBusylightColor { get; set; } = "#000000";
        public int ActualBusylightVolume { get; set; } = 0;
        public int ActualBusylightSound { get; set; } = 0;
        public int ActualBusylightSoundLength { get; set; } = 0;
        public int ActualBusylightJingleSound { get; set; } = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BusylightCommand? _ActualBusylightCommand = null;

        public byte ActualRepeatSteps { get; set; } = 0;
        public string ActualBusylightFlashColor { get; set; } = "#000000";
        public int ActualBusylightOntime { get; set; } = 0;
        public int ActualBusylightOfftime { get; set; } = 0;

        public string ActualEventType { get; set; } = string.Empty;
        public string ActualEventName { get; set; } = string.Empty;
        public string ActualDataSource { get; set; } = string.Empty;

        public string ActualParameter { get; set; } = string.Empty;

        private bool _status_set = false;

        /// <summary>
        /// Raises PropertyChanged on every set; Clear resets it to false.
        /// </summary>
        public bool status_set
        {
            get { return _status_set; }
            set
            {
                _status_set = value;
                RaisePropertyChanged("status_set");
            }
        }
        
        public BusylightStatus() { }

        public void Clear()
        {
            // Leaves volume, sound length, flash color, blink times, repeat steps, ActualGUIColor
            // and ActualDataSource untouched, so those carry over to the next status.
            status_set = false;
            binarycommand = null;
            ActualBusylightColor = "#000000";
            ActualBusylightSound = 0;
            ActualBusylightJingleSound = 0;
            ActualBusylightCommand = null;
            ActualEventType = string.Empty;
            ActualEventName = string.Empty;
            ActualParameter = string.Empty;
            // Fire-and-forget: the notification is not awaited, so Clear returns before it runs
            // and its exceptions do not reach the caller.
            Task.Run(() => HttpServer.HttpServer.NotifyWebSocketClient_PriorityChanged());
        }
        internal static BusylightColor string2blcolor(string colorstring)
        {
            BusylightColor bc = new BusylightColor();
            // Accepts anything WPF's ColorConverter parses, such as #FF0000 or a named color, and
            // an unparsable string throws here. The three tuple items are taken as red, green and
            // blue in that order.
            Color cl = (Color)ColorConverter.ConvertFromString(colorstring);
            Tuple<int, int, int> RGB = BusyLight.ConvertFromColorCode(cl);

            bc.RedRgbValue = RGB.Item1;
            bc.GreenRgbValue = RGB.Item2;
            bc.BlueRgbValue = RGB.Item3;
            return bc;
        }

        // ************************************ EXECUTER ****************************************************************
        public void ExecuteBusylightCommand()
        {
            // When the session is locked the whole method is skipped, including the broadcast, so
            // no state reaches the device.
            if (!BLProperties.Session_Locked)
            {
                BusylightColor blColor = string2blcolor(ActualBusylightColor);

                BusylightHubPresenceResponse Response = new BusylightHubPresenceResponse();
                // The broadcast goes out before the device is driven, and also for a null command.
                // It describes both the requested event and the one the manager reports as
                // currently running.
                Priority Highest = BusylightManager.FindHighestRunningPriority();
                Response.mycommand.sender = ActualDataSource;
                Response.mycommand.eventtype = ActualEventType;
                Response.mycommand.eventname = ActualEventName;
                Response.runningcommand.sender = Highest.sender;
                Response.runningcommand.eventtype = Highest.blstatus.ActualEventType;
                Response.runningcommand.eventname = Highest.blstatus.ActualEventName;
                JavaScriptSerializer js = new JavaScriptSerializer();
                string str = js.Serialize(Response);
                Win32Helper.BroadCastTokuandoSDK(str);

                if (ActualBusylightCommand != null)
                {
                    // An empty ActualGUIColor leaves the previous GUI brush in place.
                    if (!string.IsNullOrEmpty(ActualGUIColor))
                    {
                        BLProperties.ActualColor =
                            new SolidColorBrush((Color)ColorConverter.ConvertFromString(ActualGUIColor));
                    }

                    switch (ActualBusylightCommand)
                    {
                        case BusylightCommand.Alert:
                            // Integer fields are cast straight to the library enums; C# does not
                            // range-check such casts, so an out-of-range number reaches the device
                            // call unchanged.
                            BLPropertyBase.busylight.Alert(blColor, (BusylightSoundClip)ActualBusylightSound,
                                (BusylightVolume)ActualBusylightVolume);
                            break;
                        case BusylightCommand.Jingle:
                            BLPropertyBase.busylight.Jingle(blColor, (BusylightJingleClip)ActualBusylightJingleSound, (BusylightVolume)ActualBusylightVolume);
                            break;
                        case BusylightCommand.Light:
                            // With any notification queued, a steady light is replaced by this
                            // color flashing with the first notification's flash color.
                            if (BusylightManager.notifications.Count > 0)
                            {
                                BusylightColor LCColor = string2blcolor(BusylightManager.notifications.First().ActualBusylightFlashColor);
                                BLPropertyBase.busylight.ColorWithFlash(blColor, LCColor);
                            }
                            else
                            {
                                BLPropertyBase.busylight.Light(blColor);
                            }
                            break;
                        case BusylightCommand.Pulse:
                            BLPropertyBase.busylight.Pulse(blColor);
                            break;
                        case BusylightCommand.Alert2:
                            BLPropertyBase.busylight.Alert2(blColor, (BusylightSoundClip)ActualBusylightSound,
                                (BusylightVolume)ActualBusylightVolume, ActualRepeatSteps);
                            break;
                        case BusylightCommand.AlertAndReturn:
                            BLPropertyBase.busylight.AlertAndReturn(blColor, (BusylightSoundClip)ActualBusylightSound,
                                (BusylightVolume)ActualBusylightVolume);
                            break;
                        case BusylightCommand.ColorWithFlash:
                            BusylightColor FColor = string2blcolor(ActualBusylightFlashColor);
                            BLPropertyBase.busylight.ColorWithFlash(blColor, FColor);
                            break;
                        case BusylightCommand.Blink:
                            BLPropertyBase.busylight.Blink(blColor, ActualBusylightOntime, ActualBusylightOfftime);
                            break;
                        case BusylightCommand.AlertSpecificTime:
                            // Scales by 10/8 with integer division, so 4 gives 40/8 = 5 and 10
                            // gives 100/8 = 12. The byte cast wraps in the default unchecked
                            // context, so 205 gives 256 and is sent as 0.
                            int decisecounds = ActualBusylightSoundLength * 10 / 8;
                            BLPropertyBase.busylight.AlertSpecificTime(blColor, (BusylightSoundClip)ActualBusylightSound,
                                (BusylightVolume)ActualBusylightVolume, (byte)decisecounds);
                            break;
                        case BusylightCommand.JingleAndColor:
                            BLPropertyBase.busylight.JingleAndColor(blColor, (BusylightJingleClip)ActualBusylightJingleSound,
                                (BusylightVolume)ActualBusylightVolume);
                            break;
                    }
                }
                else
                {
                    // Turns the device off and sets the GUI brush to a fixed color.
                    BLPropertyBase.busylight.Light(BusylightColor.Off);
                    BLProperties.ActualColor =
                        new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b1b1af"));
                }
            }
        }
    }
}
