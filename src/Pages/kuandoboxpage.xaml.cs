/*
 * Code-behind for daldebexBOXPage; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaktionslogik für daldebexBOXPage.xaml
    /// </summary>
    public partial class daldebexBOXPage : Page
    {
        public daldebexBOXPage()
        {
            InitializeComponent();
        }
    }
}
