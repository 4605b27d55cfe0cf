// Stand-in for the CustomWindow library (a styled WPF window base class that is not served by any
// package registry): a plain Window, so MainWindow can derive from it.
using System.Windows;

namespace Custom
{
    public class CustomWindow : Window
    {
    }
}
