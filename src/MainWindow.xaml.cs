/*
 * Holds the main window's page selection and exposes it, with a header and hint text, to XAML
 * bindings, since the window is its own data context. Setting Selected raises change notifications
 * for both Selected and the derived SelectedPage, then fires SelectionChanged. Initialization
 * applies the start page's info and a left click on the stack panel applies the welcome page's
 * info. The constructor also hands the application dispatcher to BLPropertyBase and builds the
 * title from its version.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using PointE = System.Drawing.Point;
using GDI = System.Drawing;

using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Reflection;
using System.Windows.Interop;
using Custom;

namespace melsaTor
{
    public partial class MainWindow : CustomWindow, INotifyPropertyChanged
    {

        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = this;
			BLPropertyBase.dispatcher = Application.Current.Dispatcher;
            
            this.Title = "melsaTor " + BLPropertyBase.AssemblyVersion;
        }

        public event Action SelectionChanged;

        /// <summary>
        /// Set before the constructor runs, so bindings have a value at once; Window_Initialized
        /// sets it again through the setter so notifications fire.
        /// </summary>
        private string selected = BLProperties.SelectedStartPage.path;
        public string Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                RaisePropertyChanged("Selected");
                // SelectedPage is computed from selected and has no setter, so it must be raised
                // here or bindings to it keep the old page.
                RaisePropertyChanged("SelectedPage");
                if (SelectionChanged != null) SelectionChanged();
            }
        }

        public string SelectedPage
        {
            // For a selected value of "Colors.xaml" this yields "/Pages/Colors.xaml".
            get { return "/Pages/" + selected ;}
        }

        private string header = Properties.Resources.label_colors;
        public string Header
        {
            get { return header; }
            set
            {
                header = value;
                RaisePropertyChanged("Header");
            }
        }
        private string hint = Properties.Resources.label_colors_hint;
        public string Hint
        {
            get { return hint; }
            set
            {
                hint = value;
                RaisePropertyChanged("Hint");
            }
        }
        #region propertychangeders
        protected void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Hides an inherited PropertyChanged, so RaisePropertyChanged notifies only handlers on
        /// this event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        #endregion


        private void Window_Initialized(object sender, EventArgs e)
        {
            // Selected is set first, so SelectionChanged handlers run while Header and Hint still
            // hold the previous page's text.
            Selected = BLProperties.SelectedStartPage.path;
            Header = BLProperties.SelectedStartPage.Header;
            Hint = BLProperties.SelectedStartPage.Hint;
        }

        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Selected = BLProperties.WelcomePageInfo.path;
            Header = BLProperties.WelcomePageInfo.Header;
            Hint = BLProperties.WelcomePageInfo.Hint;
                    
        }

        public static void DoEvents()
        {
            // Blocks until the dispatcher reaches Background priority, so pending work of higher
            // priority, such as rendering, is processed first.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                                            new Action(delegate { }));
        }
    }

    

}
