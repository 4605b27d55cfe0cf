/*
 * Code-behind for the welcome page; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaktionslogik für WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page
    {
        public WelcomePage()
        {
            InitializeComponent();
        }
    }
}
