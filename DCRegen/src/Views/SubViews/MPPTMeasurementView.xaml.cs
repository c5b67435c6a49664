/*
 * Code-behind for a WPF user control that passes its UI events on to a view model. SetDataContext
 * creates the view model for a device and makes it the DataContext. Loaded sets canAccess and
 * calls OnLoad, and Unloaded calls OnUnload. The tab and combo-box handlers do nothing until
 * Loaded has fired once. Grid selection finds the selected row's position in the device's dynamic
 * table list and plots that row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DCRegen.Models;
using DCRegen.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using System.Windows.Controls.Primitives;

namespace DCRegen.Views.SubViews
{
    /// <summary>
    /// Interaction logic for MPPTMeasurementView.xaml
    /// </summary>
    public partial class MPPTMeasurementView : System.Windows.Controls.UserControl
    {
        #region FIELDS

        /// <summary>
        /// Local class instance
        /// </summary>
        public MPPTMeasurementViewModel ViewModel;

        /// <summary>
        /// Stays false until the first Loaded event, so selection events raised before then are
        /// ignored by the tab and combo-box handlers.
        /// </summary>
        private bool canAccess = false;
        #endregion FIELDS
        #region CONSTRUCTOR
        /// <summary>
        /// Initializes the view and hooks its load and unload events
        /// </summary>
        public MPPTMeasurementView()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.Loaded += MPPTMeasurementView_Loaded;
            this.Unloaded += MPPTMeasurementView_Unloaded;
        }

        private void MPPTMeasurementView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel?.OnUnload();
        }
        #endregion CONSTRUCTOR

        #region PROPERTIES
        /// <summary>
        /// The view passes itself to the view model, and the ViewModel field and DataContext refer
        /// to the same instance.
        /// </summary>
        public void SetDataContext(DeviceModel Device) => DataContext = ViewModel = new MPPTMeasurementViewModel(Device,this);
        #endregion

        #region EVENT HANDLER
        private void MPPTMeasurementView_Loaded(object sender, RoutedEventArgs e)
        {
            canAccess = true;
            this.ViewModel?.OnLoad();
        }

        private void RadGridView_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {

            DynamicTestTableParams data = (sender as RadGridView).SelectedItem as DynamicTestTableParams;
            // IndexOf returns -1 when the selected row is not in the list, for example when the
            // selection is cleared, and that value is still passed on.
            int index = ViewModel.SelectedDevice.Module.MPPTTestDeviceModel.DynamicTableParameters.IndexOf(data);
            ViewModel.PlotIndividualGraph(index);


        }

        private void MPPTMeasurementControl_PreviewSelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                var selectedTab = (sender as RadTabControl).SelectedItem as RadTabItem;
                
                // The tab's header text is what tells the view model which tab was chosen.
                ViewModel.onTabChanged(selectedTab.Header.ToString());
            }
        }

        private void RadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                ViewModel.onSelectedTestChanged();
            }

        }

        private void MPPTMeasurementControl_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            if (canAccess)
            {
                var selectedTab = (sender as RadTabControl).SelectedItem as RadTabItem;

                ViewModel.onTabChanged(selectedTab.Header.ToString());
            }
        }

        private void MPPTMeasurementControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops it bubbling to handlers on ancestor elements that do
            // not ask for handled events.
            e.Handled = true;
        }
        #endregion EVENT HANDLER
    }
}
