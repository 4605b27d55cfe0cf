/*
 * Code-behind for the sound page: each button's Tag names a sound, which is played under the
 * "Manual Changer" source. It looks up the current manual priority. If one exists, its colours are
 * kept while a jingle or timed alert plays, or the colour is reapplied without sound. If none
 * exists, a plain alert plays with default colours.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaktionslogik für SoundsPage.xaml
    /// </summary>
    public partial class SoundsPage : Page
    {
        public SoundsPage()
        {
            InitializeComponent();
        }

        private void SoundButton_Click(object sender, RoutedEventArgs e)
        {
            Button localB = (Button)sender;
            // Buttons without a Tag do nothing.
            if (localB.Tag != null)
            {
                int localIndex = BusyLight.ConvertFromSoundString((string)localB.Tag);

                var manualprio = BusylightManager.BusylightManager.FindMyPriority("Manual Changer", "Color+Sound", string.Empty);
                if (manualprio != null)
                {
                    // IM1 and IM2 are played as a jingle and ignore the volume check used for
                    // other sounds.
                    if (localIndex == BusyLight.ConvertFromSoundString("IM1") || localIndex == BusyLight.ConvertFromSoundString("IM2"))
                    {
                        Logger.WriteLine("SoundPage - IM selected");
                        BusylightManager.BusylightManager.JingleAndColor("Manual Changer", "Color+Sound",
                            (string)localB.Tag,
                            manualprio.blstatus.ActualBusylightColor,
                            manualprio.blstatus.ActualGUIColor,
                            localIndex,
                            BLProperties.ActualBusylightVolume, "");
                    }
                    else if (localIndex > 0 && BLProperties.ActualBusylightVolume > 0)
                    {
                        Logger.WriteLine("SoundPage - Sound selected");
                        // If a timed alert is already running, the colour is lit again first, so
                        // the new alert starts from a plain light.
                        if (manualprio.blstatus.ActualBusylightCommand == BusylightCommand.AlertSpecificTime)
                            BusylightManager.BusylightManager.Light("Manual Changer", "Color+Sound",
                               manualprio.blstatus.ActualEventName,
                               manualprio.blstatus.ActualBusylightColor,
                               manualprio.blstatus.ActualGUIColor, "");

                        BusylightManager.BusylightManager.AlertSpecificTime("Manual Changer", "Color+Sound",
                            (string)localB.Tag,
                            manualprio.blstatus.ActualBusylightColor,
                            manualprio.blstatus.ActualGUIColor,
                            localIndex,
                            BLProperties.ActualBusylightVolume, BLProperties.ringtonelengthproperty,"");
                            
                    }
                    else
                    {
                        Logger.WriteLine("SoundPage - Color selected, No Sound selected");
                        // The colours are read into locals before Logout, so the relight uses
                        // values taken before the logout runs.
                        string pcolor = manualprio.blstatus.ActualBusylightColor;
                        string ActualGUIColor = manualprio.blstatus.ActualGUIColor;
                        BusylightManager.BusylightManager.Logout("Manual Changer");
                        // The relight uses the event name "Color", not the sound name.
                        BusylightManager.BusylightManager.Light("Manual Changer", "Color+Sound", "Color", pcolor, ActualGUIColor, "");
                    }
                }
                else

                {
                    Logger.WriteLine("SoundPage - No Color selected, Sound selected");
                    BusylightManager.BusylightManager.Logout("Manual Changer");
                    // With no manual priority there is no colour to keep, so the alert uses black
                    // on the device and the light grey GUI default that BLColor also uses.
                    BusylightManager.BusylightManager.Alert("Manual Changer", "Color+Sound",
                        (string)localB.Tag,
                        "#000000",
                        "#b1b1af", localIndex,
                        BLProperties.ActualBusylightVolume, "");
                
                }
            }
        }
    }
}
