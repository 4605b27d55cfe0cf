/*
 * Small display models for time management: a named color with its Busylight color string and
 * brush, and minute and set counts with localized labels.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Media;

namespace melsaTor.Model
{
    public class TimeManagementColor
    {
        public string name { get; set; }
        public string label { get; set; }
        public string blcolor { get; set; }
        public SolidColorBrush background { get; set; }
   
        public TimeManagementColor(string Name, string Label, string BLcolor, SolidColorBrush Background)
        {
            name = Name;
            label = Label;
            blcolor = BLcolor;
            background = Background;
        }

    } 
    public class TimeManagementMinute
    {
        public string label { get; set; }
        public int minutes { get; set; }
        public TimeManagementMinute(int Minutes)
        {
            // A count of 1 uses the singular resource, and any other count, 0 included, uses the
            // plural.
            if (Minutes == 1)
            {
                label = Minutes.ToString() + " " + Properties.Resources.label_minute; 
            }
            else
            {
                label = Minutes.ToString() + " " + Properties.Resources.label_minutes;
            }
            minutes = Minutes;
        }
    }
    public class TimeManagementSet
    {
        /// <summary>
        /// Unlike the minute label, which is fixed at construction, this label is built on each
        /// read, so it follows later changes to sets.
        /// </summary>
        public string label {
            get
            {
                if (sets == 1)
                {
                    return sets.ToString() + " " + Properties.Resources.label_set; 
                }
                else
                {
                    return sets.ToString() + " " + Properties.Resources.label_sets;
                }
            }
        }
        public int sets { get; set; }
        public TimeManagementSet(int Sets)
        {
            sets = Sets;
        }
    }
}
