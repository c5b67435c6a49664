/*
 * Window for a device's protection settings. It reads the settings from the device when the window
 * loads and passes each combo box change to the matching UI update method on the view model. A
 * close request is cancelled and the window is hidden instead, so the same instance stays usable,
 * and the public Load method repeats the read and the enabling step. canAccess gates the selection
 * handlers, so changes raised before the read or after hiding cause no update.
 */
using DCRegen.Models;
using DCRegen.ViewModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for ProtectionConfigView.xaml
    /// </summary>
    public partial class ProtectionConfigView : Window
    {
        public ProtectionConfigViewModel ViewModel;
        private bool canAccess;
        private ConfigurationViewModel configViewModel;

        public ProtectionConfigView(DeviceModel device)
        {
            this.InitializeComponent();
            this.DataContext = ViewModel = new ProtectionConfigViewModel(device);
            this.Closing += ProtectionConfigView_Closing;
            this.Loaded += ProtectionConfigView_Loaded;
        }

        private void ProtectionConfigView_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.ReadSettings();
            canAccess = true;
        }

        public void Load()
        {
            ViewModel.ReadSettings();
            canAccess = true;
        }
        private void ProtectionConfigView_Closing(object sender, CancelEventArgs e)
        {
            // Hiding and setting e.Cancel keep the window object alive. canAccess is cleared
            // before UnLoaded runs, so selection changes raised during that call are ignored.
            this.Hide();
            e.Cancel = true;
            canAccess = false;
            ViewModel.UnLoaded();
        }

        private void OutputSenses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This guard is shared by every selection handler below and is set by Loaded or Load.
            if (canAccess)
            {
                ViewModel.OutputSensesUIUpdate();
            }
        }
        private void IsolationPolRelay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                ViewModel.IsolationPolRelayUIUpdate();
            }

        }
        private void RemoteInhibitMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                ViewModel.RemoteInhibitModeUIUpdate();
            }
        }
        private void RemoteInhibitType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                ViewModel.RemoteInhibitTypeUIUpdate();
            }

        }
        private void RemoteInhibitState_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                ViewModel.RemoteInhibitStateUIUpdate();
            }
        }
    }
}
