using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DeviceCommunication;
using DeviceCommunication.DeviceConfigurationService;
using DeviceCommunication.DeviceDescription.Entities;
using DeviceCommunication.Entities;
using DeviceCommunication.Exceptions;
using DeviceCommunication.TFTP;
using Telerik.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DCRegen.Views;
using DCRegen.Utility;
using Telerik.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using DeviceCommunication.Logging;


namespace DCRegen.ViewModel
{
    /// <summary>
    /// Main view view mode. This is the main class that controlls all events for the right side menu
    /// Also takes care of all device connection and disconnect for MIB and PV-Sim devices using the Telerik Rad Window framework
    /// </summary>
    public class MainViewViewModel : ViewModelBase, IRecipient<MessageItem>
    {
        /// <summary>
        /// TFTP Server object used by PV-Sim device
        /// </summary>
        private TFTPTransfer TFTPServer;

        /// <summary>
        /// Object to connect to device
        /// </summary>
        private DeviceCommunicationService deviceCommunicationService;

        /// <summary>
        /// multi device list
        /// </summary>
        private ObservableCollection<Models.DCRegenDevice> multiDeviceList;

        /// <summary>
        /// multi device list selected
        /// </summary>
        private ObservableCollection<Models.DCRegenDevice> selectedDeviceList;

        /// <summary>
        /// visible on device loaded
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// Name of the application
        /// </summary>
        private string appName;

        /// <summary>
        /// Selected device
        /// </summary>
        private Models.DCRegenDevice selectedDevice;

        /// <summary>
        /// Device count
        /// </summary>
        private int connectedDevices;

        /// <summary>
        /// Selected Theme
        /// </summary>
        private KeyValue selectedTheme;

        /// <summary>
        /// Filename to open
        /// </summary>
        private string FileName;

        /// <summary>
        /// File path
        /// </summary>
        private string filepath;

        /// <summary>
        /// chassis Number
        /// </summary>
        private int dNo;

        /// <summary>
        /// Chassis Name
        /// </summary>
        private string dName;

        /// <summary>
        /// Main window Busy Indicator Property
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Backs IsConnectionLoading, the connection busy indicator. In this class only
        /// ConnectionLoadingMessageItem messages change it, and it is kept apart from the main
        /// IsLoading flag.
        /// </summary>
        private bool isConnectionLoading;

        /// <summary>
        /// Message Panel open Close Prooperty
        /// </summary>
        private bool _messagePanelOpen;

        /// <summary>
        /// View model to identify the user control for the graph to plot measurements
        /// </summary>
        private ObservableCollection<UserControl> _views;

        /// <summary>
        /// Graphview ocunt
        /// </summary>
        private int graphCount;

        /// <summary>
        /// Device setting range variables
        /// </summary>
        private DeviceSettingRangeModel testVariable;

        /// <summary>
        /// Each Models.DeviceModel built in Connect and OnSimulationConnect is handed the
        /// MultiDeviceParameters instance held here at that moment.
        /// </summary>
        private MultiDeviceParameters multideviceParams;

        /// <summary>
        /// Connect and OnSimulationConnect each replace this with a new MiBEAMOptionParams, fill it
        /// through GetMiBEAMOptions and pass it into the new device's model. It therefore describes
        /// the most recently connected device, whichever device is selected later.
        /// </summary>
        private MiBEAMOptionParams _MiBEAMOptions;

        /// <summary>
        /// Is ERDA device
        /// </summary>
        private bool isERDADevice;

        /// <summary>
        /// Is SER device
        /// </summary>
        private bool isSERDevice;

        /// <summary>
        /// Help file name
        /// </summary>
        private string helpFileName;

        /// <summary>
        /// Dark theme colors
        /// </summary>
        private string darkR = "pack://application:,,,/MiBEAM;component/Themes/GrayThemeColors.xaml";

        /// <summary>
        /// Light theme colors
        /// </summary>
        private string lightR = "pack://application:,,,/MiBEAM;component/Themes/LightThemeColors.xaml";

        /// <summary>
        /// Common resource dictionaries
        /// </summary>
        private List<string> resources = new List<string>();

        #region Views/Props

        /// <summary>
        /// device communication service
        /// </summary>
        public DeviceCommunicationService DeviceCommunicationService
        {
            get { return deviceCommunicationService; }
            set { deviceCommunicationService = value; }
        }

        /// <summary>
        /// user selected settings
        /// </summary>
        internal Properties.Settings ApplicationSettings { get; set; }

        /// <summary>
        /// colelction of messages
        /// </summary>
        public ObservableCollection<MessageItem> Messages { get; set; }
        /// <summary>
        /// multi device list
        /// </summary>
        public ObservableCollection<Models.DCRegenDevice> MultiDeviceList
        {
            get
            {
                return multiDeviceList;
            }
            set
            {
                multiDeviceList = value;
            }
        }

        /// <summary>
        /// multi device list selected
        /// </summary>
        public ObservableCollection<Models.DCRegenDevice> SelectedDeviceList
        {
            get
            {
                return selectedDeviceList;
            }
            set
            {
                // The setter needs a non-null collection, because it reads Count right after
                // storing the value. UpdateSelectedDevices replaces the list through this setter.
                this.selectedDeviceList = value;
                this.OnPropertyChanged("SelectedDeviceList");

                // Update the Overview Identification View based on Device Count
                // If SelectedDeviceList count is > 1 then it is MultiDevice mode, Else, single device mode.
                if (this.selectedDeviceList.Count > 1)
                {
                    // A count of zero or one sends nothing, so going back to a single device is
                    // not announced from here. The message goes out only when the new list holds
                    // two or more devices.
                    WeakReferenceMessenger.Default.Send<MultiDeviceViewUpdateMessageItem>();
                }

            }
        }


