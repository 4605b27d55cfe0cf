/*
 * Code-behind for the hot key page; its buttons add a hot key or restore the factory hot key set
 * through the static ViewModelHotKeys.
 */
using System.Windows;
using System.Windows.Controls;
using melsaTor.ViewModel;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaktionslogik für HotKeysPage.xaml
    /// </summary>
    public partial class HotKeysPage : Page
    {
        public HotKeysPage()
        {
            InitializeComponent();
        }

        private void btnAddHotKey_Click(object sender, RoutedEventArgs e)
        {
            ViewModelHotKeys.AddNewHotKey();
        }

        private void btnFactoryReset_Click(object sender, RoutedEventArgs e)
        {
            ViewModelHotKeys.FactoryReset();
        }
    }
}
