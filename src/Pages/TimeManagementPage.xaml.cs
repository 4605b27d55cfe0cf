/*
 * Code-behind for the time management page; it binds to the shared App.vmTimeManagement and
 * forwards the start/stop and pause/continue buttons to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaction logic for TimeManagementPage.xaml
    /// </summary>
    public partial class TimeManagementPage : Page
    {
        public TimeManagementPage()
        {
            InitializeComponent();
            // The page binds to the single App-wide view model, so its state outlives this page.
            DataContext = App.vmTimeManagement;
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            App.vmTimeManagement.StartStopTimeManagement();
        }

        private void BtnPause_Click(object sender, RoutedEventArgs e)
        {
            App.vmTimeManagement.PauseContinueTimeManagement();
        }
    }
}
