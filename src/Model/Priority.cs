/*
 * Holds one priority rule: the sender, event type and event names it matches, whether it is
 * enabled, and whether it counts as an alert, numbered by prio. Rules load from and save to
 * BusylightPriorities\<prio> through the Registry helper, and only when prio is above 0. For the
 * editor, RefreshAvailableEvents builds a checkbox list of candidate event names, and
 * SaveAvailableEvents, run by SaveToRegistry, writes the ticks back into eventnames. An empty
 * eventnames list is shown with every box ticked, and ticking every box saves an empty list. A
 * null eventtype is stored as "*".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using melsaTor.BusylightManager;
using melsaTor.Converters;
using Newtonsoft.Json;

namespace melsaTor.Model
{
    public class Priority : ViewModelBase
    {
        /// <summary>
        /// A rule keeps -2 unless it is built from a numeric key; only values above 0 are read,
        /// saved or removed.
        /// </summary>
        public int prio { get; set; } = -2;
        public bool enabled { get; set; }
        public string sender { get; set; }
        public string eventtype { get; set; }
        private List<string> _eventnames = new List<string>();
        public List<string> eventnames {
            get {
                return _eventnames;
            }
            set {
                _eventnames = value;
                RaisePropertyChanged("eventnames");
                } }


        public bool IsAlertPriority { get; set; } = false;


        [JsonIgnore]
        public BusylightSource datasourceproperty
        {
            get
            {
                // A null or unknown sender is replaced by the first data source and its first
                // event type, so reading this property can change sender and eventtype.
                if(this.sender != null)
                {
                    if (BusylightManager.BusylightManager.datasources.ContainsKey(this.sender))
                    {
                        return BusylightManager.BusylightManager.datasources[this.sender];
                    }

                }
                sender = BusylightManager.BusylightManager.datasources.ElementAt(0).Value.DataSourceName;
                eventtype = BusylightManager.BusylightManager.datasources.ElementAt(0).Value.eventtypes[0];
                return BusylightManager.BusylightManager.datasources[sender];


                }
            set {
                // Choosing a source resets the event type to that source's first one and rebuilds
                // the checkbox list.
                this.sender = value.DataSourceName;
                blstatus.ActualDataSource = value.DataSourceName;
                this.eventtype = value.eventtypes[0];
                RefreshAvailableEvents();
                RaisePropertyChanged("datasourceproperty");
                RaisePropertyChanged("Eventtypeproperty");
                RaisePropertyChanged("availableevents");
            }
        }

        public string Eventtypeproperty
        {
            get
            {
               return this.eventtype; 
            }
            set
            {
                this.eventtype = value;
                
                if (value != null)
                {
                    // The alert flag follows the chosen event type's entry in the data source. A
                    // null type, which stands for any type, is never an alert priority.
                    this.IsAlertPriority = datasourceproperty.eventnames[this.eventtype].IsAlertPriority;
                }
                else
                {
                    this.IsAlertPriority = false;
                }
                RefreshAvailableEvents();
                RaisePropertyChanged("Eventtypeproperty");
                RaisePropertyChanged("availableevents");

            }
        }

        internal void RefreshAvailableEvents() //checkbox liste
        {
            List<CheckedListItems> tmpCheckedListItems = new List<CheckedListItems>();

            // Hotkey rules offer the hotkey names stored under HotKeys instead of data-source
            // event names.
            if (sender == "Manual Changer" && eventtype == "Hotkey") //Sonderfall Hotkeys
            {
                // When names are stored, only those are ticked. When none are stored, every
                // candidate is ticked, which matches SaveAvailableEvents saving all-ticked as an
                // empty list.
                if (this.eventnames.Count > 0)
                {
                    foreach (var hotkey in Registry.GetSubkeyList("HotKeys").ToList())
                    {
                        if (!string.IsNullOrEmpty(hotkey))
                        {
                            tmpCheckedListItems.Add(new CheckedListItems { label = hotkey, IsChecked = this.eventnames.Contains(hotkey) });
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(this.eventtype))
                    {
                        foreach (var hotkey in Registry.GetSubkeyList("HotKeys").ToList())
                        {
                            if (!string.IsNullOrEmpty(hotkey))
                            {
                                tmpCheckedListItems.Add(new CheckedListItems { label = hotkey, IsChecked = true });
                            }
                        }
                    }
                }

            }
            else
            {
                // A null or empty event type gives an empty list, since there is no type to take
                // names from.
                if (!string.IsNullOrEmpty(this.eventtype))
                {
                    if (this.eventnames.Count > 0)
                    {
                        foreach (string eventname in datasourceproperty.eventnames[this.eventtype].EventNames)
                        {
                            if (!string.IsNullOrEmpty(eventname))
                            {
                                tmpCheckedListItems.Add(new CheckedListItems { label = eventname, IsChecked = this.eventnames.Contains(eventname) });
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(this.eventtype))
                        {
                            foreach (string eventname in datasourceproperty.eventnames[this.eventtype].EventNames)
                            {
                                if (!string.IsNullOrEmpty(eventname))
                                {
                                    tmpCheckedListItems.Add(new CheckedListItems { label = eventname, IsChecked = true });
                                }
                            }
                        }
                    }
                }
            }

 
            this.availableevents = tmpCheckedListItems.ToList();
             RaisePropertyChanged("availableevents");

        }

        public List<CheckedListItems> availableevents { get; set; }

        private void SaveAvailableEvents()
        {
            if (this.availableevents == null)
            {
                return;
            }
            
            // An empty checkbox list also counts as all checked and clears eventnames.
            bool allchecked = true;
            foreach(CheckedListItems tmpCheckedListItem in availableevents)
            {
                if(!tmpCheckedListItem.IsChecked)
                {
                    allchecked = false;
                    break;
                }
            }


            if(allchecked)
            {
                this.eventnames.Clear();
            } else {
                // Additions and removals are gathered first and applied after the loops, because
                // changing eventnames while enumerating it would throw.
                List<string> addlist = new List<string>();
                List<string> removelist = new List<string>();
                foreach (var x in availableevents)
                {
                    if (x.IsChecked==true)
                    {
                        if(!this.eventnames.Contains(x.label))
                        {
                            addlist.Add(x.label);
                        }
                    }
                }

                foreach (var element in eventnames)
                {
                    // A stored name is dropped when no ticked box carries it, including names with
                    // no box at all. Example: eventnames [A], with A unticked and B ticked,
                    // becomes [B].
                    var tmplinq = availableevents.Where(x => x.label == element && x.IsChecked == true);
                    if(tmplinq.Count() == 0)
                    {
                        removelist.Add(element);
                    }
                }
                this.eventnames.AddRange(addlist);
                foreach(var x in removelist)
                {
                    this.eventnames.Remove(x);
                }
            }


            RaisePropertyChanged("eventnames");
        }

        public BusylightStatus blstatus { get; set; } = new BusylightStatus();

        public Priority()
        {

        }
        /// <summary>
        /// A key that does not parse leaves prio at -2 and reads nothing.
        /// </summary>
        public Priority(string key)
        {
            int prio = -1;
            if (int.TryParse(key, out prio))
            {
                this.prio = prio;
                this.ReadFromRegistry();
            }
        }

        internal void ReadFromRegistry()
        {
            if (this.prio > 0)
            {
                bool readonlymode;
                // Missing values default to enabled, any event type, and alert priority.
                this.enabled = Registry.GetDwordValue("BusylightPriorities" + "\\" + this.prio.ToString(), "enabled", 1) > 0;
                this.sender = Registry.GetStringValue("BusylightPriorities" + "\\" + this.prio.ToString(), "sender", "");
                this.eventtype = Registry.GetStringValue("BusylightPriorities" + "\\" + this.prio.ToString(), "eventtype", "*");
                this.IsAlertPriority = (Registry.GetDwordValue("BusylightPriorities" + "\\" + this.prio.ToString(), "IsAlertPriority", 1) > 0);

                // "*" in the registry means any event type and becomes null in memory;
                // SaveToRegistry writes it back as "*".
                if(this.eventtype == "*")
                {
                    this.eventtype = null;
                }
                this.eventnames = Registry.GetStringList("BusylightPriorities" + "\\" + this.prio.ToString(), "eventnames", out readonlymode);
            }
        }

        internal void SaveToRegistry()
        {
            if (this.prio > 0)
            {
                // The checkbox state is written into eventnames first, so the list saved below
                // reflects the editor.
                SaveAvailableEvents();

                Registry.SetDwordValue("BusylightPriorities" + "\\" + this.prio.ToString(), "enabled", this.enabled ? 1 : 0);
                Registry.SetStringValue("BusylightPriorities" + "\\" + this.prio.ToString(), "sender", this.sender);
                if(this.eventtype == null)
                {
                    Registry.SetStringValue("BusylightPriorities" + "\\" + this.prio.ToString(), "eventtype", "*");
                } else { 
                    Registry.SetStringValue("BusylightPriorities" + "\\" + this.prio.ToString(), "eventtype", this.eventtype);
                }
                Registry.SetStringListValue("BusylightPriorities" + "\\" + this.prio.ToString(), "eventnames", this.eventnames.ToArray());
            Registry.SetDwordValue("BusylightPriorities" + "\\" + this.prio.ToString(), "IsAlertPriority", this.IsAlertPriority ? 1 : 0);
            }

        }

        internal void RemoveFromRegistry()
        {
            if (this.prio > 0 ) {
                // Removes the whole subkey named by the number.
                Registry.RemoveKey("BusylightPriorities", this.prio.ToString());
            }
        }

        public override string ToString()
        {
            // Event names are joined by StringlistToStringConverter using the invariant culture.
            return String.Format("Priority [{0}]: Enabled [{1}] Sender [{2}] EventType [{3}] Eventnames [{4}] IsAlertPriority [{5}]", prio, enabled, sender, eventtype, new StringlistToStringConverter().Convert(eventnames, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture), this.IsAlertPriority);
        }
    }
}
