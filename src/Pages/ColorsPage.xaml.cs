using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using melsaTor.Controls;
using Microsoft.Office.Interop.Outlook;
using melsaTor.BusylightManager;
using melsaTor.Properties;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaktionslogik für ColorsPage.xaml
    /// </summary>
    public partial class ColorsPage : Page
    {
        public ColorsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared handler for the colour buttons. A button whose BusylightColor is null does
        /// nothing.
        /// </summary>
        private void ChangeColor_Click(object sender, RoutedEventArgs e)
        {
            bl_Button localB = (bl_Button)sender;
            if (localB.BusylightColor != null)
            {
                string k = localB.BusylightColor;
                // The WPF Color string has the form "#AARRGGBB" and is stored as the GUI colour.
                string n = localB.NormalBackground.Color.ToString();
                string l2 = localB.Label;
                // The Off label logs the manual source out instead of lighting it. The choice is
                // stored either way.
                if (l2 == melsaTor.Properties.Resources.status_Off)
                {
                    BusylightManager.BusylightManager.Logout("Manual Changer");
                }
                else
                {
                    BusylightManager.BusylightManager.Light("Manual Changer", "Color+Sound", l2, k, n, "");
                }

                BLProperties.ManualBusylightAction = l2;
                BLProperties.ManualBusylightColor = k;
                BLProperties.ManualBusylightGUIColor = n;
            }
        }
    }
}
