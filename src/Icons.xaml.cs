using System.Windows;
using System.Windows.Controls;

namespace melsaTor
{
    /// <summary>
    /// Interaction logic for Icons.xaml
    /// </summary>
    public partial class Icons : ResourceDictionary
    {
        /// <summary>
        /// Adds nothing beyond the base ResourceDictionary constructor.
        /// </summary>
        public Icons()
        {
        }

    }
}
