using System;
using System.Windows;
using System.Windows.Data;
using melsaTor.Model;

namespace melsaTor
{
    /// <summary>
    /// Interaction logic for PrioritiesWindow.xaml
    /// </summary>
    public partial class PrioritiesWindow : Window
    {
        /// <summary>
        /// Edits the priority in place through its bindings. The callers save it when the dialog
        /// returns true; Cancel (IsCancel) returns false.
        /// </summary>
        public PrioritiesWindow(Priority priority)
        {
            InitializeComponent();
            DataContext = priority;
            // availableevents is only filled by the source and event type setters, so the
            // checkboxes of the stored rule are built here.
            priority.RefreshAvailableEvents();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    /// <summary>
    /// Event type selection: the "all" entry of BusylightSource.eventtypes stands for a null
    /// eventtype. The null a ComboBox pushes when its item list is replaced is ignored.
    /// </summary>
    public class EventtypeAllConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return Properties.Resources.label_all;
            return value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return Binding.DoNothing;
            if ((string)value == Properties.Resources.label_all) return null;
            return value;
        }
    }
}
