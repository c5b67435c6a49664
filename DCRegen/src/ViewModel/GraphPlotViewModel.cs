/*
 * Plots up to four live measurement values from the connected devices against time in one graph
 * tab. Each device's simulation parameters whose data type is Number become plottable entries, and
 * the entries that apply to the device's current operating mode are merged into GraphParams.
 * UIGraphParams holds detached copies that the configuration table edits; the plot command copies
 * the checks back, resets the plots when the checked set changed, and starts a one-second timer.
 * Each tick appends one point per checked entry and regroups series that share units onto a common
 * y-axis. Messenger messages and device-list changes rebuild or stop this state, and
 * SelectedDevice is reused as a loop cursor throughout.
 */
using DCRegen.Models;
using DCRegen.Views.SubViews.SteadyState;
using DeviceCommunication.Logging;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using System;
using DeviceCommunication;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Telerik.Windows.Diagrams.Core;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Text.Json;
using System.Globalization;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// View model behind a graph tab; it is constructed with the shared device collection and the
    /// GraphPlot view it serves.
    /// </summary>
    public class GraphPlotViewModel : ViewModelBase
    {
        
        /// <summary>
        /// Filled once in the constructor from SelectedDevice's communication service; null when
        /// the device collection was empty.
        /// </summary>
        public ProductSimulationParameters DeviceParam { get; set; }
        private DeviceModel _selectedDevice;
        /// <summary>
        /// Raises no change notification. AddDevices, OnOperatingModeChanged,
        /// DevicesConnected_CollectionChanged, onTimer and GraphData all reassign it while looping
        /// over devices, so afterwards it points at the last device they visited, and
        /// VariablestoPlotGraph and VariablestoPlotGraph1 read it, so it must be set to the
        /// intended device before calling them.
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
            }
        }
        /// <summary>
        /// The caller's collection, not a copy; its CollectionChanged event drives
        /// DevicesConnected_CollectionChanged until OnCloseWindow or a matching OnRemoveGraph
        /// detaches it.
        /// </summary>
        public ObservableCollection<DCRegenDevice> DevicesConnected { get; set; }
        /// <summary>
        /// Devices whose entries have already been merged into GraphParams;
        /// DevicesConnected_CollectionChanged compares its count with DevicesConnected to tell an
        /// added device from a removed one.
        /// </summary>
        public ObservableCollection<DCRegenDevice> UpdateDevices { get; set; }
        
        private bool isGridLinesVisible;
        public bool IsGridLinesVisible
        {
            get { return isGridLinesVisible; }
            set
            {
                isGridLinesVisible = value;
                OnPropertyChanged("IsGridLinesVisible");

            }
        }
        private bool isGraphVisible;
        public bool IsGraphVisible
        {
            get { return isGraphVisible; }
            set
            {
                isGraphVisible = value;
                OnPropertyChanged("IsGraphVisible");

            }
        }
        /// <summary>
        /// Copies of GraphParams entries (IsChecked, DeviceNo, CommandName, Units) edited by the
        /// configuration table. Edits reach GraphParams only through onPlotGraph; onCloseConfig
        /// overwrites them from GraphParams, and several methods rebuild the whole list from
        /// GraphParams.
        /// </summary>
        public ObservableCollection<SCPIParams> UIGraphParams { get; set; }
        private ObservableCollection<SCPIParams> graphParams;
        /// <summary>
        /// Plottable entries for the current operating modes across all connected devices. Its
        /// order decides plot slots: the first checked entry goes to Plot1, the second to Plot2,
        /// and so on, in onTimer, GraphData, getAxisTitle and getYAxisLegend alike.
        /// </summary>
        public ObservableCollection<SCPIParams> GraphParams
        {
            get
            {
                return graphParams;
            }
            set
            {
                graphParams = value;
                OnPropertyChanged("GraphParams");

            }
        }
        /// <summary>
        /// Snapshot of the checked (CommandName, DeviceNo) pairs from the last onPlotGraph, in
        /// GraphParams order. onPlotGraph compares against it to decide whether the plots must be
        /// reset.
        /// </summary>
        public ObservableCollection<SCPIParams> GraphParamsChecked { get; set; }
        public ObservableCollection<AxisParams> AxisParameters { get; set; }
        public ObservableCollection<string> YAxisParams { get; set; }
        private ObservableCollection<MeasurementGraphParams> _measParamsCollection;
        public ObservableCollection<MeasurementGraphParams> MeasParamsCollection
        {
            get
            {
                return _measParamsCollection;
            }
            set
            {
                _measParamsCollection = value;
                OnPropertyChanged("MeasParamsCollection");

            }

        }
        private ObservableCollection<MeasurementGraphParams> _plot1_measParamsCollection;
        /// <summary>
        /// Points of the series in slot 1, one MeasurementGraphParams per timer tick; the Plot2 to
        /// Plot4 collections below hold slots 2 to 4 the same way.
        /// </summary>
        public ObservableCollection<MeasurementGraphParams> Plot1_MeasParamsCollection
        {
            get
            {
                return _plot1_measParamsCollection;
            }
            set
            {
                _plot1_measParamsCollection = value;
                OnPropertyChanged("Plot1_MeasParamsCollection");

            }

        }
        private ObservableCollection<MeasurementGraphParams> _plot2_measParamsCollection;
        public ObservableCollection<MeasurementGraphParams> Plot2_MeasParamsCollection
        {
            get
            {
                return _plot2_measParamsCollection;
            }
            set
            {
                _plot2_measParamsCollection = value;
                OnPropertyChanged("MeasParamsCollection");

            }

        }
        private ObservableCollection<MeasurementGraphParams> _plot3_measParamsCollection;
        public ObservableCollection<MeasurementGraphParams> Plot3_MeasParamsCollection
        {
            get
            {
                return _plot3_measParamsCollection;
            }
            set
            {
                _plot3_measParamsCollection = value;
                OnPropertyChanged("MeasParamsCollection");

            }

        }
        private ObservableCollection<MeasurementGraphParams> _plot4_measParamsCollection;
        public ObservableCollection<MeasurementGraphParams> Plot4_MeasParamsCollection
        {
            get
            {
                return _plot4_measParamsCollection;
            }
            set
            {
                _plot4_measParamsCollection = value;
                OnPropertyChanged("MeasParamsCollection");

            }

        }

        /// <summary>
        /// Scratch list that getAxisTitle and getYAxisTitle refill from the checked entries on
        /// every call.
        /// </summary>
        private ObservableCollection<string> titleYAxisParams { get; set; }
        private string yAxisTitle;

        public string YAxisTitle
        {
            get
            {
                return yAxisTitle;
            }
            set
            {
                yAxisTitle = value;
                OnPropertyChanged("YAxisTitle");
            }
        }      
        private string secondary_YAxisTitle;


        public string Secondary_YAxisTitle
        {
            get
            {
                return secondary_YAxisTitle;
            }
            set
            {
                secondary_YAxisTitle = value;
                OnPropertyChanged("Secondary_YAxisTitle");
            }
        }
        private string third_YAxisTitle;

        public string Third_YAxisTitle
        {
            get
            {
                return third_YAxisTitle;
            }
            set
            {
                third_YAxisTitle = value;
                OnPropertyChanged("Third_YAxisTitle");
            }
        }
        private string fourth_YAxisTitle;
        public string Fourth_YAxisTitle
        {
            get
            {
                return fourth_YAxisTitle;
            }
            set
            {
                fourth_YAxisTitle = value;
                OnPropertyChanged("Fourth_YAxisTitle");
            }
        }
        /// <summary>
        /// Set true on the first tick that plots slot 1. The axes for slots 2 to 4 are made visible
        /// only when their series is not drawn on a shared axis.
        /// </summary>
        public bool YAxis1_IsVisible
        {
            get { return _axis1; }
            set
            {
                _axis1 = value; OnPropertyChanged("YAxis1_IsVisible");
            }
        }
        bool _axis1 = false;
        bool _axis2 = false;
        bool _axis3 = false;
        bool _axis4 = false;
        public bool YAxis2_IsVisible
        {
            get { return _axis2; }
            set
            {
                _axis2 = value; OnPropertyChanged("YAxis2_IsVisible");
            }
        }
        public bool YAxis3_IsVisible
        {
            get { return _axis3; }
            set
            {
                _axis3 = value; OnPropertyChanged("YAxis3_IsVisible");
            }
        }
        public bool YAxis4_IsVisible
        {
            get { return _axis4; }
            set
            {
                _axis4 = value; OnPropertyChanged("YAxis4_IsVisible");
            }
        }

        private int graphNo;
        public int GraphNo
        {
            get
            {
                return graphNo;
            }
            set
            {
                graphNo = value;
                OnPropertyChanged("GraphNo");
            }
        }
        private string graphName;
        public string GraphName
        {
            get
            {
                return graphName;
            }
            set
            {
                graphName = value;
                OnPropertyChanged("GraphName");
            }
        }

        /// <summary>
        /// True when getYAxis has put series 2 onto an earlier axis because its units match;
        /// onTimer then hides YAxis2. LineSeries3 and LineSeries4 below do the same for slots 3 and
        /// 4.
        /// </summary>
        bool _yAxis2;
        public bool LineSeries2_IsVisible
        {
            get { return _yAxis2; }
            set
            {
                _yAxis2 = value; OnPropertyChanged("LineSeries2_IsVisible");
            }
        }
        bool _yAxis3;
        public bool LineSeries3_IsVisible
        {
            get { return _yAxis3; }
            set
            {
                _yAxis3 = value; OnPropertyChanged("LineSeries3_IsVisible");
            }
        }
        bool _yAxis4;
        public bool LineSeries4_IsVisible
        {
            get { return _yAxis4; }
            set
            {
                _yAxis4 = value; OnPropertyChanged("LineSeries4_IsVisible");
            }
        }
        private string legendTitle1;
        public string LegendTitle1
        {
            get
            {
                return legendTitle1;
            }
            set
            {
                legendTitle1 = value;
                OnPropertyChanged("LegendTitle1");
            }
        }
        private string legendTitle2;

        public string LegendTitle2
        {
            get
            {
                return legendTitle2;
            }
            set
            {
                legendTitle2 = value;
                OnPropertyChanged("LegendTitle2");
            }
        }
        private string legendTitle3;
        public string LegendTitle3
        {
            get
            {
                return legendTitle3;
            }
            set
            {
                legendTitle3 = value;
                OnPropertyChanged("LegendTitle3");
            }
        }
        private string legendTitle4;

        public string LegendTitle4
        {
            get
            {
                return legendTitle4;
            }
            set
            {
                legendTitle4 = value;
                OnPropertyChanged("LegendTitle4");
            }
        }
        /// <summary>
        /// When true, getYAxis keeps series 2 on its own axis with DeviceNo_CommandName titles even
        /// when its units match series 1. SkipLineSeries3 and SkipLineSeries4 do the same for slots
        /// 3 and 4, and ClearAxisAndCollection resets all three to false.
        /// </summary>
        private bool skipLineSeries;
        public bool SkipLineSeries
        {
            get { return skipLineSeries; }
            set
            {
                skipLineSeries = value;
                OnPropertyChanged("SkipLineSeries");
            }
        }
        private bool skipLineSeries3;
        public bool SkipLineSeries3
        {
            get { return skipLineSeries3; }
            set
            {
                skipLineSeries3 = value;
                OnPropertyChanged("SkipLineSeries3");
            }
        }
        private bool skipLineSeries4;
        public bool SkipLineSeries4
        {
            get { return skipLineSeries4; }
            set
            {
                skipLineSeries4 = value;
                OnPropertyChanged("SkipLineSeries4");
            }
        }
        /// <summary>
        /// Set true by the parameterless OnCloseWindow so the view can react to the tab being
        /// closed.
        /// </summary>
        bool _isWindowClosed;
        public bool IsWindowClosed
        {
            get
            {
                return _isWindowClosed;
            }
            set
            {
                _isWindowClosed = value; OnPropertyChanged("IsWindowClosed");
            }
        }
        /// <summary>
        /// Serves both as the timer period and as the step added to _lastDate each tick, so
        /// consecutive points are exactly 1000 ms apart on the time axis however late a tick is
        /// dispatched.
        /// </summary>
        private const int TIMER_INTERVAL = 1000;
        private DispatcherTimer _timer;
        /// <summary>
        /// Time stamp given to the next point. ClearAxisAndCollection resets it to DateTime.Now,
        /// and onTimer advances it before sampling, so the first point after a reset lies one
        /// second after the reset.
        /// </summary>
        private DateTime _lastDate;
        private bool isLoaded;
        /// <summary>
        /// Its TabIndex is matched against RemoveGraphMessageItem.DeviceNo in OnRemoveGraph.
        /// </summary>
        private GraphPlot View { get; set; }
        public RelayCommand ConfigGraphCommand { get; set; }
        public RelayCommand PlotGraphCommand { get; set; }
        public RelayCommand CloseConfigTableCommand { get; set; }
        public RelayCommand ClearAxisCommand { get; set; }
        #region Constructor
        /// <summary>
        /// SelectedDevice is taken from the first entry of the collection. With an empty
        /// collection it stays null and so does DeviceParam.
        /// </summary>
        public GraphPlotViewModel(ObservableCollection<DCRegenDevice> Device, GraphPlot graphPlot)
        {
            View = graphPlot;
            DevicesConnected = Device;
            // Detaching before attaching keeps this instance's handler subscribed at most once.
            DevicesConnected.CollectionChanged -= DevicesConnected_CollectionChanged;
            DevicesConnected.CollectionChanged += DevicesConnected_CollectionChanged;
            SelectedDevice = Device.FirstOrDefault()?.Device;
            UpdateDevices = new ObservableCollection<DCRegenDevice>();
            GraphParams = new ObservableCollection<DCRegen.Models.SCPIParams>();
            UIGraphParams = new ObservableCollection<DCRegen.Models.SCPIParams>();
            GraphParamsChecked = new ObservableCollection<DCRegen.Models.SCPIParams>();
            AxisParameters = new ObservableCollection<AxisParams>();
            // AddDevices reassigns SelectedDevice for each device it visits, so the DeviceParam
            // read below comes from the last device AddDevices reached, not from the first entry
            // chosen above.
            AddDevices(Device);
            DeviceParam = SelectedDevice?.CommunicationService.communication.GetSimParameters();
            IsGraphVisible = false;
            ConfigGraphCommand = new RelayCommand(() => { onConfigureGraph(); });
            PlotGraphCommand = new RelayCommand(() => { onPlotGraph(); });
            CloseConfigTableCommand = new RelayCommand(() => { onCloseConfig(); });
            ClearAxisCommand = new RelayCommand(() => { onClearAxis(); });
            GraphName = "Graph";
            YAxisTitle = "NA"; Secondary_YAxisTitle = "NA"; Third_YAxisTitle = "NA"; Fourth_YAxisTitle = "NA";
            LegendTitle1 = "NA"; LegendTitle2 = "NA"; LegendTitle3 = "NA"; LegendTitle4 = "NA";
            Plot1_MeasParamsCollection = new ObservableCollection<DCRegen.Models.MeasurementGraphParams>();
            Plot2_MeasParamsCollection = new ObservableCollection<DCRegen.Models.MeasurementGraphParams>();
            Plot3_MeasParamsCollection = new ObservableCollection<DCRegen.Models.MeasurementGraphParams>();
            Plot4_MeasParamsCollection = new ObservableCollection<DCRegen.Models.MeasurementGraphParams>();
            MeasParamsCollection = new ObservableCollection<DCRegen.Models.MeasurementGraphParams>();
            YAxisParams = new ObservableCollection<string>();
            titleYAxisParams = new ObservableCollection<string>();
            // Created stopped; onPlotGraph starts it only when the checked set changes, and
            // OnCloseWindow or a matching OnRemoveGraph stops it.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(TIMER_INTERVAL);
            _timer.Tick += onTimer;

            // The messenger holds this recipient weakly. Every registered graph view model
            // receives each message: a tab-remove message closes all of them, while RemoveGraph
            // filters by tab index and the mode change rebuilds each one's entries.
            WeakReferenceMessenger.Default.Register<GraphTabItemRemoveMessageItem>(this, (ob, item) =>
            {
                OnCloseWindow();
            });
            WeakReferenceMessenger.Default.Register<RemoveGraphMessageItem>(this, (ob, item) =>
            {
                OnRemoveGraph(item);
            });
            WeakReferenceMessenger.Default.Register<OperatingModeChangedMessageItem>(this, (ob, item) =>
            {
                OnOperatingModeChanged(item);
            });
        }
        #endregion
        /// <summary>
        /// Rebuilds GraphParams for a new operating mode. VariablestoPlotGraph regenerates each
        /// device's entries unchecked, so the previous selection is lost, the plots and titles are
        /// reset, and the timer is not stopped. Any exception is swallowed without logging, which
        /// leaves whatever was rebuilt up to that point.
        /// </summary>
        private void OnOperatingModeChanged(OperatingModeChangedMessageItem item)
        {
            try
            {
                isLoaded = true;
                GraphParams.Clear();
                UpdateDevices.Clear();
                foreach (DCRegenDevice dev in DevicesConnected)
                {

                    UpdateDevices.Add(dev);
                    SelectedDevice = dev.Device;
                    VariablestoPlotGraph();
                    foreach (var i in SelectedDevice.Module.MeasurementsDeviceModel.GraphParams)
                    {
                        // Case-insensitive substring test: the mode enum name, with '_' turned
                        // into '-', must occur inside the entry's OpeartingMode text. For example,
                        // an enum name A_B matches an OpeartingMode of "x-y, a-b". Entries with a
                        // null OpeartingMode are never added.
                        if (i.OpeartingMode != null)
                            if (i.OpeartingMode.ToLowerInvariant().Contains(SelectedDevice.Module.OperatingMode.ModeEnum.ToString().Replace('_', '-').ToLowerInvariant()))
                            {
                                GraphParams.Add(i);
                            }
                        // Runs once per entry, not once per matching entry, and clears
                        // IsGraphUpdate on the live command whose upper-cased name plus DeviceNo
                        // equals the entry's, so nothing stays flagged for graphing after the mode
                        // switch.
                        foreach (var command in SelectedDevice.LiveSCPICommandsCollection)
                        {
                            if(command.CommandName.ToUpper()+ SelectedDevice.DeviceNo == i.CommandName.ToUpper() +i.DeviceNo)
                            {
                                command.IsGraphUpdate = false;
                            }
                        }
                    }
                }
                // Entries that match the previous plot selection are forced unchecked;
                // ClearAxisAndCollection below then empties GraphParamsChecked, so the next plot
                // with anything checked counts as a change.
                foreach (var n in GraphParamsChecked)
                {
                    GraphParams.Where(x => x.CommandName + x.DeviceNo == n.CommandName + n.DeviceNo).ToList().ForEach(x => x.IsChecked = false);
                }
                UIGraphParams.Clear();
                foreach (var param in GraphParams)
                {
                    UIGraphParams.Add(new SCPIParams { IsChecked = param.IsChecked, DeviceNo = param.DeviceNo, CommandName = param.CommandName, Units = param.Units });
                }
                ClearAxisAndCollection();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds GraphParams and UIGraphParams once at construction, appending each device's
        /// mode-matching entries in collection order. It does not clear GraphParams or
        /// UIGraphParams first, and an exception is logged and leaves the lists partly filled.
        /// </summary>
        private void AddDevices(ObservableCollection<DCRegenDevice> devices)

        {
            try
            {
                UpdateDevices.Clear();
                foreach (DCRegenDevice dev in devices)
                {

                    UpdateDevices.Add(dev);
                    SelectedDevice = dev.Device;
                    VariablestoPlotGraph();
                    foreach (var i in SelectedDevice.Module.MeasurementsDeviceModel.GraphParams)
                    {
                        if (i.OpeartingMode != null)
                            if (i.OpeartingMode.ToLowerInvariant().Contains(SelectedDevice.Module.OperatingMode.ModeEnum.ToString().Replace('_', '-').ToLowerInvariant()))
                            {
                                GraphParams.Add(i);
                            }
                    }
                }
                foreach (var i in GraphParams)
                {
                    UIGraphParams.Add(new SCPIParams { IsChecked = i.IsChecked, DeviceNo = i.DeviceNo, CommandName = i.CommandName, Units = i.Units });

                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, ex.Message);
            }
        }
        /// <summary>
        /// Classifies the change by comparing counts only. More connected devices than tracked ones
        /// (for example 3 against 2) is handled as an addition and leaves the existing plots alone.
        /// Any other case, including a replace with an equal count, removes departed devices'
        /// entries and resets the plots. Either way UIGraphParams is rebuilt from GraphParams,
        /// discarding table edits that were not applied.
        /// </summary>
        private void DevicesConnected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (UpdateDevices.Count < DevicesConnected.Count)
                {
                    foreach (var dev in DevicesConnected)
                    {
                        // Contains relies on the equality of DCRegenDevice, so only devices not
                        // yet in UpdateDevices get their entries merged.
                        if (!UpdateDevices.Contains(dev))
                        {
                            UpdateDevices.Add(dev);
                            SelectedDevice = dev.Device;
                            // Unlike VariablestoPlotGraph, this variant does not clear the
                            // device's GraphParams first, so it is called only when that list is
                            // still empty.
                            if (SelectedDevice.Module.MeasurementsDeviceModel.GraphParams.Count == 0)
                                VariablestoPlotGraph1();
                            foreach (var i in SelectedDevice.Module.MeasurementsDeviceModel.GraphParams)
                            {
                                if (i.OpeartingMode != null)
                                    if (i.OpeartingMode.ToLowerInvariant().Contains(SelectedDevice.Module.OperatingMode.ModeEnum.ToString().Replace('_', '-').ToLowerInvariant()))
                                    {
                                        GraphParams.Add(i);
                                    }
                            }
                        }
                    }
                   
                }
                
                else
                {
                    // Only devices no longer in DevicesConnected lose their entries; those of the
                    // remaining devices stay in GraphParams with their checks.
                    foreach (var dev in UpdateDevices)
                    {
                        if (!DevicesConnected.Contains(dev))
                        {
                            SelectedDevice = dev.Device;
                            foreach (var i in SelectedDevice.Module.MeasurementsDeviceModel.GraphParams)
                            {
                                GraphParams.Remove(i);
                            }
                        }
                    }
                   
                    // Plots, titles and the time base are reset, but the timer keeps running, so
                    // entries of the remaining devices that are still checked resume plotting from
                    // a fresh time base.
                    UpdateDevices.Clear();
                    ClearAxisAndCollection();
                    foreach (var dev in DevicesConnected)
                    {
                        UpdateDevices.Add(dev);
                    }
                }
                UIGraphParams.Clear();
                foreach (var param in GraphParams)
                {
                    UIGraphParams.Add(new SCPIParams { IsChecked = param.IsChecked, DeviceNo = param.DeviceNo, CommandName = param.CommandName, Units = param.Units });
                }
               
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, ex.Message);
            }
        }
        /// <summary>
        /// Shows the configuration table without touching the checks.
        /// </summary>
        private void onConfigureGraph() => IsGraphVisible = true;
        /// <summary>
        /// Cancels the table: hides it and copies each GraphParams check back onto the matching
        /// UIGraphParams copy, matched by CommandName plus DeviceNo.
        /// </summary>
        private void onCloseConfig()
        {
            IsGraphVisible = false;
            foreach (var v in GraphParams)
            {
                UIGraphParams.Where(x => x.CommandName + x.DeviceNo == v.CommandName + v.DeviceNo).ToList().ForEach(x => x.IsChecked = v.IsChecked);
            }
        }
        bool updateLegends;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is already
        /// true, so repeated assignments of true act as a refresh signal for the view.
        /// </summary>
        public bool UpdateLegends
        {
            get
            {
                return updateLegends;
            }
            set
            {
                updateLegends = value;
                OnPropertyChanged("UpdateLegends");
            }
        }
        /// <summary>
        /// Applies the table. With at most four checks the table's checks are written into
        /// GraphParams; with five or more the table is reverted to GraphParams and plotting
        /// continues with the old selection. A changed checked set resets the plots and starts the
        /// timer, and then titles and legends are recomputed for slots 1 to 4.
        /// </summary>
        private void onPlotGraph()
        {
            try
            {
                if (UIGraphParams.Where(x => x.IsChecked).Count() <= 4)
                {
                    foreach (var v in UIGraphParams)
                    {
                        GraphParams.Where(x => x.CommandName + x.DeviceNo == v.CommandName + v.DeviceNo).ToList().ForEach(x => x.IsChecked = v.IsChecked);
                    }
                }
                else
                {
                    foreach (var v in GraphParams)
                    {
                        UIGraphParams.Where(x => x.CommandName + x.DeviceNo == v.CommandName + v.DeviceNo).ToList().ForEach(x => x.IsChecked = v.IsChecked);
                    }
                }
                IsGraphVisible = false;

                ObservableCollection<SCPIParams> paramChecked = new ObservableCollection<SCPIParams>();
                foreach (var param in GraphParams)
                {
                    if (param.IsChecked)
                    {
                        // Units is not copied because only CommandName and DeviceNo take part in
                        // the change comparison below.
                        paramChecked.Add(new SCPIParams { IsChecked = param.IsChecked, DeviceNo = param.DeviceNo, CommandName = param.CommandName });
                    }
                }
                bool isGraphUpdate = false;
                // The comparison is order-sensitive and pairwise by index: checking A and B counts
                // as a change from a snapshot of A and C, but the same entries checked again count
                // as no change, and the plots keep their points.
                if (paramChecked.Count != GraphParamsChecked.Count)
                {
                    isGraphUpdate = true;
                }
                else
                {
                    for (int i = 0; i < GraphParamsChecked.Count; i++)
                    {
                        if (GraphParamsChecked[i].CommandName != paramChecked[i].CommandName || GraphParamsChecked[i].DeviceNo != paramChecked[i].DeviceNo)
                        {
                            isGraphUpdate = true;
                        }
                    }
                }
                if (isGraphUpdate)
                {
                    ClearAxisAndCollection();
                    _timer.Start();
                }
                // Replaces the instance rather than refilling it; GraphParamsChecked is an
                // auto-property, so no change notification is raised.
                GraphParamsChecked = paramChecked;
                // getAxisTitle and getYAxisLegend index the nth checked entry and throw when fewer
                // exist. With two checked entries, slots 1 and 2 get titles, the call for slot 3
                // throws into the catch below, slots 3 and 4 keep their earlier text and
                // UpdateLegends is not set.
                YAxisTitle = getAxisTitle(1);
                LegendTitle1 = getYAxisLegend(1);
                Secondary_YAxisTitle = getAxisTitle(2);
                LegendTitle2 = getYAxisLegend(2);
                Third_YAxisTitle = getAxisTitle(3);
                LegendTitle3 = getYAxisLegend(3);
                Fourth_YAxisTitle = getAxisTitle(4);
                LegendTitle4 = getYAxisLegend(4);
                UpdateLegends = true;
            }
            catch (Exception ex)
            {

                Logger.Log(Logger.LogSeverity.Information, ex.Message);
            }

        }
        /// <summary>
        /// Resets the display to its empty state: every axis and shared-series flag is turned off,
        /// titles and legends go back to "NA", the skip flags are cleared, the time base restarts
        /// at now and all four series are emptied. GraphParamsChecked is also cleared, so the next
        /// onPlotGraph with any checks restarts plotting.
        /// </summary>
        private void ClearAxisAndCollection()
        {
            YAxis1_IsVisible = false;
            YAxis2_IsVisible = false;
            YAxis3_IsVisible = false;
            YAxis4_IsVisible = false;
            LineSeries2_IsVisible = false;
            LineSeries3_IsVisible = false;
            LineSeries4_IsVisible = false;
            YAxisTitle = "NA"; Secondary_YAxisTitle = "NA"; Third_YAxisTitle = "NA"; Fourth_YAxisTitle = "NA";
            LegendTitle1 = "NA"; LegendTitle2 = "NA"; LegendTitle3 = "NA"; LegendTitle4 = "NA";
            SkipLineSeries = false;
            SkipLineSeries3 = false;
            SkipLineSeries4 = false;
            _lastDate = DateTime.Now;
            Plot1_MeasParamsCollection.Clear();
            Plot2_MeasParamsCollection.Clear();
            Plot3_MeasParamsCollection.Clear();
            Plot4_MeasParamsCollection.Clear();
            titleYAxisParams.Clear();
            GraphParamsChecked.Clear();
        }
        /// <summary>
        /// Empties only the plotted points; the timer, titles, axis flags and _lastDate are left as
        /// they are, so new points continue on the current time base.
        /// </summary>
        private void onClearAxis()
        {
            Plot1_MeasParamsCollection.Clear();
            Plot2_MeasParamsCollection.Clear();
            Plot3_MeasParamsCollection.Clear();
            Plot4_MeasParamsCollection.Clear();
        }
        /// <summary>
        /// Stops the timer only when the message's DeviceNo equals the current SelectedDevice's,
        /// which is whichever device the last loop left in it.
        /// </summary>
        private void OnCloseWindow(GraphTabItemRemoveMessageItem item)
        {
            if (item.DeviceNo == SelectedDevice.DeviceNo)
            {
                _timer.Stop();
            }
        }
        /// <summary>
        /// Stops plotting and detaches from the device collection; the messenger registrations stay
        /// in place.
        /// </summary>
        public void OnCloseWindow()
        {
            _timer.Stop();
            DevicesConnected.CollectionChanged -= DevicesConnected_CollectionChanged;
            IsWindowClosed = true;

        }
        /// <summary>
        /// The message's DeviceNo is compared with the view's TabIndex, so only the tab with that
        /// index stops its timer and detaches; IsWindowClosed is not set.
        /// </summary>
        public void OnRemoveGraph(RemoveGraphMessageItem item)
        {
            if (item.DeviceNo == View.TabIndex)
            {
                _timer.Stop();
                DevicesConnected.CollectionChanged -= DevicesConnected_CollectionChanged;
            }
        }

        /// <summary>
        /// One tick: advances the time base by one interval, then walks GraphParams in order,
        /// giving the nth checked entry slot n. With five checked entries the fifth is skipped
        /// because plotIndex 4 matches no branch. getYAxis runs once per checked entry, so the axis
        /// layout is recomputed up to four times per tick.
        /// </summary>
        private void onTimer(object sender, EventArgs e)
        {
            try
            {
                _lastDate = _lastDate.AddMilliseconds(TIMER_INTERVAL);
                int plotIndex = 0;
                foreach (var param in GraphParams)
                {
                    if (param.IsChecked)
                    {
                        getYAxis();
                        if (plotIndex == 0)
                        {
                            Plot1_MeasParamsCollection.Add(GraphData(1));
                            plotIndex += 1;
                            YAxis1_IsVisible = true;
                            UpdateLegends = true;
                        }
                        else if (plotIndex == 1)
                        {
                            Plot2_MeasParamsCollection.Add(GraphData(2));
                            plotIndex += 1;
                            // getYAxis has just run, so slot 2 gets its own axis only when its
                            // series is not drawn on a shared one.
                            YAxis2_IsVisible = !LineSeries2_IsVisible;
                            UpdateLegends = true;
                        }
                        else if (plotIndex == 2)
                        {
                            Plot3_MeasParamsCollection.Add(GraphData(3));
                            plotIndex += 1;
                            YAxis3_IsVisible = !LineSeries3_IsVisible;
                            UpdateLegends = true;
                        }
                        else if (plotIndex == 3)
                        {
                            Plot4_MeasParamsCollection.Add(GraphData(4));
                            plotIndex += 1;
                            YAxis4_IsVisible = !LineSeries4_IsVisible;
                            UpdateLegends = true;
                        }
                    }
                    else
                    {
                        // For an unchecked entry every device is scanned and the matching live
                        // command's IsGraphUpdate is cleared, while GraphData sets it again for
                        // the checked ones each tick.
                        foreach (var i in DevicesConnected)
                        {
                          SelectedDevice = i.Device;
                            foreach(var command in SelectedDevice.LiveSCPICommandsCollection)
                            {
                                if(command.CommandName.ToUpper() + SelectedDevice.DeviceNo == param.CommandName.ToUpper() + param.DeviceNo)
                                {
                                    command.IsGraphUpdate = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, ex.Message);

            }
        }
        /// <summary>
        /// Builds the point for one slot. The checked entries' CommandName plus DeviceNo keys are
        /// listed in GraphParams order, entry plotindex - 1 is picked, and every device's live
        /// commands are searched for an upper-cased match. Each match is flagged IsGraphUpdate, and
        /// its Value is taken only when IsValueUpdated is set, the last such match winning. A
        /// plotindex beyond the checked count throws ArgumentOutOfRangeException to the caller.
        /// </summary>
        public MeasurementGraphParams GraphData(int plotindex)
        {
            MeasurementGraphParams measg = new MeasurementGraphParams();
            ObservableCollection<string> checkedGraphCommands = new ObservableCollection<string>();
            foreach (SCPIParams param in GraphParams)
            {
                if (param.IsChecked)
                {
                    checkedGraphCommands.Add(param.CommandName + param.DeviceNo);
                }
            }
            // Stays empty when no matching command has an updated value; TryParse then fails and
            // YAxis keeps its default.
            string value ="";
            if (checkedGraphCommands.Count > 0)
            {
               foreach(var w in DevicesConnected)
                {
                  SelectedDevice = w.Device;
                    foreach (var param in SelectedDevice.LiveSCPICommandsCollection)
                    {
                       
                        if (param.CommandName.ToUpper() + SelectedDevice.DeviceNo == checkedGraphCommands[plotindex - 1].ToString().ToUpper())
                        {
                            param.IsGraphUpdate = true;
                            if(param.IsValueUpdated)
                            {
                                value = param.Value;
                            }
                            
                        }
                    }
                }

                // Invariant-culture float parsing: "12.5" gives 12.5 and "1.2E3" gives 1200, while
                // "12,5" fails and leaves YAxis unset.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double yValue))
                {
                    measg.YAxis = yValue;
                }
            }
            // Time is set even when no value was read, so every tick adds a point at _lastDate.
            measg.Time = _lastDate;
            return measg;
        }
        /// <summary>
        /// Returns the Units of the nth checked GraphParams entry (1-based); fewer than plotindex
        /// checked entries throws ArgumentOutOfRangeException.
        /// </summary>
        private string getAxisTitle(int plotindex)
        {
            titleYAxisParams.Clear();
            foreach (SCPIParams param in GraphParams)
            {
                if (param.IsChecked)
                {
                    titleYAxisParams.Add(param.Units);
                }
            }
            return titleYAxisParams[plotindex - 1].ToString();
        }
        /// <summary>
        /// Returns the nth checked entry's label as DeviceNo_CommandName; DeviceNo 2 with
        /// CommandName VOLT gives "2_VOLT". Like getAxisTitle, it throws when fewer than plotindex
        /// entries are checked.
        /// </summary>
        private string getYAxisLegend(int plotindex)
        {
            ObservableCollection<string> titleYAxisLegends = new ObservableCollection<string>();
            titleYAxisLegends.Clear();
            foreach (SCPIParams param in GraphParams)
            {
                if (param.IsChecked)
                {
                    titleYAxisLegends.Add(param.DeviceNo.ToString() + "_" + param.CommandName);
                }
            }
            return titleYAxisLegends[plotindex - 1].ToString();
        }
        /// <summary>
        /// Refills the shared titleYAxisParams with DeviceNo_CommandName labels of the checked
        /// entries, replacing the units getAxisTitle left there.
        /// </summary>
        private void getYAxisTitle()
        {

            titleYAxisParams.Clear();
            foreach (SCPIParams param in GraphParams)
            {
                if (param.IsChecked)
                {
                    titleYAxisParams.Add(param.DeviceNo.ToString() + "_" + param.CommandName);
                }
            }
        }
        /// <summary>
        /// Lays out the axes from the checked UIGraphParams copies, so checks changed in the open
        /// table but not yet applied already affect the layout on the next tick. Series 2 to 4 are
        /// each compared by units with the earlier series. A match puts the series on that axis,
        /// hides its own and titles the host axis with the unit, unless the matching Skip flag
        /// keeps them apart. A series with no match gets its own axis titled DeviceNo_CommandName.
        /// </summary>
        private void getYAxis()
        {
            try
            {
                ObservableCollection<LineSeriesAxisParams> checkedLineSeries = new ObservableCollection<LineSeriesAxisParams>();
                checkedLineSeries.Clear();
                foreach (SCPIParams param in UIGraphParams)
                {
                    if (param.IsChecked)
                    {
                        checkedLineSeries.Add(new LineSeriesAxisParams()
                        {
                            CommandName = param.CommandName,
                            DeviceNo = param.DeviceNo,
                            Units = param.Units
                        });
                    }
                }
                // Two to four checked entries take the layout branch; a single entry, or more than
                // four, only sets the first axis title in the else branch at the end.
                if (checkedLineSeries.Count <= 4 && checkedLineSeries.Count > 1)
                {
                    // Units are compared with ==, so two null units count as equal. Example with
                    // units V, A, V, W: series 2 gets its own axis, series 3 joins axis 1 titled
                    // "V", and series 4 gets its own axis.
                    if (checkedLineSeries[1].Units == checkedLineSeries[0].Units)
                    {
                        if (!SkipLineSeries)
                        {
                            YAxis2_IsVisible = false;
                            LineSeries2_IsVisible = true;
                            YAxisTitle = checkedLineSeries[0].Units;
                            LegendTitle2 = checkedLineSeries[1].DeviceNo.ToString() + "_" + checkedLineSeries[1].CommandName;
                        }
                        else
                        {
                            LegendTitle2 = checkedLineSeries[1].DeviceNo.ToString() + "_" + checkedLineSeries[1].CommandName;
                            YAxisTitle = checkedLineSeries[0].DeviceNo.ToString() + "_" + checkedLineSeries[0].CommandName;
                            Secondary_YAxisTitle = checkedLineSeries[1].DeviceNo.ToString() + "_" + checkedLineSeries[1].CommandName;

                        }

                    }
                    else
                    {
                        LineSeries2_IsVisible = false;
                        YAxisTitle = checkedLineSeries[0].DeviceNo.ToString() + "_" + checkedLineSeries[0].CommandName;
                        Secondary_YAxisTitle = checkedLineSeries[1].DeviceNo.ToString() + "_" + checkedLineSeries[1].CommandName;
                        LegendTitle2 = checkedLineSeries[1].DeviceNo.ToString() + "_" + checkedLineSeries[1].CommandName;
                    }
                    // Series 3 is tried against series 1 first and then series 2; with units V, A,
                    // A it shares the secondary axis, which is then titled "A".
                    if (checkedLineSeries.Count > 2)
                    {
                        if (checkedLineSeries[2].Units == checkedLineSeries[0].Units)
                        {
                            if (!SkipLineSeries3)
                            {
                                YAxis3_IsVisible = false;
                                LineSeries3_IsVisible = true;
                                YAxisTitle = checkedLineSeries[0].Units;
                                LegendTitle3 = checkedLineSeries[2].DeviceNo.ToString() + "_" + checkedLineSeries[2].CommandName;

                            }
                            else
                            {
                                YAxisTitle = checkedLineSeries[0].DeviceNo.ToString() + "_" + checkedLineSeries[0].CommandName;
                                Third_YAxisTitle = checkedLineSeries[2].DeviceNo.ToString() + "_" + checkedLineSeries[2].CommandName;

                            }
                        }
                        else if (checkedLineSeries[2].Units == checkedLineSeries[1].Units)
                        {
                            if (!SkipLineSeries3)
                            {
                                YAxis3_IsVisible = false;
                                LineSeries3_IsVisible = true;
                                Secondary_YAxisTitle = checkedLineSeries[1].Units;
                                LegendTitle3 = checkedLineSeries[2].DeviceNo.ToString() + "_" + checkedLineSeries[2].CommandName;
                            }
                            else
                            {
                                Secondary_YAxisTitle = checkedLineSeries[1].DeviceNo.ToString() + "_" + checkedLineSeries[1].CommandName;
                                Third_YAxisTitle = checkedLineSeries[2].DeviceNo.ToString() + "_" + checkedLineSeries[2].CommandName;
                                LegendTitle3 = checkedLineSeries[2].DeviceNo.ToString() + "_" + checkedLineSeries[2].CommandName;
                            }
                        }
                        else
                        {
                            LegendTitle3 = checkedLineSeries[2].DeviceNo.ToString() + "_" + checkedLineSeries[2].CommandName;
                            LineSeries3_IsVisible = false;
                            Third_YAxisTitle = checkedLineSeries[2].DeviceNo.ToString() + "_" + checkedLineSeries[2].CommandName;
                        }

                    }
                    // Series 4 is tried against series 1, 2 and 3 in that order, and the first
                    // unit match wins.
                    if (checkedLineSeries.Count > 3)
                    {
                        if (checkedLineSeries[3].Units == checkedLineSeries[0].Units)
                        {
                            if (!SkipLineSeries4)
                            {
                                YAxis4_IsVisible = false;
                                LineSeries4_IsVisible = true;
                                YAxisTitle = checkedLineSeries[0].Units;
                                LegendTitle4 = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                            }
                            else
                            {
                                YAxisTitle = checkedLineSeries[0].DeviceNo.ToString() + "_" + checkedLineSeries[0].CommandName;
                                Fourth_YAxisTitle = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                                LegendTitle4 = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                            }
                        }
                        else if (checkedLineSeries[3].Units == checkedLineSeries[1].Units)
                        {
                            if (!SkipLineSeries4)
                            {
                                YAxis4_IsVisible = false;
                                LineSeries4_IsVisible = true;
                                Secondary_YAxisTitle = checkedLineSeries[1].Units;
                                LegendTitle4 = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                            }
                            else
                            {
                                Secondary_YAxisTitle = checkedLineSeries[1].DeviceNo.ToString() + "_" + checkedLineSeries[1].CommandName;
                                Fourth_YAxisTitle = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                                LegendTitle4 = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                            }
                        }
                        else if (checkedLineSeries[3].Units == checkedLineSeries[2].Units)
                        {
                            if (!SkipLineSeries4)
                            {
                                YAxis4_IsVisible = false;
                                LineSeries4_IsVisible = true;
                                Third_YAxisTitle = checkedLineSeries[2].Units;
                                LegendTitle4 = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                            }
                            else
                            {
                                Third_YAxisTitle = checkedLineSeries[2].DeviceNo.ToString() + "_" + checkedLineSeries[2].CommandName;
                                Fourth_YAxisTitle = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                                LegendTitle4 = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                            }
                        }
                        else
                        {
                            LineSeries4_IsVisible = false;
                            Fourth_YAxisTitle = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                            LegendTitle4 = checkedLineSeries[3].DeviceNo.ToString() + "_" + checkedLineSeries[3].CommandName;
                        }

                    }
                }
                else
                {
                    // With no checked copy, index 0 throws ArgumentOutOfRangeException and the
                    // rethrow hands it to onTimer's catch.
                    YAxisTitle = checkedLineSeries[0].DeviceNo.ToString() + "_" + checkedLineSeries[0].CommandName;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Regenerates SelectedDevice's list of plottable entries from its own
        /// DeviceParam.SimulationParameter (not this class's DeviceParam). The list is cleared
        /// first, so earlier checks are lost. Four dictionaries keyed by ParameterName carry
        /// DataType, SCPI get command, applicable mode and units. A duplicate or null ParameterName
        /// makes ToDictionary throw, which is logged and leaves the list empty.
        /// </summary>
        public void VariablestoPlotGraph()
        {
            try
            {
                SelectedDevice.Module.MeasurementsDeviceModel.GraphParams.Clear();
                Dictionary<string, string> d = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.DataType);
                Dictionary<string, string> scpiCommands = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.GetSCPICommand);
                Dictionary<string, string> operatingModes = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.ApplicableMode);
                Dictionary<string, string> labelUnits = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.Units);
                foreach (KeyValuePair<string, string> item in d)
                {

                    // Only parameters whose DataType equals "number" ignoring case become entries;
                    // a null DataType is skipped.
                    if (item.Value != null && item.Value.ToLower() == "Number".ToLower())
                    {
                        string value = "";
                        string commandName = "";
                        string modes = "";
                        string units = "";
                        // Each lookup scans its whole dictionary for the same key, so value, modes
                        // and units stay empty strings only when a key is absent, which cannot
                        // happen because all four dictionaries share the same keys.
                        foreach (KeyValuePair<string, string> command in scpiCommands)
                        {
                            if (command.Key == item.Key)
                            {
                                value = command.Value;
                                commandName = command.Key.ToString();
                            }
                        }
                        foreach (KeyValuePair<string, string> mode in operatingModes)
                        {
                            if (mode.Key == item.Key)
                            {
                                modes = mode.Value;
                            }
                        }
                        foreach (KeyValuePair<string, string> unit in labelUnits)
                        {
                            if (unit.Key == item.Key)
                            {
                                units = unit.Value;
                            }
                        }
                        // A parameter named Volt becomes CommandName VOLT, with Text holding the
                        // upper-cased SCPI get command and IsChecked false. If the command, mode
                        // or units value is null, ToUpper or later uses throw, and the catch below
                        // keeps only the entries added before that point.
                        SelectedDevice.Module.MeasurementsDeviceModel.GraphParams.Add(new DCRegen.Models.SCPIParams
                        {
                            Text = value.ToUpper(),
                            IsChecked = false,
                            CommandName = commandName.ToUpper(),
                            DeviceNo = SelectedDevice.DeviceNo,
                            OpeartingMode = modes,
                            Units = units
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, ex.Message);

            }
        }
        /// <summary>
        /// Same construction as VariablestoPlotGraph, but it appends without clearing
        /// SelectedDevice's list, so running it on a list that already has entries would duplicate
        /// them; DevicesConnected_CollectionChanged calls it only when the list is empty.
        /// </summary>
        public void VariablestoPlotGraph1()
        {
            try
            {
                Dictionary<string, string> d = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.DataType);
                Dictionary<string, string> scpiCommands = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.GetSCPICommand);
                Dictionary<string, string> operatingModes = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.ApplicableMode);
                Dictionary<string, string> labelUnits = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.Units);
                foreach (KeyValuePair<string, string> item in d)
                {

                    if (item.Value != null && item.Value.ToLower() == "Number".ToLower())
                    {
                        string value = "";
                        string commandName = "";
                        string modes = "";
                        string units = "";
                        foreach (KeyValuePair<string, string> command in scpiCommands)
                        {
                            if (command.Key == item.Key)
                            {
                                value = command.Value;
                                commandName = command.Key.ToString();
                            }
                        }
                        foreach (KeyValuePair<string, string> mode in operatingModes)
                        {
                            if (mode.Key == item.Key)
                            {
                                modes = mode.Value;
                            }
                        }
                        foreach (KeyValuePair<string, string> unit in labelUnits)
                        {
                            if (unit.Key == item.Key)
                            {
                                units = unit.Value;
                            }
                        }
                        SelectedDevice.Module.MeasurementsDeviceModel.GraphParams.Add(new DCRegen.Models.SCPIParams
                        {
                            Text = value.ToUpper(),
                            IsChecked = false,
                            CommandName = commandName.ToUpper(),
                            DeviceNo = SelectedDevice.DeviceNo,
                            OpeartingMode = modes,
                            Units = units
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, ex.Message);

            }
        }
    }
}
