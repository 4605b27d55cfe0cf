/*
 * Menu entry that reflects and changes the selection held by a MainWindow set as its DataContext.
 * When the DataContext changes, it subscribes to the window's SelectionChanged event and syncs at
 * once. On each notification it shows the selected or unselected label and icon, depending on
 * whether the window's Selected value equals this entry's SelectPath. A left click writes
 * SelectPath, Header and Hint back to the window, so the window's selection drives the look of
 * every entry that subscribed.
 */
using System.Windows.Controls;
using System.ComponentModel;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Input;
using System.Diagnostics;

namespace melsaTor.Controls
{
    /// <summary>
    /// Interaction logic for bl_MenuControl.xaml
    /// </summary>
    public partial class bl_MenuControl : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// _Content backs the Icon property and _ContentUnselected backs IconUnselected.
        /// </summary>
        private object _Content;
        private object _ContentUnselected;
        private String _MenuText = String.Empty;
        private String _SelectPath;
        private bool _ColorIconVisible;

        public bl_MenuControl()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((MainWindow)DataContext).SelectionChanged += Bl_MenuControl_SelectionChanged;
            // Applies the current selection right away, since the subscription above only reports
            // later changes.
            Bl_MenuControl_SelectionChanged();
        }

        private void Bl_MenuControl_SelectionChanged()
        {
            // Compares by string equality, so an entry whose SelectPath is null counts as selected
            // only while Selected is also null.
            if (((MainWindow)DataContext).Selected == _SelectPath)
            {
                lblNotSelected.Visibility = Visibility.Hidden;
                lblSelected.Visibility = Visibility.Visible;
                IconSelected.Visibility = Visibility.Visible;
                IconUnSelected.Visibility = Visibility.Hidden;
                // Only the selected entry writes its ColorIconVisible to BLProperties; unselected
                // entries leave that value as it is.
                BLProperties.ColorIconVisible = ColorIconVisible;
            }
            else
            {
                lblNotSelected.Visibility = Visibility.Visible;
                lblSelected.Visibility = Visibility.Hidden;
                IconSelected.Visibility = Visibility.Hidden;
                IconUnSelected.Visibility = Visibility.Visible;
            }
        }

        #region public properties
        public String MenuText
        {
            get
            {
                return _MenuText;
            }
            set
            {
                _MenuText = value;
                RaisePropertyChanged("MenuText");
            }
        }

        public Object Icon
        {
            get
            {
                return _Content;
            }
            set
            {
                _Content = value;
                RaisePropertyChanged("Icon");
            }
        }

        public Object IconUnselected
        {
            get
            {
                return _ContentUnselected;
            }
            set
            {
                _ContentUnselected = value;
                RaisePropertyChanged("IconUnselected");
            }
        }

        /// <summary>
        /// SelectPath, Header, Hint and ColorIconVisible raise no PropertyChanged, so bindings to
        /// them do not see later changes; the code reads them when selection changes or a click
        /// happens.
        /// </summary>
        public String SelectPath
        {
            get
            {
                return _SelectPath;
            }
            set
            {
                _SelectPath = value;
            }
        }

        public String Header { get; set; }

        public String Hint { get; set; }

        public bool ColorIconVisible
        {
            get
            {
                return _ColorIconVisible;
            }
            set
            {
                _ColorIconVisible = value;
            }
        }

        #endregion

        #region private methods

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender must be a Grid whose parent is a bl_MenuControl; that parent is used only
            // for the debug output.
            Grid grid = (Grid) sender;
            bl_MenuControl parent = (bl_MenuControl)grid.Parent;
            Debug.WriteLine("Mouse klicked. Sender: " + parent.Name + " Selected Path: " + this._SelectPath) ;
            ((MainWindow)DataContext).Selected = _SelectPath;
            ((MainWindow)DataContext).Header = Header;
            ((MainWindow)DataContext).Hint = Hint;
        }


        #endregion

    }
}
