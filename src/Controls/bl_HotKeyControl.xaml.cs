/*
 * Code-behind for an editor row whose DataContext is a Model.Hotkey, so every handler casts
 * DataContext to that type. Typed keys are added to the hotkey, colour choices go through a modal
 * ColorSelectionWindow, and sound changes are saved to the registry right away. The OK button
 * checks the label before saving and re-registering, and Delete asks for confirmation before
 * removing the hotkey through ViewModelHotKeys.
 */
using Microsoft.Win32;
using System.ComponentModel;
using System.Media;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;

using melsaTor.ViewModel;
using melsaTor.Properties;

namespace melsaTor.Controls
{
    /// <summary>
    /// Interaction logic for bl_HotKeyControl.xaml
    /// </summary>
    public partial class bl_HotKeyControl : UserControl, INotifyPropertyChanged
    {
        public bl_HotKeyControl()
        {
            InitializeComponent();
        }

        private void StartSelectionWindow()
        {
            ColorSelectionWindow dlg = new ColorSelectionWindow((Model.Hotkey)DataContext);
            bool? result = dlg.ShowDialog();
            // Saves only when the dialog returns true; cancelling or closing it leaves the
            // registry unchanged.
            if (result == true)
            {
                ((Model.Hotkey)DataContext).SaveToRegistry();
            }
        }

        private void btnSelectColor_Click(object sender, RoutedEventArgs e)
        {
            StartSelectionWindow();
        }

        private void TxtNewHotKey_KeyDown(object sender, KeyEventArgs e)
        {
            ((Model.Hotkey)DataContext).AddKey(e.Key);
            // Marks the key as handled so the event stops routing once the key has been added to
            // the hotkey.
            e.Handled = true;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Rejects a null or empty label first, then any label that
            // ViewModelHotKeys.HotKeyEsists reports, before anything is saved or registered.
            if (String.IsNullOrEmpty(((Model.Hotkey)DataContext).label))
            {
                MessageBox.Show(Properties.Resources.HotKey_Name_not_empty, "HotKey Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (ViewModelHotKeys.HotKeyEsists(((Model.Hotkey)DataContext).label))
            {
                MessageBox.Show(Properties.Resources.HotKey_Name_duplicate, "HotKey Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            ((Model.Hotkey)DataContext).SaveAndReregister();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.label_Are_you_sure, "Busylight", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                ViewModelHotKeys.DeleteHotkey((Model.Hotkey) DataContext);
            }
        }

        private void CmbSound_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no Hotkey bound there is nothing to save, so the event is ignored.
            if (DataContext != null)
            {
                ((Model.Hotkey)DataContext).SaveToRegistry();
            }
        }
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
