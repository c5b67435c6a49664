/*
 * Drives a measurement window that shows a live table of device parameters and a set of graph
 * tabs. The constructor takes a shared device collection and builds ConfigTableParameters from
 * each device's TableParams, filtered by that device's current operating mode. It then restores
 * earlier graph tabs and starts a one-second DispatcherTimer. Each tick shifts a ten-slot history
 * of timestamps and, for ticked rows, of values read from the device's live SCPI items, copying
 * ticked rows into UITableParameters. Device additions and removals, operating-mode messages and
 * close messages keep the tables and timer in step, and Views is mirrored into the main view
 * model's GraphViews.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using DCRegen.Models;
using DCRegen.Views.SubViews;
using static DeviceCommunication.Logging.Logger;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Views.SubViews.SteadyState;
using static CommunityToolkit.Mvvm.Messaging.IMessengerExtensions;

namespace DCRegen.ViewModel
{
    public class MeasuremenetWindowViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;
        private DataTemplate _contentControlDataTemplate;
        private ObservableCollection<TableParameters> tableParams;
        private bool isTableVisible;
        /// <summary>
        /// Tick period in milliseconds, so each shift of the Time and Value history slots is one
        /// second apart.
        /// </summary>
        private const int TIMER_INTERVAL = 1000;
        private DispatcherTimer _timer;
        ObservableCollection<UserControl> _views;
        ObservableCollection<int> _tabIndex;
        UserControl selectedGraph;
        /// <summary>
        /// Counter used to number new GraphPlot tabs; it is only ever incremented, so numbers are
        /// not reused after a tab closes.
        /// </summary>
        int graphNo;
        /// <summary>
        /// Used as a shared loop cursor rather than a user choice. AddDevices,
        /// OnOperatingModeChanged, the collection-changed handler and every timer tick overwrite it
        /// while looping over devices, so afterwards it holds the last device visited. The setter
        /// raises no change notification.
        /// </summary>
        public DeviceModel SelectedDevice 
        { 
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
            }
        }
        public UserControl userControl { get; set; }


        /// <summary>
        /// The caller owns this collection and shares it; the constructor subscribes to its
        /// CollectionChanged so later additions and removals reach
        /// ConnectedDevices_CollectionChanged.
        /// </summary>
        public ObservableCollection<DCRegen.Models.DCRegenDevice> ConnectedDevices { get; set; }
        /// <summary>
        /// Devices already folded into ConfigTableParameters; comparing this list with
        /// ConnectedDevices is how the handler tells additions from removals.
        /// </summary>
        public ObservableCollection<DCRegen.Models.DCRegenDevice> UpdateDevices { get; set; }
        public DataTemplate ContentControlDataTemplate
        {
            get => _contentControlDataTemplate;
            set
            {
                _contentControlDataTemplate = value;
                RaisePropertyChanged("ContentControlDataTemplate");
            }
        }
        /// <summary>
        /// Parameters of every tracked device whose applicable mode matches that device's current
        /// operating mode; these are the rows the user can tick.
        /// </summary>
        public ObservableCollection<TableParameters> ConfigTableParameters
        {
            get => tableParams;
            set
            {
                tableParams = value;
                OnPropertyChanged("ConfigTableParameters");
            }
        }
        /// <summary>
        /// Rows shown in the live table: ticked entries from ConfigTableParameters, each added by
        /// the timer at most once.
        /// </summary>
        public ObservableCollection<TableParameters> UITableParameters { get; set; }
        public ObservableCollection<TableParameters> TableParams2 { get; set; }
        public bool IsTableVisible
        {
            get => isTableVisible;
            set
            {
                isTableVisible = value;
                OnPropertyChanged("IsTableVisible");
            }
        }
        public RelayCommand AddGraphCommand { get; set; }
        public RelayCommand ConfigTableCommand { get; set; }
        public RelayCommand CloseConfigTableCommand { get; set; }
        public ObservableCollection<UserControl> Views
        {
            get => _views;
            set
            {
                _views = value;
                OnPropertyChanged("Views");
            }
        }
        public ObservableCollection<int> TabIndex
        {
            get => _tabIndex;
            set
            {
                _tabIndex = value;
                OnPropertyChanged("TabIndex");
            }
        }
        public UserControl SelectedGraph
        {
            get => selectedGraph;
            set
            {
                selectedGraph = value;
                OnPropertyChanged("SelectedGraph");
            }
        }
        public int GraphNo
        {
            get => graphNo;
            set
            {
                graphNo = value;
                OnPropertyChanged("GraphNo");
            }
        }

        public MeasuremenetWindowViewModel(ObservableCollection<DCRegen.Models.DCRegenDevice> loadedDevices)
        {

            ConnectedDevices = loadedDevices;
            // Subscribed before AddDevices, which reads ConnectedDevices but never changes it, so
            // the handler does not run during construction.
            ConnectedDevices.CollectionChanged += ConnectedDevices_CollectionChanged;
            // Leaves SelectedDevice null if loadedDevices is empty, because FirstOrDefault returns
            // null then.
            this.SelectedDevice = loadedDevices.FirstOrDefault()?.Device;
            Views = new ObservableCollection<UserControl>();
            TabIndex = new ObservableCollection<int>();
            UpdateDevices = new ObservableCollection<DCRegen.Models.DCRegenDevice>();
            ConfigTableParameters = new ObservableCollection<TableParameters>();
            UITableParameters = new ObservableCollection<TableParameters>();
            TableParams2 = new ObservableCollection<TableParameters>();
            AddGraphCommand = new RelayCommand(() => OnAddGraphCommand());
            ConfigTableCommand = new RelayCommand(() => OnConfigTableCommand());
            CloseConfigTableCommand = new RelayCommand(() => OnCloseConfigTableCommand());
            // GraphNo starts at 0, and addPreviousGraphs increments it before creating each graph,
            // so restored graphs are numbered from 1.
            GraphNo = 0;

            AddDevices(ConnectedDevices);
            addPreviousGraphs();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(TIMER_INTERVAL);
            _timer.Tick += new EventHandler(onTimer);
            // All ten time slots start with the same current time, so the header row is filled
            // before the first tick shifts it.
            Time = DateTime.Now.ToString("HH:mm:ss");
            Time1 = Time;
            Time2 = Time1;
            Time3 = Time2;
            Time4 = Time3;
            Time5 = Time4;
            Time6 = Time5;
            Time7 = Time6;
            Time8 = Time7;
            Time9 = Time8;
            _timer.Start();



            // Both handlers are registered on the weak messenger for this instance.
            // OnCloseWindow() later sends the first message type, so this instance also receives
            // its own message.
            WeakReferenceMessenger.Default.Register<GraphTabItemRemoveMessageItem>(this, (ob, item) => OnCloseWindow(item));
            WeakReferenceMessenger.Default.Register<OperatingModeChangedMessageItem>(this, (ob, item) => OnOperatingModeChanged(item));
            // Attached last, after addPreviousGraphs, so the graphs restored there are not copied
            // into the main view's GraphViews until Views next changes.
            Views.CollectionChanged += Views_CollectionChanged;
        }

        /// <summary>
        /// Replaces the main view's GraphViews with the current Views, in the same order, on every
        /// change, so the two lists stay identical after adds and removes.
        /// </summary>
        private void Views_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            ApplicationContext.Instance.MainViewViewModel.GraphViews.Clear();
            foreach(var item in Views)
            {
                ApplicationContext.Instance.MainViewViewModel.GraphViews.Add(item);
            }
        }

        private void OnConfigTableCommand()
        {
            this.IsTableVisible = true;
        }

        /// <summary>
        /// Only the shown rows are cleared. IsChecked stays set on ConfigTableParameters, so the
        /// next timer tick adds the ticked rows back.
        /// </summary>
        private void OnCloseConfigTableCommand()
        {
            UITableParameters.Clear();
            this.IsTableVisible = false;
        }

        /// <summary>
        /// Rebuilds ConfigTableParameters for the new mode and empties the live table and the
        /// tracked-device list before walking every connected device again.
        /// </summary>
        private void OnOperatingModeChanged(OperatingModeChangedMessageItem item)
        {
            ConfigTableParameters.Clear();
            UITableParameters.Clear();
            UpdateDevices.Clear();
            foreach (var device in ConnectedDevices)
            {
                // UpdateDevices is cleared first, so each mode change lists every device once.
                UpdateDevices.Add(device);
                SelectedDevice = device.Device; ;

                foreach (var variablePara in SelectedDevice.Module.MeasurementsDeviceModel.TableParams)
                {
                    if (variablePara.OpeartingMode != null)
                    {
                        // Mode match example: a ModeEnum value A_B becomes "a-b", which matches an
                        // OpeartingMode of "A-B/C-D" because the test is a case-insensitive
                        // substring check.
                        if (variablePara.OpeartingMode.ToLowerInvariant().Contains(
                           SelectedDevice.Module.OperatingMode.ModeEnum.ToString().Replace('_', '-').ToLowerInvariant()))
                        {
                            // Matching rows are unticked, so the timer stops filling them until
                            // the user ticks them again.
                            variablePara.IsChecked = false;
                            ConfigTableParameters.Add(variablePara);

                        }
                        // This runs for every parameter that has a mode, matched or not. It clears
                        // IsTableUpdate on the live SCPI item whose upper-cased name and device
                        // number equal the row's.
                        foreach (var scpiItem in SelectedDevice.LiveSCPICommandsCollection)
                        {
                            // The key is the upper-cased command name followed by the device
                            // number, so name "x" on device 2 gives "X2". Using
                            // SelectedDevice.DeviceNo on the left keeps rows of other devices from
                            // matching.
                            if (scpiItem.CommandName.ToUpper() + SelectedDevice.DeviceNo.ToString() == variablePara.CommandName.ToUpper() + variablePara.DeviceNo.ToString())
                            {
                                scpiItem.IsTableUpdate = false;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initial fill: resets the tracked devices and both tables, then adds each device's
        /// mode-matching TableParams. Unlike OnOperatingModeChanged, it leaves IsChecked and
        /// IsTableUpdate untouched. An exception stops the fill and is logged, leaving the tables
        /// partly built.
        /// </summary>
        private void AddDevices(ObservableCollection<DCRegen.Models.DCRegenDevice> devices)
        {
            try
            {
                UpdateDevices.Clear();
                ConfigTableParameters.Clear();
                UITableParameters.Clear();
                foreach (var device in devices)
                {
                    UpdateDevices.Add(device);
                    SelectedDevice = device.Device; ;

                    foreach (var variablePara in SelectedDevice.Module.MeasurementsDeviceModel.TableParams)
                    {
                        if (variablePara.OpeartingMode != null)
                        {
                            if (variablePara.OpeartingMode.ToLowerInvariant().Contains(
                               SelectedDevice.Module.OperatingMode.ModeEnum.ToString().Replace('_', '-').ToLowerInvariant()))
                            {
                                ConfigTableParameters.Add(variablePara);

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogSeverity.Error, ex.Message);
            }
        }

        private void ConnectedDevices_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // More connected than tracked means growth. Each untracked device is tracked, its
                // TableParams are appended via TableVariablesToShow1, and its mode-matching rows
                // are added to ConfigTableParameters.
                if (UpdateDevices.Count < ConnectedDevices.Count)
                {

                    foreach (var item in ConnectedDevices)
                    {
                        if (!UpdateDevices.Contains(item))
                        {
                            UpdateDevices.Add(item);
                            SelectedDevice = item.Device;
                            // TableVariablesToShow1 reads SelectedDevice, so the assignment above
                            // must come first. It appends to TableParams without clearing it.
                            TableVariablesToShow1();

                            foreach (var variablePara in SelectedDevice.Module.MeasurementsDeviceModel.TableParams)
                            {

                                if (variablePara.OpeartingMode != null)
                                {
                                    if (variablePara.OpeartingMode.ToLowerInvariant().Contains(
                                       SelectedDevice.Module.OperatingMode.ModeEnum.ToString().Replace('_', '-').ToLowerInvariant()))
                                    {
                                        ConfigTableParameters.Add(variablePara);
                                    }
                                }
                            }

                        }
                    }
                }
                else
                {
                    // Equal or fewer, which includes a replacement that keeps the count. Every
                    // tracked device no longer in ConnectedDevices has all of its TableParams
                    // removed from both tables, whatever their mode.
                    foreach (var item in UpdateDevices)
                    {
                        if (!ConnectedDevices.Contains(item))
                        {

                            SelectedDevice = item.Device;
                            foreach (var variablePara in SelectedDevice.Module.MeasurementsDeviceModel.TableParams)
                            {
                                ConfigTableParameters.Remove(variablePara);
                                UITableParameters.Remove(variablePara);
                            }
                        }
                    }
                    // The tracked list is then rebuilt to mirror ConnectedDevices exactly.
                    UpdateDevices.Clear();
                    foreach (var item in ConnectedDevices)
                    {
                        UpdateDevices.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogSeverity.Error, ex.Message);
            }
        }
        #region timing


        /// <summary>
        /// Timestamp history: Time is the newest, and Time1 to Time9 are successively older, one
        /// slot per tick.
        /// </summary>
        string time1;
        string time2;
        string time3;
        string time4;
        string time5;
        string time6;
        string time7;
        string time8;
        string time9;
        string time;
        public string Time1
        {
            get { return time1; }
            set
            {
                time1 = value;
                this.OnPropertyChanged("Time1");
            }
        }
        public string Time2
        {
            get { return time2; }
            set
            {
                time2 = value;
                this.OnPropertyChanged("Time2");
            }
        }
        public string Time3
        {
            get { return time3; }
            set
            {
                time3 = value;
                this.OnPropertyChanged("Time3");
            }
        }
        public string Time4
        {
            get { return time4; }
            set
            {
                time4 = value;
                this.OnPropertyChanged("Time4");
            }
        }
        public string Time5
        {
            get { return time5; }
            set
            {
                time5 = value;
                this.OnPropertyChanged("Time5");
            }
        }
        public string Time6
        {
            get { return time6; }
            set
            {
                time6 = value;
                this.OnPropertyChanged("Time6");
            }
        }
        public string Time7
        {
            get { return time7; }
            set
            {
                time7 = value;
                this.OnPropertyChanged("Time7");
            }
        }
        public string Time8
        {
            get { return time8; }
            set
            {
                time8 = value;
                this.OnPropertyChanged("Time8");
            }
        }
        public string Time9
        {
            get { return time9; }
            set
            {
                time9 = value;
                this.OnPropertyChanged("Time9");
            }
        }
        public string Time
        {
            get { return time; }
            set
            {
                time = value;
                this.OnPropertyChanged("Time");
            }
        }
        #endregion

        private void onTimer(object? sender, EventArgs e)
        {
            try
            {

                // Shifted from the oldest slot down, so each slot copies its neighbour before that
                // neighbour is overwritten. After ten ticks the slots span the last ten seconds.
                Time9 = Time8;
                Time8 = Time7;
                Time7 = Time6;
                Time6 = Time5;
                Time5 = Time4;
                Time4 = Time3;
                Time3 = Time2;
                Time2 = Time1;
                Time1 = Time;
                Time = DateTime.Now.ToString("HH:mm:ss");

                // Every config row is visited for each device. The device-number part of the key
                // limits each value update to that device's own rows.
                foreach (var device in ConnectedDevices)
                {
                    SelectedDevice = device.Device;

                    foreach (var variablePara in ConfigTableParameters)
                    {

                        if (variablePara.IsChecked)
                        {

                            foreach (var scpiItem in SelectedDevice.LiveSCPICommandsCollection)
                            {

                                if (scpiItem.CommandName.ToUpper() + SelectedDevice.DeviceNo.ToString() == variablePara.CommandName.ToUpper() + variablePara.DeviceNo.ToString())
                                {
                                    scpiItem.IsTableUpdate = true;
                                    // Value history shifts the same way as the timestamps, oldest
                                    // first, so Value1 to Value9 line up with Time1 to Time9.
                                    variablePara.Value9 = variablePara.Value8;
                                    variablePara.Value8 = variablePara.Value7;
                                    variablePara.Value7 = variablePara.Value6;
                                    variablePara.Value6 = variablePara.Value5;
                                    variablePara.Value5 = variablePara.Value4;
                                    variablePara.Value4 = variablePara.Value3;
                                    variablePara.Value3 = variablePara.Value2;
                                    variablePara.Value2 = variablePara.Value1;
                                    variablePara.Value1 = variablePara.Value;
                                    // The new value is the SCPI reading, a space, and the text
                                    // after the first hyphen in Units: reading 5 with Units "a-b"
                                    // gives "5 b". Units without a hyphen make the index throw,
                                    // which the catch logs, ending the rest of this tick.
                                    variablePara.Value = (scpiItem.Value + " " + ((variablePara.Units.Split("-"))[1]));

                                }

                            }
                            // The Contains guard keeps a ticked row from being added to the live
                            // table more than once across ticks and devices.
                            if (!this.UITableParameters.Contains(variablePara))
                            {
                                this.UITableParameters.Add(variablePara);
                            }


                        }
                        else
                        {
                            foreach (var scpiItem in SelectedDevice.LiveSCPICommandsCollection)
                            {

                                if (scpiItem.CommandName.ToUpper() + SelectedDevice.DeviceNo.ToString() == variablePara.CommandName.ToUpper() + variablePara.DeviceNo.ToString())
                                {

                                    // Unticked rows switch off table updates on their SCPI item on
                                    // every tick.
                                    scpiItem.IsTableUpdate = false;

                                }

                            }


                            // Only Value is blanked; Value1 to Value9 keep their history.
                            variablePara.Value = "";


                        }

                    }


                }
            }
            catch (Exception ex)
            {
                Log(LogSeverity.Error, ex.Message);
            }


        }

        /// <summary>
        /// Stops the timer when the message's DeviceNo equals the cursor device's number, which is
        /// the last device the previous loop visited.
        /// </summary>
        private void OnCloseWindow(GraphTabItemRemoveMessageItem item)
        {

            if (item.DeviceNo == SelectedDevice?.DeviceNo)
            {
                _timer.Stop();
            }


        }

        /// <summary>
        /// After stopping the timer, sends a new GraphTabItemRemoveMessageItem with default
        /// property values. Because this instance is registered for that type, its own
        /// OnCloseWindow(item) handler also runs.
        /// </summary>
        public void OnCloseWindow()
        {
            _timer.Stop();
            WeakReferenceMessenger.Default.Send<GraphTabItemRemoveMessageItem>();

        }

        /// <summary>
        /// Lets the view push the tab it has selected into SelectedGraph.
        /// </summary>
        public void UpdateSelectedGraph(
            UserControl selectedGraph)
        {
            SelectedGraph = selectedGraph;
        }

        /// <summary>
        /// Restores the number of graph tabs: GraphCount when GraphViews is empty, otherwise
        /// GraphViews.Count, and none when GraphViews is null. Each restored tab is a new
        /// GraphPlot, so three earlier views give GraphNo 1, 2 and 3, with the third selected. This
        /// path has no four-tab limit.
        /// </summary>
        private void addPreviousGraphs()
        {
            int temp = 0;
            if (ApplicationContext.Instance.MainViewViewModel.GraphViews != null)
            {
                if (ApplicationContext.Instance.MainViewViewModel.GraphViews.Count() <= 0)
                    temp = ApplicationContext.Instance.MainViewViewModel.GraphCount;
                else
                    temp = ApplicationContext.Instance.MainViewViewModel.GraphViews.Count;
            }
            if(temp>0)
            {
                for(int i=0;i<temp;i++)
                {
                    GraphNo += 1;
                    userControl = new GraphPlot(this.ConnectedDevices,this.GraphNo);
                    this.Views.Add(userControl);
                    SelectedGraph = userControl;
                    GraphNo = GraphNo;
                    // FindResource throws if no resource named "GraphPlot" exists; the cast yields
                    // null if the resource is not a DataTemplate.
                    ContentControlDataTemplate = Application.Current.FindResource("GraphPlot") as DataTemplate;
                }
            }
            

        }

        /// <summary>
        /// Adds a tab only while the main view's GraphViews holds fewer than four, a count
        /// Views_CollectionChanged keeps in step with Views. A tab added after a close gets a new,
        /// higher number.
        /// </summary>
        private void OnAddGraphCommand()
        {
            if (ApplicationContext.Instance.MainViewViewModel.GraphViews.Count() < 4)
            {
                GraphNo += 1;
                userControl= new GraphPlot(this.ConnectedDevices, this.GraphNo);
                this.Views.Add(userControl);
                SelectedGraph = userControl;
                GraphNo = GraphNo;
                ContentControlDataTemplate = Application.Current.FindResource("GraphPlot") as DataTemplate;
            }

        }

        /// <summary>
        /// The remove message carries the control's TabIndex in DeviceNo. Removing from Views fires
        /// Views_CollectionChanged first, so GraphCount is read afterwards and holds the remaining
        /// tab count.
        /// </summary>
        public void OnCloseGraphCommand(UserControl GraphToRemove)
        {

            WeakReferenceMessenger.Default.Send<RemoveGraphMessageItem>(new RemoveGraphMessageItem()
            {
                DeviceNo = GraphToRemove.TabIndex
            });

            this.Views.Remove(GraphToRemove);
            var toRemoveTabIndex = GraphToRemove.TabIndex;
            ApplicationContext.Instance.MainViewViewModel.GraphCount = ApplicationContext.Instance.MainViewViewModel.GraphViews.Count();
           

        }


        /// <summary>
        /// Rebuilds the selected device's TableParams from its SimulationParameter list after
        /// clearing it. Four dictionaries keyed by ParameterName hold the data type, SCPI command,
        /// applicable mode and units. ToDictionary throws on a repeated or null name, which is
        /// logged and leaves TableParams empty.
        /// </summary>
        public void TableVariablesToShow()
        {
            try
            {
                SelectedDevice.Module.MeasurementsDeviceModel.TableParams.Clear();
                var ParameterNames = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.DataType);
                var commandNames = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.GetSCPICommand);
                var applicableModes = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.ApplicableMode);
                var ParameterUnits = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.Units);
                foreach (var item in ParameterNames)
                {
                    // Parameters with a null data type get no row.
                    if (item.Value != null)
                    {
                        string commandName = "";
                        string commandName1 = "";
                        string applicableMode = "";
                        string parameterUnit = "";
                        // Linear scans over the other dictionaries; since all four share the same
                        // keys, each scan finds exactly one entry for the current name.
                        foreach (var item1 in commandNames)
                        {
                            if (item1.Key == item.Key)
                            {
                                commandName = item1.Value;
                                commandName1 = item1.Key.ToString();
                            }

                        }
                        foreach (var item2 in applicableModes)
                        {
                            if (item2.Key == item.Key)
                            {
                                applicableMode = item2.Value;
                            }
                        }
                        foreach (var item3 in ParameterUnits)
                        {
                            if (item3.Key == item.Key)
                            {
                                parameterUnit = item3.Value;
                            }
                        }
                        // Rows start unticked, with command and name upper-cased so the timer's
                        // upper-cased key comparison can match them.
                        SelectedDevice.Module.MeasurementsDeviceModel.TableParams.Add(new TableParameters
                        {
                            ScpiCommand = commandName.ToUpper(),
                            IsChecked = false,
                            CommandName = commandName1.ToUpper(),
                            DeviceNo = SelectedDevice.DeviceNo,
                            OpeartingMode = applicableMode,
                            Units = parameterUnit
                        });

                    }
                }


            }
            catch (Exception ex)
            {
                Log(LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Same as TableVariablesToShow but without clearing TableParams first, so it appends. A
        /// ToDictionary failure here leaves the existing rows untouched.
        /// </summary>
        public void TableVariablesToShow1()
        {

            try
            {
                var ParameterNames = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.DataType);
                var commandNames = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.GetSCPICommand);
                var applicableModes = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.ApplicableMode);
                var ParameterUnits = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.Units);
                foreach (var item in ParameterNames)
                {
                    if (item.Value != null)
                    {
                        string commandName = "";
                        string commandName1 = "";
                        string applicableMode = "";
                        string parameterUnit = "";
                        foreach (var item1 in commandNames)
                        {
                            if (item1.Key == item.Key)
                            {
                                commandName = item1.Value;
                                commandName1 = item1.Key.ToString();
                            }

                        }
                        foreach (var item2 in applicableModes)
                        {
                            if (item2.Key == item.Key)
                            {
                                applicableMode = item2.Value;
                            }
                        }
                        foreach (var item3 in ParameterUnits)
                        {
                            if (item3.Key == item.Key)
                            {
                                parameterUnit = item3.Value;
                            }
                        }
                        SelectedDevice.Module.MeasurementsDeviceModel.TableParams.Add(new TableParameters
                        {
                            ScpiCommand = commandName.ToUpper(),
                            IsChecked = false,
                            CommandName = commandName1.ToUpper(),
                            DeviceNo = SelectedDevice.DeviceNo,
                            OpeartingMode = applicableMode,
                            Units = parameterUnit
                        });

                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogSeverity.Error, ex.Message);
            }

        }







    }
}