        /// <summary>
        /// visible on device loaded
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                this.isVisible = value;
                this.OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Name of the application
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return this.appName;
            }
            set
            {
                this.appName = value;
                this.OnPropertyChanged("ApplicationName");
            }
        }

        /// <summary>
        /// Simple result of operation, success or fail
        /// </summary>
        private SimpleOperationResult SimpleOperationResult
        {
            // Connect and OnSimulationConnect each replace this object when they start and return
            // that same instance. A result a caller already holds is not changed by later calls.
            get;
            set;
        }


        /// <summary>
        /// Selected device
        /// </summary>
        public Models.DCRegenDevice SelectedDevice
        {
            get
            {
                return this.selectedDevice;
            }
            set
            {
                this.selectedDevice = value;

                // A null device skips the view updates but still raises the change. A non-null
                // device must have a DeviceView as its View, with a DeviceViewViewModel as that
                // view's DataContext, because the as-casts are dereferenced at once. The view
                // model, the device view and its steady-state context all point at the device's
                // model before listeners hear of the change.
                if (this.selectedDevice != null)
                {
                    // Updates some properties to the device 
                    // overview as screen updates are migrated from Legacy View
                    ((this.selectedDevice.View as DeviceView).DataContext as DeviceViewViewModel).SelectedDevice = this.selectedDevice.Device;

                    (this.selectedDevice.View as DeviceView).UpdateDeviceView(this.selectedDevice.View);
                    (this.selectedDevice.View as DeviceView).UpdateSteadyStateDeviceContext(this.selectedDevice.Device);
                }
                // The change is raised only after the view has been updated, so handlers see a
                // view that already shows the new device.
                this.RaisePropertyChanged("SelectedDevice");
            }
        }


        /// <summary>
        /// Device count
        /// </summary>
        public int ConnectedDevices
        {
            get
            {
                return this.connectedDevices;
            }
            set
            {
                this.connectedDevices = value;
                this.RaisePropertyChanged("ConnectedDevices");
            }
        }

        /// <summary>
        /// this is the item that notes down all the settings that will be saved into the serial
        /// </summary>
        public ObservableCollection<DeviceConnectionSettings> ConnctionSettingsToSave { get; set; }

        /// <summary>
        /// List of theme available
        /// </summary>
        public List<KeyValue> Themes { get; set; }

        /// <summary>
        /// Selected Theme of the user
        /// </summary>
        public KeyValue SelectedTheme
        {
            get { return this.selectedTheme; }
            set
            {
                this.selectedTheme = value;
                this.RaisePropertyChanged("SelectedTheme");
                // The Value text is compared, so the list entry named "Black" still selects the
                // dark theme because its Value is ThemeName.Dark.ToString(), which is "Dark". Any
                // other Value falls to the light theme.
                if (this.selectedTheme.Value == "Dark")
                {
                    this.ChangeTheme(ThemeName.Dark);
                }
                else
                {
                    this.ChangeTheme(ThemeName.Light);
                }
            }
        }



        /// <summary>
        /// File path
        /// </summary>
        public string Filepath
        {
            get { return this.filepath; }
            set
            {
                this.filepath = value;
                this.RaisePropertyChanged("Filepath");
            }
        }

        /// <summary>
        /// Device number property
        /// </summary>
        public int DNo
        {
            get { return this.dNo; }

            set
            {
                // Holds the number given to the most recent device. Connect and
                // OnSimulationConnect each add one to it and store the result back, and nothing in
                // this class lowers it when a device closes, so numbers are not reused within a
                // session.
                dNo = value;

                this.RaisePropertyChanged("DNo");
            }
        }



        public string DName
        {
            get { return this.dName; }
            set
            {
                // The constructor sets this once from DNo at that moment ("Chassis - 1"), and
                // Connect copies it into each live device's ChassisName. Demo devices build their
                // own name from DNo instead.
                dName = value;

                this.RaisePropertyChanged("DName");
            }
        }
        /// <summary>
        /// Is Loading
        /// </summary>
        public bool IsLoading
        {
            get { return this._isLoading; }
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }


        /// <summary>
        /// Connection busy indicator
        /// </summary>
        public bool IsConnectionLoading { get => this.isConnectionLoading; set { this.isConnectionLoading = value; this.RaisePropertyChanged("IsConnectionLoading"); } }


        public bool MessagePanelOpen { get => this._messagePanelOpen; set { this._messagePanelOpen = value; this.OnPropertyChanged("MessagePanelOpen"); } }

        #endregion

        #region Commands
        /// <summary>
        /// change theme RadMenu Item
        /// </summary>
        public RelayCommand ChangeThemeCommnand { get; set; }

        /// <summary>
        /// Command to show help document on PDF 
        /// </summary>
        public RelayCommand ShowHelpDocumentCommand { get; set; }

        /// <summary>
        /// Load demo device Command RadMenu Item 
        /// </summary>
        public RelayCommand LoadDemoDeviceCommnand { get; set; }

        /// <summary>
        /// Save the serial settings 
        /// </summary>
        public RelayCommand SaveConnectionSettings { get; set; }

        /// <summary>
        /// Observale collectin to hold all the measurement user controls
        /// </summary>
        public ObservableCollection<UserControl> GraphViews { get => this._views; set { this._views = value; this.OnPropertyChanged("GraphViews"); } }

        /// <summary>
        /// to count the number of graphviews
        /// </summary>
        public int GraphCount { get => this.graphCount; set { this.graphCount = value; this.OnPropertyChanged("GraphCount"); } }



        #endregion

        /// <summary>
        /// Device control vraibales
        /// </summary>
        public DeviceSettingRangeModel TestVeriable { get => this.testVariable; set { this.testVariable = value; this.OnPropertyChanged("TestVeriable"); } }

        /// <summary>
        /// MultiDeviceparameters
        /// </summary>
        public MultiDeviceParameters MultiDeviceParams { get => this.multideviceParams; set { this.multideviceParams = value; this.OnPropertyChanged("MultiDeviceParams"); } }

        /// <summary>
        /// Identify the options available with firmware and device combination
        /// </summary>
        public MiBEAMOptionParams MiBEAMOptions { get => this._MiBEAMOptions; set { this._MiBEAMOptions = value; this.OnPropertyChanged("MiBEAMOptions"); } }

        /// <summary>
        /// error on tft communication
        /// </summary>
        public bool TFTPError { get; set; }

        /// <summary>
        /// TFTP Server open or not
        /// </summary>
        public bool TFTPServerOpen { get; set; }

        /// <summary>
        /// To identify the injected device is ERDA Device
        /// </summary>
        public bool IsERDADevice { get => isERDADevice; set { isERDADevice = value; OnPropertyChanged("IsERDADevice"); } }

        /// <summary>
        /// To identify the injected device is Standard Device
        /// </summary>
        public bool IsSERDevice { get => isSERDevice; set { isSERDevice = value; OnPropertyChanged("IsSERDevice"); } }

        /// <summary>
        /// Default ViewModel Constructor
        /// </summary>
        public MainViewViewModel()
        {
            // Order matters in this constructor. The device description controller is set up
            // before any model lookup. The collections exist before their setters or handlers
            // touch them. The common resource list is filled before SelectedTheme is set, because
            // that setter rebuilds the merged dictionaries from it straight away.
            this.TFTPServerOpen = false;
            this.IsERDADevice = false;
            this.IsSERDevice = false;
            DeviceDescriptionController.Initialize("MIB");
            this.ApplicationSettings = Properties.Settings.Default;
            this.MultiDeviceParams = new MultiDeviceParameters();
            //instantiate all your objects

            this.MultiDeviceList = new ObservableCollection<Models.DCRegenDevice>();
            // Assigning through the property raises the SelectedDeviceList change; with an empty
            // list no multi-device message is sent.
            this.SelectedDeviceList = new ObservableCollection<Models.DCRegenDevice>();
            this.ConnctionSettingsToSave = new ObservableCollection<Models.DeviceConnectionSettings>();
            this.Messages = new ObservableCollection<MessageItem>();


            // RegisterAll subscribes this instance as IRecipient<MessageItem>, so every
            // MessageItem sent through the default messenger reaches Receive. The messenger holds
            // the recipient only weakly.
            WeakReferenceMessenger.Default.RegisterAll(this);


            // Load all common resources
            this.loadResourceDictionaries();

            this.ChangeThemeCommnand = new RelayCommand(() =>
            {
                this.onChangeTheme();
            });

            this.ShowHelpDocumentCommand = new RelayCommand(() =>
            {
                this.onShowHelp();
            });


            // Close, busy and connection-busy requests arrive as messages rather than method
            // calls, so any view can send them without a reference to this view model.
            WeakReferenceMessenger.Default.Register<CloseDeviceMessageItem>(this, (ob, item) =>
            {
                this.OnDeviceClose(item);
            });

            WeakReferenceMessenger.Default.Register<IsLoadingMessageItem>(this, (ob, item) =>
            {
                this.UpdateBusyStatus(item);
            });

            WeakReferenceMessenger.Default.Register<ConnectionLoadingMessageItem>(this, (ob, item) =>
            {
                this.UpdateConnectionStatus(item);
            });

            // Adding Themes
            this.Themes = new List<KeyValue>();
            // Display names and Values differ: "Black" carries the Value "Dark", and that Value is
            // what SelectedTheme and onChangeTheme compare against.
            this.Themes.Add(new KeyValue() { Name = "Light", Value = ThemeName.Light.ToString() });
            this.Themes.Add(new KeyValue() { Name = "Black", Value = ThemeName.Dark.ToString() });
            // A new KeyValue is assigned here, not the entry from Themes. Setting it applies the
            // dark theme at once through ChangeTheme, which needs the common dictionaries to be in
            // resources already.
            this.SelectedTheme = new KeyValue() { Name = "Black", Value = ThemeName.Dark.ToString() };

            // Load demo device
            this.LoadDemoDeviceCommnand = new RelayCommand(() =>
            {
                // The command passes a model with no dashes, so onLoadDemoDevice uses it unchanged
                // as the model ID.
                this.onLoadDemoDevice("MIB1500");
            });

            // Save Connection to xml
            this.SaveConnectionSettings = new RelayCommand(() =>
            {
                this.onSaveSettings();
            });
            // Default target for onSaveSettings when the save dialog returns no file name.
            this.FileName = Environment.CurrentDirectory + "\\dummy1.csv";

            // testing Count
            if (this.multiDeviceList.Count() > 0)
            {
                // The list was created empty just above, so construction always ends with
                // IsVisible false. The same count test runs again after every connect and close.
                this.IsVisible = true;
            }
            else
            {
                this.IsVisible = false;
            }
            // The busy indicator starts on. Later, only IsLoadingMessageItem messages handled by
            // UpdateBusyStatus change it.
            this.IsLoading = true;
            // DNo is still 0 here, so DName becomes "Chassis - 1".
            this.DName = "Chassis - " + (this.DNo + 1).ToString();

            this.ShowGraphCommand = new RelayCommand(() =>
            {
                this.OnShowGraph();
            });

            this.GraphViews = new ObservableCollection<UserControl>();
            // The handler is attached after the collection is assigned, so every later add or
            // remove keeps GraphCount and each saved entry's GraphPlotsCount in step.
            this.GraphViews.CollectionChanged += this.GraphViews_CollectionChanged;


            this.ShowMPPTMeasurementCommand = new RelayCommand(() =>
            {
                this.OnShowMPPT();
            });




            // For deciding the window title and appliaction modes
            if (this.ApplicationSettings.ApplicationType.ToUpper() == "Standard".ToUpper())
            {
                // ApplicationType is compared without regard to case. "All" shares the Standard
                // title, and a value matching none of the four leaves ApplicationName null.
                this.ApplicationName = "VIRTUAL PANELS";
            }
            else if (this.ApplicationSettings.ApplicationType.ToUpper() == "PvSim".ToUpper())
            {
                this.ApplicationName = "PV-SIM APPLICATION";
            }
            else if (this.ApplicationSettings.ApplicationType.ToUpper() == "Battery".ToUpper())
            {
                this.ApplicationName = "BATTERY APPLICATION";
            }
            else if (this.ApplicationSettings.ApplicationType.ToUpper() == "All".ToUpper())
            {
                this.ApplicationName = "VIRTUAL PANELS";
            }



            this.TestVeriable = new DeviceSettingRangeModel();

            // Default help path. DisplayHelpContent chooses the path again from ApplicationType
            // each time help is opened.
            this.HelpFileName = Environment.CurrentDirectory + @"\Mi-BEAM_VirtualPanels_Help.chm";
        }

        /// <summary>
        /// Reads values from the device
        /// </summary>
        readonly ReadValue ReadValue = new ReadValue();

        /// <summary>
        /// Needs a selected device. It reads the system fault status through the live-update reader
        /// with no cancellation. GetFaults is asked to parse that text only when CheckFault reports
        /// a fault in it.
        /// </summary>
        public void getSystFaultData()
        {
            string SystFaultdata = ReadValue.ReadStringLiveUpdate(SelectedDevice.Device, CommandNames.SystemFaultStatus, CancellationToken.None);

            bool faultpresent = SelectedDevice.Device.Module.DeviceFault.CheckFault(SystFaultdata);
            if(faultpresent )
            {
                SelectedDevice.Device.Module.DeviceFault.GetFaults(SystFaultdata);
            }
            


        }

        /// <summary>
        /// Graph view changed
        /// Updates the graph count and stores it on every saved connection setting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GraphViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs on any add, remove, replace or reset. Every saved connection entry gets the
            // same count as text; for example, three graph views write "3" into each entry, so a
            // file saved afterwards records the current number of plots.
            this.GraphCount = this.GraphViews.Count();

            foreach (DeviceConnectionSettings device in this.ConnctionSettingsToSave)
            {
                device.GraphPlotsCount = this.GraphCount.ToString();
            }
        }

        /// <summary>
        /// Collects the messages sent from anywhere in the program for the message panel. They
        /// may come from worker threads, so the bound list is changed on the dispatcher.
        /// </summary>
        public void Receive(MessageItem message)
        {
            // BeginInvoke queues the add on the UI dispatcher and returns at once. Senders on
            // worker threads are not blocked, and the bound collection is changed on the UI
            // thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Messages.Add(message);
            }));
        }

        /// <summary>
        /// update all device that are selected
        /// </summary>
        /// <param name="SelectedDevices"></param>
        public void UpdateSelectedDevices(ObservableCollection<Models.DCRegenDevice> SelectedDevices)
        {
            // Goes through the SelectedDeviceList setter, so a list of two or more devices also
            // sends MultiDeviceViewUpdateMessageItem.
            this.SelectedDeviceList = SelectedDevices;
        }

        /// <summary>
        /// Update busy status
        /// </summary>
        /// <param name="item"></param>
        private void UpdateBusyStatus(Models.IsLoadingMessageItem item)
        {
            // IsLoading follows CanDemoDeviceLoad exactly as sent: true shows the busy indicator
            // and false hides it.
            this.IsLoading = item.CanDemoDeviceLoad;
        }

        private void UpdateConnectionStatus(ConnectionLoadingMessageItem item)
        {
            this.IsConnectionLoading = item.IsConnectionLoading;
        }


        /// <summary>
        /// close all devices
        /// </summary>
        public void OnAllDeviceClose()
        {
            // Each device looks itself up again by DeviceID, drops the saved connection entry
            // whose DeviceNo holds that Guid, and is disconnected.
            foreach (var device in this.multiDeviceList)
            {
                Models.DCRegenDevice deviceToRemove = this.MultiDeviceList.FirstOrDefault(x => x.DeviceID == device.DeviceID);
                DeviceConnectionSettings settings = this.ConnctionSettingsToSave.FirstOrDefault(x => x.DeviceNo == deviceToRemove.DeviceID);
                this.ConnctionSettingsToSave.Remove(settings);
                deviceToRemove.Device.CommunicationService.Disconnect();
            }
            // The list is emptied only after the loop, because changing a collection while it is
            // being enumerated throws.
            this.MultiDeviceList.RemoveAll();
            // Listeners get the now empty list so device panels can clear. SelectedDevice is not
            // reset here.
            WeakReferenceMessenger.Default.Send<UpdateLoadedDevice>(new Models.UpdateLoadedDevice() { Device = this.multiDeviceList });
            WeakReferenceMessenger.Default.Send<MessageItem>(new MessageItem() { MessageType = MessageType.Information, Data = "All Devices has been removed" });
        }

        private void OnDeviceClose(CloseDeviceMessageItem closeDevice)
        {

            Guid deviceID = closeDevice.GUID;

            // removin
            Models.DCRegenDevice deviceToRemove = this.MultiDeviceList.FirstOrDefault(x => x.DeviceID == deviceID);
            // An unknown Guid skips the removal but still refreshes visibility and sends the
            // device list update, without the removed-device message.
            if (deviceToRemove != null)
            {
                try
                {
                    deviceToRemove.Device.CommunicationService.Disconnect();
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(ex, ex.Message);
                }
                finally
                {
                    // The index is taken before removal so that a neighbour can be selected.
                    // Removing the third of four devices (index 2) selects the one now at index 1,
                    // the device that came before it; removing the first selects whatever is now
                    // first.
                    int Index = this.MultiDeviceList.IndexOf(deviceToRemove);

                    _ = this.MultiDeviceList.Remove(deviceToRemove);


                    // When no devices are left, SelectedDevice keeps pointing at the removed
                    // device.
                    if (this.MultiDeviceList.Count > 0)
                    {
                        if (Index > 0)
                        {
                            this.SelectedDevice = this.MultiDeviceList[Index - 1];
                        }
                        else
                        {
                            this.SelectedDevice = this.MultiDeviceList[0];
                        }
                    }

                    // remove the setting
                    Models.DeviceConnectionSettings settings = this.ConnctionSettingsToSave.FirstOrDefault(x => x.DeviceNo == deviceToRemove.DeviceID);
                    // Because this runs in the finally block, the device leaves the list and its
                    // saved entry is dropped even when Disconnect threw and was logged.
                    this.ConnctionSettingsToSave.Remove(settings);
                }

            }

            if (this.MultiDeviceList.Count() > 0)
            {
                this.IsVisible = true;
            }
            else
            {
                this.IsVisible = false;
            }

            WeakReferenceMessenger.Default.Send<UpdateLoadedDevice>(new Models.UpdateLoadedDevice() { Device = this.multiDeviceList });
            if (deviceToRemove != null)
            {
                // The panel message names the device by its model text, not by its number.
                WeakReferenceMessenger.Default.Send<MessageItem>(new MessageItem() { MessageType = MessageType.Information, Data = string.Format("Device: {0} has been removed", deviceToRemove.Device.DeviceInfo.Model) });
            }
        }

        /// <summary>
        /// Connect gemulaor
        /// </summary>
        /// <param name="DeviceModel"></param>
        /// <returns></returns>
        /// 

        public void onLoadDemoDevice(string DeviceModel)
        {
            // Builds a model description for a demo device from a model string and passes the
            // controller's resulting current model to OnSimulationConnect. A null model string
            // falls back to a fixed model ID.
            DeviceModelBase deviceModelBase = new DeviceModelBase() { Description = "Cyrivik" };

            // decompose the Model  
            if (DeviceModel == null)
            {
                DeviceModel = "MIB15003750";
            }
            else if (DeviceModel.Contains("-"))
            {
                string[] arr = DeviceModel.Split("-");
                // A dashed model is collapsed to its first part followed by the next three parts
                // as integers, which drops leading zeros: "X-015-02-3" becomes "X" + "15" + "2" +
                // "3", that is "X1523". Such a string needs at least four parts with numeric
                // second to fourth parts; otherwise the indexing or int.Parse throws out of this
                // method.
                DeviceModel = arr[0] + int.Parse(arr[1]).ToString() + int.Parse(arr[2]).ToString() + int.Parse(arr[3]).ToString();
            }

            deviceModelBase.Name = DeviceModel;
            deviceModelBase.ID = DeviceModel;
            deviceModelBase.SerialNo = "12345";
            deviceModelBase.FirmwareRevision = "1.01-1.01,1.01";

            DeviceDescriptionController.GetCurrentDeviceModel();
            // The controller's current model is switched by ID and then read back. The returned
            // model, not deviceModelBase, is what the demo connection uses.
            DeviceDescriptionController.SetDeviceModelByModelId(deviceModelBase.ID);
            DeviceCommunication.DeviceDescription.Entities.DeviceModel deviceModel = DeviceDescriptionController.GetCurrentDeviceModel();

            this.OnSimulationConnect(deviceModel);
        }

        public static void SaveDataToXML(object obj, string filename)
        {
            // Serializes using the runtime type of obj, so element names follow the actual
            // collection type. The StreamWriter creates the file, or overwrites it from the start.
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(obj.GetType());
            TextWriter tw = new StreamWriter(filename);
            xs.Serialize(tw, obj);
            tw.Close();
        }

        private void onSaveSettings()
        {

            // The dialog result itself is ignored; only whether FileName is non-empty matters. A
            // cancelled dialog keeps the previous FileName, which at first is dummy1.csv in the
            // working directory, and the entries are written there.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = ".xml";
            dialog.Filter = "(*.xml)|*.xml";           // Filter files by extension
            _ = dialog.ShowDialog();
            if (!string.IsNullOrEmpty(dialog.FileName))
            {
                this.FileName = dialog.FileName;
            }
            this.Filepath = this.FileName;
            // An existing file is emptied before writing. Either way, the whole
            // ConnctionSettingsToSave list is serialized to Filepath.
            if (File.Exists(this.FileName))
            {
                File.WriteAllText(this.FileName, string.Empty);
                SaveDataToXML(this.ConnctionSettingsToSave, this.Filepath);
            }
            else
            {
                SaveDataToXML(this.ConnctionSettingsToSave, this.Filepath);
            }



        }

        /// <summary>
        /// Dialog result for TFTP server opern
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConfirmationTFTPDialogResult(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            // Your Code For User Feedback
            if (e.DialogResult.GetValueOrDefault())
            {
                // Reached when the user picks "Close and Retry" on the TFTP confirmation.
                // Cancelling or closing the window returns without any change.
                try
                {
                    // A successful start replaces TFTPServer and clears TFTPError. Devices built
                    // earlier keep the TFTPServer and TFTPError values they were given at connect
                    // time.
                    this.TFTPServer = new TFTPTransfer();
                   
                    this.TFTPError = false;
                }
                catch (Exception x)
                {

                    // Only the socket-in-use message is handled. It sets TFTPError and shows the
                    // same confirmation again with this method as its Closed handler, so the user
                    // can keep retrying until the start works or they skip. Any other exception is
                    // dropped with TFTPError unchanged.
                    if (x.Message == "Only one usage of each socket address (protocol/network address/port) is normally permitted.")
                    {
                        this.TFTPError = true;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {

                            string Output_Status = "TFTP is already running in another protocol." + Environment.NewLine + " Some Functionality may have limited Access ";
                            DialogParameters dialogParameters = new DialogParameters
                            {
                                Content = Output_Status,
                                OkButtonContent = "Close and Retry",
                                CancelButtonContent = "Skip and Continue"
                            };
                            dialogParameters.Closed += this.OnConfirmationTFTPDialogResult;
                            dialogParameters.Owner = System.Windows.Application.Current.MainWindow;
                            RadWindow.Confirm(dialogParameters);
                        }));
                    }
                }
            }
            else
            {

                return;
            }
        }


        /// <summary>
        /// Connect device object
        /// </summary>
        /// <param name="connectionSettings">connection paramters</param>
        /// <param name="enteredChassisAddr">chassi number</param>
        /// <returns></returns>
        public SimpleOperationResult Connect(ConnectionSettings connectionSettings, int enteredChassisAddr)
        {
            // test if the communication is established
            this.SimpleOperationResult = new SimpleOperationResult();
            // One Guid ties together the DeviceView, the DCRegenDevice and the saved
            // DeviceConnectionSettings entry; the close handlers use it to find each of them.
            Guid UniqueDeviceId = Guid.NewGuid();

            // start Tftp server if not started
            if ((this.ApplicationSettings.ApplicationType.ToUpper() == "PvSim".ToUpper()) || (this.ApplicationSettings.ApplicationType.ToUpper() == "All".ToUpper()))
            {
                // TFTPServerOpen is set before the attempt, so later Connect calls do not try
                // again after a failed start; only the confirmation dialog retries. For other
                // application types this block is skipped and TFTPServer stays as it is, null if
                // it was never started.
                if (!this.TFTPServerOpen)
                {
                    this.TFTPServerOpen = true;
                    try
                    {
                        this.TFTPServer = new TFTPTransfer();
                        this.TFTPError = false;

                    }
                    catch (Exception x)
                    {

                        if (x.Message == "Only one usage of each socket address (protocol/network address/port) is normally permitted.")
                        {
                            this.TFTPError = true;
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {

                                string outputStatus = "TFTP is already running in another protocol." + Environment.NewLine + " Some Functionality may have limited Access ";
                                DialogParameters dialogParameters = new DialogParameters
                                {
                                    Content = outputStatus,
                                    OkButtonContent = "Close and Retry",
                                    CancelButtonContent = "Skip and Continue"
                                };
                                dialogParameters.Closed += this.OnConfirmationTFTPDialogResult;
                                dialogParameters.Owner = System.Windows.Application.Current.MainWindow;

                                RadWindow.Confirm(dialogParameters);
                            }));
                        }
                    }
                }
            }

            try
            {
                DeviceCommunicationService communicationService = new DeviceCommunicationService(false, connectionSettings);

                DeviceIdentificationInfo DeviceInfo = new DeviceIdentificationInfo();
                this.MiBEAMOptions = new MiBEAMOptionParams();
                // Connect returns the identification info that the firmware tests below depend on.
                // If it throws, no device has been added and the catch blocks report the failure.
                DeviceInfo = communicationService.Connect(connectionSettings, enteredChassisAddr);


                // Set the operation as success
                this.SimpleOperationResult.IsOperationSuccessful = true;

                string ConfigValue = "";

                // Where the option word comes from depends on firmware. A communication controller
                // of at least 5.072 together with firmware of at least 4.103 reads it from the
                // device. Otherwise firmware 9.0 or later gets one fixed word and everything else
                // gets another. The first test wins, so firmware 9.5 with controller 5.1 reads
                // from the device.
                if ((Convert.ToDouble(DeviceInfo.CommunicationController) >= 5.072) && (Convert.ToDouble(DeviceInfo.FirmWareRevision) >= 4.103))
                {
                    //We will read 3 times and we will take whichever calues that is correct.
                    for (int i = 1; i <= 3; i++)
                    {
                        // Up to three reads are made. The first successful, non-empty reply is
                        // decoded and kept, and the loop stops. A failed or empty reply is turned
                        // into an exception so that it takes the same logging path as a transport
                        // error; for example, a failed first read followed by a good second read
                        // decodes the second reply.
                        try
                        {
                            // Bypass the connection reader
                            ReadOperationResult response = communicationService.ReadWithoutUpdatingBusMonitor("CAL:SYST:CONFIG?");
                            if (response.IsOperationSuccessful)
                            {
                                if (!string.IsNullOrEmpty(response.DeviceValue))
                                {
                                    this.GetMiBEAMOptions(response.DeviceValue, this.MiBEAMOptions);
                                    ConfigValue = response.DeviceValue;
                                    break;
                                }
                                else
                                {
                                    throw new System.Exception("Data is empty");
                                }
                            }
                            else
                            {
                                throw new System.Exception("Read failed");
                            }
                        }
                        catch (Exception ex)
                        {
                            DeviceCommunication.Logging.Logger.Log(Logger.LogSeverity.Debug,ex.Message);
                            // After the third failure, the default word used for older firmware is
                            // decoded, so this path ends with ConfigValue set.
                            if (i == 3)
                            {
                                this.GetMiBEAMOptions("#HFC7FFF3F", this.MiBEAMOptions);
                                ConfigValue = "#HFC7FFF3F";
                                break;
                            }
                        }

                    }

                }
                else if (Convert.ToDouble(DeviceInfo.FirmWareRevision) >= 9.0)
                {
                    // ConfigValue keeps the raw word because later checks look for the text
                    // A47FCF21 in it, ignoring case, to decide ChassisType_Applicable and
                    // IsERDADevice.
                    this.GetMiBEAMOptions("#HA47FCF21", this.MiBEAMOptions);
                    ConfigValue = "#HA47FCF21";
                }
                else
                {
                    this.GetMiBEAMOptions("#HFC7FFF3F", this.MiBEAMOptions);
                    ConfigValue = "#HFC7FFF3F";
                }



                // Everything that creates views or touches the bound device list runs on the
                // dispatcher, since DeviceView is a WPF control. Invoke waits for this block, and
                // an exception thrown inside it comes back to this method's catch after
                // IsOperationSuccessful was already set true.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                  {
                      DeviceView deviceView = new DeviceView();

                      // Create a new DCRegenDevice 
                      DCRegenDevice NewDevice = new DCRegenDevice();


                      // The device model is given the current TFTPServer, the application type,
                      // the shared MultiDeviceParams and the options decoded during this connect.
                      Models.DeviceModel deviceModel = new Models.DeviceModel(this.TFTPServer, Models.ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ApplicationType, this.MultiDeviceParams, this.MiBEAMOptions); ;

                      // The DeviceView and the DCRegenDevice share the Guid made at the start of
                      // Connect.
                      deviceView.SetDeviceID(UniqueDeviceId);
                      NewDevice.DeviceID = UniqueDeviceId;
                      NewDevice.View = deviceView;
                      NewDevice.Device = deviceModel;
                      NewDevice.Device.CommunicationService = communicationService;
                      NewDevice.Device.ConnectionParam = connectionSettings;
                      NewDevice.Device.IsConnected = true;

                      // Every live device takes DName as its chassis name; the constructor set
                      // DName once.
                      DeviceInfo.ChassisName = this.DName;
                      NewDevice.Device.DeviceInfo = DeviceInfo;

                      NewDevice.Device.DeviceParam = communicationService.communication.GetSimParameters();

                      NewDevice.Device.Module.ConnectionStatusMode = ConnectionStatusEnum.LIVE;
                      NewDevice.Device.Module.ChassisNumber = enteredChassisAddr;

                      NewDevice.Device.TFTPError = this.TFTPError;

                      if (this.MultiDeviceList != null)
                      {
                          // The new device gets DNo + 1, and DNo moves to that value; with two
                          // earlier devices, this one is number 3.
                          deviceModel.DeviceNo = this.DNo + 1;
                          this.DNo = deviceModel.DeviceNo;
                      }
                      else
                      {
                          deviceModel.DeviceNo = this.DNo + 1;
                          this.DNo = deviceModel.DeviceNo;
                      }

                      deviceModel.IsDemoDevice = false;
                      deviceModel.IsDeviceErrorCheck = true;
                      // Error checking is switched on in the model and copied into the
                      // communication service.
                      communicationService.ErrorCheck = deviceModel.IsDeviceErrorCheck;

                      // The device is added before SelectedDevice is set, so UpdateLoadedDevice
                      // listeners already have it when it becomes selected.
                      this.MultiDeviceList.Add(NewDevice);

                      if (this.multiDeviceList.Count() > 0)
                      {
                          this.IsVisible = true;
                      }
                      else
                      {
                          this.IsVisible = false;
                      }

                      // Listeners receive the whole device list, including the new device.
                      WeakReferenceMessenger.Default.Send<Models.UpdateLoadedDevice>(new Models.UpdateLoadedDevice() { Device = this.multiDeviceList });


                      // Setting SelectedDevice pushes the device into its DeviceView before
                      // UpdateDevice fills the model from DeviceInfo. The reads below all go
                      // through SelectedDevice, so they target this new device.
                      this.SelectedDevice = NewDevice;
                      this.SelectedDevice.Device.UpdateDevice(DeviceInfo);

                      // Data logs go to a Datalog folder under the working directory, created the
                      // first time it is needed.
                      string FolderLocation = Environment.CurrentDirectory + "\\Datalog";
                      if (!Directory.Exists(FolderLocation))
                      {
                          Directory.CreateDirectory(FolderLocation);
                      }


                      this.SelectedDevice.Device.DataLoggingFolderpath = FolderLocation;

                      // ChassisCount is read from the device and decides whether the chassis type
                      // branches below change the options.
                      this.SelectedDevice.Device.Module.ChassisCount = this.ReadValue.ReadDoubleLiveUpdate(this.SelectedDevice.Device, CommandNames.ChassisCount, CancellationToken.None);

                      string configValue = this.ReadValue.ReadStringLiveUpdate(this.SelectedDevice.Device, CommandNames.IdentifyFirmware, CancellationToken.None);
                      if (configValue != null)
                      {
                          // split response
                          string[] Versions = configValue.Split(",");
                          // The firmware identity reply must have exactly ten comma-separated
                          // fields, mapped by position: 0 system interface, 1 to 6 the primary and
                          // secondary controllers of modules 1 to 3, 7 fan controller, 8
                          // communication controller, 9 front panel. A null reply, or any other
                          // field count, keeps the values Connect returned.
                          if (Versions.Length == 10)
                          {
                              this.SelectedDevice.Device.DeviceInfo.CommunicationController = Versions[8].Trim();
                              this.SelectedDevice.Device.DeviceInfo.SystemInterface = Versions[0].Trim();
                              this.SelectedDevice.Device.DeviceInfo.FrontPanel = Versions[9].Trim();
                              this.SelectedDevice.Device.DeviceInfo.FanController = Versions[7].Trim();
                              this.SelectedDevice.Device.DeviceInfo.PrimaryController_Mod1 = Versions[1].Trim();
                              this.SelectedDevice.Device.DeviceInfo.SecondaryController_Mod1 = Versions[2].Trim();
                              this.SelectedDevice.Device.DeviceInfo.PrimaryController_Mod2 = Versions[3].Trim();
                              this.SelectedDevice.Device.DeviceInfo.SecondaryController_Mod2 = Versions[4].Trim();
                              this.SelectedDevice.Device.DeviceInfo.PrimaryController_Mod3 = Versions[5].Trim();
                              this.SelectedDevice.Device.DeviceInfo.SecondaryController_Mod3 = Versions[6].Trim();
                          }
                      }

                      // Copies this view model's ERDA and SER flags into the device. IsERDADevice
                      // is then decided again from ConfigValue further down.
                      this.SelectedDevice.Device.IsERDADevice = this.IsERDADevice;
                      this.SelectedDevice.Device.IsSERDevice = this.IsSERDevice;


                      // This slew test uses the CommunicationController just re-read from the
                      // firmware reply, which can differ from the one used to choose how
                      // ConfigValue was obtained.
                      if ((Convert.ToDouble(this.SelectedDevice.Device.DeviceInfo.CommunicationController) >= 5.072) && (Convert.ToDouble(DeviceInfo.FirmWareRevision) >= 4.103))//changed the communication card to 5.07
                      {
                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.SlewMode_Applicable = true;
                      }
                      else
                      {
                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.SlewMode_Applicable = false;
                      }
                      // Chassis type applies from controller 5.078 and firmware 4.112 upwards.
                      // Below that it is switched off and none of the chassis type reads happen.
                      if ((Convert.ToDouble(this.SelectedDevice.Device.DeviceInfo.CommunicationController) >= 5.078)&&(Convert.ToDouble(DeviceInfo.FirmWareRevision) >= 4.112))
                      {
                          // If ConfigValue contains A47FCF21, chassis type is switched off without
                          // being read, so ChassisTypeStatus, SeriesModeStatus and
                          // IsSeriesSplitPhaseMode are not set here.
                          if (ConfigValue.ToLowerInvariant().Contains("A47FCF21".ToLowerInvariant()))
                          {
                              this.SelectedDevice.Device.Module.MiBEAMOptionParams.ChassisType_Applicable = false;
                          }
                          else
                          {
                              this.SelectedDevice.Device.Module.MiBEAMOptionParams.ChassisType_Applicable = true;

                              // determine  the chassis type of two and mmultiple
                              string ChassisTypeDeviceValue = this.ReadValue.ReadStringLiveUpdate(this.SelectedDevice.Device, CommandNames.SystChassisType, CancellationToken.None);

                              // A null chassis type reply leaves all chassis fields unchanged.
                              // Replies are compared in lower case: "parallel" and "series" are
                              // matched exactly, and any other text is labelled as series split
                              // phase.
                              if (ChassisTypeDeviceValue != null)
                              {
                                  if (ChassisTypeDeviceValue.ToLowerInvariant() == "parallel")
                                  {
                                      // For a unified logic, apply the check only for a box connected device (DCPwrCtrlChassCount).
                                      if (this.SelectedDevice.Device.Module.ChassisCount > 1)
                                      {
                                          // With more than one chassis, parallel turns on
                                          // list/ramp, analog programming, isolation relay and
                                          // output sense, overriding the values already on the
                                          // module's options. A single chassis keeps those values.
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.List_Ramp_Applicable = true;
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.AnalogProg_Applicable = true;
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.IsolationRelay_Applicable = true;
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.OutputSense_Applicable = true;
                                      }
                                      // The label is set whatever the chassis count.
                                      this.SelectedDevice.Device.Module.ChassisTypeStatus = "Parallel";
                                  }
                                  else if (ChassisTypeDeviceValue.ToLowerInvariant() == "series")
                                  {
                                      // For a unified logic, apply the check only for a box connected device (DCPwrCtrlChassCount).
                                      if (this.SelectedDevice.Device.Module.ChassisCount > 1)
                                      {
                                          // Series with more than one chassis turns the same four
                                          // options off.
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.List_Ramp_Applicable = false;
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.AnalogProg_Applicable = false;
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.IsolationRelay_Applicable = false;
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.OutputSense_Applicable = false;
                                      }
                                      this.SelectedDevice.Device.Module.ChassisTypeStatus = "Series";
                                      // read the property for series mode (grounded / nongnd
                                      string SeriesStatus = "";
                                      try
                                      {
                                          // A read error is logged and leaves SeriesStatus empty,
                                          // which is then shown as Non Gnd.
                                          SeriesStatus = this.ReadValue.ReadStringLiveUpdate(this.SelectedDevice.Device, CommandNames.PONSSeriesMode, CancellationToken.None);
                                      }
                                      catch (Exception ex)
                                      {
                                          DeviceCommunication.Logging.Logger.Log(Logger.LogSeverity.Debug, ex.Message);
                                      }
                                      // Only a case-insensitive "grounded" gives Grounded. Any
                                      // other reply, or none, is shown as non-grounded.
                                      if (SeriesStatus.ToLowerInvariant() == "grounded")
                                      {
                                          this.SelectedDevice.Device.Module.SeriesModeStatus = "Grounded";
                                      }
                                      else
                                      {
                                          this.SelectedDevice.Device.Module.SeriesModeStatus = "Non Gnd";
                                      }
                                  }
                                  else
                                  {
                                      // For a unified logic, apply the check only for a box connected device (DCPwrCtrlChassCount).
                                      if(this.SelectedDevice.Device.Module.ChassisCount > 1)
                                      {
                                          // Any other chassis type reply with more than one
                                          // chassis also turns the four options off.
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.List_Ramp_Applicable = false;
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.AnalogProg_Applicable = false;
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.IsolationRelay_Applicable = false;
                                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.OutputSense_Applicable = false;

                                      }
                                      
                                      // This label is used for every reply that is neither
                                      // parallel nor series.
                                      this.SelectedDevice.Device.Module.ChassisTypeStatus = "Series Split Ph";
                                      // read the property for series mode (grounded / nongnd
                                      string SeriesStatus = "";
                                      try
                                      {
                                          // Read and mapped the same way as in the series branch:
                                          // only "grounded" gives Grounded.
                                          SeriesStatus = this.ReadValue.ReadStringLiveUpdate(this.SelectedDevice.Device, CommandNames.PONSSeriesMode, CancellationToken.None);
                                      }
                                      catch (Exception ex)
                                      {
                                          DeviceCommunication.Logging.Logger.Log(Logger.LogSeverity.Debug, ex.Message);
                                      }
                                      if (SeriesStatus.ToLowerInvariant() == "grounded")
                                      {
                                          this.SelectedDevice.Device.Module.SeriesModeStatus = "Grounded";
                                      }
                                      else
                                      {
                                          this.SelectedDevice.Device.Module.SeriesModeStatus = "Non Gnd";
                                      }
                                  }

                                  // this is applicable for SERIES SPLIT PHASE AND MULTIPLE Chassis Count 
                                  if ((ChassisTypeDeviceValue.ToLowerInvariant() == "series split phase") && 
                                      (this.SelectedDevice.Device.Module.ChassisCount > 1))
                                  {
                                      // Split phase mode needs the exact reply "series split
                                      // phase" and more than one chassis. Other text that fell
                                      // into the branch above gets the label but not the mode.
                                      this.SelectedDevice.Device.Module.IsSeriesSplitPhaseMode = true;
                                  }
                                  else
                                  {
                                      this.SelectedDevice.Device.Module.IsSeriesSplitPhaseMode = false;
                                  }
                              }
                          }
                      }
                      else
                      {
                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.ChassisType_Applicable = false;
                      }

                      //Generate Model Values

                      string[] ModelGen = this.SelectedDevice.Device.DeviceInfo.Model.Split("-");

                      // IsERDADevice is set from ConfigValue alone, overriding the flag copied
                      // from this view model above. The fixed word chosen for firmware 9.0 or
                      // later contains this text, so those devices get true.
                      if (ConfigValue.ToLowerInvariant().Contains("A47FCF21".ToLowerInvariant()))
                      {
                          this.SelectedDevice.Device.IsERDADevice = true;
                      }
                      else
                      {
                          this.SelectedDevice.Device.IsERDADevice = false;
                      }

                      // When the model's first dash-separated part matches the prefix (ignoring
                      // case), its second part must parse as an integer, and only 1500 or 2000
                      // makes ParallelMode_Applicable true. Any other number, or another prefix,
                      // sets it false.
                      if (ModelGen[0].ToLower() == "MIB".ToLower())
                      {
                          if (int.Parse(ModelGen[1]) == 1500 || int.Parse(ModelGen[1]) == 2000)
                          {
                              this.SelectedDevice.Device.Module.MiBEAMOptionParams.ParallelMode_Applicable = true;

                          }
                          else
                          {
                              this.SelectedDevice.Device.Module.MiBEAMOptionParams.ParallelMode_Applicable = false;
                          }
                      }
                      else
                      {
                          this.SelectedDevice.Device.Module.MiBEAMOptionParams.ParallelMode_Applicable = false;
                      }

                      // The panel message names the device by its number, for example "Device: 3
                      // has been connected".
                      WeakReferenceMessenger.Default.Send<MessageItem>(new MessageItem() { MessageType = MessageType.Information, Data = string.Format("Device: {0} has been connected", this.SelectedDevice.Device.DeviceNo) });
                  }));

                // write the connection settings to save all the connection parameters

                if (connectionSettings.CommunicationProtocol == CommunicationProtocol.TcpIp)
                {
                    // Back on the calling thread, one saved entry is added for the protocol in
                    // use, keyed by the same Guid and cast to that protocol's settings type. A
                    // protocol not listed here gets no entry, so it is left out of saved files.
                    this.ConnctionSettingsToSave.Add(new DeviceConnectionSettings()
                    {
                        ConnectionType = CommunicationProtocol.TcpIp.ToString(),
                        DeviceNo = UniqueDeviceId,
                        LanIPAddress = ((TcpIpConnectionSettings)connectionSettings).Address.ToString(),
                        LanPortNumber = ((TcpIpConnectionSettings)connectionSettings).PortNo.ToString(),
                        ChassisNumber = enteredChassisAddr.ToString(),
                        DeviceName = DeviceInfo.ChassisName,
                        DeviceModel = DeviceInfo.Model
                    });
                }
                else if (connectionSettings.CommunicationProtocol == CommunicationProtocol.IEEE488)
                {
                    this.ConnctionSettingsToSave.Add(new DeviceConnectionSettings()
                    {
                        ConnectionType = CommunicationProtocol.IEEE488.ToString(),
                        DeviceNo = UniqueDeviceId,
                        IEEEAddress = ((IEEE488ConnectionSettings)connectionSettings).PrimaryAddress.ToString(),
                        IEEEBoardId = ((IEEE488ConnectionSettings)connectionSettings).BoardID.ToString(),
                        ChassisNumber = enteredChassisAddr.ToString(),
                        DeviceName = DeviceInfo.ChassisName,
                        DeviceModel = DeviceInfo.Model
                    });
                }
                else if (connectionSettings.CommunicationProtocol == CommunicationProtocol.Serial)
                {
                    this.ConnctionSettingsToSave.Add(new DeviceConnectionSettings()
                    {
                        ConnectionType = CommunicationProtocol.Serial.ToString(),
                        DeviceNo = UniqueDeviceId,
                        SerialCOMPort = ((SerialConnectionSettings)connectionSettings).ComPortNo.ToString(),
                        SerialBAUDRate = ((SerialConnectionSettings)connectionSettings).BaudRate.ToString(),
                        ChassisNumber = enteredChassisAddr.ToString(),
                        DeviceName = DeviceInfo.ChassisName,
                        DeviceModel = DeviceInfo.Model
                    });
                }
                else if (connectionSettings.CommunicationProtocol == CommunicationProtocol.USB)
                {
                    this.ConnctionSettingsToSave.Add(new DeviceConnectionSettings()
                    {
                        ConnectionType = CommunicationProtocol.USB.ToString(),
                        DeviceNo = UniqueDeviceId,
                        USBCOMPort = ((UsbConnectionSettings)connectionSettings).ComPortNo.ToString(),
                        USBBAUDRate = ((UsbConnectionSettings)connectionSettings).BaudRate.ToString(),
                        ChassisNumber = enteredChassisAddr.ToString(),
                        DeviceName = DeviceInfo.ChassisName,
                        DeviceModel = DeviceInfo.Model,
                    });
                }
            }
            catch (DeviceModelNotSupportedException ex)
            {
                // Unsupported models are also posted to the message panel; other failures reach
                // the caller only through the result.
                this.SimpleOperationResult.IsOperationSuccessful = false;
                this.SimpleOperationResult.ErrorMessage = ex.Message;
                WeakReferenceMessenger.Default.Send<MessageItem>(new MessageItem() { MessageType = MessageType.Information, Data = ex.Message });
            }
            catch (Exception ex)
            {
                this.SimpleOperationResult.IsOperationSuccessful = false;
                this.SimpleOperationResult.ErrorMessage = ex.Message;
            }
            // IsOperationSuccessful is true only when no exception escaped any step, including the
            // dispatcher block.
            return this.SimpleOperationResult;
        }

        /// <summary>
        /// connect simulation
        /// </summary>
        /// <param name="deviceMode"></param>
        /// <returns></returns>
        public SimpleOperationResult OnSimulationConnect(DeviceCommunication.DeviceDescription.Entities.DeviceModel deviceMode)
        {
            // Builds a demo device without hardware. It follows the same shape as Connect, but the
            // option word is fixed, objects are created on the dispatcher and then configured on
            // the calling thread, and the chassis name, number and address all follow DNo.
            this.SimpleOperationResult = new SimpleOperationResult();
            Guid UniqueDeviceId = Guid.NewGuid();

            try
            {

                // test if the communication is established
                DeviceCommunicationService communicationService = new DeviceCommunicationService(true, null);

                DeviceIdentificationInfo DeviceInfo = new DeviceIdentificationInfo();
                // The demo service is told the device description model passed in, such as the one
                // onLoadDemoDevice selected.
                communicationService.SetPowerSeriesModel(deviceMode);



                // Demo devices always use the default word that Connect falls back to; no read is
                // made from the device.
                string response = "#HFC7FFF3F";
                this.MiBEAMOptions = new MiBEAMOptionParams();
                this.GetMiBEAMOptions(response, this.MiBEAMOptions);


                // Set the operation as success
                this.SimpleOperationResult.IsOperationSuccessful = true;

                DeviceView deviceView = null;
                DCRegenDevice NewDevice = null;
                Models.DeviceModel deviceModel = null;
                //run on dispatcher
                Application.Current.Dispatcher.Invoke(new Action(() =>
                  {
                      // Only construction happens on the dispatcher. The locals are captured so
                      // that the rest of the setup can continue after Invoke returns.
                      deviceView = new DeviceView();

                      // Create a new DCRegenDevice 
                      NewDevice = new DCRegenDevice();




                      deviceModel = new Models.DeviceModel(this.TFTPServer, Models.ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ApplicationType, this.MultiDeviceParams, this.MiBEAMOptions); ;
                  }));

                deviceView.SetDeviceID(UniqueDeviceId);
                NewDevice.DeviceID = UniqueDeviceId;
                NewDevice.View = deviceView;
                NewDevice.Device = deviceModel;

                // Only demo devices receive the shared TestVeriable ranges.
                NewDevice.Device.Module.TestVar = this.TestVeriable;

                NewDevice.Device.Module.ConnectionStatusMode = ConnectionStatusEnum.DEMODEVICE;
                NewDevice.Device.CommunicationService = communicationService;

                if (this.MultiDeviceList != null)
                {
                    // Numbered the same way as live devices: DNo + 1, and DNo moves to that value.
                    deviceModel.DeviceNo = this.DNo + 1;
                    this.DNo = deviceModel.DeviceNo;
                }
                else
                {
                    deviceModel.DeviceNo = this.DNo + 1;
                    this.DNo = deviceModel.DeviceNo;
                }
                deviceModel.IsDemoDevice = true;
                NewDevice.Device.IsConnected = true;
                deviceModel.IsDemoDevice = true;

                // DeviceInfo is replaced by the controller's model information, so the empty
                // instance made above is not the one stored.
                DeviceInfo = DeviceDescriptionController.GetModelInfo();
                // Uses the new DNo, so the first device of a session, if it is a demo, is "Chassis
                // - 1" with chassis number and address 1.
                DeviceInfo.ChassisName = "Chassis - " + this.DNo.ToString();
                NewDevice.Device.DeviceParam = communicationService.communication.GetSimParameters();
                NewDevice.Device.DeviceInfo = DeviceInfo;
                NewDevice.Device.Module.ChassisNumber = this.DNo;

                NewDevice.Device.TFTPError = this.TFTPError;
                DeviceInfo.ChassisAddress = this.DNo;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                  {
                      // Only the add to the bound list needs the dispatcher here; IsVisible is
                      // then set from the calling thread.
                      this.MultiDeviceList.Add(NewDevice);
                  }));

                if (this.multiDeviceList.Count() > 0)
                {
                    this.IsVisible = true;
                }
                else
                {
                    this.IsVisible = false;
                }

                // add the setting
                this.ConnctionSettingsToSave.Add(new DeviceConnectionSettings()
                {
                    ConnectionType = "Simulation",
                    DeviceNo = UniqueDeviceId,
                    DeviceModel = DeviceInfo.Model,
                    DeviceName = DeviceInfo.ChassisName,
                    GraphPlotsCount = this.GraphViews.Count().ToString()
                });

                Application.Current.Dispatcher.Invoke(new Action(() =>
                  {
                      WeakReferenceMessenger.Default.Send<Models.UpdateLoadedDevice>(new Models.UpdateLoadedDevice() { Device = this.multiDeviceList });


                      // Selection and UpdateDevice go through the dispatcher because the
                      // SelectedDevice setter updates the DeviceView.
                      this.SelectedDevice = NewDevice;
                      this.SelectedDevice.Device.UpdateDevice(DeviceInfo);
                  }));

                // The Datalog folder is prepared on the calling thread here, whereas Connect does
                // this inside its dispatcher block.
                string FolderLocation = Environment.CurrentDirectory + "\\Datalog";
                if (!Directory.Exists(FolderLocation))
                {
                    Directory.CreateDirectory(FolderLocation);
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                  {
                      this.SelectedDevice.Device.DataLoggingFolderpath = FolderLocation;

                      // ChassisCount is read from the demo service, and the unit is marked as
                      // standalone.
                      this.SelectedDevice.Device.Module.ChassisCount = this.ReadValue.ReadDoubleLiveUpdate(this.SelectedDevice.Device, CommandNames.ChassisCount, CancellationToken.None);
                      this.SelectedDevice.Device.Module.StandaloneUnit = true;
                  }));



                // The same ten-field firmware split as in Connect, but run from the calling
                // thread.
                string configValue = this.ReadValue.ReadStringLiveUpdate(this.SelectedDevice.Device, CommandNames.IdentifyFirmware, CancellationToken.None);
                if (configValue != null)
                {
                    // split response
                    string[] Versions = configValue.Split(",");
                    if (Versions.Length == 10)
                    {
                        this.SelectedDevice.Device.DeviceInfo.CommunicationController = Versions[8].Trim();
                        this.SelectedDevice.Device.DeviceInfo.SystemInterface = Versions[0].Trim();
                        this.SelectedDevice.Device.DeviceInfo.FrontPanel = Versions[9].Trim();
                        this.SelectedDevice.Device.DeviceInfo.FanController = Versions[7].Trim();
                        this.SelectedDevice.Device.DeviceInfo.PrimaryController_Mod1 = Versions[1].Trim();
                        this.SelectedDevice.Device.DeviceInfo.SecondaryController_Mod1 = Versions[2].Trim();
                        this.SelectedDevice.Device.DeviceInfo.PrimaryController_Mod2 = Versions[3].Trim();
                        this.SelectedDevice.Device.DeviceInfo.SecondaryController_Mod2 = Versions[4].Trim();
                        this.SelectedDevice.Device.DeviceInfo.PrimaryController_Mod3 = Versions[5].Trim();
                        this.SelectedDevice.Device.DeviceInfo.SecondaryController_Mod3 = Versions[6].Trim();
                    }
                }

                // Slew mode is on for every demo device, with no firmware test.
                this.SelectedDevice.Device.Module.MiBEAMOptionParams.SlewMode_Applicable = true;

                // This compares the whole word rather than searching for a substring as Connect
                // does. With the word set above, it takes the else branch and chassis type is
                // marked applicable, though no chassis type read follows for demo devices.
                if (response == "0xA47FCF21" || response == "#HA47FCF21")
                {
                    this.SelectedDevice.Device.Module.MiBEAMOptionParams.ChassisType_Applicable = false;
                }
                else
                {
                    this.SelectedDevice.Device.Module.MiBEAMOptionParams.ChassisType_Applicable = true;
                }


                Application.Current.Dispatcher.Invoke(new Action(() =>
                  {
                      WeakReferenceMessenger.Default.Send<MessageItem>(new MessageItem() { MessageType = MessageType.Information, Data = string.Format("Device: Demo Device {0} has been connected", this.SelectedDevice.Device.DeviceNo) });
                      // As on a live connect, the device's views read its settings once the options are in place.
                      WeakReferenceMessenger.Default.Send(new ReadSettingsMessegeItem { deviceNo = this.SelectedDevice.Device.DeviceNo });
                  }));




            }
            catch (Exception ex)
            {
                // Any failure, including one thrown inside a dispatcher block, marks the result as
                // failed.
                this.SimpleOperationResult.IsOperationSuccessful = false;
                this.SimpleOperationResult.ErrorMessage = ex.Message;
            }
            return this.SimpleOperationResult;
        }

        /// <summary>
        /// Extract the response from the device to decipher the option available in the device
        /// </summary>
        /// <param name="response"></param>
        /// <param name="MiBEAM_Opt_Param_in"></param>
        public void GetMiBEAMOptions(string response, MiBEAMOptionParams MiBEAM_Opt_Param_in)
        {
            // Writes straight into the object passed in; nothing is returned.
            MiBEAMOptionParams MiBEAM_Opt_Param = MiBEAM_Opt_Param_in;

            string ExtractRespValue = string.Empty;

            // Accepts three forms of the word. With #H, everything after the first H is kept; with
            // 0x, every 0x is removed; otherwise the text is parsed as it is. For example, "#H3"
            // gives "3" and "0x30" gives "30".
            if (response.Contains("#H"))
            {
                ExtractRespValue = response.Substring(response.IndexOf("H") + 1);
            }
            else if (response.Contains("0x"))
            {
                ExtractRespValue = response.Replace("0x", "");
            }
            else
            {
                ExtractRespValue = response;
            }

            // The text is parsed as hex into a ulong using the invariant culture. Text that is not
            // hex, such as an empty reply, returns at once and leaves every flag on the object as
            // it was, including OutputSense_Applicable.
            if (!ulong.TryParse(ExtractRespValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong response_value))
            {
                return;
            }

            // Source_Mode Applicable
            if ((response_value & (1 << 0)) != 0)
            {
                // Each flag copies one bit, with bit 0 the lowest. "#H3" (binary 11) sets Source
                // and BiDir and clears every other flag read here; "0x30" (48, binary 110000) sets
                // bits 4 and 5, BatTest and Pvsim. Bits 6, 7 and 23 to 25 are not read.
                MiBEAM_Opt_Param.Source_ModeApplicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.Source_ModeApplicable = false;
            }

            // BiDir_Mode Applicable
            if ((response_value & (1 << 1)) != 0)
            {
                MiBEAM_Opt_Param.BiDir_ModeApplicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.BiDir_ModeApplicable = false;
            }

            // Eload_Mode Applicable
            if ((response_value & (1 << 2)) != 0)
            {
                MiBEAM_Opt_Param.Eload_ModeApplicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.Eload_ModeApplicable = false;
            }

            // BatSim_Mode Applicable
            if ((response_value & (1 << 3)) != 0)
            {
                MiBEAM_Opt_Param.BatSim_ModeApplicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.BatSim_ModeApplicable = false;
            }

            // BatTest_Mode Applicable
            if ((response_value & (1 << 4)) != 0)
            {
                MiBEAM_Opt_Param.BatTest_ModeApplicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.BatTest_ModeApplicable = false;
            }

            // Pvsim_Mode Applicable
            if ((response_value & (1 << 5)) != 0)
            {
                MiBEAM_Opt_Param.Pvsim_ModeApplicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.Pvsim_ModeApplicable = false;
            }
            //voltage_Prog Applicable
            if ((response_value & (1 << 8)) != 0)
            {
                // Bits 8 to 22 each turn on one programming or regulation mode, in the order of
                // the checks below.
                MiBEAM_Opt_Param.Voltage_ProgApplicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.Voltage_ProgApplicable = false;
            }
            //Current_Prog Applicable
            if ((response_value & (1 << 9)) != 0)
            {
                MiBEAM_Opt_Param.Current_ProgApplicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.Current_ProgApplicable = false;
            }
            // CV Applicable
            if ((response_value & (1 << 10)) != 0)
            {
                MiBEAM_Opt_Param.CV_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CV_Applicable = false;
            }

            // CC Applicable
            if ((response_value & (1 << 11)) != 0)
            {
                MiBEAM_Opt_Param.CC_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CC_Applicable = false;
            }

            // CP Applicable
            if ((response_value & (1 << 12)) != 0)
            {
                MiBEAM_Opt_Param.CP_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CP_Applicable = false;
            }

            // CR Applicable
            if ((response_value & (1 << 13)) != 0)
            {
                MiBEAM_Opt_Param.CR_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CR_Applicable = false;
            }

            // CV_SER Applicable
            if ((response_value & (1 << 14)) != 0)
            {
                MiBEAM_Opt_Param.CV_SER_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CV_SER_Applicable = false;
            }

            // CVCC Applicable
            if ((response_value & (1 << 15)) != 0)
            {
                MiBEAM_Opt_Param.CVCC_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CVCC_Applicable = false;
            }

            // CVCP Applicable
            if ((response_value & (1 << 16)) != 0)
            {
                MiBEAM_Opt_Param.CVCP_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CVCP_Applicable = false;
            }

            // CCCV Applicable
            if ((response_value & (1 << 17)) != 0)
            {
                MiBEAM_Opt_Param.CCCV_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CCCV_Applicable = false;
            }

            // CCCP Applicable
            if ((response_value & (1 << 18)) != 0)
            {
                MiBEAM_Opt_Param.CCCP_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CCCP_Applicable = false;
            }

            // CPCC Applicable
            if ((response_value & (1 << 19)) != 0)
            {
                MiBEAM_Opt_Param.CPCC_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CPCC_Applicable = false;
            }

            // CPCV Applicable
            if ((response_value & (1 << 20)) != 0)
            {
                MiBEAM_Opt_Param.CPCV_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CPCV_Applicable = false;
            }

            // CRCV Applicable
            if ((response_value & (1 << 21)) != 0)
            {
                MiBEAM_Opt_Param.CRCV_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CRCV_Applicable = false;
            }

            // CRCC Applicable
            if ((response_value & (1 << 22)) != 0)
            {
                MiBEAM_Opt_Param.CRCC_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.CRCC_Applicable = false;
            }

            // HighLine Applicable
            if ((response_value & (1 << 26)) != 0)
            {
                // Bits 26 and 27 are read separately and then combined below.
                MiBEAM_Opt_Param.HighLine_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.HighLine_Applicable = false;
            }

            // LowLine Applicable
            if ((response_value & (1 << 27)) != 0)
            {
                MiBEAM_Opt_Param.LowLine_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.LowLine_Applicable = false;
            }

            // ACInputLine_Applicable needs both line bits set; if either is clear, it is turned
            // off.
            if (!MiBEAM_Opt_Param.LowLine_Applicable || !MiBEAM_Opt_Param.HighLine_Applicable)
            {
                MiBEAM_Opt_Param.ACInputLine_Applicable = false;
            }
            else
            {
                MiBEAM_Opt_Param.ACInputLine_Applicable = true;
            }

            // AnalogProg Applicable
            if ((response_value & (1 << 28)) != 0)
            {
                // Bits 28, 29 and 30 give AnalogProg, List_Ramp and IsolationRelay in turn.
                MiBEAM_Opt_Param.AnalogProg_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.AnalogProg_Applicable = false;
            }

            // List_Ramp Applicable
            if ((response_value & (1 << 29)) != 0)
            {
                MiBEAM_Opt_Param.List_Ramp_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.List_Ramp_Applicable = false;
            }

            // IsolationRelay Applicable
            if ((response_value & (1 << 30)) != 0)
            {
                MiBEAM_Opt_Param.IsolationRelay_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.IsolationRelay_Applicable = false;
            }

            // ParallelMode Applicable
            if ((response_value & (1UL << 31)) != 0)
            {
                // Bit 31 needs 1UL. The int constant 1 << 31 is negative and cannot be converted
                // to ulong for the test, while the lower shifts stay positive ints.
                MiBEAM_Opt_Param.ParallelMode_Applicable = true;
            }
            else
            {
                MiBEAM_Opt_Param.ParallelMode_Applicable = false;
            }

            //4.104 Version onwards add these SCPI command only feature
            MiBEAM_Opt_Param.OutputSense_Applicable = true;
        }

        /// <summary>
        /// Send command from device interface
        /// </summary>
        /// <param name="scipCommand"></param>
        /// <returns></returns>
        public string SendDeviceInterfaceCommandToDevice(string scipCommand)
        {
            // Needs a selected device. Any command containing ? is treated as a query and returns
            // the device's reply text. The output on and off commands, matched whole and ignoring
            // case, are written and return an empty string whatever the write result. Every other
            // command returns the write's ErrorMessage.
            if (scipCommand.EndsWith("?") || scipCommand.Contains("?"))
            {
                return this.SelectedDevice.Device.CommunicationService.ReadCommand(scipCommand).DeviceValue;
            }
            else if (scipCommand.ToLowerInvariant() == "outp:stat 1")
            {
                _ = this.SelectedDevice.Device.CommunicationService.WriteCommand(scipCommand);
                return string.Empty;
            }
            else if (scipCommand.ToLowerInvariant() == "outp:stat 0")
            {
                _ = this.SelectedDevice.Device.CommunicationService.WriteCommand(scipCommand);
                return string.Empty;
            }
            else
            {
                return this.SelectedDevice.Device.CommunicationService.WriteCommand(scipCommand).ErrorMessage;
            }
        }

        /// <summary>
        /// Scan any MIB device that are configured on serial port
        /// </summary>
        /// <param name="baudRate"></param>
        /// <returns>Serial device info</returns>
        public SerialConnectionDeviceInfo ScanConnectedDevices(int baudRate)
        {
            // Returns the info of the first serial resource whose Model is non-empty. If none is
            // identified, the result is whatever was last assigned: possibly null or an info with
            // no model, or the empty new instance when there are no resources or the listing
            // itself fails.
            SerialConnectionDeviceInfo serialDeviceInfo = new SerialConnectionDeviceInfo();
            try
            {
                DeviceCommunicationService deviceCommunicationService = new DeviceCommunicationService(false, null);
                bool DeviceNotIdentified = false;
                string PrevModelNo = string.Empty;
                foreach (string serialResource in deviceCommunicationService.GetSerialResources())
                {
                    if (!DeviceNotIdentified)
                    {
                        try
                        {
                            // An error on one resource is ignored, and the scan moves on to the
                            // next resource.
                            serialDeviceInfo = deviceCommunicationService.ScanDevice(serialResource, baudRate);

                            if (serialDeviceInfo != null && !string.IsNullOrEmpty(serialDeviceInfo.Model))
                            {
                                if (DeviceDescriptionController.GetCurrentDeviceModel().ID != PrevModelNo)
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                      {
                                      }));
                                }
                                DeviceNotIdentified = true;
                                break;
                            }
                        }
                        catch (DeviceModelNotSupportedException)
                        {
                            // An unsupported model ends the whole scan, returning the info held
                            // from before that resource.
                            break;
                        }
                        catch (Exception)
                        {
                            // Swallow exception
                        }
                    }



                }
            }

            catch (Exception)
            {
                // Swallow exception
            }
            return serialDeviceInfo;
        }

        /// <summary>
        /// Scan any MIB device that are configured on gpib
        /// </summary>
        /// <param name="boardId"></param>
        /// <returns>GPIB device info</returns>
        public GPIBConnectionDeviceInfo ScanConnectedGPIBDevices(int boardId)
        {
            // The same scan as ScanConnectedDevices, run over GPIB resources with the given board
            // ID.
            GPIBConnectionDeviceInfo gpibDeviceInfo = new GPIBConnectionDeviceInfo();
            try
            {
                DeviceCommunicationService deviceCommunicationService = new DeviceCommunicationService(false, null);
                bool DeviceNotIdentified = false;
                string PrevModelNo = string.Empty;
                foreach (string gpibResource in deviceCommunicationService.GetGPIBResources())
                {
                    if (!DeviceNotIdentified)
                    {
                        try
                        {
                            gpibDeviceInfo = deviceCommunicationService.ScanGPIBDevice(gpibResource, boardId);
                            if (gpibDeviceInfo != null && !string.IsNullOrEmpty(gpibDeviceInfo.Model))
                            {
                                if (DeviceDescriptionController.GetCurrentDeviceModel().ID != PrevModelNo)
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                    }));
                                }
                                DeviceNotIdentified = true;
                                break;
                            }
                        }
                        catch (DeviceModelNotSupportedException)
                        {
                            // As in the serial scan, an unsupported model stops the search; other
                            // errors skip to the next resource.
                            break;
                        }
                        catch (Exception)
                        {
                            // Swallow exception
                        }
                    }



                }
            }

            catch (Exception)
            {
                // Swallow exception
            }
            return gpibDeviceInfo;
        }

        /// <summary>
        /// On help document active
        /// </summary>
        private void onShowHelp()
        {
            // Runs help on a thread-pool task so the command returns at once. DisplayHelpContent
            // catches and logs its own errors.
            Task task = new Task(() => this.DisplayHelpContent());
            task.Start();
        }

        /// <summary>
        /// Where is the Chm
        /// </summary>
        public string HelpFileName
        {
            get => this.helpFileName;
            set
            {
                this.helpFileName = value;
                this.OnPropertyChanged("HelpFileName");
            }
        }

        /// <summary>
        /// Opens the HTML document that has to be shown based on the Navigation button
        /// </summary>
        private void DisplayHelpContent()
        {
            // The help file is chosen from ApplicationType on every call, so a changed setting
            // takes effect the next time help opens. An unknown type keeps the previous
            // HelpFileName.
            try
            {
                //Load the new CHM path.
                if (this.ApplicationSettings.ApplicationType.ToUpper() == "Standard".ToUpper())
                {
                    this.HelpFileName = Environment.CurrentDirectory + @"\Mi-BEAM_VirtualPanels_Help.chm";
                }
                else if (this.ApplicationSettings.ApplicationType.ToUpper() == "Battery".ToUpper())
                {
                    this.HelpFileName = Environment.CurrentDirectory + @"\Mi-BEAM_BatteryApplication _Help.chm";
                }
                else if (this.ApplicationSettings.ApplicationType.ToUpper() == "PvSim".ToUpper())
                {
                    this.HelpFileName = Environment.CurrentDirectory + @"\Mi-BEAM_PVSimApplication_Help.chm";
                }
                else if (this.ApplicationSettings.ApplicationType.ToUpper() == "All".ToUpper())
                {
                    this.HelpFileName = Environment.CurrentDirectory + @"\Mi-BEAM_VirtualPanels_Help.chm";
                }


                // The help files are installed with the program; a missing one is reported.
                if (!File.Exists(this.HelpFileName))
                {
                    WeakReferenceMessenger.Default.Send<MessageItem>(new MessageItem() { MessageType = MessageType.Information, Data = "Help file not found: " + this.HelpFileName });
                    return;
                }

                // Opens the help file at the welcome topic through ShowHelpTopic.
                this.ShowHelpTopic(HelpTopic.WelcomtoHelp);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, ex.Message);
            }

            
        }

        /// <summary>
        /// The help file constasts
        /// </summary>
        public struct HelpTopic
        {
            /// <summary>
            /// Topic page names inside the compiled help file.
            /// </summary>
            public const string WelcomtoHelp = @"WelcometoHelp.htm";
        }

        /// <summary>
        /// Turns a topic name into a page name the help viewer can open, then shows it from
        /// HelpFileName with no parent control.
        /// </summary>
        public void ShowHelpTopic(string helpTopic)
        {
            // Make sure the last character is not a '.' because if it is, then WinHelp will fail and display nothing.
            if (helpTopic.IndexOf(".") == (helpTopic.Length - 1))
            {
                // A dot is dropped only when the first dot is also the last character: "Intro."
                // becomes "Intro", but "a.b." is kept as it is because its first dot comes
                // earlier.
                helpTopic = helpTopic.Substring(0, helpTopic.Length - 1);
            }
            // Characters not allowed in file names become underscores, and .htm is added when
            // missing: "My Topic/A" becomes "My_Topic_A.htm", while "WelcometoHelp.htm" passes
            // through unchanged.
            helpTopic = helpTopic.Replace(" ", "_").Replace("\\", "_").Replace("/", "_").Replace(":", "_")
   .Replace("*", "_").Replace("?", "_").Replace("\"", "_").Replace(">", "_").Replace("<", "_").Replace("|", "_") + (helpTopic.IndexOf(".htm") == -1 ? ".htm" : "");
            System.Windows.Forms.Help.ShowHelp(null, this.HelpFileName, System.Windows.Forms.HelpNavigator.Topic, helpTopic);
        }

        /// <summary>
        /// On change the theme
        /// </summary>
        private void onChangeTheme()
        {
            // Toggles between the two entries in Themes; the SelectedTheme setter then applies the
            // theme. A Value other than Dark or Light does nothing.
            if (this.SelectedTheme.Value == "Dark")
            {
                this.SelectedTheme = this.Themes.FirstOrDefault(x => x.Value == "Light");
                WeakReferenceMessenger.Default.Send<MessageItem>(new MessageItem() { MessageType = MessageType.Information, Data = string.Format("Device: {0} ", " Theme Changed to White") });
            }
            else if (this.SelectedTheme.Value == "Light")
            {
                this.SelectedTheme = this.Themes.FirstOrDefault(x => x.Value == "Dark");
                WeakReferenceMessenger.Default.Send<MessageItem>(new MessageItem() { MessageType = MessageType.Information, Data = string.Format("Device: {0} ", " Theme Changed to Dark") });
            }
        }

        /// <summary>
        /// change the theme Dark/Light
        /// </summary>
        /// <param name="theme"></param>
        private void ChangeTheme(ThemeName theme)
        {
            // Every theme uses the same Telerik theme name; only the palette preset and the colour
            // dictionary differ between dark and light.
            string themeName = "Material";

            if (theme == ThemeName.Dark)
            {
                MaterialPalette.LoadPreset(MaterialPalette.ColorVariation.Dark);
            }
            else if (theme == ThemeName.Light)
            {
                MaterialPalette.LoadPreset(MaterialPalette.ColorVariation.Light);
            }


            if (theme == ThemeName.Dark)
            {
                // Clearing removes every merged dictionary, including any added elsewhere, so the
                // whole list is rebuilt: colours first, then the common dictionaries from
                // loadResourceDictionaries, then the Telerik theme files. WPF gives later merged
                // dictionaries priority for the same key, so the Telerik files added last override
                // earlier ones.
                Application.Current.Resources.MergedDictionaries.Clear();
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(this.darkR) });
                foreach (var item in this.resources)
                {
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(item) });
                }
            }
            else if (theme == ThemeName.Light)
            {
                Application.Current.Resources.MergedDictionaries.Clear();
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(this.lightR) });

                foreach (var item in this.resources)
                {
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(item) });
                }
            }

            // These relative URIs name the Telerik theme assembly through themeName, here
            // Telerik.Windows.Themes.Material. That assembly must be present at run time, or
            // setting the dictionary source fails.
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = new Uri(@"/Telerik.Windows.Themes." + themeName + @";component/Themes/System.Windows.xaml",
                    UriKind.RelativeOrAbsolute)
            });

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = new Uri(@"/Telerik.Windows.Themes." + themeName + @";component/Themes/Telerik.Windows.Controls.xaml",
                    UriKind.RelativeOrAbsolute)
            });

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = new Uri(@"/Telerik.Windows.Themes." + themeName + @";component/Themes/Telerik.Windows.Controls.Input.xaml",
                    UriKind.RelativeOrAbsolute)
            });

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = new Uri(@"/Telerik.Windows.Themes." + themeName + @";component/Themes/Telerik.Windows.Controls.Chart.xaml",
                    UriKind.RelativeOrAbsolute)
            });


            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = new Uri(@"/Telerik.Windows.Themes." + themeName + @";component/Themes/Telerik.Windows.Controls.Navigation.xaml",
                    UriKind.RelativeOrAbsolute)
            });

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = new Uri(@"/Telerik.Windows.Themes." + themeName + @";component/Themes/Telerik.Windows.Controls.GridView.xaml",
                    UriKind.RelativeOrAbsolute)
            });

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = new Uri(@"/Telerik.Windows.Themes." + themeName + @";component/Themes/Telerik.Windows.Controls.Docking.xaml",
                    UriKind.RelativeOrAbsolute)
            });

            // to control dcRegen specific controls
            WeakReferenceMessenger.Default.Send<ThemeChangedMessageItem>(new ThemeChangedMessageItem() { Theme = theme.ToString() });
        }



        /// <summary>
        /// Theme code compares these names as text: ThemeName.Dark.ToString() is "Dark".
        /// </summary>
        public enum ThemeName
        {
            Dark,
            Light
        }

        /// <summary>
        /// load application Resource Dictionaries
        /// </summary>
        private void loadResourceDictionaries()
        {
            // Fills the common dictionary list, which ChangeTheme adds after the colour dictionary
            // on every theme switch.
            string IconPath = "pack://application:,,,/MiBEAM;component/Themes/IconPath.xaml";
            string w8_System = "pack://application:,,,/MiBEAM;component/Themes/Windows8Touch/System.Windows.xaml";
            string w8_Controls = "pack://application:,,,/MiBEAM;component/Themes/Windows8Touch/Telerik.Windows.Controls.xaml";
            string w8_Grid = "pack://application:,,,/MiBEAM;component/Themes/Windows8Touch/Telerik.Windows.Controls.GridView.xaml";
            string w8_Inputs = "pack://application:,,,/MiBEAM;component/Themes/Windows8Touch/Telerik.Windows.Controls.Input.xaml";
            string w8_Navigation = "pack://application:,,,/MiBEAM;component/Themes/Windows8Touch/Telerik.Windows.Controls.Navigation.xaml";
            string toggleSwitchResource = "pack://application:,,,/MiBEAM;component/Themes/ToggleSwitch.xaml";
            string listBox = "pack://application:,,,/MiBEAM;component/Themes/ListBox.xaml";
            string sliderListBox = "pack://application:,,,/MiBEAM;component/Themes/SliderListBoxStyle.xaml";

            // The list keeps the order of adding, and later dictionaries win on duplicate keys, so
            // the slider list box style is merged last of these.
            this.resources.Add(IconPath);
            this.resources.Add(w8_System);
            this.resources.Add(w8_Controls);
            this.resources.Add(w8_Grid);
            this.resources.Add(w8_Inputs);
            this.resources.Add(w8_Navigation);
            this.resources.Add(toggleSwitchResource);
            this.resources.Add(listBox);
            this.resources.Add(sliderListBox);


        }

        #region Logig

        #region Measurement command

        /// <summary>
        /// Graph Plot Dialog Box
        /// </summary>
        public RelayCommand ShowGraphCommand { get; set; }

        /// <summary>
        /// Graph plot dialog window
        /// </summary>
        public MeasurementWindow GraphPlotDialog { get; set; }

        /// <summary>
        /// To show the Dialog Box of the show graph clicked
        /// </summary>
        private void OnShowGraph()
        {
            // The measurement window is created once with the device list and then reused. Later
            // calls show it again, restoring it if it is minimized or bringing it to the front
            // otherwise.
            if (this.GraphPlotDialog == null)
            {
                this.GraphPlotDialog = new MeasurementWindow(this.MultiDeviceList);
                this.GraphPlotDialog.Title = "Measurement Parameters Graph / Table View";
                this.GraphPlotDialog.Closed += this.GraphPlotDialog_Closed;
                this.GraphPlotDialog.ResizeMode = System.Windows.ResizeMode.CanResize;
                this.GraphPlotDialog.Show();
            }
            else
            {
                this.GraphPlotDialog.Show();
                if (this.GraphPlotDialog.WindowState == System.Windows.WindowState.Minimized)
                {
                    this.GraphPlotDialog.WindowState = System.Windows.WindowState.Normal;
                }
                else
                {
                    _ = this.GraphPlotDialog.Activate();
                }

            }


        }

        /// <summary>
        /// Close of the dialog box when the graph view is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GraphPlotDialog_Closed(object sender, EventArgs e)
        {
        }


        #endregion

        #region MPPT command
        /// <summary>
        /// MPTT Plot control
        /// </summary>
        public RelayCommand ShowMPPTMeasurementCommand { get; set; }

        /// <summary>
        /// Dialog window for mppt plot
        /// </summary>
        private MPPTMeasurementWindow MPPTDialog { get; set; }

        /// <summary>
        /// To show the MPPT dialog window based on the show mppt clikced
        /// </summary>
        private void OnShowMPPT()
        {

            // Needs a selected device. ShowDialog is modal, so this call blocks until the MPPT
            // window closes; MPPTDialog_Closed then clears the field, and the next call builds a
            // new window for the device selected at that time.
            if (this.MPPTDialog == null)
            {
                this.MPPTDialog = new MPPTMeasurementWindow(this.SelectedDevice.Device);
                this.MPPTDialog.Title = "MPPT Measurement View";
                this.MPPTDialog.Closed += this.MPPTDialog_Closed;
                this.MPPTDialog.ResizeMode = System.Windows.ResizeMode.CanResize;
                this.MPPTDialog.ShowDialog();
            }
            else
            {
                this.MPPTDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Clears the mppt window when it is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MPPTDialog_Closed(object sender, EventArgs e)
        {
            // Dropping the reference lets the next OnShowMPPT create a fresh window, because a
            // closed WPF window cannot be shown again.
            this.MPPTDialog = null;
        }
        #endregion

        #endregion
    }
}
