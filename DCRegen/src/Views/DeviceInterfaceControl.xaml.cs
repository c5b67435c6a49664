/*
 * WPF user control code-behind that creates its own DeviceInterfaceViewModel as data context and
 * turns UI events into view model updates. List and combo box selections set the selected
 * connection and the SCPI command text, grid selections of discovered LXI devices are gathered and
 * handed over, and double-clicking a device opens its IP address as a web page. The view model
 * instance is the only state the handlers share.
 */
#region Using Statements

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using DCRegen.Models.LxiBrowser;
using DCRegen.ViewModel;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.InteropServices;

#endregion

namespace DCRegen.Views
{
    /// <summary>
    /// Interaction logic for DeviceInterfaceControl.xaml
    /// </summary>
    public partial class DeviceInterfaceControl : UserControl
    {
        #region Private variables

        DeviceInterfaceViewModel viewModel;
        #endregion

        #region Constructor

        public DeviceInterfaceControl()
        {
            // Required to initialize variables
            InitializeComponent();
            viewModel = new DeviceInterfaceViewModel();
            // Setting the data context after InitializeComponent makes the XAML bindings resolve
            // against the same view model instance that the handlers below update.
            this.DataContext = viewModel;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Selection has changed
        /// </summary>
        private void RadListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only clears the selection (the bound connection is not in the list)
            // leaves the view model's connection as it is.
            if (e.AddedItems.Count > 0)
            {
                viewModel.SelectedConnection = e.AddedItems[0];
            }
        }

        private void RadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the command list removes the selection without adding one.
            if (e.AddedItems.Count > 0)
            {
                // The picked item's string form becomes the command text, so the editable box
                // shows the chosen command.
                viewModel.ScpiCommandText = e.AddedItems[0].ToString();
            }
        }

        #endregion
        public string ViewName { get { return "Device Interface"; } }
        public string ViewTitle { get { return "Device Comunication Interface"; } }

        private void RadComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is RadComboBox comboBox)
            {
                if (comboBox.Template.FindName("PART_EditableTextBox", comboBox) is TextBox textBox)
                {
                    // The selection is queued on the dispatcher so that it runs after the current
                    // focus event has been handled.
                    this.Dispatcher.BeginInvoke(new Action(() => textBox.SelectAll()));
                }
            }
        }

        private void LXIInstrumentsGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            var selectedRows = new ObservableCollection<LXIBrowseData>();

            // Walking the view model's list instead of SelectedItems keeps the selected rows in
            // the list's own order.
            foreach (LXIBrowseData row in viewModel.DiscoveredLxiDevices)
            {
                if (LXIInstrumentsGrid.SelectedItems.Contains(row))
                {
                    ((GridViewDataColumn)LXIInstrumentsGrid.Columns[6]).DataContext = viewModel.ChNumber;
                    selectedRows.Add(row);
                }
            }


            // A new collection is built on every change, so clearing the grid selection passes an
            // empty collection.
            viewModel.UpdateSelectedDevices(selectedRows);
        }

        private void LXIInstrumentsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks whose original source is a TextBlock, such as cell text, open the
            // device page.
            if (viewModel?.SelectedLxiDevice != null && e.OriginalSource is TextBlock)
            {
                string url = $@"http://{viewModel?.SelectedLxiDevice.IPAddress}";
                try
                {
                    // A bare URL needs shell execution; when this call throws, the catch retries
                    // in the way that suits the current platform.
                    Process.Start(url);
                }
                catch
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        url = url.Replace("&", "^&");
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        Process.Start("xdg-open", url);
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        Process.Start("open", url);
                    }
                    else
                    {
                        // On any other platform, the original exception goes back to the caller.
                        throw;
                    }
                }
            }
        }
    }
}
