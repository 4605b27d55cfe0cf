/*
 * Code-behind for a header user control; it only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace melsaTor.Controls
{
    /// <summary>
    /// Interaction logic for bl_PrioritiesHeaderControl.xaml
    /// </summary>
    public partial class bl_PrioritiesHeaderControl : UserControl
    {
        public bl_PrioritiesHeaderControl()
        {
            InitializeComponent();
        }
    }
}
