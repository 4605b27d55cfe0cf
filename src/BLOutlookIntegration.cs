/*
 * Drives a Busylight from Outlook. A 15 second dispatcher timer polls the default calendar for
 * reminders that have come due and for a busy appointment running now. A NewMailEx handler logs
 * the sender and recipients of arriving mail. Reminder and new-mail notifications play a jingle on
 * a worker task, wait, then log the "Outlook" source out of the Busylight manager, while a running
 * busy meeting shows a steady "In a Meeting" presence until no such meeting is found. Colours,
 * jingles and feature switches are static properties stored in the registry under "Outlook", and
 * each switch setter recomputes the master BLProperties.outlook_enabled flag.
 */
#define PULL
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;
using melsaTor.BusylightManager;
using melsaTor.Model;
using System.ComponentModel;
using melsaTor.ViewModel;
using System.Threading.Tasks;

namespace melsaTor
{
    public partial class BLOutlookIntegration
    {
        /// <summary>
        /// Raised with a null sender by every property setter below, since the properties are
        /// static and have no instance to report as the source.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        /// <summary>
        /// Created at Background priority on BLPropertyBase.dispatcher, so a tick waits behind
        /// higher-priority dispatcher work; Start sets its interval and handler.
        /// </summary>
        static DispatcherTimer OutlookTimer = new DispatcherTimer(DispatcherPriority.Background, BLPropertyBase.dispatcher);
        //
        // Outlook vars
        //
        private static ApplicationClass outlookApplication = null;
        /// <summary>
        /// All three timestamps start at DateTime.MinValue, so the first 3 second check against
        /// each of them always passes.
        /// </summary>
        private static DateTime last_Newmail_Timestamp = DateTime.MinValue;
        private static DateTime last_ActiveMeetings_Timestamp = DateTime.MinValue;
        private static DateTime last_Reminders_Timestamp = DateTime.MinValue;


        /// <summary>
        /// Keys of reminders already announced; the shown code only adds to it, so the list grows
        /// for as long as the program runs.
        /// </summary>
        private static List<string> shownappts = new List<string>();
        

