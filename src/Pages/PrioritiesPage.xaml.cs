/*
 * Code-behind for the priorities page: it adds priorities through a dialog, resets them after
 * confirmation, and backs them up to or restores them from a JSON file. After a reset or restore
 * it refreshes the "PrioritiesViewSource" view so the list shows the new set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using melsaTor.BusylightManager;
using melsaTor.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using melsaTor.Properties;

namespace melsaTor.Pages
{
    /// <summary>
    /// Interaktionslogik für PrioritiesPage.xaml
    /// </summary>
    public partial class PrioritiesPage : Page
    {
        /// <summary>
        /// Set to the most recently constructed instance, so it refers to the last page created.
        /// </summary>
        public static PrioritiesPage me;

        public PrioritiesPage()
        {
            InitializeComponent();
            me = this;
        }

        private void btnAddPrio_Click(object sender, RoutedEventArgs e)
        {
            Priority localp = new Priority();
            localp.enabled = true;

            // The dialog edits localp in place and is created with enabled already true; the
            // priority is added only when the dialog returns true, so Cancel or closing discards
            // it.
            PrioritiesWindow window = new PrioritiesWindow(localp);
            if (window.ShowDialog() == true)
            {
                BusylightManager.BusylightManager.AddPriority(true, localp);
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Anything other than OK, including closing the box, leaves the priorities untouched.
            if (MessageBox.Show(melsaTor.Properties.Resources.label_reset_confirmation, "melsaTor", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }

            BusylightManager.BusylightManager.ResetPriorities();

            // The view is refreshed by hand after the reset so the list re-reads the priorities.
            CollectionViewSource prioView = (CollectionViewSource)Resources["PrioritiesViewSource"];
            prioView.View.Refresh();
        }

        private void btnBackupPrio_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();

            // Default file extension 
            dlg.DefaultExt = ".json";

            dlg.Filter = "JSON Files (*.json)|*.json";

            // Personal is the user's documents folder.
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // A new backup file may be named, but its folder must already exist.
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.Title = melsaTor.Properties.Resources.label_Select_Filename_for_Backup;
            dlg.ValidateNames = true;
            dlg.FileName = "prioritiesbackup.json";

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                string fileName = dlg.FileName;
                BusylightManager.BusylightManager.SavePriorities(fileName);
            }
        }

        private void btnRestorePrio_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            // Default file extension 
            dlg.DefaultExt = ".json";

            dlg.Filter = "JSON Files (*.json)|*.json";

            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.Multiselect = false;

            // Check whether File Name exists 
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.Title = melsaTor.Properties.Resources.label_Select_Filename_for_Backup;
            dlg.ValidateNames = true;

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                string fileName = dlg.FileName;
                BusylightManager.BusylightManager.RestorePriorities(fileName);

                CollectionViewSource prioView = (CollectionViewSource)Resources["PrioritiesViewSource"];
                prioView.View.Refresh();
            }
        }
    }
}
