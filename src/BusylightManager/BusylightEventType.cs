using System.Collections.Generic;

namespace melsaTor.BusylightManager
{
    /// <summary>
    /// The event names of one event type of a source, and whether they count as alerts.
    /// </summary>
    public class BusylightEventType
    {
        public bool IsAlertPriority { get; set; }
        public List<string> EventNames { get; set; } = new List<string>();
    }
}
