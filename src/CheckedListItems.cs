/*
 * Holds one list entry's text label and its checked state, which starts unchecked.
 */
using System.Windows;
using System.Windows.Controls;


namespace melsaTor
{
    public class CheckedListItems
    {
        public bool IsChecked
        {
            get { return check; }
            set { check = value; }
        }

        public string label { get; set; }
        bool check = false;
    }
}
