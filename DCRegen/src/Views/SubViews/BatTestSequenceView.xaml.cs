/*
 * Code-behind for a battery test sequence panel that forwards UI events to a
 * BatTestSequenceViewModel built by SetDataContext. SetDataContext must run before the control
 * loads, because the Loaded and Unloaded handlers use the view model without a null check. Loaded
 * and Unloaded bracket the view model's onLoading and onUnloading calls and toggle canAccess,
 * which gates the tab and battery-mode handlers so selection events outside that window do
 * nothing. Tab changes are forwarded only while the module's output is off, and the preview
 * handler blocks the switch otherwise. Each editor grid handler attaches a one-time
 * CollectionChanged subscription once its grid has a selection.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using DCRegen.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using DCRegen.ViewModel;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for BatTestSequenceView.xaml
    /// </summary>
    public partial class BatTestSequenceView : UserControl
    {
        BatTestSequenceViewModel viewmodel;
        /// <summary>
        /// True only between Loaded and Unloaded, so handlers that check it ignore selection events
        /// raised while the control is detached or has not yet loaded.
        /// </summary>
        bool canAccess;
        bool isThemeChange;
        bool isLoaded = true;
        /// <summary>
        /// Each of these three flags makes its editor's PropertyChanged handler subscribe to
        /// CollectionChanged only once; without them every property change would stack another
        /// handler.
        /// </summary>
        bool chargeItemsHooked;
        bool dischargeItemsHooked;
        bool testSequenceItemsHooked;
        public BatTestSequenceView()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(BatTestSequenceView_Loaded);
            this.Unloaded += new RoutedEventHandler(BatTestSequenceView_Unloaded);
           
        }
        private void BatTestSequenceView_Unloaded(object sender, RoutedEventArgs e)
        {
            viewmodel.onUnloading();
            canAccess = false;
        }


        private void BatTestSequenceView_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                // Settings are reread only when the device's selected tab is this panel's tab, so
                // loading the control behind another tab does not trigger a read.
                if (!isThemeChange && viewmodel.SelectedDevice.SelectedTab == "Battery Test Sequence")
                {
                    viewmodel.ReadSettings();
                }
                isThemeChange = false;
            }
            isLoaded = true;
            canAccess = true;
            // Restarts the sequence timer that Unloaded stopped.
            viewmodel.onLoading();
        }
        public void SetDataContext(DeviceModel Device)
        {
            // The view model receives this view as well as the device, and the field and
            // DataContext are assigned in one expression so both hold the same instance.
            this.DataContext = viewmodel = new BatTestSequenceViewModel(Device, this);
        }

        private void ChargeProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        private void DichargeProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
        }
        private void TestSequence_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        private void TabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                // Forwards the change only while module output is off; unlike the preview handler
                // this one cannot cancel the switch and simply skips OnTabChange.
                if (canAccess && !viewmodel.SelectedDevice.Module.OutputState.Value)
                    viewmodel.OnTabChange();
                
        }
        private void PreviewProfileData(object sender, SelectionChangeEventArgs e)
        {
            viewmodel.OnPreviewProfile();
            
        }

        private void PreviewProfileData_1(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            viewmodel.OnPreviewProfile_1();
           
        }

        private void ChargeProfileEditorControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Subscribes only once the grid has a selected item and a non-null Items collection;
            // until then the flag stays false, so a later property change retries.
            if (!chargeItemsHooked && ChargeProfileEditorControl.SelectedItem != null && ChargeProfileEditorControl.Items != null)
            {
                chargeItemsHooked = true;
                this.ChargeProfileEditorControl.Items.CollectionChanged += (s, d) =>
                {
                    // Only additions trigger a refresh; removals, replacements and resets are
                    // ignored here.
                    if (d.Action == NotifyCollectionChangedAction.Add)
                    {
                        // Refresh the GridView control.
                        ChargeProfileEditorControl.Items.Refresh();
                    }
                };
            }
        }
        private void DischargeProfileEditorControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!dischargeItemsHooked && DischargeProfileEditorControl.SelectedItem != null && DischargeProfileEditorControl.Items != null)
            {
                dischargeItemsHooked = true;
                this.DischargeProfileEditorControl.Items.CollectionChanged += (s, d) =>
                {
                    if (d.Action == NotifyCollectionChangedAction.Add)
                    {
                        // Refresh the GridView control.
                        DischargeProfileEditorControl.Items.Refresh();
                    }
                };
            }
        }
        private void TestSequenceEditorControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!testSequenceItemsHooked && TestSequenceEditorControl.SelectedItem != null && TestSequenceEditorControl.Items != null)
            {
                testSequenceItemsHooked = true;
                this.TestSequenceEditorControl.Items.CollectionChanged += (s, d) =>
                {
                    
                };
            }
        }

        private void BatteryModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null-conditional call means nothing happens if no view model has been assigned
            // yet.
            if (canAccess)
               viewmodel?.onBatteryModeTypeChanged();
        }
        private void ChargeType_listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
                viewmodel?.onBatteryChargeTypeChanged();
        }

       
        private void CreateNewOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes all three create drop-downs regardless of which one contains the clicked
            // button.
            CreateDropDown.IsOpen = false;
            CreateDropDown1.IsOpen = false;
            CreateDropDown2.IsOpen = false;
        }
        private void SequenceTabControl_PreviewSelectionChanged(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                if (!viewmodel.SelectedDevice.Module.OutputState.Value)
                {
                    viewmodel.OnTabChange();
                }
                else
                {
                    // Marking the preview event handled stops the tab switch while output is on,
                    // so the sequence tabs cannot change during active output.
                    e.Handled = true;
                }
            }
        }
    }
}
