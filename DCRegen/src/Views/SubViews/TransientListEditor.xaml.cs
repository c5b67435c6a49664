/*
 * Code-behind for the transient list editor. SetDataContext builds a TransientListEditorViewModel
 * once, passing both the device and this control. On Loaded, the view model re-reads settings only
 * when the device's selected tab is TransientListEditor and no theme change is flagged, and then
 * canAccess is set. On Unloaded, the view model's UnLoaded is called and canAccess is cleared. The
 * trigger-selection handlers forward changes to the view model only while canAccess is true.
 */
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using DCRegen.Models;

namespace DCRegen.Views.SubViews
{
    public partial class TransientListEditor : UserControl
    {
        private bool isThemeChange = false;
        private bool isLoaded = true;
        /// <summary>
        /// Keeps the trigger handlers from forwarding selection changes that fire during
        /// initialization or after unloading.
        /// </summary>
        private bool canAccess = false;
        public TransientListEditorViewModel viewModel { get; set; }
        public TransientListEditor()
        {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.TransientListEditor_Loaded);
            this.Unloaded += new System.Windows.RoutedEventHandler(this.TransientListEditor_Unloaded);
        }

        private void TransientListEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            // viewModel must already be set through SetDataContext, because it is dereferenced
            // here without a null check.
            viewModel.UnLoaded();
            canAccess = false;
        }

        private void TransientListEditor_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                // While isThemeChange is set, this load does not re-read settings; the flag is
                // then cleared so the next load does.
                if (isThemeChange == false)
                {
                    if (viewModel.SelectedDevice.SelectedTab == "TransientListEditor")
                    {
                        viewModel.ReadSettings();
                    }
                }
                isThemeChange = false;
            }
            canAccess = true;
            isLoaded = true;
        }
        public void SetDataContext(DeviceModel device)
        {
            if (device == null)
                return;
            // Only the first non-null device creates the view model, so later calls keep the
            // existing bindings.
            if (viewModel == null)
                this.DataContext = viewModel = new TransientListEditorViewModel(device, this);
        }
        
        private void TiggerIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(canAccess)
                viewModel?.TrigSourceOptionsChanged();
        }

        private void TiggerInStep_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
                viewModel?.TrigInStepOptionsChanged();
        }

        private void CreateDropDownOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Close create dropdown on click OK button
            CreateDropDown.IsOpen = false;
        }
    }
}
