/*
 * Code-behind for the Outlook options page; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using melsaTor.Controls;
using Microsoft.Office.Interop.Outlook;
using melsaTor.BusylightManager;
using melsaTor.Properties;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaktionslogik für OutlookOptionsPage.xaml
    /// </summary>
    public partial class OutlookOptionsPage : Page
    {
        public OutlookOptionsPage()
        {
            InitializeComponent();
        }
    }
}
