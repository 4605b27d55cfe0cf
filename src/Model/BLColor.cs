/*
 * Holds a colour picked as separate red, green and blue values and pushes it to the busylight as
 * it changes, while raising change notifications so bound views can update. Each of newred,
 * newgreen and newblue raises its own name and "newcolor", then relights the device. newcolor is
 * get-only and is rebuilt from the three values each time it is read. color and busylightcolor are
 * plain stored strings; only color raises a notification.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace melsaTor.Model
{
    public class BLColor : INotifyPropertyChanged
    {
        public BLColor()
        {
        }
        public string busylightcolor { get; set; } = "#000000";

        private string _color = "#b1b1af"; // LightGray as default;
        /// <summary>
        /// The three channel fields are on a 0–100 scale; corr rescales them to 0–255 for display.
        /// </summary>
        private int _newred;
        private int _newgreen;
        private int _newblue;

        public string color
        {
            get { return _color; }
            set { _color = value; RaisePropertyChanged("color"); }
        }

        public int newred
        {
            get { return _newred; }
            // "newcolor" is raised here because the get-only property has no setter of its own.
            // The device is lit after the notifications, using all three current channels, so
            // changing red alone relights with the existing green and blue.
            set { _newred = value; RaisePropertyChanged("newred"); RaisePropertyChanged("newcolor"); SetNewBusylightColor(); }
        }
        public int newgreen
        {
            get { return _newgreen; }
            set { _newgreen = value; RaisePropertyChanged("newgreen"); RaisePropertyChanged("newcolor"); SetNewBusylightColor(); }
        }

        public int newblue
        {
            get { return _newblue; }
            set { _newblue = value; RaisePropertyChanged("newblue"); RaisePropertyChanged("newcolor"); SetNewBusylightColor(); }
        }

        #region Private Methods
        /// <summary>
        /// The device receives the raw 0–100 channel values; only newcolor is rescaled through
        /// corr.
        /// </summary>
        private void SetNewBusylightColor()
        {
            Busylight.BusylightColor blc = new Busylight.BusylightColor();

            blc.RedRgbValue = newred;
            blc.GreenRgbValue = newgreen;
            blc.BlueRgbValue = newblue;
            BLPropertyBase.busylight.Light(blc);
        }

        internal static byte corr(int blvalue)
        {
            // Integer division truncates, for example 50 * 255 = 12750, and 12750 / 100 = 127; 100
            // gives 255 and 0 gives 0.
            return (byte)(blvalue * 255 / 100);
        }

        #endregion        


        #region OnlyGetter
        public string newcolor
        {
            get
            {
                // Color.FromRgb sets full alpha, so ToString yields an "#AARRGGBB" string such as
                // "#FF7F7F7F" for 50, 50, 50.
                return Color.FromRgb(corr(newred), corr(newgreen), corr(newblue)).ToString();
            }
        }

        #endregion

        #region INotifyPropertyChanged members

        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }

}
