using System.Windows.Controls;

namespace melsaTor.Controls
{
    /// <summary>
    /// Interaction logic for bl_HotkeyHeaderControl.xaml
    /// </summary>
    public partial class bl_HotkeyHeaderControl : UserControl
    {
        /// <summary>
        /// Header row above the hotkey list, with no logic of its own.
        /// </summary>
        public bl_HotkeyHeaderControl()
        {
            InitializeComponent();
        }
    }
}
