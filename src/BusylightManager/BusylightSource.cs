/*
 * Describes a source of Busylight events: a name, a version and a dictionary mapping each event
 * type to its priority flag and event-name list. A named instance loads itself through the
 * Registry helper under BusylightSources, then the source name, then the event type.
 * SaveToRegistry and RemoveFromRegistry write or delete that same key tree. The static built-in
 * instances are filled in code instead, and visible raises change notification for bound views.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace melsaTor.BusylightManager
{
    public class BusylightSource : ViewModelBase
    {
        /// <summary>
        /// Root key name; every path here is this root, then the source name, then optionally an
        /// event-type subkey, joined with backslashes.
        /// </summary>
        internal const string BLS_Regkey = "BusylightSources";

        public string DataSourceName { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        /// <summary>
        /// Keyed by event type; Add in ReadFromRegistry throws on a duplicate key, so each type
        /// appears once.
        /// </summary>
        public Dictionary<string, BusylightEventType> eventnames { get; set; } =
            new Dictionary<string, BusylightEventType>();

        /// <summary>
        /// Lists the event-type keys and appends the localized all label last, but only when there
        /// are at least two keys. For the HTTP source this gives Presence, Notification and the
        /// label, while the timer source yields just Presence. A new list is built on every read.
        /// </summary>
        public List<string> eventtypes
        {
            get
            {
                List<string> list = eventnames.Keys.ToList();
                if (list.Count > 1)
                {
                    list.Add(Properties.Resources.label_all);
                }
                return list;
            }
        }

        /// <summary>
        /// Starts true, so sources are shown unless visible is set otherwise.
        /// </summary>
        private bool _visible = true;
        public BusylightSource()
        {

        }

        /// <summary>
        /// Reads Version first, with an empty fallback argument, then fills eventnames from the
        /// subkeys; a source with no key keeps an empty dictionary.
        /// </summary>
        public BusylightSource(string name)
        {
            DataSourceName = name;
            Version = Registry.GetStringValue(BLS_Regkey + "\\" + DataSourceName, "Version", "");
            ReadFromRegistry();
        }

        public bool visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaisePropertyChanged("visible");
            }
        }

        public override string ToString()
        {
            // Serializes the whole dictionary with Json.NET, so the event types and their lists
            // appear in the text.
            string list = JsonConvert.SerializeObject(eventnames);
            return string.Format("DataSourcename [{0}] Eventnames [{1}]", DataSourceName, list);
        }

        public string NameAndVersion()
        {
            return $"{DataSourceName} Version: [{Version}]";
        }

        public void ReadFromRegistry()
        {
            // Does nothing when the source key is missing. Each subkey becomes one event type, and
            // IsAlertPriority is true for any stored value above zero, with 0 passed as the
            // fallback. The dictionary is not cleared first, so running this again on a populated
            // instance throws on the first key already present.
            if (Registry.KeyExists(BLS_Regkey, DataSourceName))
            {
                string[] eventSources = Registry.GetSubkeyList(BLS_Regkey + "\\" + DataSourceName);
                foreach (string eventsource in eventSources)
                {
                    BusylightEventType eventtype = new BusylightEventType();
                    eventtype.IsAlertPriority =
                        Registry.GetDwordValue(BLS_Regkey + "\\" + DataSourceName + "\\" + eventsource,
                            "IsAlertPriority", 0) > 0;
                    bool readonlymode;
                    // The read-only flag is ignored; the list is taken exactly as the registry
                    // helper returns it.
                    eventtype.EventNames = Registry.GetStringList(BLS_Regkey + "\\" + DataSourceName + "\\" + eventsource, "eventnames", out readonlymode).ToList();
                    eventnames.Add(eventsource, eventtype);
                }
            }
        }

        internal void SaveToRegistry()
        {
            // Creates the source key if needed and writes Version. For each event type it creates
            // the subkey, then stores IsAlertPriority as 1 or 0 and stores the event-name list.
            // Subkeys for event types no longer in the dictionary are not removed.
            if (!Registry.KeyExists(BLS_Regkey, DataSourceName))
            {
                Registry.CreateKey(BLS_Regkey, DataSourceName);
            }

            Registry.SetStringValue(BLS_Regkey + "\\" + DataSourceName, "Version", Version);
            foreach (string eventname in eventnames.Keys)
            {
                if (!Registry.KeyExists(BLS_Regkey + "\\" + DataSourceName, eventname))
                {
                    Registry.CreateKey(BLS_Regkey + "\\" + DataSourceName, eventname);
                }

                Registry.SetDwordValue(BLS_Regkey + "\\" + DataSourceName + "\\" + eventname, "IsAlertPriority",
                    eventnames[eventname].IsAlertPriority ? 1 : 0);
                Registry.SetStringListValue(BLS_Regkey + "\\" + DataSourceName + "\\" + eventname, "eventnames", eventnames[eventname].EventNames.ToArray());
            }
        }

        internal void RemoveFromRegistry()
        {
            // Removes the source key only when it exists, so calling it for a never-saved source
            // does nothing.
            if (Registry.KeyExists(BLS_Regkey, DataSourceName))
            {
                Registry.RemoveKey(BLS_Regkey, DataSourceName);
            }
        }

        /// <summary>
        /// Built-in sources are assigned through object initializers on the parameterless
        /// constructor, so they skip the registry-loading path.
        /// </summary>
        internal static BusylightSource bls_http = new BusylightSource()
        {
            DataSourceName = "HTTP",
            Version = "internal",
            eventnames = new Dictionary<string, BusylightEventType>() 
            {
                   { "Presence", new BusylightEventType { IsAlertPriority = false , EventNames = new List<string> { "Available", "Away", "Busy", "Do not Disturb", "Lunch", "Listen to music", "Not at Work", "Off", "Other Presence"}} },
                   { "Notification", new BusylightEventType { IsAlertPriority = true , EventNames = new List<string> { "Call Alert", "New IM", "Other Notification"}} }
            }
        };
        internal static BusylightSource bls_timemanagement = new BusylightSource()
        {
            DataSourceName = "daldebex TIMER",
            Version = "internal",
            eventnames = new Dictionary<string, BusylightEventType>()
            {
                { "Presence", new BusylightEventType { IsAlertPriority = true , EventNames = new List<string> { "Work Time", "Short Break", "Long Break"}}}
            }
        };
        /// <summary>
        /// The Hotkey event names are read through the Registry helper once, when the static fields
        /// initialize; later hotkey changes are not reflected in this list.
        /// </summary>
        internal static BusylightSource bls_manual = new BusylightSource()
        {
            DataSourceName = "Manual Changer",
            Version = "internal",
            eventnames = new Dictionary<string, BusylightEventType>()
            {
                { "Color+Sound", new BusylightEventType { IsAlertPriority = false , EventNames = new List<string> {}}},
                { "Hotkey", new BusylightEventType { IsAlertPriority = true , EventNames = Registry.GetHotKeysSubkeyList("HotKeys").ToList()}}
            }
        };
        internal static BusylightSource bls_outlook = new BusylightSource()
        {
            DataSourceName = "Outlook",
            Version = "internal",
            eventnames = new Dictionary<string, BusylightEventType>()
            {
                   { "Notification", new BusylightEventType { IsAlertPriority = true , EventNames = new List<string> { "New Mail", "Calendar Reminder"}} },
                   { "Presence", new BusylightEventType { IsAlertPriority = true , EventNames = new List<string> { "In a Meeting"}} }
            }
        };
        internal static BusylightSource bls_sdk = new BusylightSource()
        {
            DataSourceName = "SDK",
            Version = "internal",
            eventnames = new Dictionary<string, BusylightEventType>()
            {
                    { "Light", new BusylightEventType { IsAlertPriority = true , EventNames = new List<string> { "Light", "Green", "Red", "Yellow", "Off"}}},
                    { "Alert", new BusylightEventType { IsAlertPriority = true , EventNames = new List<string> { "Alert", "Other Notification"}} }
            }
        };
        /// <summary>
        /// visible is captured from PrineniaBoxConnected once at static initialization, not tracked
        /// afterward.
        /// </summary>
        internal static BusylightSource bls_kuandobox = new BusylightSource()
        {
            DataSourceName = "daldebexBOX",
            Version = "internal",
            eventnames = new Dictionary<string, BusylightEventType>()
            {
              { "Presence", new BusylightEventType { IsAlertPriority = true , EventNames = new List<string> { "In-A-Call", "Free"}} }
            },
            visible = BLPropertyBase.PrineniaBoxConnected
        };
    }
}
