/*
 * Code-behind for the colour page, where each bl_Button sets the busylight by hand under the
 * "Manual Changer" source.
 */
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

        private void ChangeColor_Click(object sender, RoutedEventArgs e)
        {
            bl_Button localB = (bl_Button)sender;
            // Buttons without a BusylightColor are ignored and store nothing.
            if (localB.BusylightColor != null)
            {
                string busylightcolor = localB.BusylightColor;
                string guicolor = localB.NormalBackground.Color.ToString();
                string label = localB.Label;
                // The Off button is recognised by its localized label, so it logs the manual
                // source out instead of lighting a colour.
                if (label == melsaTor.Properties.Resources.status_Off)
                {
                    BusylightManager.BusylightManager.Logout("Manual Changer");
                }
                else
                {
                    BusylightManager.BusylightManager.Light("Manual Changer", "Color+Sound", label, busylightcolor, guicolor, "");
                }

                // The choice is recorded even for Off, so the stored manual action can be "Off".
                BLProperties.ManualBusylightAction = label;
                BLProperties.ManualBusylightColor = busylightcolor;
                BLProperties.ManualBusylightGUIColor = guicolor;
            }
        }
    }
}
