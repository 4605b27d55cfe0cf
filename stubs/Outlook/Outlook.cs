// Stand-in for Outlook's interop assembly (namespace Microsoft.Office.Interop.Outlook), which is not
// served by the package registry. It holds only what BLOutlookIntegration calls: one running Outlook
// per user with an in-memory mailbox and calendar, both empty at start. DeliverMail and
// AddAppointment fill them (this is how a test drives it); a delivered mail raises NewMail and
// NewMailEx as an arriving mail does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Handler of NewMail: a new mail has arrived.
    /// </summary>
    public delegate void ApplicationEvents_11_NewMailEventHandler();

    /// <summary>
    /// Handler of NewMailEx: gets the entry ID of the item that arrived.
    /// </summary>
    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);

    public enum OlDefaultFolders
    {
        olFolderCalendar
    }

    public enum OlInspectorClose
    {
        olDiscard
    }

    /// <summary>
    /// The values BLOutlookIntegration.decodebusy reads.
    /// </summary>
    public enum OlBusyStatus
    {
        olFree = 0,
        olTentative = 1,
        olBusy = 2,
        olOutOfOffice = 3,
        olWorkingElsewhere = 4
    }

    /// <summary>
    /// A connection to Outlook. Outlook runs once per user, so every connection reaches the same
    /// session, and each one gets the new-mail events until it quits.
    /// </summary>
    public class ApplicationClass
    {
        private static readonly NameSpace session = new NameSpace();
        private static readonly List<ApplicationClass> connected = new List<ApplicationClass>();

        public event ApplicationEvents_11_NewMailEventHandler NewMail;
        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;

        public ApplicationClass()
        {
            connected.Add(this);
        }

        public NameSpace Session
        {
            get { return session; }
        }

        /// <summary>
        /// The only namespace is "MAPI", the session.
        /// </summary>
        public NameSpace GetNamespace(string Type)
        {
            return session;
        }

        /// <summary>
        /// Ends this connection: it gets no more events. The mailbox and calendar stay.
        /// </summary>
        public void Quit()
        {
            connected.Remove(this);
        }

        /// <summary>
        /// Puts the mail into the mailbox and raises NewMail and NewMailEx on every connection.
        /// </summary>
        public void DeliverMail(MailItem mail)
        {
            string entryID = session.Store(mail);
            foreach (ApplicationClass application in connected.ToArray())
            {
                application.NewMail?.Invoke();
                application.NewMailEx?.Invoke(entryID);
            }
        }

        /// <summary>
        /// Puts the appointment into the calendar.
        /// </summary>
        public void AddAppointment(AppointmentItem appointment)
        {
            session.Store(appointment);
            session.calendar.contents.Add(appointment);
        }
    }

    /// <summary>
    /// The MAPI session: every stored item under its entry ID, and the calendar folder.
    /// </summary>
    public class NameSpace
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();
        internal readonly Folder calendar = new Folder("Calendar");

        internal NameSpace()
        {
        }

        /// <summary>
        /// Keeps the item under a new entry ID and returns that ID.
        /// </summary>
        internal string Store(object item)
        {
            string entryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            items.Add(entryID, item);
            return entryID;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown entry ID.
        /// </summary>
        public object GetItemFromID(string EntryIDItem)
        {
            return items[EntryIDItem];
        }

        public Folder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return calendar;
        }
    }

    public class Folder
    {
        internal readonly List<object> contents = new List<object>();

        internal Folder(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// A new view of the folder's items, which sees later additions.
        /// </summary>
        public Items Items
        {
            get { return new Items(contents); }
        }
    }

    /// <summary>
    /// A list of items, indexed from 1 as COM collections are.
    /// </summary>
    public class Items : IEnumerable
    {
        private readonly List<object> contents;

        internal Items(List<object> Contents)
        {
            contents = Contents;
        }

        /// <summary>
        /// When set, Restrict gives a series' occurrences instead of the series itself.
        /// </summary>
        public bool IncludeRecurrences { get; set; }

        public int Count
        {
            get { return contents.Count; }
        }

        public object this[int Index]
        {
            get { return contents[Index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return contents.GetEnumerator();
        }

        /// <summary>
        /// Keeps the appointments that start at or after the first date and end at or before the
        /// second, from a filter "[Start] >= 'date' AND [End] <= 'date'" with dates in the current
        /// culture's form.
        /// </summary>
        public Items Restrict(string Filter)
        {
            Match match = Regex.Match(Filter, @"\[Start\] >= '([^']*)' AND \[End\] <= '([^']*)'");
            DateTime from = DateTime.Parse(match.Groups[1].Value, CultureInfo.CurrentCulture);
            DateTime to = DateTime.Parse(match.Groups[2].Value, CultureInfo.CurrentCulture);
            List<object> kept = new List<object>();
            foreach (AppointmentItem item in contents.OfType<AppointmentItem>())
            {
                IEnumerable<AppointmentItem> candidates = (IncludeRecurrences && item.IsRecurring) ? item.GetRecurrencePattern().Occurrences(from.Date, to.Date) : new[] { item };
                kept.AddRange(candidates.Where(a => a.Start >= from && a.End <= to));
            }
            return new Items(kept);
        }
    }

    public class MailItem
    {
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public Recipients Recipients { get; } = new Recipients();
    }

    public class Recipients : List<Recipient>
    {
    }

    public class Recipient
    {
        public Recipient(string Name, string SmtpAddress)
        {
            this.Name = Name;
            PropertyAccessor.SetProperty(PropertyAccessor.PR_SMTP_ADDRESS, SmtpAddress);
        }

        public string Name { get; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
    }

    /// <summary>
    /// An item's MAPI properties by schema name.
    /// </summary>
    public class PropertyAccessor
    {
        /// <summary>
        /// The property tag of a recipient's SMTP address.
        /// </summary>
        internal const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>
        /// Throws KeyNotFoundException for a property the item does not have.
        /// </summary>
        public object GetProperty(string SchemaName)
        {
            return properties[SchemaName];
        }

        internal void SetProperty(string SchemaName, object Value)
        {
            properties[SchemaName] = Value;
        }
    }

    public class AppointmentItem
    {
        internal RecurrencePattern recurrence;

        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool ReminderSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public OlBusyStatus BusyStatus { get; set; } = OlBusyStatus.olBusy;

        /// <summary>
        /// One ID for a series and all its occurrences.
        /// </summary>
        public string GlobalAppointmentID { get; internal set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();

        public bool IsRecurring
        {
            get { return recurrence != null; }
        }

        public ItemProperties ItemProperties { get; } = new ItemProperties();

        /// <summary>
        /// The item's recurrence. The first call on a single appointment makes it a daily series
        /// from its start on.
        /// </summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            if (recurrence == null)
            {
                recurrence = new RecurrencePattern(this);
            }
            return recurrence;
        }

        /// <summary>
        /// Nothing to discard: a change to an item in memory holds at once.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
        }
    }

    /// <summary>
    /// The collection of an item's properties; BLOutlookIntegration only fetches it.
    /// </summary>
    public class ItemProperties
    {
    }

    /// <summary>
    /// A daily series: one occurrence each day from the series' first day on, at the series' time of
    /// day and with its length.
    /// </summary>
    public class RecurrencePattern
    {
        private readonly AppointmentItem series;

        internal RecurrencePattern(AppointmentItem Series)
        {
            series = Series;
        }

        /// <summary>
        /// The occurrence that starts at StartDate (to the second), or on StartDate's day when it
        /// holds no time of day. Throws a COMException when none starts then.
        /// </summary>
        public AppointmentItem GetOccurrence(DateTime StartDate)
        {
            int second = (int)StartDate.TimeOfDay.TotalSeconds;
            if (StartDate.Date < series.Start.Date || (second != 0 && second != (int)series.Start.TimeOfDay.TotalSeconds))
            {
                throw new COMException("No occurrence of \"" + series.Subject + "\" starts at " + StartDate + ".");
            }
            return OccurrenceOn(StartDate.Date);
        }

        /// <summary>
        /// The occurrences on the days from FirstDay to LastDay.
        /// </summary>
        internal IEnumerable<AppointmentItem> Occurrences(DateTime FirstDay, DateTime LastDay)
        {
            for (DateTime day = (FirstDay < series.Start.Date) ? series.Start.Date : FirstDay; day <= LastDay; day = day.AddDays(1))
            {
                yield return OccurrenceOn(day);
            }
        }

        private AppointmentItem OccurrenceOn(DateTime day)
        {
            AppointmentItem occurrence = new AppointmentItem()
            {
                Subject = series.Subject,
                Start = day + series.Start.TimeOfDay,
                End = day + series.Start.TimeOfDay + (series.End - series.Start),
                ReminderSet = series.ReminderSet,
                ReminderMinutesBeforeStart = series.ReminderMinutesBeforeStart,
                BusyStatus = series.BusyStatus,
                GlobalAppointmentID = series.GlobalAppointmentID
            };
            occurrence.recurrence = this;
            return occurrence;
        }
    }
}
