/*
 * Code-behind for the PV simulator configuration view, which forwards combo box, tab and check box
 * changes to a PVSIMConfigViewModel that is built with a reference back to this control.
 * SetDataContext must be called first, because it creates the view model and attaches the Loaded
 * and Unloaded handlers. canAccess is true only between Loaded and Unloaded, and the selection
 * handlers ignore events while it is false. On Loaded, the view model reads the device when the
 * PvSimConfiguration tab is selected.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for PVSIMConfigView.xaml
    /// </summary>
    public partial class PVSIMConfigView : UserControl
    {
        PVSIMConfigViewModel viewmodel;
        bool isLoaded = true, isThemeChange;
        private bool canAccess;
        private object Previousselectedtab;
        private string val1;
        private string val2;

        public PVSIMConfigView()
        {
            this.InitializeComponent();
        }

        public void SetDataContext(DeviceModel Device)
        {
            this.DataContext = viewmodel = new PVSIMConfigViewModel(Device, this);
            Loaded += UserControl_Loaded;
            Unloaded += PVSIMConfigView_Unloaded;
        }

        private void PVSIMConfigView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Selection events raised while the view is unloaded are ignored until the next Loaded
            // sets this again.
            canAccess = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                // The read runs only when this view's tab is the selected one, and isThemeChange
                // is reset either way.
                if (!isThemeChange && viewmodel.SelectedDevice.SelectedTab == "PvSimConfiguration")
                {
                    viewmodel.Read();
                }
                isThemeChange = false;
            }
            canAccess = true;
            isLoaded = true;
        }

        private void SelectedCurveType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void SelectedCurveType1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void SelectedUserdefinedCurveType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                viewmodel?.OnUserdefinedCurveListSelectionChanged();
            }
        }

        private void SelectedArrayType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                viewmodel?.OnListArraySelectionChanged();
            }
        }

        private void TabChange_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            // Tab changes are passed on by header text only while the operating type is Profiles;
            // sender must be a RadTabControl whose selected item is a RadTabItem.
            if (canAccess && viewmodel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.Profiles)
            {
                RadTabItem selectedtab = (RadTabItem)((RadTabControl)sender).SelectedItem;
                viewmodel?.OnTabChanged(selectedtab.Header.ToString());
            }

        }

        private void ArrayTabChange_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            // Works like the profile tab handler, but only in the Array operating mode.
            if (canAccess && viewmodel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.ModeEnum == PvSimOperatingModesEnum.Array)
            {
                RadTabItem selectedtab = (RadTabItem)((RadTabControl)sender).SelectedItem;
                viewmodel?.OnArrayTabChanged(selectedtab.Header.ToString());
            }

        }

        private void Test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                RadComboBox selectcurvetype = (RadComboBox)sender;
                // Only a non-null selection is passed on, as its string form.
                if (selectcurvetype.SelectedItem != null)
                {
                    viewmodel?.OnTestSelectionChanged(selectcurvetype.SelectedItem?.ToString());
                }
            }
        }

        private void ArrayCurveConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                // The combo box sits inside a table row, so its DataContext is the edited row;
                // Module and StringValue identify that row.
                var selectedItem = ((FrameworkElement)sender).DataContext as PvsimArrayConfigurationTable;
                val1 = selectedItem?.Module.ToString();
                val2 = selectedItem?.StringValue.ToString();
                RadComboBox selectcurveconfig = (RadComboBox)sender;
                // val does not depend on the outer item: it is true when the edited row matches
                // any selected row. If rows A, B and C are selected and the curve is changed in B,
                // all three get B's new curve; if the edited row is not selected, no row is
                // changed.
                foreach (var item in ArrayConfigTable.SelectedItems)
                {
                    bool val = false;
                    foreach (var item1 in ArrayConfigTable.SelectedItems)
                    {
                        val = val || (val1 == (item1 as PvsimArrayConfigurationTable).Module.ToString() && val2 == (item1 as PvsimArrayConfigurationTable).StringValue.ToString());
                    }
                    if (val)
                    {
                        (item as PvsimArrayConfigurationTable).SelectedCurve = selectcurveconfig.SelectedItem?.ToString();
                    }
                }
            }
        }

        private void IrradianceProfileType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                RadComboBox selectarrayconfigprofile = (RadComboBox)sender;
                viewmodel.OnIrradianceProfileSelectionChanged();


            }
        }
        private void SelectedirradianceProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                RadComboBox irradianceprofile = (RadComboBox)sender;
                // The selected profile is passed as a string, or as null when nothing is selected.
                viewmodel.OnArrayConfigProfileSelectionChanged(irradianceprofile.SelectedItem?.ToString());


            }
        }
        private void ArrayCurve_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void UseFillFactor_Click(object sender, RoutedEventArgs e)
        {

            // IsChecked is a nullable bool, so an indeterminate check box passes null.
            viewmodel?.getUseFillFactorDetails((sender as CheckBox).IsChecked);
        }

        private void RadComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled keeps the combo box from ever acting on the mouse
            // wheel.
            e.Handled = true;
        }

        private void RadComboBox1_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel reaches the combo box only while its drop-down list is open.
            e.Handled = !((RadComboBox)sender).IsDropDownOpen;
        }

        private void CreateNewOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirming closes all five create drop-downs together.
            CreateDropDown1.IsOpen = false;
            CreateDropDown2.IsOpen = false;
            CreateDropDown3.IsOpen = false;
            CreateDropDown4.IsOpen = false;
            CreateDropDown5.IsOpen = false;
        }
    }
}
