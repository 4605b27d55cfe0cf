/*
 * Handles clicks on an auto-off timer panel and passes each one to the BLAutoOffTimer element. The
 * on icon starts or stops the timer. The hour, minute and second fields each toggle their own
 * picker popup, but only while the timer is stopped, and opening one closes the other two. A
 * picker's selection button writes the chosen value into that one part of the setting and resets
 * the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace melsaTor.Controls
{
    public partial class bl_AutoOffControl : UserControl
    {
        public bl_AutoOffControl()
        {
            this.InitializeComponent();
        }

        private void IconOff_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Toggles the timer. Starting it also closes all three pickers, so no popup stays open
        /// while the timer counts.
        /// </summary>
        private void IconOn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (BLAutoOffTimer.IsEnabled)
            {
                BLAutoOffTimer.Stop();
            }
            else
            {
                BLAutoOffTimer.Start();
                BLAutoOffTimer.Pop_Minutes_Open = false;
                BLAutoOffTimer.Pop_Hours_Open = false;
                BLAutoOffTimer.Pop_Seconds_Open = false;
            }
        }

        private void Digits_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Reset_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BLAutoOffTimer.Reset();
        }

        /// <summary>
        /// Does nothing while the timer runs. Otherwise it flips the hours picker and closes the
        /// other two when it opens, so at most one picker shows. The minute and second handlers
        /// below follow the same pattern.
        /// </summary>
        private void Hours_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (BLAutoOffTimer.IsEnabled == false)
            {
                BLAutoOffTimer.Pop_Hours_Open = !BLAutoOffTimer.Pop_Hours_Open;
                if (BLAutoOffTimer.Pop_Hours_Open)
                {
                    BLAutoOffTimer.Pop_Minutes_Open = false;
                    BLAutoOffTimer.Pop_Seconds_Open = false;
                }
            }
        }
        private void Minutes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (BLAutoOffTimer.IsEnabled == false)
            {
                BLAutoOffTimer.Pop_Minutes_Open = !BLAutoOffTimer.Pop_Minutes_Open;
                if (BLAutoOffTimer.Pop_Minutes_Open)
                {
                    BLAutoOffTimer.Pop_Hours_Open = false;
                    BLAutoOffTimer.Pop_Seconds_Open = false;
                }
            }
        }
        private void Seconds_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (BLAutoOffTimer.IsEnabled == false)
            {
                BLAutoOffTimer.Pop_Seconds_Open = !BLAutoOffTimer.Pop_Seconds_Open;
                if (BLAutoOffTimer.Pop_Seconds_Open)
                {
                    BLAutoOffTimer.Pop_Hours_Open = false;
                    BLAutoOffTimer.Pop_Minutes_Open = false;
                }
            }
        }

        /// <summary>
        /// The clicked button's DataContext must be an int and its Tag a string, or the casts
        /// throw. Only one part of the current value is replaced. For example, with 1:30:00 and a
        /// "Minute" button holding 45, the result is 1:45:00.
        /// </summary>
        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            int number = (int)((Button)sender).DataContext;
            string tag = (string)((Button)sender).Tag;
            TimeSpan currentvalue = BLAutoOffTimer.Auto_Off_Value;
            TimeSpan newvalue = TimeSpan.MinValue;

            switch (tag)
            {
                case "Hour":
                    BLAutoOffTimer.Pop_Hours_Open = false;
                    newvalue = new TimeSpan(number, currentvalue.Minutes, currentvalue.Seconds);
                    break;
                case "Minute":
                    BLAutoOffTimer.Pop_Minutes_Open = false;
                    newvalue = new TimeSpan(currentvalue.Hours, number, currentvalue.Seconds);
                    break;
                case "Second":
                    BLAutoOffTimer.Pop_Seconds_Open = false;
                    newvalue = new TimeSpan(currentvalue.Hours, currentvalue.Minutes, number);
                    break;
            }

            // The setting is written and the timer reset only on a real change, so picking the
            // value already shown just closes the popup.
            if (currentvalue != newvalue)
            {
                BLAutoOffTimer.Auto_Off_Setting = newvalue;
                BLAutoOffTimer.Reset();
            }
        }
    
}
}
