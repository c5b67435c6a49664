/*
 * Keeps a per-device tab strip (ContentPanel) in step with the state of the device this view
 * shows. The constructor creates the view model, makes it the DataContext and subscribes to
 * messenger messages that open, close or clear tabs, recolor tab headers after a theme change and
 * reselect a tab after an operating mode change. Every message reaches every instance, so each
 * handler first compares the message's device number with the selected device's. Before a tab is
 * opened or switched to, the code checks the connection status, the operating mode (PV simulation,
 * battery test or any other), the output state and the run flags, then either shows the tab or
 * raises an alert saying why it cannot. The selection handlers repaint the headers and rebuild the
 * device's AvailableTabs list and SelectedTab name, and OnOperatingModeChanged later reads that
 * list.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using DeviceCommunication.Logging;

namespace DCRegen.Views
{
    public partial class DeviceView : UserControl
    {
        #region Fields
        /// <summary>
        /// Starts false and is written only by OnConfirmationRunProfileWindowClosed, from the
        /// answer to the Yes/No dialog that getUserAccesstoPvSim opens.
        /// </summary>
        private bool CanSwitchPvSimProfile = false;
        #endregion
        #region Properties

        /// <summary>
        /// Holds the same Guid as the view model's DeviceID, because SetDeviceID writes both in one
        /// statement.
        /// </summary>
        public Guid DeviceID { get; set; }
        public DeviceViewViewModel DeviceViewViewModel { get; set; }
        /// <summary>
        /// Stays null until UpdateDeviceView sets it; UpdateSteadyStateDeviceContext passes it on
        /// to the steady-state view.
        /// </summary>
        public UserControl View { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// The view model is created and bound before any message is registered, because every
        /// handler reads DeviceViewViewModel.SelectedDevice.
        /// </summary>
        public DeviceView()
        {
            InitializeComponent();
            DeviceViewViewModel = new DeviceViewViewModel();
            DataContext = DeviceViewViewModel;
            // WeakReferenceMessenger keeps only a weak reference to this view, so the
            // registrations do not keep it alive. Each lambda ignores the recipient argument and
            // passes the message to a private handler.
            WeakReferenceMessenger.Default.Register<TabItemView>(this, (ob, item) =>
            {
                OnTabItemAdded(item);
            });
            WeakReferenceMessenger.Default.Register<TabItemRemoveMessageItem>(this, (ob, item) =>
            {
                OnTabItemRemoved(item);
            });
            WeakReferenceMessenger.Default.Register<ThemeChangedMessageItem>(this, (ob, item) =>
            {
                OnThemeChanged(item);
            });
            WeakReferenceMessenger.Default.Register<RemoveAllTabItemMessageItem>(this, (ob, item) =>
            {
                OnRemoveAllTab(item);
            });
            WeakReferenceMessenger.Default.Register<OperatingModeChangedMessageItem>(this, (ob, item) =>
            {
                OnOperatingModeChanged(item);
            });
        }


        #endregion
        #region Event Handlers
        /*This method is called when RemoveAllTabItem message is received */
        private void OnRemoveAllTab(RemoveAllTabItemMessageItem removeAllTabItem)
        {
            // Holds the tab found for the current position, and its header names the tab in the
            // message sent. The method sends messages only and never changes ContentPanel.Items
            // itself.
            RadTabItem item = null;
            // Walks the positions from the last tab down to the second one, because the bound i >=
            // 2 leaves index 0 out. With 4 tabs, i takes the values 4, 3 and 2, which select the
            // tabs at indexes 3, 2 and 1.
            for (int i = ContentPanel.Items.Count; i >= 2; i--)
            {
                // Scans the whole collection to find the tab whose index is i - 1. Indexes are
                // unique, so at most one tab matches, and item keeps it after the loop ends.
                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                {
                    if (ContentPanel.Items.IndexOf(tabItems) == (i - 1))
                    {
                        item = tabItems;
                        continue;
                    }
                }
                // The device test sits inside the loop. When the numbers differ, the loop still
                // runs to its end but sends nothing.
                if (removeAllTabItem.DeviceNo == DeviceViewViewModel.SelectedDevice.DeviceNo)
                {
                    WeakReferenceMessenger.Default.Send(new MessageItemRemoveAllTabItem() { TabName = item.Header.ToString(), DeviceNo = removeAllTabItem.DeviceNo });
                }
            }
        }

        /// <summary>
        /// Passes the device and the stored View to the steadStateView element. View is passed as
        /// it stands, so it is null unless UpdateDeviceView ran earlier.
        /// </summary>
        public void UpdateSteadyStateDeviceContext(DeviceModel device)
        {
            steadStateView.UpdateDataContext(device, View);
        }

        public void UpdateDeviceView(UserControl view)
        {
            View = view;
        }

        /// <summary>
        /// The chained assignment gives the same Guid to this view and to its view model, so the
        /// two never differ after this call.
        /// </summary>
        public void SetDeviceID(Guid devieId)
        {
            DeviceID = DeviceViewViewModel.DeviceID = devieId;
        }

        /*This method is called when Theme change message is received */
        private void OnThemeChanged(ThemeChangedMessageItem item)
        {
            // Counts positions along ContentPanel.Items so that each tab can be compared with
            // SelectedIndex.
            var index = 0;
            foreach (RadTabItem rad in ContentPanel.Items)
            {
                if (ContentPanel.SelectedIndex == index)
                {
                    // The brushes are looked up again in the application resources, so the values
                    // of the new theme take effect. If a key is missing or is not a
                    // SolidColorBrush, the cast with "as" yields null. Only the selected tab gets
                    // its border brush set.
                    rad.BorderBrush = Application.Current.Resources["AccentBrush"] as SolidColorBrush;
                    rad.Background = Application.Current.Resources["TabSelectedHeaderBrush"] as SolidColorBrush;
                }
                else
                {
                    // Unselected tabs get only the header background, and their border brush stays
                    // as it was.
                    rad.Background = Application.Current.Resources["TabHeaderBrush"] as SolidColorBrush;
                }
                index++;
            }
        }

        /*This method is called when TabItem message is received */
        private void OnTabItemAdded(TabItemView item)
        {
            // The decision tree is: a message for another device is ignored; a disconnected device
            // opens the tab at once (final else); a connected device is checked by its mode, which
            // is PVSIM, BATTEST or any other. Every branch that allows the tab runs the same
            // find-or-create block, and every branch that refuses it shows an alert.
            if (item.DeviceNo == DeviceViewViewModel.SelectedDevice.DeviceNo)
            {
                // When the device is DISCONNECTED, the checks on mode, output and run flags are
                // all skipped and the tab is opened in the final else branch.
                if (DeviceViewViewModel.SelectedDevice.Module.ConnectionStatusMode != ConnectionStatusEnum.DISCONNECTED)
                {
                    if (DeviceViewViewModel.SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.PVSIM)
                    {
                        // In PVSIM mode the tab may open when the output is off. With the output
                        // on it may open when the header is "PROFILE" with the Profiles operating
                        // type, or when it is "GeneralConfiguration". "EN50530 MPPT Test" may open
                        // with the EN50530 curve and the SteadyState type, whatever the output. &&
                        // binds tighter than ||. Example: output on, SteadyState type, header
                        // "PROFILE" → no term holds → alert.
                        if ((!DeviceViewViewModel.SelectedDevice.Module.OutputState.Value || (item.Header == "PROFILE" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.Profiles || item.Header == "GeneralConfiguration" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value || item.Header == "EN50530 MPPT Test" && DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum == PvSimCurveTypeEnum.EN50530 && DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState)))
                        {
                            // This is the same device test as at the top of the method, and it
                            // guards the shared find-or-create block.
                            if (item.DeviceNo == DeviceViewViewModel.SelectedDevice.DeviceNo)
                            {
                                // Looks for an open tab with the same header text. The
                                // !isTabPresent guard keeps the first match, and tabs with an
                                // empty header are never matched.
                                var isTabPresent = false;
                                RadTabItem radTab = null;
                                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                                {
                                    if (!isTabPresent && !string.IsNullOrEmpty(tabItems.Header.ToString()) && tabItems.Header.ToString() == item.Header.ToString())
                                    {
                                        isTabPresent = true;
                                        radTab = tabItems;
                                    }
                                }
                                // A new tab is built only when no tab has this header, so each
                                // header appears at most once in ContentPanel.
                                if (!isTabPresent)
                                {
                                    // Header, Name and Content come from the message. The styling
                                    // uses a left border 1 unit wide, brushes from the application
                                    // resources and the ClosableTabItemTemplate header template.
                                    RadTabItem tabItem = new RadTabItem();
                                    tabItem.Header = item.Header;
                                    tabItem.Name = item.Name;
                                    tabItem.Content = item.View;
                                    tabItem.BorderThickness = new Thickness(1, 0, 0, 0);
                                    tabItem.BorderBrush = Application.Current.Resources["AccentBrush"] as SolidColorBrush;
                                    tabItem.Background = Application.Current.Resources["SubMainBackBrush"] as SolidColorBrush;
                                    tabItem.HeaderForeground = Application.Current.Resources["AccentBrush"] as SolidColorBrush;
                                    tabItem.HeaderTemplate = Application.Current.Resources["ClosableTabItemTemplate"] as DataTemplate;
                                    ContentPanel.Items.Add(tabItem);
                                    // The tab is selected after it has been added to ContentPanel,
                                    // so the selection applies to an item that the control already
                                    // contains.
                                    tabItem.IsSelected = true;
                                }
                                else
                                {
                                    // When the tab is already open, it is selected again instead
                                    // of being added a second time.
                                    if (radTab != null)
                                        radTab.IsSelected = true;
                                }
                            }
                        }
                        else
                        {
                            // Dispatcher.Invoke runs the alert on the application's UI thread and
                            // waits for that delegate to finish, so a message sent from another
                            // thread can still show the dialog.
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                DialogParameters parameters = new DialogParameters();
                                // The reason is chosen in this order: MPPT test running, profile
                                // running, a mismatch between operating type and header, and then
                                // the plain output-on text. Example: no test or profile running,
                                // Profiles type, header "Steady State" → the "Profile operating
                                // Type" text.
                                if (DeviceViewViewModel.SelectedDevice.Module.MPPTTestDeviceModel.TestRunning)
                                {
                                    parameters.Content = "MPPT Test execution in progress,\ncannot navigate to " + item?.Name.ToString() + " Screen";
                                }
                                else if (DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.IsProfileRunning)
                                {
                                    parameters.Content = "Profile execution in progress,\ncannot navigate to " + item?.Name.ToString() + " Screen";
                                }
                                else
                                {
                                    if (DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.Profiles && item?.Header.ToString() == "Steady State")
                                    {
                                        parameters.Content = "Unit is in Profile operating Type and output is ON,\ncannot navigate to " + item?.Name.ToString() + " Screen";
                                    }
                                    else if (DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState && item?.Header.ToString() == "PROFILE")
                                    {
                                        parameters.Content = "Unit is in Steady State operating Type and output is ON,\ncannot navigate to " + item?.Name.ToString() + " Screen";
                                    }
                                    else
                                    {
                                        parameters.Content = "Output is ON, cannot navigate to " + item?.Name.ToString() + " Screen";
                                    }
                                }
                                // Making the main window the owner ties the alert to that window.
                                parameters.Owner = Application.Current.MainWindow;
                                RadWindow.Alert(parameters);
                            }));
                        }
                    }
                    else if (DeviceViewViewModel.SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATTEST)
                    {
                        // In BATTEST mode the tab may open when the output is off. With the output
                        // on it may open when the header is "GeneralConfiguration", or when it is
                        // "Battery Test Sequence" with the Sequence operating type. Here the
                        // headers are compared as strings through ToString().
                        if ((!DeviceViewViewModel.SelectedDevice.Module.OutputState.Value || (item?.Header.ToString() == "GeneralConfiguration" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value || item?.Header.ToString() == "Battery Test Sequence" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Sequence)))
                        {
                            if (item.DeviceNo == DeviceViewViewModel.SelectedDevice.DeviceNo)
                            {
                                var isTabPresent = false;
                                RadTabItem radTab = null;
                                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                                {
                                    if (!isTabPresent && !string.IsNullOrEmpty(tabItems.Header.ToString()) && tabItems.Header.ToString() == item.Header.ToString())
                                    {
                                        isTabPresent = true;
                                        radTab = tabItems;
                                    }
                                }

                                if (!isTabPresent)
                                {
                                    RadTabItem tabItem = new RadTabItem();
                                    tabItem.Header = item.Header;
                                    tabItem.Name = item.Name;
                                    tabItem.Content = item.View;
                                    tabItem.BorderThickness = new Thickness(1, 0, 0, 0);
                                    tabItem.BorderBrush = Application.Current.Resources["AccentBrush"] as SolidColorBrush;
                                    tabItem.Background = Application.Current.Resources["SubMainBackBrush"] as SolidColorBrush;
                                    tabItem.HeaderForeground = Application.Current.Resources["AccentBrush"] as SolidColorBrush;
                                    tabItem.HeaderTemplate = Application.Current.Resources["ClosableTabItemTemplate"] as DataTemplate;
                                    ContentPanel.Items.Add(tabItem);
                                    tabItem.IsSelected = true;
                                }
                                else
                                {
                                    if (radTab != null)
                                        radTab.IsSelected = true;
                                }
                            }
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                DialogParameters parameters = new DialogParameters();

                                // The alert names the operating type when it matches the requested
                                // header. Example: Standard type, output on, header "Steady State"
                                // → the "Standard operating Type" text. Every other refusal gets
                                // the plain output-on text.
                                if (DeviceViewViewModel.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Standard && item?.Header.ToString() == "Steady State")
                                {
                                    parameters.Content = "Unit is in Standard operating Type and output is ON,\ncannot navigate to " + item?.Name.ToString() + " Screen";
                                }
                                else if (DeviceViewViewModel.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Sequence && item?.Header.ToString() == "Battery Test Sequence")
                                {
                                    parameters.Content = "Unit is in Sequence operating Type and output is ON,\ncannot navigate to " + item?.Name.ToString() + " Screen";
                                }
                                else
                                {
                                    parameters.Content = "Output is ON, cannot navigate to " + item?.Name.ToString() + " Screen";
                                }
                                parameters.Owner = Application.Current.MainWindow;
                                RadWindow.Alert(parameters);

                            }));
                        }
                    }
                    else
                    {
                        // Any mode other than PVSIM or BATTEST is checked on the ramp and
                        // transient run flags rather than on the output alone. The tab may open
                        // when neither a ramp nor a transient is running. "RAMP" may open during a
                        // running ramp with the output on, and "TransientListEditor" may open
                        // during a running transient with the output on. Example: ramp running,
                        // header "TransientListEditor" → alert "Ramp execution in progress".
                        if ((!DeviceViewViewModel.SelectedDevice.Module.TransientModel.IsTransientRunning && !DeviceViewViewModel.SelectedDevice.Module.IsRampRunning) || (item.Header == "RAMP" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.IsRampRunning || item.Header == "TransientListEditor" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.TransientModel.IsTransientRunning))
                        {
                            if (item.DeviceNo == DeviceViewViewModel.SelectedDevice.DeviceNo)
                            {
                                var isTabPresent = false;
                                RadTabItem radTab = null;
                                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                                {
                                    if (!isTabPresent && !string.IsNullOrEmpty(tabItems.Header.ToString()) && tabItems.Header.ToString() == item.Header.ToString())
                                    {
                                        isTabPresent = true;
                                        radTab = tabItems;
                                    }
                                }
                                if (!isTabPresent)
                                {
                                    RadTabItem tabItem = new RadTabItem();
                                    tabItem.Header = item.Header;
                                    tabItem.Name = item.Name;
                                    tabItem.Content = item.View;
                                    tabItem.BorderThickness = new Thickness(1, 0, 0, 0);
                                    tabItem.BorderBrush = Application.Current.Resources["AccentBrush"] as SolidColorBrush;
                                    tabItem.Background = Application.Current.Resources["SubMainBackBrush"] as SolidColorBrush;
                                    tabItem.HeaderForeground = Application.Current.Resources["AccentBrush"] as SolidColorBrush;
                                    tabItem.HeaderTemplate = Application.Current.Resources["ClosableTabItemTemplate"] as DataTemplate;
                                    ContentPanel.Items.Add(tabItem);
                                    tabItem.IsSelected = true;
                                }
                                else
                                {
                                    if (radTab != null)
                                        radTab.IsSelected = true;
                                }
                            }
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                DialogParameters parameters = new DialogParameters();
                                // A running transient is reported before a running ramp when both
                                // flags are set.
                                if (DeviceViewViewModel.SelectedDevice.Module.TransientModel.IsTransientRunning)
                                {
                                    parameters.Content = "Transient execution in progress,\ncannot navigate to " + item?.Name.ToString() + " Screen";
                                }
                                else if (DeviceViewViewModel.SelectedDevice.Module.IsRampRunning)
                                {
                                    parameters.Content = "Ramp execution in progress,\ncannot navigate to " + item?.Name.ToString() + " Screen";
                                }
                                else
                                {
                                    parameters.Content = "Output is ON, cannot navigate to " + item?.Name.ToString() + " Screen";
                                }
                                parameters.Owner = Application.Current.MainWindow;
                                RadWindow.Alert(parameters);
                            }));
                        }
                    }
                }
                else
                {
                    // This is the disconnected case, and it uses the same find-or-create block
                    // with no checks on mode, output or run flags.
                    if (item.DeviceNo == DeviceViewViewModel.SelectedDevice.DeviceNo)
                    {
                        var isTabPresent = false;
                        RadTabItem radTab = null;
                        foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                        {
                            if (!isTabPresent && !string.IsNullOrEmpty(tabItems.Header.ToString()) && tabItems.Header.ToString() == item.Header.ToString())
                            {
                                isTabPresent = true;
                                radTab = tabItems;
                            }
                        }
                        if (!isTabPresent)
                        {
                            RadTabItem tabItem = new RadTabItem();
                            tabItem.Header = item.Header;
                            tabItem.Name = item.Name;
                            tabItem.Content = item.View;
                            tabItem.BorderThickness = new Thickness(1, 0, 0, 0);
                            tabItem.BorderBrush = Application.Current.Resources["AccentBrush"] as SolidColorBrush;
                            tabItem.Background = Application.Current.Resources["SubMainBackBrush"] as SolidColorBrush;
                            tabItem.HeaderForeground = Application.Current.Resources["AccentBrush"] as SolidColorBrush;
                            tabItem.HeaderTemplate = Application.Current.Resources["ClosableTabItemTemplate"] as DataTemplate;
                            ContentPanel.Items.Add(tabItem);
                            tabItem.IsSelected = true;
                        }
                        else
                        {
                            if (radTab != null)
                                radTab.IsSelected = true;
                        }
                    }
                }
            }
        }

        /*This method is called when TabItem remove message is received */
        private void OnTabItemRemoved(TabItemRemoveMessageItem tabItemRemove)
        {
            // Closes the tab whose header text equals TabName, but only for the selected device.
            // When no header matches, nothing changes.
            if (tabItemRemove.DeviceNo == DeviceViewViewModel.SelectedDevice.DeviceNo)
            {
                var isTabPresent = false;
                RadTabItem radTab = null;
                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                {
                    // The comparison uses TabName.ToString(), and the guard keeps the first
                    // matching tab, just as OnTabItemAdded does.
                    if (!isTabPresent && !string.IsNullOrEmpty(tabItems.Header.ToString()) && tabItems.Header.ToString() == tabItemRemove.TabName.ToString())
                    {
                        isTabPresent = true;
                        radTab = tabItems;
                    }
                }
                if (isTabPresent)
                {
                    if (radTab != null)
                    {
                        ContentPanel.Items.Remove(radTab);
                        // Closing the EN50530 MPPT Test tab also clears IsMPPTTestViewLoaded on
                        // the PV simulation model, so the flag matches the fact that the view has
                        // left the tab strip.
                        if (radTab.Header.ToString() == "EN50530 MPPT Test")
                        {
                            DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.IsMPPTTestViewLoaded = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While a profile runs it changes neither the highlight nor AvailableTabs.
        /// </summary>
        private void ContentPanel_SelectionChanged(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            // IsProfileRunning is read directly from SelectedDevice.Module, so this handler
            // expects a selected device with a Module and a PV simulation model.
            if (!DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.IsProfileRunning)
            {
                // Rebuilds AvailableTabs from the headers in tab order, so its first entry is the
                // header of the first tab. OnOperatingModeChanged relies on that.
                DeviceViewViewModel.SelectedDevice?.AvailableTabs?.Clear();
                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                {
                    tabItems.Background = Application.Current.Resources["TabHeaderBrush"] as SolidColorBrush;
                    DeviceViewViewModel.SelectedDevice.AvailableTabs.Add(tabItems.Header.ToString());
                }
                // All headers are first reset to the normal brush, and then only the selected tab
                // gets the selected brush. Its header text is stored as the device's SelectedTab.
                if (ContentPanel.SelectedItem is RadTabItem)
                {
                    (ContentPanel.SelectedItem as RadTabItem).Background = Application.Current.Resources["TabSelectedHeaderBrush"] as SolidColorBrush;
                    if (DeviceViewViewModel?.SelectedDevice != null)
                    {
                        DeviceViewViewModel.SelectedDevice.SelectedTab = (ContentPanel.SelectedItem as RadTabItem).Header.ToString();
                    }
                }
            }
        }

        /*This method is called when View is initialized. */
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the theme chosen in the main view model into this view's view model. WPF can
            // raise Loaded more than once, for example when the control is put back into the
            // visual tree, and the copy then runs each time.
            DeviceViewViewModel.SelectedTheme = ApplicationContext.Instance.MainViewViewModel.SelectedTheme;
        }

        /*This method is called when any of the TabItem is about to get selected
          This method is used to prevent screen navigation and show the message in the window based on the conditions. */
        private void ContentPanel_PreviewSelectionChanged(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            // Runs before a tab change takes effect. Setting e.Handled to true after an alert
            // cancels the change. Every check reads the header of ContentPanel.SelectedItem. Any
            // exception is logged and swallowed, and an exception thrown before e.Handled is set
            // lets the selection go ahead.
            try
            {
                // When OperatingMode is null, the handler does nothing: it does not repaint the
                // headers, update AvailableTabs or block the change.
                if (DeviceViewViewModel.SelectedDevice.Module.OperatingMode != null)
                {
                    // A DISCONNECTED device skips to the final else branch, which always allows
                    // the change and repaints the headers.
                    if (DeviceViewViewModel.SelectedDevice.Module.ConnectionStatusMode != ConnectionStatusEnum.DISCONNECTED)
                    {
                        if (DeviceViewViewModel.SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.PVSIM)
                        {
                            // In PVSIM mode the change is allowed when the output is off, or for
                            // "GeneralConfiguration" in any state, or for "EN50530 MPPT Test" in
                            // any state. With the output on it is also allowed for "Steady State"
                            // with the SteadyState type, and for "PROFILE" with the Profiles type.
                            // "Steady State" is also allowed with no MPPT test running, the
                            // EN50530 curve and the SteadyState type. Example: output on, Profiles
                            // type, header "Steady State" → every term is false → blocked.
                            if ((DeviceViewViewModel.SelectedDevice.Module.MPPTTestDeviceModel.TestRunning && ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "GeneralConfiguration")) || (!DeviceViewViewModel.SelectedDevice.Module.OutputState.Value || ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "Steady State" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState) || ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "GeneralConfiguration") || ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "PROFILE" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.Profiles)) || ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "EN50530 MPPT Test" || ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "Steady State" && !DeviceViewViewModel.SelectedDevice.Module.MPPTTestDeviceModel.TestRunning && DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum == PvSimCurveTypeEnum.EN50530 && DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState)))
                            {
                                // Does the same repaint and AvailableTabs rebuild as
                                // ContentPanel_SelectionChanged, but without that method's
                                // IsProfileRunning test.
                                DeviceViewViewModel.SelectedDevice?.AvailableTabs?.Clear();
                                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                                {
                                    tabItems.Background = Application.Current.Resources["TabHeaderBrush"] as SolidColorBrush;
                                    DeviceViewViewModel.SelectedDevice.AvailableTabs.Add(tabItems.Header.ToString());
                                }

                                if (ContentPanel.SelectedItem is RadTabItem)
                                {
                                    (ContentPanel.SelectedItem as RadTabItem).Background = Application.Current.Resources["TabSelectedHeaderBrush"] as SolidColorBrush;
                                    if (DeviceViewViewModel?.SelectedDevice != null)
                                    {
                                        DeviceViewViewModel.SelectedDevice.SelectedTab = (ContentPanel.SelectedItem as RadTabItem).Header.ToString();
                                    }
                                }
                            }
                            else
                            {
                                DialogParameters parameters = new DialogParameters();
                                // The reasons are checked in the same order as in OnTabItemAdded.
                                // These texts name the tab by its Header, whereas the add path
                                // uses the message's Name.
                                if (DeviceViewViewModel.SelectedDevice.Module.MPPTTestDeviceModel.TestRunning)
                                {
                                    parameters.Content = "MPPT Test execution in progress,\ncannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() + " Screen";
                                }
                                else if (DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.IsProfileRunning)
                                {
                                    parameters.Content = "Profile execution in progress,\ncannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() + " Screen";
                                }
                                else
                                {
                                    if (DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.Profiles && (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "Steady State")
                                    {
                                        parameters.Content = "Unit is in Profile operating Type and output is ON,\ncannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() + " Screen";
                                    }
                                    else if (DeviceViewViewModel.SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState && (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "PROFILE")
                                    {
                                        parameters.Content = "Unit is in Steady State operating Type and output is ON,\ncannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() + " Screen";
                                    }
                                    else
                                    {
                                        parameters.Content = "Output is ON, cannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() + " Screen";
                                    }
                                }
                                parameters.Owner = Application.Current.MainWindow;
                                RadWindow.Alert(parameters);
                                // Marking the event handled after the alert keeps the current tab
                                // and refuses the requested one.
                                e.Handled = true;
                            }
                        }
                        else if (DeviceViewViewModel.SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATTEST)
                        {
                            // In BATTEST mode the change is allowed when the output is off, or for
                            // "GeneralConfiguration" in any state. With the output on it is also
                            // allowed for "Steady State" with the Standard type, and for "Battery
                            // Test Sequence" with the Sequence type.
                            if (!DeviceViewViewModel.SelectedDevice.Module.OutputState.Value || ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "GeneralConfiguration") || ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "Steady State" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Standard) || ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "Battery Test Sequence" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Sequence))
                            {
                                DeviceViewViewModel.SelectedDevice?.AvailableTabs?.Clear();
                                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                                {
                                    tabItems.Background = Application.Current.Resources["TabHeaderBrush"] as SolidColorBrush;
                                    DeviceViewViewModel.SelectedDevice.AvailableTabs.Add(tabItems.Header.ToString());
                                }

                                if (ContentPanel.SelectedItem is RadTabItem)
                                {
                                    (ContentPanel.SelectedItem as RadTabItem).Background = Application.Current.Resources["TabSelectedHeaderBrush"] as SolidColorBrush;
                                    if (DeviceViewViewModel?.SelectedDevice != null)
                                    {
                                        DeviceViewViewModel.SelectedDevice.SelectedTab = (ContentPanel.SelectedItem as RadTabItem).Header.ToString();
                                    }
                                }
                            }
                            else
                            {
                                DialogParameters parameters = new DialogParameters();

                                // The alert reports the operating type when the requested tab
                                // belongs to the other type. Example: Standard type, output on,
                                // header "Battery Test Sequence" → the "Standard operating Type"
                                // text. These texts use the tab's Name, not its Header.
                                if (DeviceViewViewModel.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Standard && (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "Battery Test Sequence")
                                {
                                    parameters.Content = "Unit is in Standard operating Type and output is ON,\ncannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Name.ToString() + " Screen";
                                }
                                else if (DeviceViewViewModel.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Sequence && (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "Steady State")
                                {
                                    parameters.Content = "Unit is in Sequence operating Type and output is ON,\ncannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Name.ToString() + " Screen";
                                }
                                else
                                {
                                    parameters.Content = "Output is ON, cannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Name.ToString() + " Screen";
                                }
                                parameters.Owner = Application.Current.MainWindow;
                                RadWindow.Alert(parameters);
                                e.Handled = true;
                            }
                        }

                        else
                        {
                            // This is the same ramp and transient rule as in OnTabItemAdded,
                            // applied here to the header of the selected tab. Example: transient
                            // running, header "RAMP" → blocked with "Transient execution in
                            // progress".
                            if ((!DeviceViewViewModel.SelectedDevice.Module.TransientModel.IsTransientRunning && !DeviceViewViewModel.SelectedDevice.Module.IsRampRunning) || ((ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "RAMP" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.IsRampRunning || (ContentPanel.SelectedItem as RadTabItem)?.Header.ToString() == "TransientListEditor" && DeviceViewViewModel.SelectedDevice.Module.OutputState.Value && DeviceViewViewModel.SelectedDevice.Module.TransientModel.IsTransientRunning))
                            {
                                DeviceViewViewModel.SelectedDevice?.AvailableTabs?.Clear();
                                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                                {
                                    tabItems.Background = Application.Current.Resources["TabHeaderBrush"] as SolidColorBrush;
                                    DeviceViewViewModel.SelectedDevice.AvailableTabs.Add(tabItems.Header.ToString());
                                }

                                if (ContentPanel.SelectedItem is RadTabItem)
                                {
                                    (ContentPanel.SelectedItem as RadTabItem).Background = Application.Current.Resources["TabSelectedHeaderBrush"] as SolidColorBrush;
                                    if (DeviceViewViewModel?.SelectedDevice != null)
                                    {
                                        DeviceViewViewModel.SelectedDevice.SelectedTab = (ContentPanel.SelectedItem as RadTabItem).Header.ToString();
                                    }
                                }
                            }
                            else
                            {
                                DialogParameters parameters = new DialogParameters();
                                if (DeviceViewViewModel.SelectedDevice.Module.TransientModel.IsTransientRunning)
                                {
                                    parameters.Content = "Transient execution in progress,\ncannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Name.ToString() + " Screen";
                                }
                                else if (DeviceViewViewModel.SelectedDevice.Module.IsRampRunning)
                                {
                                    parameters.Content = "Ramp execution in progress,\ncannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Name.ToString() + " Screen";
                                }
                                else
                                {
                                    parameters.Content = "Output is ON, cannot navigate to " + (ContentPanel.SelectedItem as RadTabItem)?.Name.ToString() + " Screen";
                                }
                                parameters.Owner = Application.Current.MainWindow;
                                RadWindow.Alert(parameters);
                                e.Handled = true;
                            }
                        }
                    }
                    else
                    {
                        // When the device is disconnected, every tab change is allowed, and the
                        // headers and AvailableTabs are refreshed as they are in the allowed
                        // branches above.
                        DeviceViewViewModel.SelectedDevice?.AvailableTabs?.Clear();
                        foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                        {
                            tabItems.Background = Application.Current.Resources["TabHeaderBrush"] as SolidColorBrush;
                            DeviceViewViewModel.SelectedDevice.AvailableTabs.Add(tabItems.Header.ToString());
                        }

                        if (ContentPanel.SelectedItem is RadTabItem)
                        {
                            (ContentPanel.SelectedItem as RadTabItem).Background = Application.Current.Resources["TabSelectedHeaderBrush"] as SolidColorBrush;
                            if (DeviceViewViewModel?.SelectedDevice != null)
                            {
                                DeviceViewViewModel.SelectedDevice.SelectedTab = (ContentPanel.SelectedItem as RadTabItem).Header.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the stack trace is not kept.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Opens a Yes/No confirmation owned by the main window. The answer is not returned by this
        /// method: it arrives through the Closed handler, which sets CanSwitchPvSimProfile.
        /// </summary>
        private void getUserAccesstoPvSim()
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Content = "Do ypu want to switch the screen?";
            parameters.OkButtonContent = "Yes";
            parameters.CancelButtonContent = "No";
            parameters.Closed += OnConfirmationRunProfileWindowClosed;
            parameters.Owner = Application.Current.MainWindow;
            RadWindow.Confirm(parameters);
        }

        private void OnConfirmationRunProfileWindowClosed(object? sender, WindowClosedEventArgs e)
        {
            // DialogResult is a bool?, so only an explicit true counts as Yes. Both false and
            // null, which is a close without a choice, set the flag to false.
            if (e.DialogResult == true)
            {
                CanSwitchPvSimProfile = true;
            }
            else
            {
                CanSwitchPvSimProfile = false;
            }
        }

        /*This method is called when operating mode is selected.
         Used to select the first tab based on the scenarios*/
        private void OnOperatingModeChanged(OperatingModeChangedMessageItem item)
        {
            // Selects again the tab named by the first entry of AvailableTabs, which the selection
            // handlers fill in tab order, so it is normally the first tab. Messages for other
            // devices are ignored.
            if (item.Device.DeviceNo == DeviceViewViewModel.SelectedDevice.DeviceNo)
            {
                // FirstOrDefault gives null when the list is empty. No header can match null after
                // the IsNullOrEmpty filter, so in that case nothing is selected.
                string tabName = DeviceViewViewModel.SelectedDevice.AvailableTabs.FirstOrDefault();
                var isTabPresent = false;
                RadTabItem radTab = null;
                // isTabPresent is never set to true in this loop, so the last tab whose header
                // matches is kept. The add logic keeps headers unique, so that is the only match.
                foreach (RadTabItem tabItems in ContentPanel.Items.SourceCollection)
                {
                    if (!isTabPresent && !string.IsNullOrEmpty(tabItems.Header.ToString()) && tabItems.Header.ToString() == tabName)
                    {
                        radTab = tabItems;
                    }
                }
                // When no tab carries the stored header, the current selection is left as it is.
                if (radTab != null)
                {
                    radTab.IsSelected = true;
                }
            }
        }
        #endregion
    }
}
