/*
 * Code-behind for a list row bound to a Priority, with edit, reorder, delete and activation
 * controls plus a debug popup. Each change goes through Priority.SaveToRegistry or
 * BusylightManager. The handler then refreshes the PrioritiesViewSource on the page held in
 * PrioritiesPage.me so the list shows the new state, and calls BusylightManager.RestoreLastBLState
 * last. A click on the row toggles a popup describing the priority's last applied status, and a
 * 30-second DispatcherTimer closes it if it is left open. These handlers need a Priority
 * DataContext and a set PrioritiesPage.me.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Input;
using melsaTor.BusylightManager;
using melsaTor.Pages;
using System.Windows.Threading;
using melsaTor.Model;

namespace melsaTor.Controls
{
    /// <summary>
    /// Interaction logic for bl_PrioritiesControl.xaml
    /// </summary>
    public partial class bl_PrioritiesControl : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so its handler can change the popup state
        /// directly; the constructor sets the interval.
        /// </summary>
        DispatcherTimer Pop_Close_Timer = new DispatcherTimer();
        /// <summary>
        /// Registers a ControlEnabled dependency property with a default of false; the
        /// ControlEnabled CLR property below keeps its value in _Enabled, which starts as true.
        /// </summary>
        public static readonly DependencyProperty IControlEnabledProperty = DependencyProperty.Register("ControlEnabled", typeof(bool), typeof(bl_PrioritiesControl), new PropertyMetadata(false));


        private bool _Pop_Debug_Open = false;

        public bl_PrioritiesControl()
        {
            InitializeComponent();
            Pop_Close_Timer.Interval = new System.TimeSpan(0, 0, 30);
            Pop_Close_Timer.Tick += Pop_Close_Timer_Tick;
        }

        private bool _Enabled = true;
        /// <summary>
        /// Raises PropertyChanged so a binding on the popup can follow changes made by the click
        /// handler and by the timer.
        /// </summary>
        public bool Pop_Debug_Open
        {
            get
            {
                return _Pop_Debug_Open;
            }
            set
            {
                _Pop_Debug_Open = value;
                RaisePropertyChanged("Pop_Debug_Open");
            }
        }
        public bool ControlEnabled {
            get {
                return _Enabled;
            }
            set {
                _Enabled = value;
                RaisePropertyChanged("ControlEnabled");
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            PrioritiesWindow dlg = new PrioritiesWindow((Priority)DataContext);
            bool? result = dlg.ShowDialog();
            // Saves and refreshes only when the dialog returns true; a cancelled edit changes
            // nothing here.
            if (result == true)
            {
                ((Priority)DataContext).SaveToRegistry();
                // Refreshing the view re-applies whatever sorting or filtering it uses to the
                // changed item.
                var svdataContext = (CollectionViewSource)PrioritiesPage.me.Resources["PrioritiesViewSource"];
                svdataContext.View.Refresh();
                BusylightManager.BusylightManager.RestoreLastBLState();
            }
        }

        private void BtnUP_Click(object sender, RoutedEventArgs e)
        {
            // Moves the priority up through BusylightManager, then refreshes the list and restores
            // the light state in the same order as btnEdit_Click.
            BusylightManager.BusylightManager.priority_up((Priority) DataContext);
            var svdataContext = (CollectionViewSource)PrioritiesPage.me.Resources["PrioritiesViewSource"];
            svdataContext.View.Refresh();
            BusylightManager.BusylightManager.RestoreLastBLState();
        }

        private void BtnDown_Click(object sender, RoutedEventArgs e)
        {
            BusylightManager.BusylightManager.priority_down((Priority) DataContext);
            var svdataContext = (CollectionViewSource)PrioritiesPage.me.Resources["PrioritiesViewSource"];
            svdataContext.View.Refresh();
            BusylightManager.BusylightManager.RestoreLastBLState();
        }

        private void ChkActive_Checked(object sender, RoutedEventArgs e)
        {
            ((Priority)DataContext).SaveToRegistry();
            CheckBox chkActive = (CheckBox)sender;
            // Any value other than true, including null, takes the clearing path.
            if (chkActive.IsChecked != true)
            {
                // remove status. otherwise it might stay active, when priority is inactive
                ((Priority)DataContext).blstatus.Clear();
            }
            // Runs last, so it sees both the saved setting and any status cleared above.
            BusylightManager.BusylightManager.RestoreLastBLState();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Deletes only after the user confirms with OK.
            if (MessageBox.Show(Properties.Resources.label_Are_you_sure, "melsaTor", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                BusylightManager.BusylightManager.priority_delete((Priority)DataContext);
                var svdataContext = (CollectionViewSource)PrioritiesPage.me.Resources["PrioritiesViewSource"];
                svdataContext.View.Refresh();
                BusylightManager.BusylightManager.RestoreLastBLState();
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // open pop
            Priority usedPriority = (Priority) DataContext;
            // ignore, if it was not used yet
            if (usedPriority.blstatus.status_set)
            {
                // Builds the popup text from the last applied colour, event type, event name and
                // sound.
                txtDebug.Text = "Color: [" + usedPriority.blstatus.ActualBusylightColor + "] EventType: [" + usedPriority.blstatus.ActualEventType + "] Eventname: [" + usedPriority.blstatus.ActualEventName + "] Sound: [" + usedPriority.blstatus.ActualBusylightSound.ToString() + "]";
                // Each click flips the popup. For example, a click at 0 s opens it and starts the
                // timer, and a second click at 10 s closes it and stops the timer. With no second
                // click, the tick at 30 s closes it.
                Pop_Debug_Open = !Pop_Debug_Open;
                if (Pop_Debug_Open)
                {
                    Pop_Close_Timer.Start();
                }else
                {
                    Pop_Close_Timer.Stop();
                }
            }
        }

        private void Pop_Close_Timer_Tick(object sender, System.EventArgs e)
        {
            // Stops the timer first so it does not fire again every 30 seconds while the popup
            // stays closed.
            Pop_Close_Timer.Stop();
            Pop_Debug_Open = false;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
