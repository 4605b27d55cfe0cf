using System;
using System.Windows;
using Busylight;
using melsaTor.Model;

namespace melsaTor
{
    /// <summary>
    /// Interaction logic for ColorSelectionWindow.xaml
    /// </summary>
    public partial class ColorSelectionWindow : Window
    {
        private Hotkey hotkey;

        /// <summary>
        /// Edits the hotkey's colour in place. The sliders start at the stored device colour, and
        /// Cancel (IsCancel) returns false without touching busylightcolor or color.
        /// </summary>
        public ColorSelectionWindow(Hotkey hotkey)
        {
            InitializeComponent();
            this.hotkey = hotkey;

            BusylightColor current = BusyLight.ConvertFromColorString(hotkey.busylightcolor);
            hotkey.newred = current.RedRgbValue;
            hotkey.newgreen = current.GreenRgbValue;
            hotkey.newblue = current.BlueRgbValue;

            DataContext = hotkey;
        }

        /// <summary>
        /// busylightcolor keeps the 0–100 device values as hex digits, the form
        /// ConvertFromColorString reads back; color keeps the scaled screen colour.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            hotkey.busylightcolor = String.Format("#{0:X2}{1:X2}{2:X2}", hotkey.newred, hotkey.newgreen, hotkey.newblue);
            hotkey.color = hotkey.newcolor;
            DialogResult = true;
        }
    }
}