        private static void OutlookApplication_NewMail()
        {
            // Both the master Outlook switch and the new-mail switch must be on; the new-mail
            // getter already returns false when the master is off, so the outer check only skips a
            // registry read.
            if (BLProperties.outlook_enabled)
            {
                if (outlook_newmail_enabled)
                {
                    Logger.WriteLine("Start Busylight notification for new mails in inbox ");
                    // Example: events at 10:00:00 and 10:00:02 give one jingle, because the second
                    // fails 10:00:03 < 10:00:02; an event at 10:00:04 plays again.
                    if (last_Newmail_Timestamp.AddSeconds(3) < DateTime.Now)
                    {
                        // The timestamp is set before the task starts, so a second event right
                        // after this one fails the 3 second check.
                        last_Newmail_Timestamp = DateTime.Now;
                        //  Busylight-Script-SDK is not reentrant
                        //  We cannot send a new blink sequence to same busylight while a running sequence is not finished.
                        //  Solution here is to run the blink-notifcation in a separate task with a delay of 3 seconds
                        Task.Factory.StartNew(() =>
                        {
                            // Colour and jingle are read from the registry-backed properties when
                            // the task runs, not when the mail arrives.
                            BusylightManager.BusylightManager.Jingle("Outlook", "Notification", "New Mail", newmailcolorproperty.blcolor, null, (int)newmailsoundproperty.JingleClip.GetValueOrDefault(), BLProperties.ActualBusylightVolume, "");
                            // Read in seconds: the stored value 2 becomes Thread.Sleep(2000)
                            // below, so the light stays on for two seconds before logout.
                            int notificationduration = Registry.GetDwordValue("newmailnotificationduration", 2);
                            Thread.Sleep(notificationduration * 1000);
                            // Logging the "Outlook" source out after the wait is what ends the
                            // notification light.
                            BusylightManager.BusylightManager.Logout("Outlook");
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Every get reads the registry again and resolves the stored colour name to a
        /// TimeManagementColor, so a change made elsewhere shows up at the next read; "blue" is
        /// used when nothing is stored.
        /// </summary>
        public static TimeManagementColor remindercolorproperty
        {
            get
            {
                string remindercolor = Registry.GetStringValue("Outlook", "remindercolor", "blue");
                return ViewModelTimeManagement.FindTimeManagementColor(remindercolor);
            }

            set
            {
                // Only the colour's name is stored, so the getter can turn it back into a colour
                // object only if FindTimeManagementColor knows that name.
                Registry.SetStringValue("Outlook", "remindercolor", value.name);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("remindercolorproperty"));
            }
        }
        public static BusylightJingleModel remindersoundproperty
        {
            get
            {
                // The jingle is stored as an integer DWORD and turned back into a model by
                // FindBusylightJingleModel.
                int remindersound = Registry.GetDwordValue("Outlook", "remindersound", 0);
                return ViewModelTimeManagement.FindBusylightJingleModel(remindersound);
            }

            set
            {
                // JingleClip is nullable; GetValueOrDefault stores 0 when it is null, the same
                // value the getter falls back to when nothing is stored.
                Registry.SetDwordValue("Outlook", "remindersound", (int)value.JingleClip.GetValueOrDefault());
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("remindersoundproperty"));
            }
        }
        public static TimeManagementColor in_a_meeting_colorproperty
        {
            get
            {
                // The meeting colour is used for the steady presence light in ActiveMeetings, with
                // "red" as the stored-name default.
                string in_a_meeting_color = Registry.GetStringValue("Outlook", "in_a_meeting_color", "red");
                return ViewModelTimeManagement.FindTimeManagementColor(in_a_meeting_color);
            }

            set
            {
                Registry.SetStringValue("Outlook", "in_a_meeting_color", value.name);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("remindercolorproperty"));
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("in_a_meeting_colorproperty"));
            }
        }
        public static BusylightJingleModel in_a_meeting_soundproperty
        {
            get
            {
                int in_a_meeting_sound = Registry.GetDwordValue("Outlook", "in_a_meeting_sound", 0);
                return ViewModelTimeManagement.FindBusylightJingleModel(in_a_meeting_sound);
            }

            set
            {
                Registry.SetDwordValue("Outlook", "in_a_meeting_sound", (int)value.JingleClip.GetValueOrDefault());
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("in_a_meeting_soundproperty"));
            }
        }
        public static TimeManagementColor newmailcolorproperty
        {
            get
            {
                // The new-mail colour falls back to "pink" and is read each time a new-mail jingle
                // starts.
                string newmailcolor = Registry.GetStringValue("Outlook", "newmailcolor", "pink");
                return ViewModelTimeManagement.FindTimeManagementColor(newmailcolor);
            }

            set
            {
                Registry.SetStringValue("Outlook", "newmailcolor", value.name);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("newmailcolorproperty"));
            }
        }
        public static BusylightJingleModel newmailsoundproperty
        {
            get
            {
                int newmailsound = Registry.GetDwordValue("Outlook", "newmailsound", 0);
                return ViewModelTimeManagement.FindBusylightJingleModel(newmailsound);
            }

            set
            {
                Registry.SetDwordValue("Outlook", "newmailsound", (int)value.JingleClip.GetValueOrDefault());
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("newmailsoundproperty"));
            }
        }

