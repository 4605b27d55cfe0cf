/*
 * Code-behind for the advanced options page; its only button asks BLProperties for a new token.
 */
using System.Windows;
using System.Windows.Controls;
using melsaTor.BusylightManager;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaktionslogik für AdvancedOptionsPage.xaml
    /// </summary>
    public partial class AdvancedOptionsPage : Page
    {
        public AdvancedOptionsPage()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            BLProperties.NewToken();
        }
    }
}
