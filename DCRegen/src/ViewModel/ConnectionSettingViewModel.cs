/*
 * Gives one device a connection-settings view model. It holds one editable settings object per
 * connection kind in PossibleConnections and chooses the selected one from the saved application
 * settings, or forces the simulation entry for a demo device. The constructor must first build the
 * list, then apply defaults in connectionDefaultValue, then overlay the saved values. After that,
 * Read starts a background worker that copies the device's actual ConnectionParam back into the
 * matching entry. UpdateConnectionDetails goes the other way and writes the selected entry into
 * the device. Messenger handlers let any instance broadcast a chosen simulated model; only the
 * instance with the matching device number applies it.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DeviceCommunication;
using DeviceCommunication.Entities;
using DCRegen.Models;
using DCRegen.Models.DeviceInterface;
using DCRegen.Properties;
using Telerik.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SerialConnectionSettings = DCRegen.Models.DeviceInterface.SerialConnectionSettings;
using TcpIpConnectionSettings = DCRegen.Models.DeviceInterface.TcpIpConnectionSettings;
using IEEE488ConnectionSettings = DCRegen.Models.DeviceInterface.IEEE488ConnectionSettings;
using USBSerialConnectionSettings = DCRegen.Models.DeviceInterface.USBSerialConnectionSettings;
using SimulationConnectionSettings = DCRegen.Models.DeviceInterface.SimulationConnectionSettings;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// Each instance is bound to one DeviceModel for its whole life, and every settings object and
    /// message filter below is keyed to that device's DeviceNo.
    /// </summary>
    public class ConnectionSettingViewModel : ViewModelBase
    {
        #region Property
        DeviceModel _selectedDevice;
        /// <summary>
        /// The device whose ConnectionParam, DeviceInfo and CommunicationService are read and
        /// written by every method here; the constructor dereferences it at once, so it cannot be
        /// null.
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }
        public SerialConnectionSettings SerialConnectionSettings { get; set; }
        public TcpIpConnectionSettings TcpIpConnectionSettings { get; set; }
        public IEEE488ConnectionSettings IEEE488ConnectionSettings { get; set; }
        public USBSerialConnectionSettings USBSerialConnectionSettings { get; set; }
        public SimulationConnectionSettings SimulationConnectionSettings { get; set; }
        public RelayCommand UpdateValueCommand { get; set; }
        public RelayCommand StopReconnectingCommand { get; set; }
        public RelayCommand ApplySelectedModelCommand { get; set; }
        /// <summary>
        /// Holds the five settings objects in the order simulation, serial, USB serial, IEEE488,
        /// TCP/IP; connectionDefaultValue relies on simulation being index 0, and the constructor
        /// may later shrink the list.
        /// </summary>
        public ObservableCollection<object> PossibleConnections { get; set; }
        /// <summary>
        /// Holds one of the PossibleConnections entries, or null when a lookup by type name finds
        /// nothing; UpdateConnectionDetails dispatches on its runtime type.
        /// </summary>
        public object SelectedConnection
        {
            get => selectedConnection; set
            {
                selectedConnection = value;
                OnPropertyChanged("SelectedConnection");
            }
        }

        object selectedConnection;

        public bool IsSimulationMode
        {
            get => isSimulationMode; set
            {
                isSimulationMode = value;
                RaisePropertyChanged("IsSimulationMode");

            }
        }

        bool isSimulationMode = true;

        /// <summary>
        /// Whether the chosen model may be applied; off while a ramp runs
        /// (ApplySelectedDeviceEnableMessageItem).
        /// </summary>
        public bool IsApplyModelEnable
        {
            get => isApplyModelEnable; set
            {
                isApplyModelEnable = value;
                OnPropertyChanged("IsApplyModelEnable");
            }
        }

        bool isApplyModelEnable = true;

        /// <summary>
        /// A single worker that is reused; Read refuses to start it while it is busy, so
        /// overlapping reads of the device's settings cannot run at once.
        /// </summary>
        BackgroundWorker GetSystemModeSettings = new BackgroundWorker();
        #endregion
        /// <summary>
        /// The order matters: the defaults must be set before the saved overrides, and both before
        /// Read, because the background read can then replace them with the device's live
        /// parameters.
        /// </summary>
        public ConnectionSettingViewModel(DeviceModel Device)
        {
            SelectedDevice = Device;
            PossibleConnections = new ObservableCollection<object>();
            SerialConnectionSettings = new SerialConnectionSettings();
            TcpIpConnectionSettings = new TcpIpConnectionSettings();
            IEEE488ConnectionSettings = new IEEE488ConnectionSettings();
            SimulationConnectionSettings = new SimulationConnectionSettings(Device.DeviceNo);
            USBSerialConnectionSettings = new USBSerialConnectionSettings();
            PossibleConnections.Add(SimulationConnectionSettings);
            PossibleConnections.Add(SerialConnectionSettings);
            PossibleConnections.Add(USBSerialConnectionSettings);
            PossibleConnections.Add(IEEE488ConnectionSettings);
            PossibleConnections.Add(TcpIpConnectionSettings);



            UpdateValueCommand = new RelayCommand(OnUpdateValue);
            StopReconnectingCommand = new RelayCommand(OnStopReconnectCommand);
            ApplySelectedModelCommand = new RelayCommand(OnApplySelectedModelCommand);
            // WeakReferenceMessenger.Default is shared, so every instance receives every
            // ApplySelectedModelMessageItem; ApplySelectedModel filters by device number.
            WeakReferenceMessenger.Default.Register<ApplySelectedModelMessageItem>(this, (ob, item) =>
            {
                ApplySelectedModel(item);
            });
            WeakReferenceMessenger.Default.Register<ApplySelectedDeviceEnableMessageItem>(this, (ob, item) =>
            {
                IsApplyModelEnable = item.IsApplyModelEnable;
            });
            connectionDefaultValue();
            // The saved connection type is matched against the runtime class name of each list
            // entry, so it must equal a name such as TcpIpConnectionSettings exactly; if nothing
            // matches, connection is null and the simulation entry chosen by
            // connectionDefaultValue stays selected.
            var type = Settings.Default.ConnectionType.ToString(CultureInfo.InvariantCulture);
            var connection = PossibleConnections.FirstOrDefault(x => x.GetType().Name == type);
            // For a demo device the simulation entry wins whatever type was saved.
            if (SelectedDevice.Module.ConnectionStatusMode == ConnectionStatusEnum.DEMODEVICE)
            {
                connection = SimulationConnectionSettings;
            }

            if (connection != null)
            {
                SelectedConnection = connection;
                // Each hardware branch follows the same pattern: copy the saved address-like
                // fields into the entity, fall back to a default for empty values, clamp the
                // chassis number to at least 1, then drop the simulation entry from the list.
                if (connection is SerialConnectionSettings)
                {
                    
                    var entity = connection as SerialConnectionSettings; 
                    // A non-numeric saved baud rate makes int.Parse throw a FormatException, which
                    // aborts construction; an empty or null one keeps 460800.
                    if (!string.IsNullOrEmpty(Settings.Default.BaudRate))
                        entity.BaudRate = int.Parse(Settings.Default.BaudRate, CultureInfo.InvariantCulture);
                    if (Settings.Default.BaudRate == null || Settings.Default.BaudRate =="")
                    {
                        entity.BaudRate = 460800;
                    }
                    // For serial links the shared Address setting holds the COM port number, with
                    // "1" used when it is empty.
                    entity.ComPortNo = Settings.Default.Address;
                    if (Settings.Default.Address == null || Settings.Default.Address == "")
                    {
                        entity.ComPortNo = "1";
                    }
                    entity.ChassisNumber = Settings.Default.ChassisNumber;

                    // A saved chassis number of 0 or less is raised to 1; for example, 0 becomes
                    // 1, while 3 is kept.
                    if(Settings.Default.ChassisNumber < 1)
                    {
                        entity.ChassisNumber = 1;
                    }
                    // Removing the simulation entry leaves only the four hardware kinds to choose
                    // from; the selection is then taken again by type from the shrunken list.
                    PossibleConnections.Remove(SimulationConnectionSettings);
                    SelectedConnection = PossibleConnections.FirstOrDefault(x => x is SerialConnectionSettings);

                }
                else if (connection is USBSerialConnectionSettings)
                {
                    var entity = connection as USBSerialConnectionSettings;
                  
                    // Same rule as the serial branch, but the default baud rate for the USB serial
                    // link is 115200.
                    if (!string.IsNullOrEmpty(Settings.Default.BaudRate))
                        entity.BaudRate = int.Parse(Settings.Default.BaudRate, CultureInfo.InvariantCulture);
                    if (Settings.Default.BaudRate == null || Settings.Default.BaudRate == "")
                    {
                        entity.BaudRate = 115200;
                    }
                    entity.ComPortNo = Settings.Default.Address;
                    if (Settings.Default.Address == null || Settings.Default.Address == "")
                    {
                        entity.ComPortNo = "1";
                    }
                    entity.ChassisNumber = Settings.Default.ChassisNumber;

                    if (Settings.Default.ChassisNumber < 1)
                    {
                        entity.ChassisNumber = 1;
                    }
                    PossibleConnections.Remove(SimulationConnectionSettings);
                    SelectedConnection = PossibleConnections.FirstOrDefault(x => x is USBSerialConnectionSettings);
                }
                else if (connection is TcpIpConnectionSettings)
                {
                    var entity = connection as TcpIpConnectionSettings;
                    // For TCP/IP the shared Address setting is the IP address, and an empty string
                    // falls back to the built-in default address.
                    entity.IpAddress = Settings.Default.Address;
                    if (Settings.Default.Address == "")
                    {
                        entity.IpAddress = "10.221.10.50";
                    }
                    // The LAN port is parsed with invariant culture; an empty saved value leaves
                    // the port at 9221.
                    if (!string.IsNullOrEmpty(Settings.Default.LanPortNo))
                        entity.PortNo = int.Parse(Settings.Default.LanPortNo, CultureInfo.InvariantCulture);
                    if (Settings.Default.LanPortNo == "")
                    {
                        entity.PortNo = 9221;
                    }
                    entity.ChassisNumber = Settings.Default.ChassisNumber;

                    if (Settings.Default.ChassisNumber < 1)
                    {
                        entity.ChassisNumber = 1;
                    }

                   
                    PossibleConnections.Remove(SimulationConnectionSettings);
                    SelectedConnection = PossibleConnections.FirstOrDefault(x => x is TcpIpConnectionSettings);
                }
                else if (connection is IEEE488ConnectionSettings)
                {
                    var entity = connection as IEEE488ConnectionSettings;
                    // For IEEE488 the shared Address setting is the primary address, with "1" used
                    // when it is empty; an empty board ID gives board 0.
                    entity.PrimaryAddress = Settings.Default.Address;
                    if (Settings.Default.Address == "")
                    {
                        entity.PrimaryAddress = "1";
                    }
                    if (!string.IsNullOrEmpty(Settings.Default.BoardID))
                        entity.BoardID = int.Parse(Settings.Default.BoardID, CultureInfo.InvariantCulture);
                    if (Settings.Default.BoardID == "")
                    {
                        entity.BoardID = 0;
                    }
                    entity.ChassisNumber = Settings.Default.ChassisNumber;

                    if (Settings.Default.ChassisNumber < 1)
                    {
                        entity.ChassisNumber = 1;
                    }

                    PossibleConnections.Remove(SimulationConnectionSettings);
                    SelectedConnection = PossibleConnections.FirstOrDefault(x => x is IEEE488ConnectionSettings);
                }
                else if (connection is SimulationConnectionSettings)
                {

                    // The list is changed through the application dispatcher so the edit happens
                    // on the UI thread; afterwards the simulation entry is added back as the only
                    // choice offered.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        PossibleConnections.RemoveAll();
                        PossibleConnections.Add(SimulationConnectionSettings);
                    });

                    SelectedConnection = PossibleConnections.FirstOrDefault(x => x is SimulationConnectionSettings);
                }
            }
            // The handlers are attached before Read so that the first run already reports loading
            // and then completion.
            GetSystemModeSettings.DoWork += GetSystemModeSettings_DoWork;
            GetSystemModeSettings.RunWorkerCompleted += GetSystemModeSettings_RunWorkerCompleted;
            Read();

        }



        #region Event

        /// <summary>
        /// Rereads the device's parameters at once on the caller's thread, without the loading
        /// messages or the delay that the background path uses.
        /// </summary>
        private void OnUpdateValue()
        {
            ReadConnectionSettings();
        }
        private void OnStopReconnectCommand()
        {
            // Only clears the device's CanReconnect flag; any reconnect loop that checks that flag
            // decides what follows.
            SelectedDevice.CanReconnect = false;
        }

        /// <summary>
        /// Sends the model chosen in the list for this device; ApplySelectedModel switches the
        /// demo device to it.
        /// </summary>
        private void OnApplySelectedModelCommand()
        {
            // Nothing is sent until a model has been chosen; the message carries this device's
            // number so that only the matching instance applies it.
            if (SimulationConnectionSettings.SelectedDeviceModel != null)
                WeakReferenceMessenger.Default.Send(new ApplySelectedModelMessageItem { DeviceModel = SimulationConnectionSettings.SelectedDeviceModel, DeviceNumber = SelectedDevice.DeviceNo });
        }

        private void GetSystemModeSettings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Ends the loading state that DoWork began and allows demo devices to load again.
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false ,CanDemoDeviceLoad = true});
        }

        private void GetSystemModeSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            // This is sent from the worker thread, so handlers of IsLoadingMessageItem run on that
            // thread.
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
            // A fixed 500 ms pause comes before the read, so the loading state is visible for at
            // least that long.
            Thread.Sleep(500);
            ReadConnectionSettings();
            
        }

        #endregion
        #region Method

        /// <summary>
        /// Calling this while a read is still running does nothing; the running read is not
        /// restarted or queued.
        /// </summary>
        public void Read()
        {
            if (!GetSystemModeSettings.IsBusy)
                GetSystemModeSettings.RunWorkerAsync();
        }


        /// <summary>
        /// The casts below expect each settings type to be present exactly once; this runs only
        /// from the constructor, before any entry is removed, so none is null yet.
        /// </summary>
        private void connectionDefaultValue()
        {
            // Index 0 is the simulation entry, the first added in the constructor, so it is the
            // fallback selection when no saved type matches.
            SelectedConnection = PossibleConnections[0];
            var s = PossibleConnections.FirstOrDefault(x => x is SerialConnectionSettings) as SerialConnectionSettings;
            s.BaudRate = 460800;
            s.ComPortNo = "1";
            var gpib = PossibleConnections.FirstOrDefault(x => x is IEEE488ConnectionSettings) as IEEE488ConnectionSettings;
            gpib.PrimaryAddress = "1";
            gpib.BoardID = 0;
            var tcp = PossibleConnections.FirstOrDefault(x => x is TcpIpConnectionSettings) as TcpIpConnectionSettings;
            tcp.IpAddress = "10.221.10.50";
            tcp.PortNo = 9221;
            var usb = PossibleConnections.FirstOrDefault(x => x is USBSerialConnectionSettings) as USBSerialConnectionSettings;
            usb.BaudRate = 115200;
            usb.ComPortNo = "1";
            var demo = PossibleConnections.FirstOrDefault(x => x is SimulationConnectionSettings) as SimulationConnectionSettings;
            // Every known device model is appended to the demo list; because this runs once per
            // instance, the list has no duplicates.
            foreach (var devModel in DeviceCommunication.DeviceConfigurationService.DeviceDescriptionController.GetDeviceModels())
            {
                demo.DeviceList.Add(devModel);
            }
        }

        private void ApplySelectedModel(ApplySelectedModelMessageItem message)
        {
            // Every instance receives the broadcast, so only the one whose device number matches
            // acts; the UI dispatcher is used because bound device properties change.
            if (SelectedDevice.DeviceNo == message.DeviceNumber)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The model is set first because the simulated parameters below are read from
                    // the service after the change; the model info is the chosen model's.
                    SelectedDevice.CommunicationService.SetPowerSeriesModel(message.DeviceModel);

                    // The model and model ID shown for the device are taken from the chosen model
                    // itself, while DeviceParam comes from the simulated parameters of the
                    // communication service.
                    DeviceIdentificationInfo device = message.DeviceModel.ToDeviceIndetificationInfo();
                    SelectedDevice.DeviceParam = SelectedDevice.CommunicationService.communication.GetSimParameters();
                    SelectedDevice.DeviceInfo.Model = device.Model;
                    SelectedDevice.DeviceInfo.ModelID = device.ModelID;

                    // The MiBEAM option string depends only on whether the new model ID is exactly
                    // "MIB80"; every other ID gets the other string.
                    if (SelectedDevice.DeviceInfo.ModelID == "MIB80")
                    {
                        ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions("0x281F8F03", SelectedDevice.Module.MiBEAMOptionParams);
                    }
                    else
                    {
                        ApplicationContext.Instance.MainViewViewModel.GetMiBEAMOptions("#HFC7FFF3F", SelectedDevice.Module.MiBEAMOptionParams);
                    }

                    // Asks the views to drop every open tab for this device, since those tabs were
                    // built for the previous model.
                    WeakReferenceMessenger.Default.Send(new RemoveAllTabItemMessageItem() { DeviceNo = SelectedDevice.DeviceNo });
                });
        }

        /// <summary>
        /// The inverse of ReadConnectionSettings: the selected entry is converted to a
        /// DeviceCommunication entity, and its chassis number becomes the device's chassis address;
        /// when nothing is selected, the device is left unchanged.
        /// </summary>
        public void UpdateConnectionDetails()
        {
            if (SelectedConnection is TcpIpConnectionSettings)
            {
                var conn = SelectedConnection as TcpIpConnectionSettings;
                SelectedDevice.ConnectionParam = conn.CovertToDomainEntity();
                SelectedDevice.DeviceInfo.ChassisAddress = conn.ChassisNumber;
            }
            else if (SelectedConnection is USBSerialConnectionSettings)
            {
                var conn = SelectedConnection as USBSerialConnectionSettings;
                SelectedDevice.ConnectionParam = conn.CovertToDomainEntity();
                SelectedDevice.DeviceInfo.ChassisAddress = conn.ChassisNumber;
            }
            else if (SelectedConnection is SerialConnectionSettings)
            {
                var conn = SelectedConnection as SerialConnectionSettings;
                SelectedDevice.ConnectionParam = conn.CovertToDomainEntity();
                SelectedDevice.DeviceInfo.ChassisAddress = conn.ChassisNumber;
            }
            else if (SelectedConnection is IEEE488ConnectionSettings)
            {
                var conn = SelectedConnection as IEEE488ConnectionSettings;
                SelectedDevice.ConnectionParam = conn.CovertToDomainEntity();
                SelectedDevice.DeviceInfo.ChassisAddress = conn.ChassisNumber;
            }
            else if (SelectedConnection is SimulationConnectionSettings)
            {
                var conn = SelectedConnection as SimulationConnectionSettings;
                SelectedDevice.ConnectionParam = conn.CovertToDomainEntity();
                SelectedDevice.DeviceInfo.ChassisAddress = conn.ChassisNumber;
                // For simulation the shown model name also comes from the chosen model, so
                // SelectedDeviceModel is dereferenced here.
                SelectedDevice.DeviceInfo.Model = SimulationConnectionSettings.SelectedDeviceModel.Name;
            }



        }
        /// <summary>
        /// Runs on the worker thread when called from DoWork and on the caller's thread from
        /// UpdateValueCommand. The saved type sets a first selection, and the device's actual
        /// ConnectionParam type then overrides it.
        /// </summary>
        public void ReadConnectionSettings()
        {
            var type = Settings.Default.ConnectionType.ToString(CultureInfo.InvariantCulture);
            // This entry may be null or of a different type than the device's parameters, so each
            // branch below takes the entry of its own type from the list.
            var connection = PossibleConnections.FirstOrDefault(x => x.GetType().Name == type);
            SelectedConnection = connection;


            // These checks use the DeviceCommunication entity types, not the view-model settings
            // types with the same names brought in by the aliases above, hence the global::
            // qualification.
            if (SelectedDevice.ConnectionParam is global::DeviceCommunication.Entities.TcpIpConnectionSettings)
            {
                var conn = SelectedDevice.ConnectionParam as global::DeviceCommunication.Entities.TcpIpConnectionSettings;
                var ser = PossibleConnections.FirstOrDefault(x => x is TcpIpConnectionSettings) as TcpIpConnectionSettings;

                ser.PortNo = conn.PortNo;
                ser.IpAddress = conn.Address.ToString();
                // The chassis number is taken from DeviceInfo, not from the connection entity,
                // mirroring how UpdateConnectionDetails stores it.
                ser.ChassisNumber = SelectedDevice.DeviceInfo.ChassisAddress;


                // The IsVISA flag of the entity chooses between the VISA and SOCKET kinds of
                // TCP/IP link.
                if (conn.IsVISA)
                {
                    ser.TCPIPConnType = TcpIpConnectionSettings._TCPIPConnType.VISA;
                }
                else
                {
                    ser.TCPIPConnType = TcpIpConnectionSettings._TCPIPConnType.SOCKET;
                }

                SelectedConnection = PossibleConnections.FirstOrDefault(x => x is TcpIpConnectionSettings);

            }
            else if (SelectedDevice.ConnectionParam is global::DeviceCommunication.Entities.UsbConnectionSettings)
            {
                var conn = SelectedDevice.ConnectionParam as global::DeviceCommunication.Entities.UsbConnectionSettings;
                var ser = PossibleConnections.FirstOrDefault(x => x is USBSerialConnectionSettings) as USBSerialConnectionSettings;

                ser.ComPortNo = conn.ComPortNo;
                ser.BaudRate = conn.BaudRate;
                ser.ChassisNumber = SelectedDevice.DeviceInfo.ChassisAddress;

                SelectedConnection = PossibleConnections.FirstOrDefault(x => x is USBSerialConnectionSettings);
            }
            else if (SelectedDevice.ConnectionParam is global::DeviceCommunication.Entities.SerialConnectionSettings)
            {
                var conn = SelectedDevice.ConnectionParam as global::DeviceCommunication.Entities.SerialConnectionSettings;
                var ser = PossibleConnections.FirstOrDefault(x => x is SerialConnectionSettings) as SerialConnectionSettings;

                ser.ComPortNo = conn.ComPortNo;
                ser.BaudRate = conn.BaudRate;
                ser.ChassisNumber = SelectedDevice.DeviceInfo.ChassisAddress;

                SelectedConnection = PossibleConnections.FirstOrDefault(x => x is SerialConnectionSettings);
            }
            else if (SelectedDevice.ConnectionParam is global::DeviceCommunication.Entities.IEEE488ConnectionSettings)
            {
                var conn = SelectedDevice.ConnectionParam as global::DeviceCommunication.Entities.IEEE488ConnectionSettings;
                var ser = PossibleConnections.FirstOrDefault(x => x is IEEE488ConnectionSettings) as IEEE488ConnectionSettings;

                ser.BoardID = conn.BoardID;
                ser.PrimaryAddress = conn.PrimaryAddress;
                ser.ChassisNumber = SelectedDevice.DeviceInfo.ChassisAddress;
                SelectedConnection = PossibleConnections.FirstOrDefault(x => x is IEEE488ConnectionSettings);

            }
            else if (SelectedDevice.IsDemoDevice)
            {
                var deviceModels = DeviceCommunication.DeviceConfigurationService.DeviceDescriptionController.GetDeviceModels();
                SimulationConnectionSettings.SelectedDeviceModel = deviceModels.FirstOrDefault(x => x.Name == SelectedDevice.DeviceInfo.Model);

                // This yields null if the constructor removed the simulation entry because a
                // hardware connection type was saved.
                SelectedConnection = PossibleConnections.FirstOrDefault(x => x is SimulationConnectionSettings);

            }

        }


        #endregion

    }




}