        /// <summary>
        /// The getter reports false whenever the master Outlook switch is off, whatever the stored
        /// value; any nonzero stored DWORD counts as on.
        /// </summary>
        public static bool outlook_calendar_enabled
        {
            get
            {
                if (!BLProperties.outlook_enabled)
                {
                    return false;
                }
                else
                {
                    return (Registry.GetDwordValue("Outlook", "outlook_calendar_enabled", 0) > 0);
                }

            }
            set
            {
                Registry.SetDwordValue("Outlook", "outlook_calendar_enabled", (value) ? 1 : 0);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("outlook_calendar_enabled"));
                // The master switch ends up on if any of the three features is on. Example:
                // turning calendar off while meetings are off leaves the master equal to the
                // new-mail switch. Because these getters read false while the master is off,
                // turning one feature on can enable the master while the others still read false.
                BLProperties.outlook_enabled = ((!value) && (!outlook_in_a_meeting_enabled)) ? outlook_newmail_enabled : true;
            }
        }
        public static bool outlook_in_a_meeting_enabled
        {
            get
            {
                if (!BLProperties.outlook_enabled)
                {
                    return false;
                }
                else
                {
                    return (Registry.GetDwordValue("Outlook", "outlook_in_a_meeting_enabled", 0) > 0);
                }
            }
            set
            {
                Registry.SetDwordValue("Outlook", "outlook_in_a_meeting_enabled", (value) ? 1 : 0);
                if (!value)
                {
                    // Logging the "Outlook" source out when meeting detection is turned off
                    // removes a meeting light that would otherwise stay, because ActiveMeetings no
                    // longer runs to switch it off.
                    BusylightManager.BusylightManager.Logout("Outlook");
                }
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("outlook_in_a_meeting_enabled"));
                // Evaluates as: master = calendar or meetings or new mail, with value standing in
                // for meetings. Example: calendar off, value false and new mail on gives true.
                BLProperties.outlook_enabled = ((((!outlook_calendar_enabled) && (!value))) ? false : true) || outlook_newmail_enabled;
            }
        }
        public static bool outlook_newmail_enabled
        {
            get
            {
                if (!BLProperties.outlook_enabled)
                {
                    return false;
                }
                else
                {
                    return (Registry.GetDwordValue("Outlook", "outlook_newmail_enabled", 0) > 0);
                }
            }
            set
            {
                Registry.SetDwordValue("Outlook", "outlook_newmail_enabled", (value) ? 1 : 0);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("outlook_newmail_enabled"));
                // Same rule as the other setters: the master is on unless calendar, meetings and
                // this new value are all off.
                BLProperties.outlook_enabled = (((((!outlook_calendar_enabled) && (!outlook_in_a_meeting_enabled)) ? false : true) || value) ? true : false);
            }
        }



        internal static void Start()
        {
            // Setup runs on a worker task. The timer is a DispatcherTimer made for the UI thread's
            // dispatcher, so its ticks run there.
            Task.Factory.StartNew(() =>
            {
                // Initialize must run before outlookApplication is used to subscribe NewMailEx
                // below.
                Initialize();
                // With 15 second ticks, a reminder or a meeting start is noticed up to 15 seconds
                // late.
                OutlookTimer.Interval = new TimeSpan(0, 0, 15); // run every 15 seconds
                OutlookTimer.Tick += new EventHandler(OutlookTimer_Tick);
                OutlookTimer.Start();
                // New mail arrives through NewMailEx, which receives the entry ID of the item.
                outlookApplication.NewMailEx += new ApplicationEvents_11_NewMailExEventHandler(OutlookApplication_NewMailEx);
            });
        }

        /// <summary>
        /// Any exception is swallowed, so Stop can be called when the Outlook object was never
        /// created or Outlook has already closed.
        /// </summary>
        internal static void Stop()
        {
            Logger.WriteLine("Stop Outlook integration timer.");
            try
            {
                OutlookTimer.Stop();
                outlookApplication.Quit();
            }
            catch { }
        }



        /// <summary>
        /// The argument goes straight to GetItemFromID as one entry ID. If the cast to MailItem
        /// throws, mail stays null and the same ID is tried as an AppointmentItem; both paths only
        /// log.
        /// </summary>
        private static void OutlookApplication_NewMailEx(string EntryIDCollection)
        {
            NameSpace mapi = outlookApplication.GetNamespace("MAPI");
            MailItem mail = null;
            try
            {
                mail = (MailItem)mapi.GetItemFromID(EntryIDCollection);
                Debug.WriteLine("Sender: " + mail.SenderName + " SMTP=" + mail.SenderEmailAddress);
                GetSMTPAddressForRecipients(mail);
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine("Exception getting mail object: " + ex);
            }
            if (mail == null)
            {
                try
                {
                    AppointmentItem appointment = (AppointmentItem)mapi.GetItemFromID(EntryIDCollection);
                }
                catch (System.Exception ex)
                {
                    Debug.WriteLine("Exception getting appointment object: " + ex);
                }
            }
        }

        /// <summary>
        /// Reads one MAPI property from each recipient's PropertyAccessor, logs it as the SMTP
        /// address, and releases each Recipient COM object once it has been logged.
        /// </summary>
        private static void GetSMTPAddressForRecipients(MailItem mail)
        {
            Recipients recips = mail.Recipients;
            foreach (Recipient recip in recips)
            {
                PropertyAccessor pa = recip.PropertyAccessor;
                string smtpAddress = pa.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E").ToString();
                Debug.WriteLine("Recipient: " + recip.Name + " SMTP=" + smtpAddress);
                Marshal.ReleaseComObject(recip);
            }
        }


        /// <summary>
        /// Runs on the dispatcher thread every 15 seconds. Reminders are checked before meetings,
        /// and each check runs only when its own switch is on.
        /// </summary>
        private static void OutlookTimer_Tick(object sender, EventArgs e)
        {
            if (BLProperties.outlook_enabled)
            {
                if (outlook_calendar_enabled)
                {
                    Logger.WriteLine("Find upcoming Outlook appointments..");
                    RemindersInRange();
                }
                if (outlook_in_a_meeting_enabled)
                {
                    Logger.WriteLine("Find active Outlook meetings ..");
                    ActiveMeetings();
                }
            }

        }

        /// <summary>
        /// The check repeats the switch test because it reads the current value at the moment it
        /// runs.
        /// </summary>
        private static void ActiveMeetings()
        {
            if (outlook_in_a_meeting_enabled)
            {
                try
                {
                    Folder theFolder = outlookApplication.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar) as Folder;
                    Logger.WriteLine("Search for active appointments in folder " + theFolder.Name);
                    // The window runs from yesterday's midnight to tomorrow's midnight. Example:
                    // at 10:00 on day D it covers D-1 00:00 to D+1 00:00, so only items that lie
                    // fully inside those two days are considered.
                    bool actualappointment = ExistsActualAppointment(theFolder, DateTime.Now.Date.AddDays(-1), DateTime.Now.Date.AddDays(+1));
                    if (actualappointment)
                    {
                        // Ticks are 15 seconds apart, so this check normally passes and Light is
                        // sent again on every tick while the meeting runs.
                        if (last_ActiveMeetings_Timestamp.AddSeconds(3) < DateTime.Now)
                        {
                            last_ActiveMeetings_Timestamp = DateTime.Now;
                            // The presence takes the meeting colour twice: as a Busylight colour
                            // and as the string form of its background brush colour.
                            BusylightManager.BusylightManager.Light("Outlook", "Presence", "In a Meeting", in_a_meeting_colorproperty.blcolor, in_a_meeting_colorproperty.background.Color.ToString(), "");
                        }
                    }
                    else if (BusylightManager.BusylightManager.FindMyHighestRunningPriority("Outlook", "Presence", "In a Meeting") != null)
                    {
                        // No busy appointment is running now, so a shown "In a Meeting" presence is
                        // switched off. A reminder jingle still playing stays.
                        BusylightManager.BusylightManager.Off("Outlook", "Presence", "In a Meeting");
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.WriteLine("Exception getting active meetings: " + ex);
                }
            }
        }

        private static void RemindersInRange()
        {
            try
            {
                Folder theFolder = outlookApplication.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar) as Folder;
                Logger.WriteLine("Search for reminder appointments in folder " + theFolder.Name);

                // Calculate timeframe to check for next appointments
                DateTime tf_start = DateTime.Now.AddMinutes(-1);
                // Example: a tick at 14:00 searches from 13:59 today to 13:59 tomorrow. Starting
                // one minute back keeps appointments that began just before the tick.
                DateTime tf_end = tf_start.AddDays(1);

                // A null result means no match or a failed query, and the loop is skipped.
                Items items = GetReminderAppointmentsInRange(theFolder, tf_start, tf_end);
                if (items != null)
                {

                    // Each item is cast to AppointmentItem; an item of another type throws, the
                    // outer catch logs it, and the rest of this tick's scan is skipped.
                    foreach (AppointmentItem item in items)
                    {
                        Logger.WriteLine("Subject: " + item.Subject + "  Start: " + item.Start.ToString() +
                            " End: " + item.End.ToString() + " Reminder set: " + item.ReminderSet.ToString() +
                            " Reminder minutes: " + item.ReminderMinutesBeforeStart.ToString() + " Global ID: " + item.GlobalAppointmentID);
                        MainWindow.DoEvents();

                        // Each appointment is announced at most once per run. The occurrences of a
                        // recurring series share one GlobalAppointmentID, so their start tells them
                        // apart.
                        string apptkey = item.GlobalAppointmentID + " " + item.Start.ToString("o");
                        // Items without a set reminder, or whose reminder time has not come, are
                        // never added, so they are checked again on the next tick.
                        if (!shownappts.Contains(apptkey))
                        {
                            bool recexception = false;
                            if (item.ReminderSet)
                            {
                                if (item.IsRecurring)
                                {
                                    ItemProperties i = item.ItemProperties;
                                    RecurrencePattern rp = item.GetRecurrencePattern();
                                    if (rp != null)
                                    {
                                        try
                                        {
                                            // This is only a probe. If this occurrence cannot be
                                            // fetched at its start, the item is skipped as probably
                                            // deleted.
                                            AppointmentItem ai = rp.GetOccurrence(item.Start);
                                            Marshal.ReleaseComObject(ai);
                                        }
                                        catch (System.Exception e)
                                        {
                                            Logger.WriteLine($"Exception in Outlook GetOccurrence, probably deleted item. {e}");
                                            recexception = true;
                                        }
                                        Marshal.ReleaseComObject(rp);
                                    }
                                    Marshal.ReleaseComObject(i);
                                }
                                if (!recexception)
                                {
                                    // Example: Start 15:00 with ReminderMinutesBeforeStart 15
                                    // gives 14:45. The first tick after 14:45 announces it, and a
                                    // reminder that is already past when the scan runs is
                                    // announced at once.
                                    DateTime showreminder = item.Start.AddMinutes(-item.ReminderMinutesBeforeStart);

                                    if (DateTime.Now > showreminder)
                                    {
                                        Logger.WriteLine("Adding " + apptkey + " to shownappts.");
                                        // The key is recorded before the 3 second check, so a
                                        // reminder whose jingle is skipped by that check is still
                                        // treated as shown and is not retried.
                                        shownappts.Add(apptkey);
                                        Logger.WriteLine("Start Busylight notification for appointment " + item.GlobalAppointmentID);

                                        // Busylight-Script-SDK is not reentrant.
                                        // We cannot send a new blink sequence to same busylight while a running sequence is not finished.
                                        // Solution here is to run the blink-notifcation in a separate task with a delay of 3 seconds
                                        if (last_Reminders_Timestamp.AddSeconds(3) < DateTime.Now)
                                        {
                                            last_Reminders_Timestamp = DateTime.Now;
                                            Task.Factory.StartNew(() =>
                                            {
                                                BusylightManager.BusylightManager.Jingle("Outlook", "Notification", "Calendar Reminder", remindercolorproperty.blcolor, null, (int)remindersoundproperty.JingleClip.GetValueOrDefault(), BLProperties.ActualBusylightVolume, "");
                                                // The reminder jingle has a fixed two second wait
                                                // before logout, unlike the new-mail wait, which
                                                // comes from the registry.
                                                Thread.Sleep(2000);
                                                BusylightManager.BusylightManager.Logout("Outlook");
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        // Every enumerated item is closed without saving and released, whether or
                        // not it was announced.
                        item.Close(OlInspectorClose.olDiscard);
                        Marshal.ReleaseComObject(item);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine("Exception getting reminders: " + ex);
            }
        }

        private static Items GetReminderAppointmentsInRange(Folder folder, DateTime startTime, DateTime endTime)
        {
            try
            {
                // Dates are written with the current culture's general "g" format, so the filter
                // text and its parsing depend on the culture. Items must start at or after
                // startTime and end by endTime; an appointment that runs past endTime is left out.
                string filter = "[Start] >= '" + startTime.ToString("g") + "' AND [End] <= '" + endTime.ToString("g") + "'";
                Items outlookItems = folder.Items;
                // IncludeRecurrences must be set before Restrict for recurring series to be
                // expanded into occurrences.
                outlookItems.IncludeRecurrences = true;
                Items filteredItems = outlookItems.Restrict(filter);

                // Returns null rather than an empty collection, and the caller checks for null.
                if (filteredItems.Count > 0)
                {
                    return filteredItems;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteLine($"Exception in Outlook GetReminderAppointmentsInRange: {ex}");
                return null;
            }
        }

        /// <summary>
        /// The loop does not stop at the first match: every item in the window is enumerated and
        /// released, and span only goes from false to true. Exceptions are logged and whatever was
        /// found before them is returned.
        /// </summary>
        private static bool ExistsActualAppointment(Folder folder, DateTime startTime, DateTime endTime)
        {
            bool span = false;
            try
            {
                string filter = "[Start] >= '" + startTime.ToString("g") + "' AND [End] <= '" + endTime.ToString("g") + "'";
                Items outlookItems = folder.Items;
                outlookItems.IncludeRecurrences = true;
                Items filteredItems = outlookItems.Restrict(filter);
                // With recurrences included Count is not valid, so the items are enumerated.
                foreach (AppointmentItem item in filteredItems)
                {
                    MainWindow.DoEvents();
                    Logger.WriteLine("Appointment Subject: " + item.Subject + "  Start: " + item.Start.ToString() +
                        " End: " + item.End.ToString() + " Recurring: " + item.IsRecurring.ToString() + " Busystatus: " + decodebusy((int)item.BusyStatus) + " Global ID: " + item.GlobalAppointmentID);
                    if (item.IsRecurring)
                    {
                        RecurrencePattern rp = item.GetRecurrencePattern();
                        try
                        {
                            // Today's date is combined with the item's time of day. Example: an
                            // item starting at 09:30:00 gives today 09:30:00, and that occurrence
                            // counts if now lies between its start and end and its status is busy.
                            DateTime checkDateTime = DateTime.Now.Date;
                            checkDateTime = checkDateTime.AddHours(item.Start.Hour);
                            checkDateTime = checkDateTime.AddMinutes(item.Start.Minute);
                            checkDateTime = checkDateTime.AddSeconds(item.Start.Second);
                            // The item is closed and released before the occurrence is fetched,
                            // and the item is not used again in this branch.
                            item.Close(OlInspectorClose.olDiscard);
                            Marshal.ReleaseComObject(item);
                            AppointmentItem ai = rp.GetOccurrence(checkDateTime);
                            Marshal.ReleaseComObject(rp);
                            if (ai.Start <= DateTime.Now && DateTime.Now <= ai.End)
                            {
                                // Only olBusy counts as in a meeting; tentative, free,
                                // out-of-office and working-elsewhere appointments do not light
                                // the presence.
                                if (ai.BusyStatus == OlBusyStatus.olBusy)
                                {
                                    Logger.WriteLine("Found appt!");
                                    span = true;
                                }
                            }
                            ai.Close(OlInspectorClose.olDiscard);
                            Marshal.ReleaseComObject(ai);
                        }
                        catch (COMException COMex)
                        {
                            //report information to user  
                            Logger.WriteLine($"COMException in Outlook ExistsActualAppointment: {COMex}");
                        }
                        catch (System.Exception ex)
                        {
                            Logger.WriteLine($"Exception in Outlook ExistsActualAppointment: {ex}");
                        }
                    }
                    else
                    {
                        if (item.Start <= DateTime.Now && DateTime.Now <= item.End)
                        {
                            if (item.BusyStatus == OlBusyStatus.olBusy)
                            {
                                Logger.WriteLine("Found appt!");
                                span = true;
                            }
                        }
                        item.Close(OlInspectorClose.olDiscard);
                        Marshal.ReleaseComObject(item);
                    }
                }
            }
            catch (COMException COMex)
            {
                //report information to user  
                Logger.WriteLine($"COMException in Outlook ExistsActualAppointment: {COMex}");
            }
            catch (System.Exception ex)
            {
                Logger.WriteLine($"Exception in Outlook ExistsActualAppointment: {ex}");
            }
            return span;
        }

        /// <summary>
        /// Used only to make the log line readable. It maps the integer values of the BusyStatus
        /// cast above to names and returns an empty string for any other value.
        /// </summary>
        private static string decodebusy(int busystatus)
        {
            switch (busystatus)
            {
                case 0:
                    return "Free";
                case 1:
                    return "Tentative";
                case 2:
                    return "Busy";
                case 3:
                    return "OutOfOffice";
                case 4:
                    return "workingelsewhere";
                default:
                    return "";
            }
        }
    }
}
