/*
 * Keeps a ranked list of Busylight priorities, the registered data sources and the active
 * notifications as static state, and decides which event drives the light. Commands arrive as JSON
 * strings or as HTTP POST contexts. ExternalMessageReceived queues them, and a background worker
 * handles them one at a time, dispatching through processCommand to Light, Alert, Jingle and the
 * other command methods. Each command method finds the first enabled priority that matches sender,
 * event type and name, records the command in that priority's status, and clears other running
 * statuses of the same sender. It executes only when no higher priority is running; when a device
 * path is given and several devices are attached, it drives that one device instead.
 * RestoreLastBLState re-executes the highest running priority or turns the light off, and
 * priorities persist to the registry and to JSON files. Start must run before commands are
 * processed, because it loads sources and priorities and starts the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using melsaTor.Model;
using System.Net;
using Busylight;
using System.Threading.Tasks;
using Newtonsoft.Json;
using melsaTor.HttpServer;
using melsaTor.Converters;
using System.IO;
using System.Web.Script.Serialization;

namespace melsaTor.BusylightManager
{
    /// <summary>
    /// Holds only static members, so every caller shares the same priority list, source table,
    /// notification list and command queue.
    /// </summary>
    internal class BusylightManager
    {

        /// <summary>
        /// Active notifications, matched on sender, event type and event name. StartNotification
        /// adds or updates entries, while StopNotification and Logout remove them, and each change
        /// that matters calls RestoreLastBLState.
        /// </summary>
        public static List<Notification> notifications { get; set; } = new List<Notification>();

        // For external commands

        // The externalmessage queue
        internal static Queue<Object> commandqueue = new Queue<Object>();
        // To avoid iseues with multiple clients
        internal static Thread queueworker = null;
        // Control the thread to process the queue
        internal static bool queuerunning = true;

        /// <summary>
        /// The list of Busylight Priorities
        /// </summary>
        public static ObservableCollection<Priority> prios { get; set; } = new ObservableCollection<Priority>();

        /// <summary>
        /// Removes the priority from the in-memory list and from the registry without renumbering
        /// the rest, so a gap is left. Ordering only compares prio values, so 1, 3, 4 sorts the
        /// same way as 1, 2, 3.
        /// </summary>
        internal static void priority_delete(Priority todelete)
        {
            prios.Remove(todelete);
            todelete.RemoveFromRegistry();
        }

        // managing priority changes

        internal static void priority_up(Priority priority)
        {
            // Lower prio numbers rank higher, so moving up swaps numbers with the neighbor that
            // has the largest prio still below this one. Example: with prios 1, 3 and 5, moving 5
            // up picks 3 as neighbor, leaving this priority at 3 and the neighbor at 5. Gaps stay
            // as they are.
            Logger.WriteLine("priority_up: Moving Priority up: " + priority.prio.ToString());
            // find upper neighbor
            Priority upperneighbor = null;
            foreach (Priority n in prios)
            {
                if (n != priority)
                {
                    // Only priorities ranked above this one are candidates; among them the loop
                    // keeps the one closest in number.
                    if (n.prio < priority.prio)
                    {
                        if (upperneighbor == null)
                        {
                            upperneighbor = n;
                        }
                        else
                        {
                            if (n.prio > upperneighbor.prio)
                            {
                                upperneighbor = n;
                            }
                        }
                    }
                }
            }
            if (upperneighbor != null)
            {
                Logger.WriteLine("priority_up: found upper neighbor: " + upperneighbor.prio.ToString());
                // Swap Priorities
                int p = upperneighbor.prio;
                // Swapping the two numbers instead of renumbering keeps every other priority's
                // value, and any gaps, unchanged.
                upperneighbor.prio = priority.prio;
                priority.prio = p;
                // Notify the GUI
                BusylightManager.StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("prios"));
                // write the new values
                upperneighbor.SaveToRegistry();
                // Both changed priorities are written back so the registry matches the new order
                // after a restart.
                priority.SaveToRegistry();
            }
            else
            {
                // Reached when no priority has a smaller prio number; nothing is changed, saved or
                // announced to the GUI.
                Logger.WriteLine("priority_up: Already on top.");
            }

        }

        /// <summary>
        /// Mirror of priority_up: swaps numbers with the neighbor holding the smallest prio still
        /// above this one. Example: with prios 1, 3 and 5, moving 1 down picks 3, so this priority
        /// becomes 3 and the neighbor becomes 1.
        /// </summary>
        internal static void priority_down(Priority priority)
        {
            Logger.WriteLine("priority_down: Moving Priority down: " + priority.prio.ToString());
            // find lower neighbor
            Priority lowerneighbor = null;
            foreach (Priority n in prios)
            {
                if (n != priority)
                {
                    if (n.prio > priority.prio)
                    {
                        if (lowerneighbor == null)
                        {
                            lowerneighbor = n;
                        }
                        else
                        {
                            // Keeps the candidate that is closest in number among those ranked
                            // below this one.
                            if (n.prio < lowerneighbor.prio)
                            {
                                lowerneighbor = n;
                            }
                        }
                    }
                }
            }
            if (lowerneighbor != null)
            {
                Logger.WriteLine("priority_down: found lower neighbor: " + lowerneighbor.prio.ToString());
                // Swap Priorities
                int p = lowerneighbor.prio;
                lowerneighbor.prio = priority.prio;
                priority.prio = p;
                // Notify the GUI
                BusylightManager.StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("prios"));
                // write the new values
                lowerneighbor.SaveToRegistry();
                priority.SaveToRegistry();
            }
            else
            {
                Logger.WriteLine("priority_down: Already lowest.");
            }

        }
        /// <summary>
        /// A static event
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Connected data sources
        /// </summary>
        internal static Dictionary<string, BusylightSource> sources = new Dictionary<string, BusylightSource>();


        /// <summary>
        /// Start melsaTor
        /// </summary>
        internal static void Start()
        {
            // Read data sources
            ReadDataSouces();
            // In melsaTor only mode remove write priorities
            if (BLProperties.PrioritesPageReadOnly)
            {
                // Read-only mode wipes the stored priorities and their registry key before
                // loading, so the registry check below is expected to fall through to the factory
                // set.
                RemovePriorities();
            }
            // Read priorities
            if (Registry.KeyExists("", "BusylightPriorities"))
            {
                Logger.WriteLine("Reading BusylightPriorities:");
                // One Priority is built per subkey name returned under BusylightPriorities.
                string[] prionames = Registry.GetSubkeyList("BusylightPriorities");
                foreach (string el in prionames)
                {
                    Priority p = new Priority(el);
                    // Duplicate check, if the key is deleted in the windows registry
                    if (!PrioExists(p))
                    {
                        // Entries that PrioExists reports as equal to one already loaded are
                        // skipped, so duplicate registry keys don't produce duplicate rows. It
                        // compares sender, enabled flag, alert flag, event type and event names,
                        // and ignores prio.
                        prios.Add(p);
                        Logger.WriteLine("   Priority inserted: " + p.ToString());
                    }
                    else
                    {
                        Logger.WriteLine("   Priority duplicate: Ignored. " + p.ToString());
                    }
                }
            }
            else
            {
                // if nothing is stored (first start), default to this values
                SetfactoryPriorities();
            }
            Logger.WriteLine("Priorities list is now:");
            // Logs the list in rank order, lowest prio number first.
            foreach (Priority p in sortedprios)
            {
                Logger.WriteLine("  " + p.ToString());
            }

            Logger.WriteLine("Starting Queue worker thread.");
            // The worker is the only consumer of commandqueue, so all queued commands, from string
            // and HTTP sources alike, run on it one after another.
            queueworker = new Thread(new ThreadStart(processqueue));
            // As a background thread it does not keep the process alive when the foreground
            // threads end.
            queueworker.IsBackground = true;
            queueworker.Start();


        }

        /// <summary>
        /// Stop melsaTor
        /// </summary>
        internal static void Stop()
        {
            // Clearing the flag ends the worker loop at its next check. Stop requires Start to
            // have run, since queueworker is null until then.
            queuerunning = false;
            queueworker.Abort();

        }


        /// <summary>
        /// Get the data sources including the daldebex HUB's internal sources
        /// </summary>
        public static Dictionary<string, BusylightSource> datasources
        {
            // Replaces sources with a new dictionary built from value, dropping the five built-in
            // names so that those only come from the getter, and saves each kept source to the
            // registry. Sources absent from value are dropped from memory but are not removed from
            // the registry here.
            set
            {
                // don't allow to overwrite the melsaTor intereal sources
                sources = new Dictionary<string, BusylightSource>();
                foreach (KeyValuePair<string, BusylightSource> kvp in value)
                {
                    // The names are compared exactly, so a built-in name written in different case
                    // is kept as an ordinary source.
                    if (kvp.Key != "daldebex TIMER" &&
                    kvp.Key != "Manual Changer" &&
                    kvp.Key != "Outlook" &&
                    kvp.Key != "daldebexBOX" &&
                    kvp.Key != "HTTP")
                    {
                        sources.Add(kvp.Key, kvp.Value);
                        kvp.Value.SaveToRegistry();
                    }
                }

            }

            get
            {
                // Works on a copy, so adding the built-in entries never alters sources itself.
                Dictionary<string, BusylightSource> ds = new Dictionary<string, BusylightSource>(sources);
                ds.Add("HTTP", BusylightSource.bls_http);
                ds.Add("daldebex TIMER", BusylightSource.bls_timemanagement);
                ds.Add("Manual Changer", BusylightSource.bls_manual);
                ds.Add("Outlook", BusylightSource.bls_outlook);
                // The daldebexBOX entry is listed only while BLPropertyBase.PrineniaBoxConnected
                // is true.
                if (BLPropertyBase.PrineniaBoxConnected)
                {
                    ds.Add("daldebexBOX", BusylightSource.bls_kuandobox);
                }
                // ToDictionary copies again, so callers get an independent dictionary they can
                // change without touching sources.
                return ds.ToDictionary(x => x.Key, x => x.Value);
            }
        }

        /// <summary>
        /// True if the attached Busylight supports light commands
        /// </summary>
        public static bool BusylightConnected
        {
            get
            {
                // Read live from the device wrapper on each access; nothing is cached here.
                return BLPropertyBase.busylight.IsLightSupported;
            }
        }


        /// <summary>
        /// Find a Priority for a datasource/eventtype/eventname. Return null of not found
        /// </summary>
        /// <param name="datasource"></param>
        /// <param name="eventtype"></param>
        /// <param name="eventname"></param>
        /// <returns></returns>
        public static Priority FindMyPriority(string datasource, string eventtype, string eventname)
        {
            // Scans in rank order and returns the first priority that meets all of these: it is
            // enabled; its sender matches case-insensitively; its event type is null, or the
            // incoming type is empty, or both match case-insensitively; and its name list is empty
            // or contains eventname exactly. Example: with the factory set, Outlook/Presence/In a
            // Meeting matches prio 4, while Outlook/Presence/Away matches nothing and returns
            // null.
            foreach (Priority p in sortedprios)
            {
                // On the stored side only null acts as a wildcard. A stored empty string compared
                // with a non-empty incoming type fails the ToLower equality.
                if (p.enabled && p.sender.ToLower() == datasource.ToLower() &&
                        (p.eventtype == null || string.IsNullOrEmpty(eventtype) || p.eventtype.ToLower() == eventtype.ToLower()) &&
                        (p.eventnames.Count == 0 || p.eventnames.Contains(eventname)))
                {

                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Find a running(!) Priority for a datasource/eventtype/eventname. Return null of not found
        /// </summary>
        /// <param name="datasource"></param>
        /// <param name="eventtype"></param>
        /// <param name="eventname"></param>
        /// <returns></returns>
        public static Priority FindMyHighestRunningPriority(string datasource, string eventtype, string eventname)
        {
            // Like FindMyPriority, but only considers priorities whose status is set. It treats a
            // null or empty stored event type as a wildcard and also lets an empty eventname match
            // any name list.
            foreach (Priority p in sortedprios)
            {

                if (p.enabled && p.blstatus.status_set && p.sender.ToLower() == datasource.ToLower() &&
                        ((string.IsNullOrEmpty(p.eventtype) || string.IsNullOrEmpty(eventtype) || p.eventtype.ToLower() == eventtype.ToLower()) &&
                        (p.eventnames.Count == 0 || string.IsNullOrEmpty(eventname) || p.eventnames.Contains(eventname))))
                {

                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Find the highest running Priority. Return null if none present.
        /// </summary>
        /// <returns></returns>
        public static Priority FindHighestRunningPriority()
        {
            // Because sortedprios is ascending, the first enabled priority with a set status is
            // the running one with the smallest prio number.
            foreach (Priority p in sortedprios)
            {
                if (p.enabled)
                {
                    if (p.blstatus.status_set)
                    {
                        return p;
                    }
                }
            }
            // nothing found. Return null
            return null;
        }

        /// <summary>
        /// startup prios for highest, daldebex box, outlook presence, off
        /// </summary>
        internal static void SetfactoryPriorities()
        {
            // Add default priorites
            prios.Add(new Priority()
            {
                enabled = true,
                prio = 1,
                IsAlertPriority = true,
                sender = "Outlook",
                eventtype = "Notification",
                eventnames = new List<string>() { "New Mail", "Calendar Reminder" }
            });
            // Without a box the factory set keeps prio numbers 1, 3, 4, 5 and 6. The gap at 2 does
            // not matter because only relative order is used.
            if (BLPropertyBase.PrineniaBoxConnected)
            {
                prios.Add(new Priority()
                {
                    enabled = true,
                    prio = 2,
                    IsAlertPriority = false,
                    sender = "daldebexBOX",
                    eventtype = "Presence",
                    eventnames = new List<string>()
                });
            }
            // Disabled by default, so FindMyPriority ignores commands with sender HTTP until this
            // row is enabled; once enabled, its null event type matches any type.
            prios.Add(new Priority()
            {
                enabled = false,
                prio = 3,
                IsAlertPriority = false,
                sender = "HTTP",
                eventtype = null,
                eventnames = new List<string>()
            });
            prios.Add(new Priority()
            {
                enabled = true,
                prio = 4,
                IsAlertPriority = false,
                sender = "Outlook",
                eventtype = "Presence",
                eventnames = new List<string>() { "In a Meeting" }
            });
            prios.Add(new Priority()
            {
                enabled = true,
                prio = 5,
                IsAlertPriority = false,
                sender = "daldebex TIMER",
                eventtype = "Presence",
                eventnames = new List<string>()
            });
            // A null event type and an empty name list make this lowest row accept every Manual
            // Changer event.
            prios.Add(new Priority()
            {
                enabled = true,
                prio = 6,
                IsAlertPriority = false,
                sender = "Manual Changer",
                eventtype = null,
                eventnames = new List<string>()
            });

            // save the prios
            foreach (Priority prio in prios)
            {
                // The factory rows exist only in memory until this loop writes each one to the
                // registry.
                prio.SaveToRegistry();
            }

        }

        // helper
        internal static bool PrioExists(Priority newprio)
        {
            // Compares every field except prio, so the same rule at a different rank still counts
            // as existing. Event names must match in the same order: {A, B} and {B, A} are
            // different.
            bool exists = false;
            foreach (Priority el in prios)
            {
                if (el.sender == newprio.sender && el.enabled == newprio.enabled &&
                   el.IsAlertPriority == newprio.IsAlertPriority && el.eventtype == newprio.eventtype &&
                   IsListEqual(el.eventnames, newprio.eventnames))
                {
                    exists = true;
                }
            }
            return exists;
        }

        // helper
        private static bool IsListEqual(List<string> a, List<string> b)
        {
            // SequenceEqual is order-sensitive and throws ArgumentNullException if either list is
            // null.
            return a.SequenceEqual(b);
        }


        /// <summary>
        /// Clears the in-memory list and deletes the whole BusylightPriorities registry key,
        /// removing every stored priority at once.
        /// </summary>
        private static void RemovePriorities()
        {
            prios.Clear();
            Registry.RemoveKey("", "BusylightPriorities");
        }

        /// <summary>
        /// Replaces the current list with the factory set and then re-applies the light state from
        /// the new list.
        /// </summary>
        internal static void ResetPriorities()
        {
            RemovePriorities();
            SetfactoryPriorities();
            RestoreLastBLState();
        }

        /// <summary>
        /// Walks datasources rather than sources, so the built-in sources are included; returns one
        /// NameAndVersion string per entry.
        /// </summary>
        public static string[] SourcesAndVersion()
        {
            List<string> sv = new List<string>();
            foreach (KeyValuePair<string, BusylightSource> kvp in datasources)
            {
                sv.Add(kvp.Value.NameAndVersion());
            }
            return sv.ToArray();
        }

        internal static void SavePriorities(string filename)
        {
            // Writes the list in rank order as indented JSON, replacing any existing file, then
            // re-applies the light.
            string json = JsonConvert.SerializeObject(sortedprios, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(filename, json);

            // Restore current state
            RestoreLastBLState();
        }

        /// <summary>
        /// Does nothing if the file does not exist or is empty. Deserialization happens before
        /// RemovePriorities, so a file that fails to parse is logged and leaves the current list
        /// and registry unchanged.
        /// </summary>
        internal static void RestorePriorities(string filename)
        {
            if (File.Exists(filename))
            {
                string j = File.ReadAllText(filename);
                if (!string.IsNullOrEmpty(j))
                {
                    try
                    {
                        // The file must hold a JSON array of priorities, the shape SavePriorities
                        // writes.
                        ObservableCollection<Priority> newprios = JsonConvert.DeserializeObject<ObservableCollection<Priority>>(j);

                        RemovePriorities();

                        foreach (Priority p in newprios)
                        {
                            // Each restored priority gets a fresh BusylightStatus, so no running
                            // state from the file carries over before the light is re-applied.
                            p.blstatus = new BusylightStatus();
                            prios.Add(p);
                            p.SaveToRegistry();
                        }
                        // Restore current state
                        RestoreLastBLState();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine("Resoring Priorities failed: Exception: " + e);
                    }

                }
            }
        }


        /// <summary>
        /// Returns a ordered prio list
        /// </summary>
        public static List<Priority> sortedprios
        {
            get
            {
                // A new list is built on every access, so callers can iterate it while prio values
                // or prios change. OrderBy is stable, so equal prio values keep their collection
                // order.
                return prios.OrderBy(x => x.prio).ToList();
            }
        }

        /// <summary>
        /// Restore the last known Busylight state or switch to off if none
        /// </summary>
        internal static void RestoreLastBLState()
        {
            // Called after any change that could alter what should be shown. The highest running
            // priority re-executes its stored command; if none is running, the light is switched
            // off.
            Priority p = FindHighestRunningPriority();
            if (p != null)
            {
                p.blstatus.ExecuteBusylightCommand();
            } 
            else
            {
                // Switch Light to off
               BLPropertyBase.busylight.Light(BusylightColor.Off);
            }

        }

        // Convert a Busylight color (0..100 per channel) to a color string
        internal static string BusylightColor2String(BusylightColor blc)
        {
            // Each channel is scaled from 0..100 to 0..255 with integer division before the byte
            // cast. Example: 50 gives 50 * 255 / 100 = 127, and 100 gives 255. The result is the
            // WPF Color string form, #AARRGGBB.
            return Color.FromRgb((byte)(blc.RedRgbValue * 255 / 100), (byte)(blc.GreenRgbValue * 255 / 100),
                (byte)(blc.BlueRgbValue * 255 / 100)).ToString();
        }

        // Convert a Busylight color to the color string shown in the GUI
        internal static string BusylightColor2GuiString(BusylightColor blc)
        {
            // Takes the same input, but each channel passes through BLColor.corr instead of the
            // linear scale, so the GUI string can differ from the one sent to the device.
            return Color.FromRgb(BLColor.corr(blc.RedRgbValue), BLColor.corr(blc.GreenRgbValue),
                BLColor.corr(blc.BlueRgbValue)).ToString();
        }

        /// <summary>
        /// String commands are only queued here. The lock guards the queue against concurrent
        /// enqueues and against the worker's dequeue.
        /// </summary>
        internal static void ExternalMessageReceived(string message)
        {
            Logger.WriteLine("BusylightManager_ExternalMessageReceived: Message is [" + message + "]");
            lock (commandqueue)
            {
                commandqueue.Enqueue(message);
            }
        }

        /// <summary>
        /// HTTP requests are queued as the whole listener context, so the worker can read the body
        /// and answer on the same connection later.
        /// </summary>
        internal static void ExternalMessageReceived(HttpListenerContext message)
        {
            Logger.WriteLine("BusylightManager_ExternalMessageReceived: Url is [" + message.Request.Url?.ToString()+ "]");
            lock (commandqueue)
            {
                commandqueue.Enqueue(message);
            }
        }

        /// <summary>
        /// Polls the queue, handling at most one element per pass and sleeping 200 ms after each
        /// pass. Example: three queued commands finish no sooner than about 400 ms after the first
        /// one starts. Elements that are neither string nor HttpListenerContext are dequeued and
        /// dropped.
        /// </summary>
        internal static void processqueue ()
        {
            while (queuerunning)
            {
                if (commandqueue.Count > 0)
                {
                    Object element;
                    lock (commandqueue)
                    {
                        // The dequeue is taken under the same lock the producers use.
                        element = commandqueue.Dequeue();
                    }
                    // GetType equality dispatches on the exact runtime type of the queued element.
                    if (element.GetType() == typeof(string))
                    {
                        processExternalMessage((string)element);
                    }
                    else if (element.GetType() == typeof(HttpListenerContext))
                    {
                        processPostRequest((HttpListenerContext)element);
                    }
                }
                // The sleep runs whether or not anything was processed, which fixes the polling
                // rate.
                Thread.Sleep(200);
            }
        }

        // Process a POST message
        internal static void processPostRequest(HttpListenerContext context)
        {
            try
            {
                // Read the complete message
                string message = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding).ReadToEnd();
                // The whole body is read and the input stream closed before any parsing starts.
                context.Request.InputStream.Close();
                if (!string.IsNullOrEmpty(message))
                {
                    Logger.WriteLine("BusylightManager_processPostRequest: Message is [" + message + "]");

                    // The query actions handled below answer directly from the current state; any
                    // other action falls through to processCommand.
                    BusylightHubCommand received = JsonConvert.DeserializeObject<BusylightHubCommand>(message);

                    // Check if the is no parameter request
                    if (received.action == "currentpresence")
                    {
                        // The reply carries two views: mycommand is the caller's own highest
                        // running priority, and runningcommand is the overall highest running one.
                        // Either stays as constructed when nothing matches.
                        BusylightHubPresenceResponse response = new BusylightHubPresenceResponse();
                    
                        Priority h = BusylightManager.FindHighestRunningPriority();
                        // The caller's sender, event type and name narrow the search, and an empty
                        // type or name acts as a wildcard there.
                        Priority my = BusylightManager.FindMyHighestRunningPriority(received.sender,
                            received.eventtype, received.eventname);
                    
                        if (my != null)
                        {
                            // Reports the event type, name and parameter of the command last
                            // applied to that priority, not its configured filter.
                            response.mycommand.sender = my.sender;
                            response.mycommand.eventtype = my.blstatus.ActualEventType;
                            response.mycommand.eventname = my.blstatus.ActualEventName;
                            response.mycommand.parameter = my.blstatus.ActualParameter;
                        }
                        if (h != null)
                        {
                            response.runningcommand.sender = h.sender;
                            response.runningcommand.eventtype = h.blstatus.ActualEventType;
                            response.runningcommand.eventname = h.blstatus.ActualEventName;
                            response.runningcommand.parameter = h.blstatus.ActualParameter;
                        }

                        // Serialize json response
                        string json_response = new JavaScriptSerializer().Serialize(response);

                        // Send the response
                        HttpServer.HttpServer.SendResponse(context, json_response);

                    }
                    else if (received.action == "busylightdevices")
                    {
                        // Only the device array is serialized, not the response wrapper.
                        BusylightHubDeviceResponse response = new BusylightHubDeviceResponse();
                        response.busylightDevices = BLPropertyBase.busylight.GetAttachedBusylightDeviceList();

                        // Serialize json response
                        string json_response = JsonConvert.SerializeObject(response.busylightDevices);

                        // Send the response
                        HttpServer.HttpServer.SendResponse(context, json_response);

                    }
                    else if (received.action == "about")
                    {
                        // SourcesAndVersion includes the built-in sources alongside the registered
                        // ones.
                        BusylightHubAboutResponse response = new BusylightHubAboutResponse();
                        response.programname = BLPropertyBase.AssemblyName;
                        response.version = BLPropertyBase.AssemblyVersion;
                        response.datasources = SourcesAndVersion();

                        // Serialize json response
                        string json_response = JsonConvert.SerializeObject(response);

                        // Send the response
                        HttpServer.HttpServer.SendResponse(context, json_response);

                    }
                    else if (received.action == "prioritylist")
                    {
                        // show the prios

                        // Serialize json response
                        string json = JsonConvert.SerializeObject(sortedprios, Newtonsoft.Json.Formatting.None);

                        // Send the response
                        HttpServer.HttpServer.SendResponse(context, json);
                    }
                    else
                    {
                        // other actions with optional parameters
                        string json_response = processCommand(received);

                        // Send the response
                        HttpServer.HttpServer.SendResponse(context, json_response);

                    }
                }
                else
                {
                    // send a response anyway for the client
                    Logger.WriteLine("BusylightManager_processPostRequest: Message is empty!!!!");
                    // An empty body still gets a plain-text reply, so the client is not left
                    // waiting.
                    HttpServer.HttpServer.SendResponse(context, "No message sent!"); ;

                }
            }
            catch (Exception e)
            {
                // Any failure in reading, parsing or handling lands here, and the client gets a
                // generic JSON error.
                Logger.WriteLine("BusylightManager_processExternalMessage: Exception" + e);
                try
                {
                    HttpServer.HttpServer.SendResponse(context, "{ \"response\": \"GENERAL ERROR\"}");
                }
                catch (Exception)
                {
                    // If even the error reply cannot be sent, the response is aborted so the
                    // connection is closed.
                    context.Response.Abort();
                }
            }

        }

        /// <summary>
        /// Handles string commands. Unlike the HTTP path there is no one to reply to, so the result
        /// of processCommand is discarded and errors are only logged.
        /// </summary>
        internal static void processExternalMessage(string message)
        {
            BusylightHubCommand received = null;

            try
            {
                Logger.WriteLine("BusylightManager_processExternalMessage: Message is [" + message + "]");
                // convert messages to c# structure

                received = JsonConvert.DeserializeObject<BusylightHubCommand>(message);

                processCommand(received);
                
            }
            catch (Exception e)
            {
                Logger.WriteLine("BusylightManager_processExternalMessage: Exception" + e);
            }

        }

        internal static string processCommand(BusylightHubCommand received)
        {
            // Starts as OK and is replaced only by the device index check, an unknown action or an
            // exception. A command that finds no matching priority still returns OK.
            string response = "{ \"response\": \"OK\"}";
            try
            {
                Logger.WriteLine("BusylightManager_processCommand: Action is [" + received.action + "]");
                Logger.WriteLine("BusylightManager_processCommand: Parameter is [" + received.parameter + "]");
                Logger.WriteLine("BusylightManager_processCommand: Path is [" + received.path + "]");
                Logger.WriteLine("BusylightManager_processCommand: DeviceIndex is [" + received.deviceindex.ToString() + "]");

                // if there is a device index overwrite the path
                if (received.deviceindex > 0)
                {
                    IBusylightDevice[] devices = BLPropertyBase.busylight.GetAttachedBusylightDeviceList();
                    // A positive index must be below the number of attached devices. Example: with
                    // two devices, index 1 selects the second device's HID path and index 2
                    // returns the not-found reply; index 0 keeps the sent path. The check runs
                    // before the action is looked at, so it applies to every action.
                    if (!(received.deviceindex < devices.Count()))
                    {
                        response = "{ \"response\": \"Device Index not found\"}";
                        return response;
                    }
                    else
                    {
                        // The sent path is overwritten, so deviceindex wins when both are given.
                        received.path = devices[received.deviceindex].HIDDevicePath;
                    }
                }

                switch (received.action)
                {
                    case "CreateInitialPriority":
                        // Checking null values and value check happens inside
                        if (BLProperties.PrioritesPageReadOnly)
                        {
                            // The warning box is shown once; the flag suppresses it for later
                            // attempts while it stays set.
                            if (!BLProperties.PrioritesReadOnlyWarningShown)
                            {
                                MessageBox.Show(Properties.Resources.label_new_setting_impossible, "melsaTor");
                                BLProperties.PrioritesReadOnlyWarningShown = true;
                            }
                        }
                        else
                        {
                            // The priority comes from the JSON in parameter. SimilarPrioExists
                            // only compares sender and event type, so a second rule for the same
                            // pair is ignored even if its names differ; otherwise AddPriority
                            // places it according to IsAlertPriority.
                            Priority p = JsonConvert.DeserializeObject<Priority>(received.parameter);
                            // check for duplicates
                            if (!SimilarPrioExists(p))
                            {
                                Logger.WriteLine("No similar priority!!");
                                AddPriority(p.IsAlertPriority, p);
                            }
                            else
                            {
                                Logger.WriteLine("Similar priority found. Ignoring.");
                            }
                        }
                        break;
                    case "RegisterDataSource":
                        // Registration is honoured only while the priorities page is writable;
                        // otherwise the command is skipped and still answered OK.
                        if (BLProperties.PrioritesPageWritable)
                        {
                            BusylightSource bls = JsonConvert.DeserializeObject<BusylightSource>(received.parameter);
                            if (sources.ContainsKey(bls.DataSourceName))
                            {
                               Logger.WriteLine("DataSource already exists. Replacing.");

                                // On replacement, RemoveFromRegistry is called on the incoming
                                // source and the existing dictionary entry is dropped, before the
                                // incoming source is added and saved.
                                bls.RemoveFromRegistry();
                                sources.Remove(bls.DataSourceName);

                            }
                            // add new datasource
                            sources.Add(bls.DataSourceName, bls);
                            bls.SaveToRegistry();
                        }
                        break;
                    case "ExitProcess":
                        // Ends the process at once with exit code 0, so no reply is sent for this
                        // action on the HTTP path.
                        System.Environment.Exit(0);
                        break;
                    case "ShowProgram":
                        ShowProgram();
                        break;
                    case "Light":
                        {
                            // Each device command deserializes its own parameter type and converts
                            // colors to both a device string and a GUI string. It then passes the
                            // raw parameter on so the priority status stores it unchanged.
                            BusylightColor clight = JsonConvert.DeserializeObject<BusylightColor>(received.parameter);

                            Light(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(clight), BusylightColor2GuiString(clight), received.parameter, received.path);
                        }
                        break;
                    case "Alert":
                        {
                            BusylightHubAlertParameter clighta = JsonConvert.DeserializeObject<BusylightHubAlertParameter>(received.parameter);

                            Alert(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(clighta.color), BusylightColor2GuiString(clighta.color),
                                (int)clighta.clip, (int)clighta.volume, received.parameter, received.path);
                        }
                        break;
                    case "Alert2":
                        {
                            BusylightHubAlert2Parameter clighta = JsonConvert.DeserializeObject<BusylightHubAlert2Parameter>(received.parameter);

                            Alert2(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(clighta.color), BusylightColor2GuiString(clighta.color),
                                (int)clighta.clip, (int)clighta.volume, clighta.repeatsteps, received.parameter, received.path);
                        }
                        break;
                    case "AlertSpecificTime":
                        {
                            // The repeatsteps value from the parameter is passed as the seconds
                            // argument of AlertSpecificTime.
                            BusylightHubAlertSpecificTimeParameter clighta = JsonConvert.DeserializeObject<BusylightHubAlertSpecificTimeParameter>(received.parameter);

                            AlertSpecificTime(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(clighta.color), BusylightColor2GuiString(clighta.color),
                                (int)clighta.clip, (int)clighta.volume, (int)clighta.repeatsteps, received.parameter, received.path);

                        }
                        break;
                    case "Jingle":
                        {
                            BusylightHubJingleParameter clighta = JsonConvert.DeserializeObject<BusylightHubJingleParameter>(received.parameter);

                            Jingle(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(clighta.color), BusylightColor2GuiString(clighta.color),
                                (int)clighta.clip, (int)clighta.volume, received.parameter, received.path);

                        }
                        break;
                    case "Pulse":
                        {
                            BusylightHubPulseParameter clighta = JsonConvert.DeserializeObject<BusylightHubPulseParameter>(received.parameter);
                            Pulse(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(clighta.color), BusylightColor2GuiString(clighta.color), received.parameter, received.path);
                        }
                        break;
                    case "AlertAndReturn":
                        {
                            // AlertAndReturn reuses the Alert parameter type.
                            BusylightHubAlertParameter clighta = JsonConvert.DeserializeObject<BusylightHubAlertParameter>(received.parameter);

                            AlertAndReturn(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(clighta.color), BusylightColor2GuiString(clighta.color),
                                (int)clighta.clip, (int)clighta.volume, received.parameter, received.path);

                        }
                        break;
                    case "ColorWithFlash":
                        {
                            BusylightHubColorWithFlashParameter clighta = JsonConvert.DeserializeObject<BusylightHubColorWithFlashParameter>(received.parameter);
                            ColorWithFlash(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(clighta.color), BusylightColor2GuiString(clighta.color),
                                BusylightColor2String(clighta.flash), received.parameter, received.path);
                        }
                        break;
                    case "Blink":
                        {
                            BusylightHubBlinkParameter clighta = JsonConvert.DeserializeObject<BusylightHubBlinkParameter>(received.parameter);

                            Blink(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(clighta.color), BusylightColor2GuiString(clighta.color),
                                clighta.ontime, clighta.offtime, received.parameter, received.path);
                        }
                        break;
                    // Off, Logout and StopNotification take no parameter JSON.
                    case "Off":
                        Off(received.sender, received.eventtype, received.eventname);
                        break;
                    case "Logout":
                        Logout(received.sender);
                        break;
                    case "StartNotification":
                        {
                            // A notification keeps only the device color string; no GUI string is
                            // built for it.
                            BusylightColor c = JsonConvert.DeserializeObject<BusylightColor>(received.parameter);

                            StartNotification(received.sender, received.eventtype, received.eventname,
                                BusylightColor2String(c));
                        }
                        break;
                    case "StopNotification":
                        StopNotification(received.sender, received.eventtype, received.eventname);
                        break;
                    default:
                        // Unknown actions are logged and answered with UNKNOWN COMMAND.
                        Logger.WriteLine("Pipeserver_processExternalMessage: Action is unknown: [" + received.action + "]");
                        response = "{ \"response\": \"UNKNOWN COMMAND\"}";
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine("BusylightManager_processCommand: Exception" + e);
                // Errors inside a handler, including malformed parameter JSON, become GENERAL
                // ERROR instead of reaching the worker loop.
                response = "{ \"response\": \"GENERAL ERROR\"}";
            }
            return response;
        }

        // Helper Busylight Command
        /// <summary>
        /// Finds a Notification
        /// </summary>
        public static Notification FindNotification(string datasource, string eventtype, string eventname)
        {
            // Returns the first notification whose sender, event type and name all match, or null.
            // The string comparison here is case-sensitive.
            Notification nf = null;
            foreach (Notification n in notifications)
            {
                if (n.sender == datasource && n.eventtype == eventtype && n.eventname == eventname)
                {
                    nf = n;
                    break;
                }
            }
            return nf;
        }

        /// <summary>
        /// Finds all Notifications for a data source
        /// </summary>
        public static List<Notification> FindNotification(string datasource)
        {
            // Returns a separate list, so callers can remove the found items from notifications
            // while iterating it.
            List<Notification> nf = new List<Notification>();
            foreach (Notification n in notifications)
            {
                if (n.sender == datasource)
                {
                    nf.Add(n);
                }
            }
            return nf;
        }

        /// <summary>
        /// Process an external "StartNotification" message
        /// </summary>
        /// <param name="datasource"></param>
        /// <param name="eventtype"></param>
        /// <param name="eventname"></param>
        /// <param name="blcolor"></param>
        public static void StartNotification (string datasource, string eventtype, string eventname, string blcolor)
        {
            // A new notification is added with blcolor as its flash color, and an existing one is
            // updated only when the color differs. The light is re-applied only in those two
            // cases, so repeating the same start changes nothing.
            Logger.WriteLine("BusylightManager.Light: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                   "] color: [" + blcolor + "]");
            // get the color for eventtype/eventname
            Notification n = BusylightManager.FindNotification(datasource, eventtype, eventname);
            if (n == null)
            {
                Notification x = new Notification()
                {
                    sender = datasource,
                    eventtype = eventtype,
                    eventname = eventname,
                    ActualBusylightFlashColor = blcolor
                };
                notifications.Add(x);
                RestoreLastBLState();
            }
            else
            {
                if (n.ActualBusylightFlashColor != blcolor)
                {
                    n.ActualBusylightFlashColor = blcolor;
                    RestoreLastBLState();
                }
            }

        }

        /// <summary>
        /// Process an external "StopNotification" message
        /// </summary>
        /// <param name="datasource"></param>
        /// <param name="eventtype"></param>
        /// <param name="eventname"></param>
        public static void StopNotification(string datasource, string eventtype, string eventname)
        {
            Logger.WriteLine("BusylightManager.Light: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname + "]");
            // find and remove Notification
            Notification n = BusylightManager.FindNotification(datasource, eventtype, eventname);
            if (n != null)
            {
                // Unknown notifications are ignored; removing a known one triggers
                // RestoreLastBLState.
                notifications.Remove(n);
                RestoreLastBLState();
            }
        }

        /// <summary>
        /// Clears the running status of every enabled priority of this source, whatever its event
        /// type, drops all of its notifications, then re-applies the light once. Priorities match
        /// the source case-insensitively, while notifications match it case-sensitively.
        /// </summary>
        public static void Logout(string datasource)
        {
            Logger.WriteLine("BusylightManager.Logout: datasource: [" + datasource + "]");
            // Reset Priority for this data source
            foreach (Priority p in BusylightManager.sortedprios)
            {
                if (p.enabled && p.blstatus.status_set && p.sender.ToLower() == datasource.ToLower())
                {
                    p.blstatus.Clear();
                }
            }
            // Remove startnotifications
            foreach (Notification n in FindNotification(datasource))
            {
                // Removing inside this loop works because the loop walks the list FindNotification
                // returned, not notifications itself.
                notifications.Remove(n);
            }

            RestoreLastBLState();
        }

        /// <summary>
        /// Opens the priority dialog for a blank priority at the given rank. On OK it is added and
        /// saved; otherwise its registry entry is removed.
        /// </summary>
        private static void ProcessNewPrio(int priorityid)
        {
            Priority prio = new Priority();
            prio.prio = priorityid;
            PrioritiesWindow pr = new PrioritiesWindow(prio);
            if (pr.ShowDialog() == true)
            {
                prios.Add(prio);
                prio.SaveToRegistry();
            }
            else
            {
                prio.RemoveFromRegistry();
            }
        }


        /// <summary>
        /// Window work is marshalled onto the dispatcher thread with Invoke, which waits for it to
        /// finish, because commands run on the queue worker.
        /// </summary>
        internal static void ShowProgram()
        {
            BLPropertyBase.dispatcher.Invoke(() =>
            {
                // Creates the main window if none exists, then shows it, restores it from
                // minimized and brings it to the front.
                if (Application.Current.MainWindow == null)
                {
                    Application.Current.MainWindow = new MainWindow();
                }
                Application.Current.MainWindow.Show();
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                }
                Application.Current.MainWindow.Activate();

            });
        }




        // Former Busylight Pipe Interface Functions - now used both from http and pipe comamnds
        // ------------------------------------------------------------------------------
        // Busylight Command

        private static bool SimilarPrioExists(Priority newprio)
        {
            // A looser test than PrioExists: sender and event type alone decide, compared exactly
            // and case-sensitively.
            bool exists = false;
            foreach (Priority el in prios)
            {
                if (el.sender == newprio.sender && el.eventtype == newprio.eventtype)
                {
                    // similar prio exists
                    exists = true;
                }
            }
            return exists;
        }


        /// <summary>
        /// Places a new priority by type and then re-applies the light. Alert priorities go to rank
        /// 1; others go directly below the alert priority with the smallest prio number. Existing
        /// priorities are shifted down by one as needed. Null input returns at once, and a priority
        /// that PrioExists reports is only logged.
        /// </summary>
        internal static void AddPriority(bool isalert, Priority newprio)
        {
            if (newprio == null)
            { 
                return; 
            }
            else if (PrioExists(newprio))
            {
                // PrioExists ignores prio, so the same rule is refused whatever rank it asks for.
                Logger.WriteLine("Adding Priority aborted: sender [" + newprio.sender + "] Eventtype [" + 
                                 newprio.eventtype + "] already present.");
            }
            else
            {

                // The isalert argument decides placement; CreateInitialPriority passes the
                // priority's own IsAlertPriority.
                if (isalert)
                {
                    Logger.WriteLine("Inserting Priority on Top: " + newprio.ToString());
                    // find top highest priority
                    int oldmins = Int32.MaxValue;
                    // Finds the smallest prio number in use; with an empty list it stays
                    // Int32.MaxValue and nothing is shifted.
                    foreach (Priority el in prios)
                    {
                        if (el.prio < oldmins)
                        {
                            oldmins = el.prio;
                        }
                    }
                    // make sure the new prio is on top
                    if (oldmins == 1)
                    {
                        // When rank 1 is taken, every priority is removed from the registry,
                        // incremented, then saved again. Example: 1, 2, 4 become 2, 3, 5 and the
                        // new one takes 1. If the smallest number is above 1, no shift happens.
                        foreach (Priority el in prios)
                        {
                            el.RemoveFromRegistry();

                        }
                        // Increate all priorites by one
                        foreach (Priority el in prios)
                        {
                            el.prio = el.prio + 1;

                        }
                        foreach (Priority el in prios)
                        {
                            el.SaveToRegistry();
                        }

                    }

                    // insert the new one on top (no need to reorder)
                    if (newprio == null)
                    {
                        ProcessNewPrio (1);
                    }
                    else
                    {
                        // No reorder is needed because rank 1 is now free, either from the shift
                        // above or because it was unused.
                        newprio.prio = 1;
                        // The collection add is posted asynchronously to the dispatcher while the
                        // registry save runs immediately, so the add can land after
                        // RestoreLastBLState below.
                        BLPropertyBase.dispatcher.BeginInvoke((Action)(() => prios.Add(newprio)));
                        newprio.SaveToRegistry();
                    }
                }
                else
                {
                    Logger.WriteLine("Inserting Priority after latest alert prio: " + newprio.ToString());

                    // find highest alert prio
                    int maxalertprio = Int32.MaxValue;
                    // Computes the smallest prio number among alert priorities. Example: with
                    // alerts at 1 and 2 and others at 3..6 the result is 1, so everything above 1
                    // shifts to 3..7 and the new priority takes 2.
                    foreach (Priority el in sortedprios)
                    {
                        if (el.IsAlertPriority)
                        {
                            if (el.prio < maxalertprio)
                            {
                                maxalertprio = el.prio;
                            }
                        }
                    }
                    // Without an alert prio the new one goes on top
                    if (maxalertprio == Int32.MaxValue)
                    {
                        // With no alert priorities the value becomes 0, so every priority shifts
                        // by one and the new one takes rank 1.
                        maxalertprio = 0;
                    }
                    // Increase all below alert
                    foreach (Priority el in sortedprios)
                    {
                        // increase all changed ones in registry
                        if (el.prio > maxalertprio)
                        {
                            // Each shifted priority is removed from the registry before its number
                            // changes and saved after.
                            el.RemoveFromRegistry();
                            el.prio = el.prio + 1;
                            el.SaveToRegistry();

                        }
                    }

                    // add new priority below alert ones
                    if (newprio == null)
                    {
                        ProcessNewPrio(maxalertprio + 1);
                    }
                    else
                    {
                        // Any entry stored for the incoming priority is removed before its number
                        // is set and it is saved again.
                        newprio.RemoveFromRegistry();
                        newprio.prio = maxalertprio + 1;
                        // Without a dispatcher the add happens directly on this thread.
                        if (BLPropertyBase.dispatcher != null)
                        { 
                            BLPropertyBase.dispatcher.BeginInvoke((Action)(() => prios.Add(newprio)));
                        }
                        else
                        {
                            prios.Add(newprio);
                        }
                        newprio.SaveToRegistry();
                    }
                }
                // Re-applying the light accounts for the new rank order.
                RestoreLastBLState();
            }
        }


        /// <summary>
        /// Short form for in-process callers: builds the parameter JSON from the color string, so
        /// the status holds the same form an external Light command carries.
        /// </summary>
        public static void Light(string datasource, string eventtype, string eventname, string blcolor, string guicolor, string path = "")
        {
            BusylightColor m = BusyLight.ConvertFromColorString(blcolor);
            string param = JsonConvert.SerializeObject(m);
            Light(datasource, eventtype, eventname, blcolor, guicolor, param, path);
        }

        public static void Light(string datasource, string eventtype, string eventname, string blcolor, string guicolor,
            string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.Light: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] sound: [" + 0.ToString() + "] volume: [" + 0.ToString() + "] path: [" + path + "]");
            // The priority route is taken when no path is given or only one device is attached.
            // Otherwise the command goes straight to the device at path, bypassing priorities, and
            // ExcludeDevice(path) is called for it.
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {
                // Find the prio for this datasouce, eventtype and eventname
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    // an updated color can be send long after the alert was expiorde: Ignore it.
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                myprio.blstatus.ActualBusylightSound = 0;
                myprio.blstatus.ActualBusylightJingleSound = 0;
                myprio.blstatus.ActualBusylightVolume = 0;
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.Light;
                myprio.blstatus.ActualGUIColor = guicolor;
                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;
                // All status fields are written before status_set; ClearOtherPriorities and
                // CanExecute then decide whether this command reaches the light. A lower-ranked
                // command is recorded but not shown while a higher one runs, and it shows later
                // through RestoreLastBLState when the higher one clears.
                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // CanExecute also notifies WebSocket clients, so they hear about the change even
                // when the light itself does not change.
                if (BusylightManager.CanExecute(myprio))
                {
                    Logger.WriteLine("BusylightManager.Light: Can be executed.");
                    myprio.blstatus.ExecuteBusylightCommand();
                }
            }
            else
            {
                // exclude the path next time
                BLProperties.ExcludeDevice(path);
                // execute
                ExecuteSingleLight(path, blcolor);

            }
        }

        /// <summary>
        /// Short form: packs color, clip and volume into the Alert parameter JSON, casting the
        /// integers to the Busylight enums.
        /// </summary>
        public static void Alert(string datasource, string eventtype, string eventname, string blcolor, string guicolor,
           int sound, int volume, string path = "")
        {
            BusylightHubAlertParameter m = new BusylightHubAlertParameter();
            m.color = BusyLight.ConvertFromColorString(blcolor);

            m.clip = (BusylightSoundClip)sound;
            m.volume = (BusylightVolume)volume;
            string param = JsonConvert.SerializeObject(m);

            Alert(datasource, eventtype, eventname, blcolor, guicolor, sound, volume, param, path);
        }

        /// <summary>
        /// Same flow as Light, with sound and volume stored in the status for
        /// ExecuteBusylightCommand.
        /// </summary>
        public static void Alert(string datasource, string eventtype, string eventname, string blcolor, string guicolor,
            int sound, int volume, string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.Alert: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] sound: [" + sound.ToString() + "] volume: [" + volume.ToString() + "] path: [" + path + "]");
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {
                // Find the prio for this datasouce, eventtype and eventname
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                // Zeroing the jingle replaces any jingle left on this status by an earlier
                // command; the other zero assignments in the sibling methods serve the same
                // purpose.
                myprio.blstatus.ActualBusylightSound = sound;
                myprio.blstatus.ActualBusylightJingleSound = 0;
                myprio.blstatus.ActualBusylightVolume = volume;
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.Alert;
                myprio.blstatus.ActualGUIColor = guicolor;
                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;
                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // check if our alert can be shown
                if (BusylightManager.CanExecute(myprio))
                {
                    Logger.WriteLine("BusylightManager.Alert: Can be executed.");
                    myprio.blstatus.ExecuteBusylightCommand();

                }

            }
            else
            {
                // exclude the path next time
                BLProperties.ExcludeDevice(path);
                // execute
                ExecuteSingleAlert(path, blcolor, (BusylightSoundClip)sound, (BusylightVolume)volume);

            }

        }
        /// <summary>
        /// Short form: repeatsteps goes into the parameter as sent.
        /// </summary>
        public static void Alert2(string datasource, string eventtype, string eventname, string blcolor, string guicolor, int sound,
         int volume, byte repeatsteps, string path = "")
        {
            BusylightHubAlertSpecificTimeParameter m = new BusylightHubAlertSpecificTimeParameter();
            m.color = BusyLight.ConvertFromColorString(blcolor);
            m.clip = (BusylightSoundClip)sound;
            m.volume = (BusylightVolume)volume;
            m.repeatsteps = repeatsteps;
            string param = JsonConvert.SerializeObject(m);

            Alert2(datasource, eventtype, eventname, blcolor, guicolor, sound, volume, repeatsteps, param, path);
        }

        /// <summary>
        /// Same flow as Alert, adding the repeat step count to the status.
        /// </summary>
        public static void Alert2(string datasource, string eventtype, string eventname, string blcolor, string guicolor, int sound,
         int volume, byte repeatsteps, string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.Alert2: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] sound: [" + sound.ToString() + "] volume: [" + volume.ToString() + "] repeatsteps: [" + repeatsteps.ToString() + "] path: [" + path + "]");
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {
                // Find the prio for this datasouce, eventtype and eventname
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                myprio.blstatus.ActualBusylightSound = sound;
                myprio.blstatus.ActualBusylightJingleSound = 0;
                myprio.blstatus.ActualBusylightVolume = volume;
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.Alert2;
                myprio.blstatus.ActualGUIColor = guicolor;
                myprio.blstatus.ActualRepeatSteps = repeatsteps;
                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;

                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // check if our alert can be shown
                if (BusylightManager.CanExecute(myprio))
                {
                    myprio.blstatus.ExecuteBusylightCommand();
                    // no need to reset the time - every change triggers a new call and resetting a value only start off functions (not supported by the busylight)
                }

            }
            else
            {
                // exclude the path next time
                BLProperties.ExcludeDevice(path);
                // execute
                ExecuteSingleAlert2(path, blcolor, (BusylightSoundClip)sound, (BusylightVolume)volume, repeatsteps);

            }
        }

        // This command now configures the sound volume on top of AlertSpecificTime, which supports freqency and time
        public static void AlertSpecificTime(string datasource, string eventtype, string eventname, string blcolor, string guicolor, int sound,
         int volume, int seconds, string path = "")
        {
            // Short form: the seconds value is cast to byte into repeatsteps, so values above 255
            // wrap. Example: 300 is stored as 44.
            BusylightHubAlertSpecificTimeParameter m = new BusylightHubAlertSpecificTimeParameter();
            m.color = BusyLight.ConvertFromColorString(blcolor);

            m.clip = (BusylightSoundClip)sound;
            m.volume = (BusylightVolume)volume;
            m.repeatsteps = (byte)seconds;
            string param = JsonConvert.SerializeObject(m);

            AlertSpecificTime(datasource, eventtype, eventname, blcolor, guicolor, sound, volume, seconds, param, path);
        }
        /// <summary>
        /// On the priority route, seconds is stored as the sound length; on the device route it is
        /// converted to steps.
        /// </summary>
        public static void AlertSpecificTime(string datasource, string eventtype, string eventname, string blcolor, string guicolor, int sound,
           int volume, int seconds, string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.Alert: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] sound: [" + sound.ToString() + "] volume: [" + volume.ToString() + "] path: [" + path + "]");
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {
                // Find the prio for this datasouce, eventtype and eventname
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                myprio.blstatus.ActualBusylightSound = sound;
                myprio.blstatus.ActualBusylightSoundLength = seconds;
                myprio.blstatus.ActualBusylightJingleSound = 0;
                myprio.blstatus.ActualBusylightVolume = volume;
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.AlertSpecificTime;
                myprio.blstatus.ActualGUIColor = guicolor;
                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;
                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // check if our alert can be shown
                if (BusylightManager.CanExecute(myprio))
                {
                    myprio.blstatus.ExecuteBusylightCommand();
                    // After execution the stored sound and volume are zeroed, so later
                    // ExecuteBusylightCommand calls on this status, such as from
                    // RestoreLastBLState, run without them. This only happens when the command
                    // actually executed.
                    myprio.blstatus.ActualBusylightSound = 0;
                    myprio.blstatus.ActualBusylightVolume = 0;

                    // no need to reset the time - every change triggers a new call and resetting a value only start off functions (not supported by the busylight)
                }

            }
            else
            {

                // exclude the path next time
                BLProperties.ExcludeDevice(path);
                // execute
                BusylightColor bc = BusylightStatus.string2blcolor(blcolor);
                // calculate steps - just 80% of the value is beeping
                // 1 Cycle equals SoundOffTime (later 1 step)
                int stepnum = (seconds * 10) / 8;
                // Steps are seconds * 10 / 8 with integer division. Example: 4 seconds gives 5
                // steps and 10 seconds gives 12. The byte cast wraps above 255, which is reached
                // from 205 seconds on.
                ExecuteSingleAlertSpecificTime(path, bc, (BusylightSoundClip)sound, (BusylightVolume)volume, (byte)stepnum);
            }
        }

        /// <summary>
        /// Short form that builds the same parameter shape as Alert.
        /// </summary>
        public static void AlertAndReturn(string datasource, string eventtype, string eventname, string blcolor, string guicolor, int sound,
         int volume, string path = "")
        {
            BusylightHubAlertParameter m = new BusylightHubAlertParameter();
            m.color = BusyLight.ConvertFromColorString(blcolor);
            m.clip = (BusylightSoundClip)sound;
            m.volume = (BusylightVolume)volume;
            string param = JsonConvert.SerializeObject(m);

            AlertAndReturn(datasource, eventtype, eventname, blcolor, guicolor, sound, volume, param, path);
        }

        /// <summary>
        /// Same flow as Alert with the AlertAndReturn command. There is no single-device route, so
        /// a path with several devices attached only logs.
        /// </summary>
        public static void AlertAndReturn(string datasource, string eventtype, string eventname, string blcolor, string guicolor, int sound,
            int volume, string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.AlertAndReturn: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] sound: [" + sound.ToString() + "] volume: [" + volume.ToString() + "] path: [" + path + "]");
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                myprio.blstatus.ActualBusylightSound = sound;
                myprio.blstatus.ActualBusylightJingleSound = 0;
                myprio.blstatus.ActualBusylightVolume = volume;
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.AlertAndReturn;
                myprio.blstatus.ActualGUIColor = guicolor;
                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;
                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // check if our alert can be shown
                if (BusylightManager.CanExecute(myprio))
                {
                    myprio.blstatus.ExecuteBusylightCommand();
                }
            }
            else
            {
                Logger.WriteLine("AlertAndreturn for a single Busylight is not supported.");

            }

        }

        /// <summary>
        /// Only the full form exists, so callers supply the parameter JSON themselves.
        /// </summary>
        public static void Blink(string datasource, string eventtype, string eventname, string blcolor, string guicolor, int ontime,
            int offtime, string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.Blink: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] ontime: [" + ontime.ToString() + "] offtime: [" + offtime.ToString() + "] path: [" + path + "]");
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {
                // Find the prio for this datasouce, eventtype and eventname
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                myprio.blstatus.ActualBusylightSound = 0;
                myprio.blstatus.ActualBusylightJingleSound = 0;
                myprio.blstatus.ActualBusylightVolume = 0;
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.Blink;
                myprio.blstatus.ActualGUIColor = guicolor;

                // these non defaulting values need to be set (as they are defaults in other functions)
                myprio.blstatus.ActualBusylightOfftime = offtime;
                myprio.blstatus.ActualBusylightOntime = ontime;

                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;
                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // check if our alert can be shown
                if (BusylightManager.CanExecute(myprio))
                {
                    myprio.blstatus.ExecuteBusylightCommand();

                }
            }
            else
            {
                // exclude the path next time
                BLProperties.ExcludeDevice(path);
                // execute
                ExecuteSingleBlink(path, blcolor, ontime, offtime);
            }

        }


        /// <summary>
        /// Short form: both the main color and the flash color go into the parameter JSON.
        /// </summary>
        public static void ColorWithFlash(string datasource, string eventtype, string eventname, string blcolor, string guicolor,
            string flashcolor, string path = "")
        {
            BusylightHubColorWithFlashParameter m = new BusylightHubColorWithFlashParameter();
            m.color = BusyLight.ConvertFromColorString(blcolor);
            m.flash = BusyLight.ConvertFromColorString(flashcolor);
            string param = JsonConvert.SerializeObject(m);

            ColorWithFlash(datasource, eventtype, eventname, blcolor, guicolor, flashcolor, param, path);
        }

        /// <summary>
        /// Same flow as Light, with the flash color kept in the status beside the main color.
        /// </summary>
        public static void ColorWithFlash(string datasource, string eventtype, string eventname, string blcolor, string guicolor,
            string flashcolor, string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.ColorWithFlash: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] flashcolor: [" + flashcolor + "] path: [" + path + "]");
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {
                // Find the prio for this datasouce, eventtype and eventname
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                myprio.blstatus.ActualBusylightSound = 0;
                myprio.blstatus.ActualBusylightJingleSound = 0;
                myprio.blstatus.ActualBusylightVolume = 0;
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.ColorWithFlash;
                myprio.blstatus.ActualGUIColor = guicolor;
                myprio.blstatus.ActualBusylightFlashColor = flashcolor;
                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;
                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // check if our alert can be shown
                if (BusylightManager.CanExecute(myprio))
                {
                    myprio.blstatus.ExecuteBusylightCommand();
                }
            }
            else
            {
                // exclude the path next time
                BLProperties.ExcludeDevice(path);
                // execute
                ExecuteSingleColorWithFlash(path, blcolor, flashcolor);
            }

        }

        /// <summary>
        /// Short form: the jingle integer is cast to BusylightJingleClip, not to the sound clip
        /// enum.
        /// </summary>
        public static void Jingle(string datasource, string eventtype, string eventname, string blcolor, string guicolor,
            int jingle, int volume, string path = "")
        {
            BusylightHubJingleParameter m = new BusylightHubJingleParameter();
            m.color = BusyLight.ConvertFromColorString(blcolor);
            m.clip = (BusylightJingleClip)jingle;
            m.volume = (BusylightVolume)volume;
            string param = JsonConvert.SerializeObject(m);

            Jingle(datasource, eventtype, eventname, blcolor, guicolor, jingle, volume, param, path);
        }

        public static void Jingle(string datasource, string eventtype, string eventname, string blcolor, string guicolor,
             int jingle, int volume, string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.Jingle: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] jingle: [" + jingle.ToString() + "] volume: [" + volume.ToString() + "] path: [" + path + "]");
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {

                // Find the prio for this datasouce, eventtype and eventname
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    // Unlike most of its siblings, this method logs the miss.
                    Logger.WriteLine("BusylightManager.Jingle: No priority found.");
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                myprio.blstatus.ActualBusylightSound = 0;
                myprio.blstatus.ActualBusylightJingleSound = jingle;
                // set volume only if we play a jingle
                if (jingle == 0)
                {
                    // Example: jingle 0 with volume 5 stores volume 0, so no volume is kept
                    // without a clip.
                    myprio.blstatus.ActualBusylightVolume = 0;
                }
                else
                {
                    myprio.blstatus.ActualBusylightVolume = volume;
                }
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.Jingle;
                myprio.blstatus.ActualGUIColor = guicolor;
                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;
                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // check if our alert can be shown
                if (BusylightManager.CanExecute(myprio))
                {
                    Logger.WriteLine("BusylightManager.Jingle: Can be executed.");
                    myprio.blstatus.ExecuteBusylightCommand();
                }
            }
            else
            {
                // exclude the path next time
                BLProperties.ExcludeDevice(path);
                // execute
                ExecuteSingleJingle(path, blcolor, (BusylightJingleClip)jingle, (BusylightVolume)volume);
            }

        }

        /// <summary>
        /// Short form for JingleAndColor, using the same parameter shape as Jingle.
        /// </summary>
        public static void JingleAndColor(string datasource, string eventtype, string eventname, string blcolor, string guicolor,
            int jingle, int volume, string path = "")
        {
            BusylightHubJingleParameter m = new BusylightHubJingleParameter();
            m.color = BusyLight.ConvertFromColorString(blcolor);
            m.clip = (BusylightJingleClip)jingle;
            m.volume = (BusylightVolume)volume;
            string param = JsonConvert.SerializeObject(m);

            JingleAndColor(datasource, eventtype, eventname, blcolor, guicolor, jingle, volume, param, path);
        }

        /// <summary>
        /// Unlike Jingle, volume is stored as given even when jingle is 0.
        /// </summary>
        public static void JingleAndColor(string datasource, string eventtype, string eventname, string blcolor, string guicolor,
             int jingle, int volume, string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.JingleAndColor: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] jingle: [" + jingle.ToString() + "] volume: [" + volume.ToString() + "] path: [" + path + "]");
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {
                // Find the prio for this datasouce, eventtype and eventname
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                myprio.blstatus.ActualBusylightSound = 0;
                myprio.blstatus.ActualBusylightJingleSound = jingle;
                myprio.blstatus.ActualBusylightVolume = volume;
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.JingleAndColor;
                myprio.blstatus.ActualGUIColor = guicolor;
                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;
                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // check if our alert can be shown
                if (BusylightManager.CanExecute(myprio))
                {
                    myprio.blstatus.ExecuteBusylightCommand();
                }
            }
            else
            {
                // exclude the path next time
                BLProperties.ExcludeDevice(path);
                // execute
                BusylightColor c = BusylightStatus.string2blcolor(blcolor);
                // The device route calls the device wrapper directly rather than going through an
                // ExecuteSingle helper.
                BLPropertyBase.busylight.JingleAndColorSingleBL(c, (BusylightJingleClip)jingle, (BusylightVolume)volume, path);
            }

        }

        /// <summary>
        /// Short form: the parameter is the serialized color alone.
        /// </summary>
        public static void Pulse(string datasource, string eventtype, string eventname, string blcolor, string guicolor, string path = "")
        {
            BusylightColor m = BusyLight.ConvertFromColorString(blcolor);
            string param = JsonConvert.SerializeObject(m);

            Pulse(datasource, eventtype, eventname, blcolor, guicolor, param , path);
        }

        /// <summary>
        /// Same flow as Light, with the Pulse command.
        /// </summary>
        public static void Pulse(string datasource, string eventtype, string eventname, string blcolor, string guicolor, string parameter, string path)
        {
            Logger.WriteLine("BusylightManager.Pulse: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname +
                "] color: [" + blcolor + "] guicolor: [" + guicolor + "] path: [" + path + "]");
            if (String.IsNullOrEmpty(path) || !BLProperties.MultipleDevicesConnected)
            {
                // Find the prio for this datasouce, eventtype and eventname
                Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
                if (myprio == null)
                {
                    return;
                }

                // update the status for this line on the prio screen
                myprio.blstatus.ActualBusylightColor = blcolor;
                myprio.blstatus.ActualBusylightSound = 0;
                myprio.blstatus.ActualBusylightJingleSound = 0;
                myprio.blstatus.ActualBusylightVolume = 0;
                myprio.blstatus.ActualBusylightCommand = BusylightCommand.Pulse;
                myprio.blstatus.ActualGUIColor = guicolor;
                myprio.blstatus.ActualEventType = eventtype;
                myprio.blstatus.ActualEventName = eventname;
                myprio.blstatus.ActualParameter = parameter;
                myprio.blstatus.status_set = true;

                // reset all following prios to off
                ClearOtherPriorities(myprio);

                // check if our alert can be shown
                if (BusylightManager.CanExecute(myprio))
                {
                    myprio.blstatus.ExecuteBusylightCommand();
                    
                }
            }
            else
            {
                // exclude the path next time
                BLProperties.ExcludeDevice(path);
                // execute
                ExecuteSinglePulse(path, blcolor);
            }

        }

        /// <summary>
        /// Acts only on the first matching priority in rank order, using the same match rules as
        /// the command methods.
        /// </summary>
        public static void Off(string datasource, string eventtype, string eventname)
        {
            Logger.WriteLine("BusylightManager.Off: datasource: [" + datasource + "] eventtype: [" + eventtype + "] eventname: [" + eventname + "]");
            Priority myprio = BusylightManager.FindMyPriority(datasource, eventtype, eventname);
            if (myprio == null)
            {
                return;
            }
            // On command without an eventtype will con into an endless loop...
            Logger.WriteLine("BusylightManager.Off: Myprio eventtype: [" + myprio.eventtype + "] Myprio eventnames: [" +
                (string)new StringlistToStringConverter().Convert(myprio.eventnames, typeof(string), null, null) + "]");
            // A priority without an event type is left running; only priorities with a typed
            // filter are cleared.
            if (string.IsNullOrEmpty(myprio.eventtype))
            {
                Logger.WriteLine("BusylightManager.Off: Myprio covers all eventtypes. No Off action!!");
            }
            else
            {
                // Clear ends this priority's running state, and RestoreLastBLState then picks the
                // next running one or turns the light off.
                myprio.blstatus.Clear();
                RestoreLastBLState();
            }
        }

        // helper function for light/pulse/alert/blink commands
        public static void ClearOtherPriorities(Priority myprio)
        {
            // also update all existing status without a correct eventtype
            // empty prio is a 'don't care'
            foreach (Priority p in sortedprios)
            {
                // Skip our own priority
                if (p.prio != myprio.prio)
                {
                    // Clear only those where our data holds them back - set our source, not our eventtype
                    if (p.enabled == true && p.blstatus.status_set == true && p.sender.ToLower() == myprio.sender.ToLower() &&
                            ((string.IsNullOrEmpty(p.eventtype) || string.IsNullOrEmpty(myprio.eventtype) ||
                                p.eventtype.ToLower() == myprio.eventtype.ToLower())))
                    {
                        // Clears running statuses of other priorities for the same sender whose
                        // event type matches or is empty on either side, then executes each
                        // cleared status. Rows are skipped by number, so any row sharing myprio's
                        // number is left alone. Example: a new Outlook Presence command clears a
                        // running Outlook row with a null type but leaves the Outlook Notification
                        // row running.
                        p.blstatus.Clear();
                        p.blstatus.ExecuteBusylightCommand();
                    }
                }
            }
            // Re-applying afterwards lets the highest running priority take the light; since
            // myprio's status is already set, that can be myprio itself.
            RestoreLastBLState();
        }

        // helper function for light/pulse/alert/blink commands
        public static bool CanExecute(Priority myprio)
        {

            // WebSocket clients are notified on a thread-pool task without waiting for it, each
            // time this check runs.
            Task.Run(() => HttpServer.HttpServer.NotifyWebSocketClient_PriorityChanged());
            // Walks in rank order. An enabled, running priority above myprio stops the walk and
            // the result stays false; reaching an enabled priority with myprio's number sets it to
            // true. Example: with prio 1 running, a command for prio 4 is stored but not executed.
            bool canexec = false;
            // Only execute prio if nothing with higher priory is 'running'
            // e.g. outlook presence always checkes higher prios (daldebexBOX) AND the alert prio
            // note that also lower alert prios are checked - those will lower the higher ones
            foreach (Priority p in sortedprios)
            {
                if (p.enabled == true)
                {
                    if (p.prio < myprio.prio)
                    {
                        if (p.blstatus.status_set == true)
                        {
                            // higher prio is known. Can't execute.
                            break;
                        }
                    }
                    else if (p.prio == myprio.prio)
                    {
                        canexec = true;
                    }
                }
            }

            return canexec;
        }

        /// <summary>
        /// Device-route helpers: each converts the color string with BusylightStatus.string2blcolor
        /// and calls the matching single-device method for path.
        /// </summary>
        private static void ExecuteSingleLight(string path, string blcolor)
        {
            BusylightColor c = BusylightStatus.string2blcolor(blcolor);
            BLPropertyBase.busylight.LightSingleBL(c, path);
        }

        private static void ExecuteSingleAlert(string path, string blcolor, BusylightSoundClip sound, BusylightVolume volume)
        {
            BusylightColor c = BusylightStatus.string2blcolor(blcolor);
            BLPropertyBase.busylight.AlertSingleBL(c, sound, volume, path);
        }
        private static void ExecuteSingleAlert2(string path, string blcolor, BusylightSoundClip sound, BusylightVolume volume, byte repeatsteps)
        {
            BusylightColor c = BusylightStatus.string2blcolor(blcolor);
            BLPropertyBase.busylight.Alert2SingleBL(c, sound, volume, repeatsteps, path);
        }

        /// <summary>
        /// Takes an already converted color, since AlertSpecificTime converts it before computing
        /// steps.
        /// </summary>
        private static void ExecuteSingleAlertSpecificTime(string path, BusylightColor blc, BusylightSoundClip sound,
         BusylightVolume volume, byte repeatsteps)
        {
            BLPropertyBase.busylight.AlertSpecificTimeSingleBL(blc, sound, volume, repeatsteps, path);
        }

        private static void ExecuteSingleJingle(string path, string blcolor, BusylightJingleClip jingle, BusylightVolume volume)
        {
            BusylightColor c = BusylightStatus.string2blcolor(blcolor);
            BLPropertyBase.busylight.JingleSingleBL(c, jingle, volume, path);
        }

        private static void ExecuteSinglePulse(string path, string blcolor)
        {
            BusylightColor c = BusylightStatus.string2blcolor(blcolor);
            BLPropertyBase.busylight.PulseSingleBL(c, path);
        }
        private static void ExecuteSingleColorWithFlash(string path, string blcolor, string flashcolor)
        {
            BusylightColor c = BusylightStatus.string2blcolor(blcolor);
            BusylightColor f = BusylightStatus.string2blcolor(flashcolor);
            BLPropertyBase.busylight.ColorWithFlashSingleBL(c, f, path);
        }


        private static void ExecuteSingleBlink(string path, string blcolor, int ontime, int offtime)
        {
            BusylightColor c = BusylightStatus.string2blcolor(blcolor);
            BLPropertyBase.busylight.BlinkSingleBL(c, ontime, offtime, path);
        }

        /// <summary>
        /// Loads one BusylightSource per subkey of BusylightSources into sources. Dictionary.Add
        /// throws if a name is already present, so this expects sources to hold none of them yet.
        /// </summary>
        private static void ReadDataSouces()
        {
            Logger.WriteLine("Reading BusylightSources:");
            if (Registry.KeyExists("", "BusylightSources"))
            {
                string[] dssources = Registry.GetSubkeyList("BusylightSources");
                foreach (string el in dssources)
                {
                    BusylightSource s = new BusylightSource(el);
                    sources.Add(el, s);
                    Logger.WriteLine("   " + s.ToString());
                }
            }
        }

    }
}
