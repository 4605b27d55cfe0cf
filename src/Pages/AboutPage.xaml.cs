using melsaTor.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : Page
    {
        /// <summary>
        /// The page has no behaviour beyond loading its XAML.
        /// </summary>
        public AboutPage()
        {
            InitializeComponent();
        }
    }
}
