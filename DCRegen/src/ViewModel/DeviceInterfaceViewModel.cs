/*
 * Runs the connection panel of a WPF device tool. It keeps one settings object per transport
 * (serial, USB serial, IEEE-488, TCP/IP, simulation) and restores the last-used transport from
 * Properties.Settings in the constructor. Its RelayCommands connect, auto-scan, discover LXI
 * instruments on the LAN, load a list of connections from an XML file, and send SCPI text to a
 * chosen device. Connection work runs on Task or BackgroundWorker threads and reports back through
 * WeakReferenceMessenger messages and RadWindow alerts marshalled to the dispatcher. The shared
 * state is ApplicationContext.Instance.MainViewViewModel: its MultiDeviceList is read for
 * duplicate names, duplicate IP addresses and the SCPI device picker, its DName is set before each
 * Connect call, and its ApplicationSettings is written and saved after successful connections.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DeviceCommunication;
using DeviceCommunication.Exceptions;
using DeviceCommunication.Logging;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Models.DeviceInterface;
using DCRegen.Models.LxiBrowser;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
	/// <summary>
	/// Property setters here notify bindings through both OnPropertyChanged and
	/// RaisePropertyChanged. Every setter except DeviceName raises its notification even when the
	/// new value equals the old one.
	/// </summary>
	public class DeviceInterfaceViewModel : ViewModelBase
	{
		/// <summary>
		/// Usually one of the instances held in PossibleConnections. OnConnectToLxiDevicecommand
		/// can replace it with a fresh TcpIpConnectionSettings. It is typed object, and Connect,
		/// AutoScan and UpdateConnectionSettings choose their branch with `is` checks on its
		/// runtime type.
		/// </summary>
		private object selectedConnection;
		private string scpiCommandText;
		private string responseFromDevice;
		private string newScpiCommandText;
		private int chNumber;
		private int portNumber;
		private bool isDeviceInterfaceBusy;
		private bool isLxiDiscoveryUIVisible;
		private bool isLxiDiscoveryinProgress;
		private LXIBrowseData selectedLxiDevice;
		/// <summary>
		/// Replaced as a whole by UpdateSelectedDevices. OnConnectToLxiDevicecommand iterates it to
		/// build one connection entry per discovered device.
		/// </summary>
		private ObservableCollection<LXIBrowseData> selectedLxiDevices;
		private string deviceName;
		private string selectedDeviceStr;
		/// <summary>
		/// One entry of MultiDeviceList, chosen by SelectedDeviceStr. SendScpiCommandToDevice talks
		/// to this entry's CommunicationService, and getDeviceComands reads its measurement table.
		/// </summary>
		private DCRegenDevice devices;
		/// <summary>
		/// Result of the last checkDeviceName call. When true, the DeviceName setter drops the
		/// proposed name.
		/// </summary>
		private bool sameDName;

		public SerialConnectionSettings SerialConnectionSettings { get; set; }

		public TcpIpConnectionSettings TcpIpConnectionSettings { get; set; }

		public IEEE488ConnectionSettings IEEE488ConnectionSettings { get; set; }

		public USBSerialConnectionSettings USBSerialConnectionSettings { get; set; }

		public SimulationConnectionSettings SimulationConnectionSettings { get; set; }

		/// <summary>
		/// The constructor fills this with serial, USB serial, IEEE-488 and TCP/IP in that order;
		/// the simulation settings object is built but not added. connectionDefaultValue takes
		/// index 0 as the default selection. Every lookup uses FirstOrDefault by type, so each type
		/// is expected to appear once.
		/// </summary>
		public ObservableCollection<object> PossibleConnections { get; set; }

		public ObservableCollection<LXIBrowseData> DiscoveredLxiDevices { get; set; }

		public ObservableCollection<string> ScpiCommands { get; set; }

		/// <summary>
		/// Each entry has the form "Model : DeviceNo". SelectedDevice_SelectionChanged matches
		/// SelectedDeviceStr against the same format, so the two string builders must change
		/// together.
		/// </summary>
		public ObservableCollection<string> LoadedDevices { get; set; }

		public RelayCommand LoadConnectionSettingsCommand { get; set; }

		public RelayCommand<object> ConnectCommand { get; set; }

		public RelayCommand<object> AutoScanCommand { get; set; }

		public RelayCommand<object> SendCommand { get; set; }

		public RelayCommand<object> ClearCommand { get; set; }

		public RelayCommand<string> RefreshSteadyStateCommand { get; set; }

		public RelayCommand<string> DiscoverLxiDevicesCommand { get; set; }

		public RelayCommand<string> CloseLxiUiCommand { get; set; }

		public RelayCommand<string> RefreshDiscoverLxiDevicesCommand { get; set; }

		public RelayCommand<string> ConnectToLxiDevicecommand { get; set; }

		/// <summary>
		/// The two discovery commands write this from thread-pool tasks, so its PropertyChanged
		/// event is raised off the UI thread.
		/// </summary>
		public bool IsLxiDiscoveryinProgress
		{
			get
			{
				return this.isLxiDiscoveryinProgress;
			}
			set
			{
				this.isLxiDiscoveryinProgress = value;
				OnPropertyChanged("IsLxiDiscoveryinProgress");
			}
		}

		/// <summary>
		/// Starts true through the field initializer further down. The catch blocks of Connect and
		/// ConnectConfiguredSettings set it to false when a connection attempt throws.
		/// </summary>
		public bool IsSimulationMode
		{
			get
			{
				return this.isSimulationMode;
			}
			set
			{
				this.isSimulationMode = value;
				RaisePropertyChanged("IsSimulationMode");
			}
		}

		public bool IsDeviceInterfaceBusy
		{
			get
			{
				return this.isDeviceInterfaceBusy;
			}
			set
			{
				this.isDeviceInterfaceBusy = value;
				RaisePropertyChanged("IsDeviceInterfaceBusy");
			}
		}

		public bool IsLxiDiscoveryUIVisible
		{
			get
			{
				return this.isLxiDiscoveryUIVisible;
			}
			set
			{
				this.isLxiDiscoveryUIVisible = value;
				RaisePropertyChanged("IsLxiDiscoveryUIVisible");
			}
		}

		public object SelectedConnection
		{
			get
			{
				return this.selectedConnection;
			}
			set
			{
				this.selectedConnection = value;
				RaisePropertyChanged("SelectedConnection");
			}
		}

		public LXIBrowseData SelectedLxiDevice
		{
			get
			{
				return this.selectedLxiDevice;
			}
			set
			{
				this.selectedLxiDevice = value;
				RaisePropertyChanged("SelectedLxiDevice");
			}
		}

		public ObservableCollection<LXIBrowseData> SelectedLxiDevices
		{
			get
			{
				return this.selectedLxiDevices;
			}
			set
			{
				this.selectedLxiDevices = value;
				RaisePropertyChanged("SelectedLxiDevices");
			}
		}

		public string ScpiCommandText
		{
			get
			{
				return this.scpiCommandText;
			}
			set
			{
				this.scpiCommandText = value;
				RaisePropertyChanged("ScpiCommandText");
			}
		}

		/// <summary>
		/// Copying the value into ScpiCommandText means a command picked from the list and a
		/// command typed by hand end up in the one property that SendScpiCommandToDevice reads.
		/// </summary>
		public string NewScpiCommandText
		{
			get
			{
				return this.newScpiCommandText;
			}
			set
			{
				this.newScpiCommandText = value;
				RaisePropertyChanged("NewScpiCommandText");
				ScpiCommandText = value;
			}
		}

		public string ResponseFromDevice
		{
			get
			{
				return this.responseFromDevice;
			}
			set
			{
				this.responseFromDevice = value;
				RaisePropertyChanged("ResponseFromDevice");
			}
		}

		public int ChNumber
		{
			get
			{
				return this.chNumber;
			}
			set
			{
				this.chNumber = value;
				OnPropertyChanged("ChNumber");
			}
		}

		/// <summary>
		/// checkDeviceName runs first. A proposed name that matches a connected chassis name,
		/// ignoring case, is dropped silently: the field keeps its old value and no notification is
		/// raised. For example, "chassis - 1" is ignored while a device named "Chassis - 1" is
		/// loaded.
		/// </summary>
		public string DeviceName
		{
			get { return deviceName; }
			set
			{
				checkDeviceName(value);
				if (!sameDName)
				{
					deviceName = value;
					OnPropertyChanged("DeviceName");
				}
			}
		}

		public int PortNumber
		{
			get
			{
				return this.portNumber;
			}
			set
			{
				this.portNumber = value;
				OnPropertyChanged("PortNumber");
			}
		}

		/// <summary>
		/// Setting this also calls the selection handler, which resolves Devices from
		/// MultiDeviceList and rebuilds the ScpiCommands list for that device.
		/// </summary>
		public string SelectedDeviceStr
		{
			get
			{
				return selectedDeviceStr;
			}
			set
			{
				this.selectedDeviceStr = value;
				OnPropertyChanged("SelectedDeviceStr");
				SelectedDevice_SelectionChanged(null, null);
			}
		}

		public DCRegenDevice Devices
		{
			get { return devices; }
			set
			{
				devices = value;
				OnPropertyChanged("Devices");
			}
		}

		private bool isSimulationMode = true;
		/// <summary>
		/// A single worker is reused for every XML load. BackgroundWorker.RunWorkerAsync throws
		/// InvalidOperationException if it is started again while a previous run is still busy.
		/// </summary>
		private BackgroundWorker LoadSettingsWorker = new BackgroundWorker();

		/// <summary>
		/// Order matters here. The collections and the four settings objects must exist before
		/// connectionDefaultValue indexes PossibleConnections[0]. Only after the defaults are
		/// applied do the saved settings overwrite the fields of the transport that was last used.
		/// </summary>
		public DeviceInterfaceViewModel()
		{
			DiscoveredLxiDevices = new ObservableCollection<LXIBrowseData>();
			LoadSettingsWorker.DoWork += LoadSettingsWorker_DoWork;
			LoadSettingsWorker.RunWorkerCompleted += LoadSettingsWorker_RunWorkerCompleted;
			SelectedLxiDevice = new LXIBrowseData();
			SelectedLxiDevices = new ObservableCollection<LXIBrowseData>();
			PossibleConnections = new ObservableCollection<object>();
			ScpiCommands = new ObservableCollection<string>();
			LoadedDevices = new ObservableCollection<string>();
			SerialConnectionSettings = new SerialConnectionSettings();
			TcpIpConnectionSettings = new TcpIpConnectionSettings();
			IEEE488ConnectionSettings = new IEEE488ConnectionSettings();
			SimulationConnectionSettings = new SimulationConnectionSettings(0);
			USBSerialConnectionSettings = new USBSerialConnectionSettings();
			PossibleConnections.Add((object)SerialConnectionSettings);
			PossibleConnections.Add((object)USBSerialConnectionSettings);
			PossibleConnections.Add((object)IEEE488ConnectionSettings);
			PossibleConnections.Add((object)TcpIpConnectionSettings);
			// PortNumber becomes the LAN port for every connection built from LXI discovery.
			ChNumber = 1;
			PortNumber = 9221;
			// While MainViewViewModel is not yet set, checkDeviceName leaves sameDName at its
			// default of false, so this initial name is always accepted.
			DeviceName = "Chassis - ";
			connectionDefaultValue();
			// The saved type is compared with runtime class names such as
			// "TcpIpConnectionSettings", which is the form every save path writes through
			// typeof(...).Name. A name that matches no entry leaves value null and keeps the
			// serial defaults selected. "SimulationConnectionSettings" is one such name, because
			// the simulation object is not in the list.
			string type = Properties.Settings.Default.ConnectionType.ToString(CultureInfo.InvariantCulture);
			object value = PossibleConnections.FirstOrDefault(x => x.GetType().Name == type);

			if (value != null)
			{
				SelectedConnection = value;
				if (value is SerialConnectionSettings)
				{
					SerialConnectionSettings serialsettings = value as SerialConnectionSettings;
					// An empty or null saved baud rate falls back to 460800 before any parse.
					if (Properties.Settings.Default.BaudRate == null || Properties.Settings.Default.BaudRate == "")
					{
						serialsettings.BaudRate = 460800;
					}
					else
					{
						// A non-numeric saved rate makes int.Parse throw FormatException, and
						// nothing in the constructor catches it.
						serialsettings.BaudRate = int.Parse(Properties.Settings.Default.BaudRate, CultureInfo.InvariantCulture);
					}
					// The saved Address is used as the COM port. A null or empty Address falls
					// back to "1", and a saved chassis number below 1 is raised to 1; for example,
					// a stored 0 becomes 1.
					serialsettings.ComPortNo = Properties.Settings.Default.Address;
					if (Properties.Settings.Default.Address == null || Properties.Settings.Default.Address == "")
					{
						serialsettings.ComPortNo = "1";
					}
					serialsettings.ChassisNumber = Properties.Settings.Default.ChassisNumber;
					int chas = Properties.Settings.Default.ChassisNumber;
					if (Properties.Settings.Default.ChassisNumber < 1)
					{
						serialsettings.ChassisNumber = 1;
					}
					// This selects the same instance that was already selected a few lines up.
					SelectedConnection = PossibleConnections.FirstOrDefault(x => x is SerialConnectionSettings);
				}
				else if (value is USBSerialConnectionSettings)
				{
					USBSerialConnectionSettings USBserialsettings = value as USBSerialConnectionSettings;
					// Same order as the serial branch: an empty or null saved baud rate falls back
					// to 115200 before any parse.
					if (Properties.Settings.Default.BaudRate == null || Properties.Settings.Default.BaudRate == "")
					{
						USBserialsettings.BaudRate = 115200;
					}
					else
					{
						// This parse throws on a non-numeric stored value, just as the serial
						// branch does.
						USBserialsettings.BaudRate = int.Parse(Properties.Settings.Default.BaudRate, CultureInfo.InvariantCulture);
					}
					// USB serial uses the same Address and ChassisNumber rules as serial: an empty
					// or null address becomes "1", and a chassis number below 1 becomes 1.
					USBserialsettings.ComPortNo = Properties.Settings.Default.Address;
					if (Properties.Settings.Default.Address == null || Properties.Settings.Default.Address == "")
					{
						USBserialsettings.ComPortNo = "1";
					}
					USBserialsettings.ChassisNumber = Properties.Settings.Default.ChassisNumber;
					int chas = Properties.Settings.Default.ChassisNumber;
					if (Properties.Settings.Default.ChassisNumber < 1)
					{
						USBserialsettings.ChassisNumber = 1;
					}
					SelectedConnection = PossibleConnections.FirstOrDefault(x => x is USBSerialConnectionSettings);
				}
				else if (value is TcpIpConnectionSettings)
				{
					TcpIpConnectionSettings tcp_ip = value as TcpIpConnectionSettings;
					tcp_ip.IpAddress = Properties.Settings.Default.Address;
					if (Properties.Settings.Default.Address == "")
					{
						tcp_ip.IpAddress = "10.1.10.50";
					}

					// An empty LanPortNo falls back to 9221 before any parse.
					if (Properties.Settings.Default.LanPortNo == "")
					{
						tcp_ip.PortNo = 9221;
					}
					else
					{
						tcp_ip.PortNo = int.Parse(Properties.Settings.Default.LanPortNo, CultureInfo.InvariantCulture);
					}
					// A saved chassis number of 0 or less is stored here first and then raised to
					// 1 below.
					tcp_ip.ChassisNumber = Properties.Settings.Default.ChassisNumber;
					int chas = Properties.Settings.Default.ChassisNumber;

					if (Properties.Settings.Default.ChassisNumber < 1)
					{
						tcp_ip.ChassisNumber = 1;
					}

					SelectedConnection = PossibleConnections.FirstOrDefault(x => x is TcpIpConnectionSettings);
				}
				else if (value is IEEE488ConnectionSettings)
				{
					IEEE488ConnectionSettings ieee = value as IEEE488ConnectionSettings;
					// For IEEE-488 the saved Address holds the primary address. An empty value
					// becomes "1".
					ieee.PrimaryAddress = Properties.Settings.Default.Address;
					if (Properties.Settings.Default.Address == "")
					{
						ieee.PrimaryAddress = "1";
					}

					// An empty BoardID falls back to 0 before any parse.
					if (Properties.Settings.Default.BoardID == "")
					{
						ieee.BoardID = 0;
					}
					else
					{
						ieee.BoardID = int.Parse(Properties.Settings.Default.BoardID, CultureInfo.InvariantCulture);
					}
					ieee.ChassisNumber = Properties.Settings.Default.ChassisNumber;
					int chas = Properties.Settings.Default.ChassisNumber;

					if (Properties.Settings.Default.ChassisNumber < 1)
					{
						ieee.ChassisNumber = 1;
					}

					SelectedConnection = PossibleConnections.FirstOrDefault(x => x is IEEE488ConnectionSettings);
				}
			}
			// This starting list of SCPI commands is shown before any device is chosen.
			// getDeviceComands clears it and refills it from the selected device's table.
			ScpiCommands.Add("SYST:ERROR?");
			ScpiCommands.Add("*ESR?");
			ScpiCommands.Add("*IDN?");
			ScpiCommands.Add("*RST");
			ScpiCommands.Add("SOUR:VOLT?");
			ScpiCommands.Add("SOUR:CURR?");

			// The CanExecute delegates all return true, so none of these commands is ever disabled
			// by the view model.
			LoadConnectionSettingsCommand = new RelayCommand(()=>
			{
				LoadConnectionSettings();
			});

			ConnectCommand = new RelayCommand<object>((param) =>
			   {
				   ConnectToDevice(param);
			   }, (param) => CanConnectToDevice(param));
			AutoScanCommand = new RelayCommand<object>((param) =>
			 {
				 AutoScanDevices(param);
			 }, (param) => CanAutoScanDevices(param));

			SendCommand = new RelayCommand<object>((param) =>
			 {
				 SendScpiCommandToDevice(param);
			 }, (param) => CanSendScpiCommandToDevice(param));

			ClearCommand = new RelayCommand<object>((param) =>
			 {
				 ClearResponse(param);
			 }, (param) => CanClearResponse(param));

			RefreshSteadyStateCommand = new RelayCommand<string>((param) => OnRefreshSteadyStateCommand(param));

			DiscoverLxiDevicesCommand = new RelayCommand<string>((param) => OnDiscoverLxiDevicesCommand(param), (param) => CanDiscoverLxiDevicesCommand(param));

			RefreshDiscoverLxiDevicesCommand = new RelayCommand<string>((param) => OnRefreshDiscoverLxiDevicesCommand(param));

			CloseLxiUiCommand = new RelayCommand<string>((param) => OnCloseLxiUiCommand(param));

			ConnectToLxiDevicecommand = new RelayCommand<string>((param) => OnConnectToLxiDevicecommand(param), (param) => CanConnectToLxiDevicecommand(param));

			// WeakReferenceMessenger keeps only a weak reference to this recipient, so the
			// registrations do not keep the view model alive. Handlers run on the thread that
			// sends the message.
			WeakReferenceMessenger.Default.Register<UpdateLoadedDevice>(this, (ob, item) => {updateLoadedDevices(item); });

			WeakReferenceMessenger.Default.Register<DeviceNameMeassgeEvent>(this, (ob, item) =>
			{
				onDeviceNameChanged();
			});
		}

		/// <summary>
		/// The results are ORed across the whole list, so a single matching chassis name sets the
		/// flag. A null ChassisName becomes null through ?. and never equals the lowered name. A
		/// null Name throws as soon as the list has an entry.
		/// </summary>
		private void checkDeviceName(string Name)
		{
			if (ApplicationContext.Instance.MainViewViewModel != null)
			{
				sameDName = false;
				foreach (var d in ApplicationContext.Instance.MainViewViewModel.MultiDeviceList)
				{
					sameDName |= d.Device.DeviceInfo.ChassisName?.ToLowerInvariant() == Name.ToLowerInvariant();
				}
			}
		}

		/// <summary>
		/// Proposes "Chassis - N" with N = DNo + 1; for example, DNo 2 gives "Chassis - 3". The
		/// result is then copied into DName. If that name is already taken, the setter keeps the
		/// previous DeviceName, and DName receives the previous name instead.
		/// </summary>
		public void onDeviceNameChanged()
		{
			DeviceName = "Chassis - " + (ApplicationContext.Instance.MainViewViewModel.DNo + 1);
			ApplicationContext.Instance.MainViewViewModel.DName = DeviceName;
		}

		private void SelectedDevice_SelectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (SelectedDeviceStr != null)
			{
				// The key is built as "Model : DeviceNo", which is the same text that
				// updateLoadedDevices puts into LoadedDevices.
				Devices = ApplicationContext.Instance.MainViewViewModel.MultiDeviceList.FirstOrDefault(x => x.Device.DeviceInfo.Model + " : " + x.Device.DeviceNo== SelectedDeviceStr);

				getDeviceComands();
			}
		}

		/// <summary>
		/// Keeps only the table rows whose operating-mode text contains the device's current mode.
		/// The mode name has underscores turned into hyphens and both sides are lowercased, so a
		/// mode named A_B becomes "a-b" and matches a row whose mode text is "A-B". Rows with a
		/// null mode are skipped, and any earlier response is cleared.
		/// </summary>
		private void getDeviceComands()
		{
			ScpiCommands.Clear();
			ResponseFromDevice = "";
			foreach (var com in Devices.Device.Module.MeasurementsDeviceModel.TableParams)
			{
				if(com.OpeartingMode != null)
				{ 
					if (com.OpeartingMode.ToLowerInvariant().Contains(Devices.Device.Module.OperatingMode.ModeEnum.ToString().Replace('_','-').ToLowerInvariant()))
					{
						ScpiCommands.Add(com.ScpiCommand);
					}
				}
			}
		}

		public void Initialize()
		{
		}

		/// <summary>
		/// BackgroundWorker raises this after DoWork returns, on the thread that started the
		/// worker. It clears the loading flag that DoWork raised at its start, and it does so on
		/// every path, because DoWork catches its own exceptions.
		/// </summary>
		private void LoadSettingsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			WeakReferenceMessenger.Default.Send(new ConnectionLoadingMessageItem
			{
				IsConnectionLoading = false
			});
		}

		/// <summary>
		/// Runs on a BackgroundWorker thread, yet shows the file dialog from here. Both alerts are
		/// marshalled to the dispatcher.
		/// </summary>
		private void LoadSettingsWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// This fallback is used only when the dialog returns no file name. If the file does
			// not exist, the list stays empty and the "Not a valid file" alert is shown.
			string filepath = System.Environment.CurrentDirectory + "\\dummy4.xml";

			WeakReferenceMessenger.Default.Send(new ConnectionLoadingMessageItem
			{
				IsConnectionLoading = true
			});

			OpenFileDialog openFileDialog = new OpenFileDialog();

			// Set filter for files to show in the dialog
			openFileDialog.DefaultExt = ".xml";
			openFileDialog.Filter = "(*.xml)|*.xml";

			// Display OpenFileDialog by calling ShowDialog method
			Nullable<bool> result = openFileDialog.ShowDialog();

			// Get the selected file name
			if (!string.IsNullOrEmpty(openFileDialog.FileName))
			{
				filepath = openFileDialog.FileName;
			}

			try
			{
				ObservableCollection<DeviceConnectionSettings> devices = new ObservableCollection<DeviceConnectionSettings>();
				// Malformed XML makes Deserialize throw InvalidOperationException, which reaches
				// the catch below and shows the "Cannot Load the Session" alert.
				var serializer = new XmlSerializer(devices.GetType());
				if (File.Exists(filepath))
				{
					TextReader reader = new StreamReader(filepath);
					devices = serializer.Deserialize(reader) as ObservableCollection<DeviceConnectionSettings>;
				}
				// A missing file and a file with no entries both end up here with Count 0.
				if (devices.Count > 0)
				{
					Thread.Sleep(500);
					// Invoke is synchronous, so the existing devices are closed and DNo is reset
					// to 0 before LoadConnections starts on this worker thread. The new devices
					// are therefore numbered from the start.
					Application.Current.Dispatcher.Invoke(() => 
					{ 
						if (ApplicationContext.Instance.MainViewViewModel.MultiDeviceList.Count() > 0)
						{
							ApplicationContext.Instance.MainViewViewModel.OnAllDeviceClose();
						}
						ApplicationContext.Instance.MainViewViewModel.DNo = 0;
					});
					// LoadConnections runs on the worker thread, so the entries are connected one
					// after another in file order.
					LoadConnections(devices);
				}
				else
				{
					Application.Current.Dispatcher.Invoke(() => RadWindow.Alert(new DialogParameters { Content = "Not a valid file." + Environment.NewLine + "Please Select a valid Connection Settings.", Owner = Application.Current.MainWindow }));
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex, ex.Message);
				Application.Current.Dispatcher.Invoke(() => 
				{ 
					RadWindow.Alert(new DialogParameters { Content = "Cannot Load the Session" + Environment.NewLine + "Not a valid file.", Owner = Application.Current.MainWindow }); 
				});
			}
		}

		/// <summary>
		/// With no devices loaded, the file load starts at once. Otherwise the user must confirm
		/// removing the connected devices, and those devices are then closed inside DoWork, not
		/// here.
		/// </summary>
		private void LoadConnectionSettings()
		{
			if (ApplicationContext.Instance.MainViewViewModel.MultiDeviceList.Count() <= 0)
			{
				LoadSettingsWorker.RunWorkerAsync();
			}
			else
			{
				DialogParameters dialogParameters = new DialogParameters();
				string confirmMsg = "Already few Devices are Connected." +
									Environment.NewLine +
									"Do you Want to Remove the connected devices.";
				dialogParameters.Content = confirmMsg;
				dialogParameters.OkButtonContent = "Yes";
				dialogParameters.CancelButtonContent = "No";
				dialogParameters.Closed += OnConfirmationWindowClosed;
				dialogParameters.Owner = Application.Current.MainWindow;
				RadWindow.Confirm(dialogParameters);
			}
		}


		/// <summary>
		/// Only a Yes answer starts the worker. Any other result just logs that the file was not
		/// loaded.
		/// </summary>
		private void OnConfirmationWindowClosed(object sender, WindowClosedEventArgs e)
		{
			if (e.DialogResult == true)
			{
				WeakReferenceMessenger.Default.Send(new ConnectionLoadingMessageItem
				{
					IsConnectionLoading = true
				});
				LoadSettingsWorker.RunWorkerAsync();

			}
			else
			{
				Logger.Log(Logger.LogSeverity.Information, "Already few Devices are Connected." +
								Environment.NewLine +
								"Cannot Connect Devices from File.");
			}
		}

		/// <summary>
		/// Each entry is bracketed by its own loading on/off messages. ConnectConfiguredSettings
		/// catches its own exceptions, so one bad entry does not stop the entries after it.
		/// </summary>
		private void LoadConnections(ObservableCollection<DeviceConnectionSettings> devices)
		{
			foreach (var device in devices)
			{
				WeakReferenceMessenger.Default.Send(new ConnectionLoadingMessageItem
				{
					IsConnectionLoading = true
				});
				ConnectConfiguredSettings(device);
				WeakReferenceMessenger.Default.Send(new ConnectionLoadingMessageItem
				{
					IsConnectionLoading = false
				});
			}
		}

		/// <summary>
		/// Selects serial, at index 0, and sets the default port, baud and address for each
		/// transport in the list. Each cast assumes its type is present in PossibleConnections; a
		/// missing type would give null and throw on the first assignment.
		/// </summary>
		private void connectionDefaultValue()
		{
			SelectedConnection = PossibleConnections[0];

			var serialsettings = PossibleConnections.FirstOrDefault(x => x is SerialConnectionSettings) as SerialConnectionSettings;
			serialsettings.BaudRate = 460800;
			serialsettings.ComPortNo = "1";

			var ieee = PossibleConnections.FirstOrDefault(x => x is IEEE488ConnectionSettings) as IEEE488ConnectionSettings;

			ieee.PrimaryAddress = "1";
			ieee.BoardID = 0;

			var tcp_ip = PossibleConnections.FirstOrDefault(x => x is TcpIpConnectionSettings) as TcpIpConnectionSettings;

			tcp_ip.IpAddress = "10.1.10.50";
			tcp_ip.PortNo = 9221;
			var USBserialsettings = PossibleConnections.FirstOrDefault(x => x is USBSerialConnectionSettings) as USBSerialConnectionSettings;
			USBserialsettings.BaudRate = 115200;
			USBserialsettings.ComPortNo = "1";
		}

		private bool CanConnectToLxiDevicecommand(string param)
		{
			return true;
		}

		public void UpdateSelectedDevices(ObservableCollection<DCRegen.Models.LxiBrowser.LXIBrowseData> SelectedDevices)
		{
			SelectedLxiDevices = SelectedDevices;
		}

		/// <summary>
		/// Builds one TcpIpConnectionSettings per selected device from the device's IP address and
		/// chassis number and the shared PortNumber (9221 by default). Each is converted into the
		/// same string-field DeviceConnectionSettings that the XML loader produces, and the whole
		/// batch is connected on a Task through LoadConnections. Every entry captures the current
		/// DeviceName, and SelectedConnection ends up holding the last device's settings.
		/// </summary>
		private void OnConnectToLxiDevicecommand(string param)
		{
			if (SelectedLxiDevices != null)
			{
				ObservableCollection<DeviceConnectionSettings> DeviceSettings = new ObservableCollection<DeviceConnectionSettings>();

				foreach (var device in SelectedLxiDevices)
				{
					// The ConnectionType text is the enum name, which ConnectConfiguredSettings
					// matches case-insensitively to reach its TCP/IP branch.
					SelectedConnection = new TcpIpConnectionSettings { IpAddress = device.IPAddress.ToString(), Address = device.IPAddress, PortNo = PortNumber, ChassisNumber = device.Chassis };
					DeviceSettings.Add(new DeviceConnectionSettings()
					{
						ConnectionType = CommunicationProtocol.TcpIp.ToString(),
						ChassisNumber = (SelectedConnection as TcpIpConnectionSettings).ChassisNumber.ToString(),
						LanIPAddress = (SelectedConnection as TcpIpConnectionSettings).IpAddress.ToString(),
						LanPortNumber = (SelectedConnection as TcpIpConnectionSettings).PortNo.ToString(),
						DeviceName = DeviceName
					});
					// The panel is hidden from inside the loop. With an empty selection the panel
					// stays open, and an empty batch is passed to LoadConnections.
					IsLxiDiscoveryUIVisible = false;
				}
				Task.Run(() =>
				{
					LoadConnections(DeviceSettings);
				});
			}
		}

		private void OnCloseLxiUiCommand(string param)
		{
			IsLxiDiscoveryUIVisible = false;
		}

		/// <summary>
		/// Does the same as OnDiscoverLxiDevicesCommand, except that it leaves the panel's
		/// visibility unchanged.
		/// </summary>
		private void OnRefreshDiscoverLxiDevicesCommand(string param)
		{
			// new Task plus Start runs the body on the thread pool. The property setters inside
			// are therefore called off the UI thread.
			Task task = new Task(() =>
			{
				try
				{
					IsLxiDiscoveryinProgress = true;
					FindLxiDevices();
					IsLxiDiscoveryinProgress = false;
				}
				catch (Exception ex)
				{
					Logger.Log(ex, ex.Message);
					IsLxiDiscoveryinProgress = false;
				}
			});
			task.Start();
		}

		private void OnDiscoverLxiDevicesCommand(string param)
		{
			Task task = new Task(() =>
			{
				try
				{
					IsLxiDiscoveryUIVisible = true;
					IsLxiDiscoveryinProgress = true;
					// FindLxiDevices returns as soon as its scan worker has started, so the
					// in-progress flag is cleared while results may still be arriving through
					// GotNewData.
					FindLxiDevices();

					IsLxiDiscoveryinProgress = false;
				}
				catch (Exception ex)
				{
					IsLxiDiscoveryinProgress = false;
					Logger.Log(ex, ex.Message);
				}
			});
			task.Start();
		}

		private void FindLxiDevices()
		{
			try
			{
				// The collection is bound to the UI, so it is cleared on the dispatcher.
				Application.Current.Dispatcher.Invoke(() => DiscoveredLxiDevices.Clear());
				// This may be null when no network is available, and it is passed to ScanOn as it
				// is.
				var localIpAddress = GetLocalIPAddress();
				var lxi_browser = new VXIBrowser();
				lxi_browser.lxi_browser_list = new ObservableCollection<LXIBrowseData>();
				// Each result is appended to both lists inside a synchronous dispatcher Invoke.
				// The thread that raised the event waits until the UI-bound collection has been
				// updated.
				lxi_browser.GotNewData += (object source, LXIBrowseData browse_data) =>
				{
					Action a = new Action(delegate ()
					{
						lxi_browser.lxi_browser_list.Add(browse_data);
						DiscoveredLxiDevices.Add(browse_data);
					});
					Application.Current.Dispatcher.Invoke(a);
				};
				BackgroundWorker worker = new BackgroundWorker();
				worker.DoWork += delegate (object s, DoWorkEventArgs args)
				{

					// The scan runs on its own BackgroundWorker, which is not awaited, so
					// FindLxiDevices returns before discovery finishes.
					lxi_browser.ScanOn(localIpAddress);
				};
				worker.RunWorkerAsync();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns null when the machine reports no network. Otherwise it returns the first IPv4
		/// address of the local host entry, or null if there is none. A DNS failure throws
		/// SocketException, which the caller's catch absorbs.
		/// </summary>
		private IPAddress GetLocalIPAddress()
		{
			if (!NetworkInterface.GetIsNetworkAvailable())
			{
				return null;
			}

			return Dns.GetHostEntry(Dns.GetHostName())
				.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
		}

		private void OnRefreshSteadyStateCommand(string param)
		{

		}

		/// <summary>
		/// Evaluates to "DeviceInterfaceViewModel".
		/// </summary>
		public string Name => typeof(DeviceInterfaceViewModel).Name;

		/// <summary>
		/// Connect only queues a Task and returns, so this busy flag is true just for that short
		/// call. Progress is reported through ConnectionLoadingMessageItem messages.
		/// </summary>
		private void ConnectToDevice(object commandParameter)
		{
			IsDeviceInterfaceBusy = true;
			Connect();
			IsDeviceInterfaceBusy = false;
		}

		private void AutoScanDevices(object commandParameter)
		{
			IsDeviceInterfaceBusy = true;

			Task task = new Task(() => AutoScan());
			task.Start();
			IsDeviceInterfaceBusy = false;
		}

		/// <summary>
		/// Serial and USB serial scan by baud rate, and IEEE-488 scans by board ID. TCP/IP and
		/// simulation perform no scan. A result counts only when its Model is non-empty. Its port
		/// parameters are then copied into the shared instance in PossibleConnections, so the bound
		/// panel shows them, and saved as the last-used settings. Exceptions are logged and
		/// discarded.
		/// </summary>
		private void AutoScan()
		{
			SerialConnectionDeviceInfo deviceInfo = null;
			GPIBConnectionDeviceInfo gpiDeviceInfo = null;

			try
			{
				if (SelectedConnection != null)
				{
					if (SelectedConnection is SerialConnectionSettings)
					{
						SerialConnectionSettings serialsettings = SelectedConnection as SerialConnectionSettings;
						deviceInfo = ApplicationContext.Instance.MainViewViewModel.ScanConnectedDevices(serialsettings.BaudRate);
					}
					else if (SelectedConnection is USBSerialConnectionSettings)
					{
						USBSerialConnectionSettings USBserialsettings = SelectedConnection as USBSerialConnectionSettings;
						deviceInfo = ApplicationContext.Instance.MainViewViewModel.ScanConnectedDevices(USBserialsettings.BaudRate);
					}
					else if (SelectedConnection is IEEE488ConnectionSettings)
					{
						IEEE488ConnectionSettings ieee = SelectedConnection as IEEE488ConnectionSettings;
						gpiDeviceInfo = ApplicationContext.Instance.MainViewViewModel.ScanConnectedGPIBDevices(ieee.BoardID);
					}
				}
				// The scans are exclusive by transport, so at most one of deviceInfo and
				// gpiDeviceInfo can be set when these checks run.
				if (deviceInfo != null && !string.IsNullOrEmpty(deviceInfo.Model))
				{
					if (SelectedConnection is SerialConnectionSettings)
					{
						SerialConnectionSettings serialsettings = SerialConnectionSettings.CovertFromDomainEntity(deviceInfo.ConnectionSettings);
						var currentSerialSettings = PossibleConnections.FirstOrDefault(x => x is SerialConnectionSettings) as SerialConnectionSettings;

						currentSerialSettings.BaudRate = serialsettings.BaudRate;
						currentSerialSettings.ComPortNo = serialsettings.ComPortNo;
						currentSerialSettings.Parity = serialsettings.Parity;
						currentSerialSettings.StopBit = serialsettings.StopBit;
						// The chassis number saved here comes from the scanned settings, not from
						// the panel's current value.
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(SerialConnectionSettings).Name;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BaudRate = serialsettings.BaudRate.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = serialsettings.ComPortNo.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = serialsettings.ChassisNumber;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
					}
					else if (SelectedConnection is USBSerialConnectionSettings)
					{
						USBSerialConnectionSettings USBserialsettings = USBSerialConnectionSettings.CovertFromDomainEntity(deviceInfo.ConnectionSettings);
						var currentUSBSerialSettings = PossibleConnections.FirstOrDefault(x => x is USBSerialConnectionSettings) as USBSerialConnectionSettings;

						currentUSBSerialSettings.BaudRate = USBserialsettings.BaudRate;
						currentUSBSerialSettings.ComPortNo = USBserialsettings.ComPortNo;
						currentUSBSerialSettings.Parity = USBserialsettings.Parity;
						currentUSBSerialSettings.StopBit = USBserialsettings.StopBit;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(USBSerialConnectionSettings).Name;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BaudRate = USBserialsettings.BaudRate.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = USBserialsettings.ComPortNo.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = USBserialsettings.ChassisNumber;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
						// Reassigning the same instance raises SelectedConnection's change
						// notification after the fields update.
						SelectedConnection = currentUSBSerialSettings;

					}
				}
				else if (gpiDeviceInfo != null && !string.IsNullOrEmpty(gpiDeviceInfo.Model))
				{
					if (SelectedConnection is IEEE488ConnectionSettings)
					{
						// Unlike the serial branches, this conversion yields the
						// DeviceCommunication.Entities type, and only its three address fields are
						// copied across.
						DeviceCommunication.Entities.IEEE488ConnectionSettings ieee = IEEE488ConnectionSettings.CovertFromDomainEntity(gpiDeviceInfo.ConnectionSettings);
						var currentIEEE488Settings = PossibleConnections.FirstOrDefault(x => x is IEEE488ConnectionSettings) as IEEE488ConnectionSettings;
						currentIEEE488Settings.BoardID = ieee.BoardID;
						currentIEEE488Settings.PrimaryAddress = ieee.PrimaryAddress;
						currentIEEE488Settings.SecondaryAddress = ieee.SecondaryAddress;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(IEEE488ConnectionSettings).Name;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BoardID = ieee.BoardID.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = ieee.PrimaryAddress.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex, ex.Message);
				return;
			}
			finally
			{
				Application.Current.Dispatcher.Invoke(() => { });
			}
		}



		/// <summary>
		/// Saves the selected transport's type and address fields without connecting, which are the
		/// same keys the constructor reads back on the next start. ChassisNumber is not written
		/// here.
		/// </summary>
		public void UpdateConnectionSettings()
		{

			if (SelectedConnection is SerialConnectionSettings)
			{
				SerialConnectionSettings serialsettings = SelectedConnection as SerialConnectionSettings;
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(SerialConnectionSettings).Name;
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BaudRate = serialsettings.BaudRate.ToString(CultureInfo.InvariantCulture);
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = serialsettings.ComPortNo.ToString(CultureInfo.InvariantCulture);
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
			}
			else if (SelectedConnection is IEEE488ConnectionSettings)
			{
				IEEE488ConnectionSettings ieee = SelectedConnection as IEEE488ConnectionSettings;
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(IEEE488ConnectionSettings).Name;
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = ieee.PrimaryAddress;
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BoardID = ieee.BoardID.ToString(CultureInfo.InvariantCulture);
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
			}
			else if (SelectedConnection is TcpIpConnectionSettings)
			{
				TcpIpConnectionSettings tcp_ip = SelectedConnection as TcpIpConnectionSettings;
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(TcpIpConnectionSettings).Name;
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = tcp_ip.IpAddress;
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.LanPortNo = tcp_ip.PortNo.ToString(CultureInfo.InvariantCulture);
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
			}
			else if (SelectedConnection is SimulationConnectionSettings)
			{
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(SimulationConnectionSettings).Name;
				ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
			}
		}

		/// <summary>
		/// Builds settings from one saved XML entry and connects. Numeric fields go through
		/// int.Parse with the current culture, so a missing or non-numeric value throws into the
		/// catch. That catch sets IsSimulationMode false, skips onDeviceNameChanged and names the
		/// skipped device in an alert; the IsLoading=false message is sent either way.
		/// </summary>
		private void ConnectConfiguredSettings(DeviceConnectionSettings device)
		{
			try
			{
				WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true });
				// The transport names Serial, USB, IEEE488 and TcpIp are matched
				// case-insensitively against the enum names, while "Simulation" is matched
				// exactly. Any other value connects nothing and goes straight to
				// onDeviceNameChanged. A null ConnectionType throws into the catch.
				if (device.ConnectionType.ToLowerInvariant() == CommunicationProtocol.Serial.ToString().ToLowerInvariant())
				{
					SerialConnectionSettings settings = new SerialConnectionSettings();
					// Two objects are built per entry. The domain entity is passed to Connect, and
					// the view-model settings are kept in the property and used for the saved
					// settings.
					DeviceCommunication.Entities.SerialConnectionSettings serialSettings = new DeviceCommunication.Entities.SerialConnectionSettings();
					serialSettings.BaudRate = int.Parse(device.SerialBAUDRate);
					serialSettings.ComPortNo = device.SerialCOMPort;
					settings.ChassisNumber = int.Parse(device.ChassisNumber);
					settings.ComPortNo = device.SerialCOMPort;
					settings.BaudRate = int.Parse(device.SerialBAUDRate);
					// This replaces the property's instance only. The serial entry held in
					// PossibleConnections, which the panel shows, keeps its old values.
					SerialConnectionSettings = settings;
					// DName is set before Connect so that the connection made next is given the
					// name stored in the file.
					ApplicationContext.Instance.MainViewViewModel.DName = device.DeviceName;

					var result = ApplicationContext.Instance.MainViewViewModel.Connect(serialSettings, settings.ChassisNumber);
					if (result.IsOperationSuccessful)
					{
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(SerialConnectionSettings).Name;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BaudRate = settings.BaudRate.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = settings.ComPortNo.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = settings.ChassisNumber;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
					}
					else
					{
						Application.Current.Dispatcher.Invoke(() => RadWindow.Alert(new DialogParameters
						{
							Content =
								"There is an issue in Connecting the device " +
								Environment.NewLine +
								"BAUD Rate :" + device.SerialBAUDRate +
								Environment.NewLine +
								"COM Port NO :" + device.SerialCOMPort +
								Environment.NewLine +
								"Please Check the connection.", 
							Owner = Application.Current.MainWindow
						}));
						WeakReferenceMessenger.Default.Send(new MessageItem
						{
							MessageType = MessageType.Information,
							Data = string.Format("Actual Device could not be Connected, Please Check the connection..")
						});
						// On failure the saved DeviceModel is loaded through onLoadDemoDevice,
						// after the user has been alerted and an information message has been
						// sent.
						ApplicationContext.Instance.MainViewViewModel.onLoadDemoDevice(device.DeviceModel);
						Logger.Log(Logger.LogSeverity.Information, "Cannot connect to device");
					}
				}
				else if (device.ConnectionType.ToLowerInvariant() == CommunicationProtocol.USB.ToString().ToLowerInvariant())
				{
					USBSerialConnectionSettings USBSettings = new USBSerialConnectionSettings();
					// USB connections use UsbConnectionSettings through the serial entity type,
					// with the USB-specific baud and COM port fields from the file.
					DeviceCommunication.Entities.SerialConnectionSettings USBserialSettings = new DeviceCommunication.Entities.UsbConnectionSettings();
					USBserialSettings.BaudRate = int.Parse(device.USBBAUDRate);
					USBserialSettings.ComPortNo = device.USBCOMPort;
					USBSettings.ChassisNumber = int.Parse(device.ChassisNumber);
					USBSettings.ComPortNo = device.USBCOMPort;
					USBSettings.BaudRate = int.Parse(device.USBBAUDRate);
					USBSerialConnectionSettings = USBSettings;
					ApplicationContext.Instance.MainViewViewModel.DName = device.DeviceName;

					var result = ApplicationContext.Instance.MainViewViewModel.Connect(USBserialSettings, USBSettings.ChassisNumber);
					if (result.IsOperationSuccessful)
					{
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(USBSerialConnectionSettings).Name;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BaudRate = USBSettings.BaudRate.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = USBSettings.ComPortNo.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = USBSettings.ChassisNumber;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
					}
					else
					{
						Application.Current.Dispatcher.Invoke(() => RadWindow.Alert(new DialogParameters
						{
							Content =
								"There is an issue in Connecting the device " +
								Environment.NewLine +
								"BAUD Rate :" + device.USBBAUDRate +
								Environment.NewLine +
								"COM Port NO :" + device.USBCOMPort +
								Environment.NewLine +
								"Please Check the connection.",
							Owner = Application.Current.MainWindow
						}));
						WeakReferenceMessenger.Default.Send(new MessageItem
						{
							MessageType = MessageType.Information,
							Data = string.Format("Actual Device could not be Connected, Please Check the connection..")
						});
						ApplicationContext.Instance.MainViewViewModel.onLoadDemoDevice(device.DeviceModel);
						Logger.Log(Logger.LogSeverity.Information, "Cannot connect to device");
					}
				}
				else if (device.ConnectionType.ToLowerInvariant() == CommunicationProtocol.IEEE488.ToString().ToLowerInvariant())
				{
					IEEE488ConnectionSettings ieee = new IEEE488ConnectionSettings();
					DeviceCommunication.Entities.IEEE488ConnectionSettings ieeeSettings = new DeviceCommunication.Entities.IEEE488ConnectionSettings();
					ieeeSettings.PrimaryAddress = device.IEEEAddress;
					// The board ID must parse as an integer. The primary address is copied as text
					// without any check.
					ieeeSettings.BoardID = int.Parse(device.IEEEBoardId);
					ieee.PrimaryAddress = device.IEEEAddress;
					ieee.BoardID = ieeeSettings.BoardID;
					ieee.ChassisNumber = int.Parse(device.ChassisNumber);
					IEEE488ConnectionSettings = ieee;

					ApplicationContext.Instance.MainViewViewModel.DName = device.DeviceName;
					var result = ApplicationContext.Instance.MainViewViewModel.Connect(ieeeSettings, ieee.ChassisNumber);
					if (result.IsOperationSuccessful)
					{
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(IEEE488ConnectionSettings).Name;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = ieee.PrimaryAddress;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BoardID = ieee.BoardID.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = ieee.ChassisNumber;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
					}
					else
					{
						Application.Current.Dispatcher.Invoke(() => RadWindow.Alert(new DialogParameters
						{
							Content =
								"There is an issue in Connecting the device " +
								Environment.NewLine +
								"Board ID :" + device.IEEEBoardId +
								Environment.NewLine +
								"Primary Address :" + device.IEEEAddress +
								Environment.NewLine +
								"Please Check the connection.", 
							Owner = Application.Current.MainWindow
						}));
						WeakReferenceMessenger.Default.Send(new MessageItem
						{
							MessageType = MessageType.Information,
							Data = string.Format("Actual Device could not be Connected, Please Check the connection..")
						});
						ApplicationContext.Instance.MainViewViewModel.onLoadDemoDevice(device.DeviceModel);
						Logger.Log(Logger.LogSeverity.Information, "Cannot connect to device");
					}
				}
				else if (device.ConnectionType.ToLowerInvariant() == CommunicationProtocol.TcpIp.ToString().ToLowerInvariant())
				{
					bool devConnected = false;
					foreach (var dev in ApplicationContext.Instance.MainViewViewModel.MultiDeviceList)
					{
						if(dev.Device.ConnectionParam != null && dev.Device.ConnectionParam is DeviceCommunication.Entities.TcpIpConnectionSettings)
						{
						    devConnected |= (dev.Device.ConnectionParam as DeviceCommunication.Entities.TcpIpConnectionSettings).Address.ToString() == device.LanIPAddress;
						}
					}
					TcpIpConnectionSettings tcp_ip = new TcpIpConnectionSettings();
					DeviceCommunication.Entities.TcpIpConnectionSettings tcp_ipSettings = new DeviceCommunication.Entities.TcpIpConnectionSettings();
					// An invalid IP string makes IPAddress.Parse throw FormatException into the
					// catch, before any Connect attempt.
					tcp_ipSettings.Address = IPAddress.Parse(device.LanIPAddress);
					tcp_ipSettings.PortNo = int.Parse(device.LanPortNumber);
					tcp_ip.PortNo = tcp_ipSettings.PortNo;
					tcp_ip.ChassisNumber = int.Parse(device.ChassisNumber);
					tcp_ip.IpAddress = device.LanIPAddress;
					TcpIpConnectionSettings = tcp_ip;
					ApplicationContext.Instance.MainViewViewModel.DName = device.DeviceName;
					var result = ApplicationContext.Instance.MainViewViewModel.Connect(tcp_ipSettings, tcp_ip.ChassisNumber);
					if (result.IsOperationSuccessful)
					{
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(TcpIpConnectionSettings).Name;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = tcp_ip.IpAddress;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.LanPortNo = tcp_ip.PortNo.ToString(CultureInfo.InvariantCulture);
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = tcp_ip.ChassisNumber;
						ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
						Logger.Log(Logger.LogSeverity.Information, string.Format("Device: {0} has been connected", tcp_ip.IpAddress));
					}
					else
					{
						Application.Current.Dispatcher.Invoke(() =>
						{
							RadWindow.Alert(new DialogParameters
							{
								Content =
									"There is an issue in Connecting the device " +
									Environment.NewLine +
									"Port No :" + device.LanPortNumber +
									Environment.NewLine +
									"IP Address :" + device.LanIPAddress +
									Environment.NewLine +
									"Please Check the connection.", 
								Owner = Application.Current.MainWindow
							});
						});
						WeakReferenceMessenger.Default.Send(new MessageItem
						{
							MessageType = MessageType.Information,
							Data = string.Format("Actual Device could not be Connected, Please Check the connection..")
						});
						ApplicationContext.Instance.MainViewViewModel.onLoadDemoDevice(device.DeviceModel);
						// After onLoadDemoDevice, the main view model's SelectedDevice is marked
						// DISCONNECTED and stamped with the chassis address and TCP parameters of
						// the attempt that failed.
						ApplicationContext.Instance.MainViewViewModel.SelectedDevice.Device.Module.ConnectionStatusMode = ConnectionStatusEnum.DISCONNECTED;
						ApplicationContext.Instance.MainViewViewModel.SelectedDevice.Device.IsConnected = false;
						ApplicationContext.Instance.MainViewViewModel.SelectedDevice.Device.DeviceInfo.ChassisAddress = tcp_ip.ChassisNumber;
						ApplicationContext.Instance.MainViewViewModel.SelectedDevice.Device.ConnectionParam = tcp_ipSettings;
						Logger.Log(Logger.LogSeverity.Information, "Cannot connect to device");
					}
				}
				else if (device.ConnectionType == "Simulation")
				{
					ApplicationContext.Instance.MainViewViewModel.onLoadDemoDevice(device.DeviceModel);
					// A missing or non-numeric GraphPlotsCount throws into the catch after the
					// demo device has already been loaded.
					ApplicationContext.Instance.MainViewViewModel.GraphCount = int.Parse(device.GraphPlotsCount);
				}
				// Reached after any branch that does not throw, including failed connections and
				// unrecognised types. It moves DeviceName on to the next "Chassis - N".
				onDeviceNameChanged();
			}
			catch (Exception ex)
			{
				IsSimulationMode = false;
				Logger.Log(ex, ex.Message);
				Application.Current.Dispatcher.Invoke(() => RadWindow.Alert(new DialogParameters { Content = "Cannot Load the Device " + device.DeviceName + Environment.NewLine + "Not a valid Connection Setting.", Owner = Application.Current.MainWindow }));
			}
			finally
			{
				WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false });
			}
		}

		private void Connect()
		{
			// The body reads SelectedConnection when the Task runs, not when the command fires.
			// Any exception only sets IsSimulationMode false, and the finally block always clears
			// the loading flag.
			Task.Run(() =>
			{
				WeakReferenceMessenger.Default.Send(new ConnectionLoadingMessageItem
				{
					IsConnectionLoading = true
				});

				try
				{
					// DName is set before Connect in every branch, so the new device takes the
					// panel's current DeviceName.
					ApplicationContext.Instance.MainViewViewModel.DName = DeviceName;
					if (SelectedConnection is SerialConnectionSettings)
					{
						SerialConnectionSettings serialsettings = SelectedConnection as SerialConnectionSettings;
						DeviceCommunication.Entities.SerialConnectionSettings settings = serialsettings.CovertToDomainEntity();
						// This assigns the same instance back to the property, keeping the
						// property and the selection in step.
						SerialConnectionSettings = serialsettings;

						var result = ApplicationContext.Instance.MainViewViewModel.Connect(settings, serialsettings.ChassisNumber);
						if (result.IsOperationSuccessful)
						{
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(SerialConnectionSettings).Name;
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BaudRate = serialsettings.BaudRate.ToString(CultureInfo.InvariantCulture);
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = serialsettings.ComPortNo.ToString(CultureInfo.InvariantCulture);
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = serialsettings.ChassisNumber;
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
						}
						else
						{
							WeakReferenceMessenger.Default.Send(new MessageItem
							{
								MessageType = MessageType.Information,
								Data = string.Format("Unable to Connect to Device. Try Again..")
							});
						}
					}
					else if (SelectedConnection is USBSerialConnectionSettings)
					{
						USBSerialConnectionSettings USBserialsettings = SelectedConnection as USBSerialConnectionSettings;
						DeviceCommunication.Entities.SerialConnectionSettings settings = USBserialsettings.CovertToDomainEntity();
						USBSerialConnectionSettings = USBserialsettings;

						var result = ApplicationContext.Instance.MainViewViewModel.Connect(settings, USBserialsettings.ChassisNumber);
						if (result.IsOperationSuccessful)
						{
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(USBSerialConnectionSettings).Name;
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BaudRate = USBserialsettings.BaudRate.ToString(CultureInfo.InvariantCulture);
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = USBserialsettings.ComPortNo.ToString(CultureInfo.InvariantCulture);
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = USBserialsettings.ChassisNumber;
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
						}
						else
						{
							WeakReferenceMessenger.Default.Send(new MessageItem
							{
								MessageType = MessageType.Information,
								Data = string.Format("Unable to Connect to Device. Try Again..")
							});
						}
					}
					else if (SelectedConnection is IEEE488ConnectionSettings)
					{
						IEEE488ConnectionSettings ieeesettings = SelectedConnection as IEEE488ConnectionSettings;
						DeviceCommunication.Entities.IEEE488ConnectionSettings settings = ieeesettings.CovertToDomainEntity();
						IEEE488ConnectionSettings = ieeesettings;

						var result = ApplicationContext.Instance.MainViewViewModel.Connect(settings, ieeesettings.ChassisNumber);
						if (result.IsOperationSuccessful)
						{
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(IEEE488ConnectionSettings).Name;
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = ieeesettings.PrimaryAddress;
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.BoardID = ieeesettings.BoardID.ToString(CultureInfo.InvariantCulture);
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = ieeesettings.ChassisNumber;
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
						}
						else
						{
							WeakReferenceMessenger.Default.Send(new MessageItem
							{
								MessageType = MessageType.Information,
								Data = string.Format("Unable to Connect to Device. Try Again..")
							});
						}
					}
					else if (SelectedConnection is TcpIpConnectionSettings)
					{
						bool devConnected = false;
						foreach (var dev in ApplicationContext.Instance.MainViewViewModel.MultiDeviceList)
						{
							if(dev.Device.ConnectionParam!=null && dev.Device.ConnectionParam is DeviceCommunication.Entities.TcpIpConnectionSettings)
							{
							devConnected |= (dev.Device.ConnectionParam as DeviceCommunication.Entities.TcpIpConnectionSettings).Address.ToString() == (SelectedConnection as TcpIpConnectionSettings).IpAddress;
							}
						}
						if (!devConnected)
						{
							TcpIpConnectionSettings tcp_ip = SelectedConnection as TcpIpConnectionSettings;
							DeviceCommunication.Entities.TcpIpConnectionSettings settings = tcp_ip.CovertToDomainEntity();
							TcpIpConnectionSettings = tcp_ip;

							var result = ApplicationContext.Instance.MainViewViewModel.Connect(settings, tcp_ip.ChassisNumber);
							if (result.IsOperationSuccessful)
							{
								ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(TcpIpConnectionSettings).Name;
								ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Address = tcp_ip.IpAddress;
								ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.LanPortNo = tcp_ip.PortNo.ToString(CultureInfo.InvariantCulture);
								ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = tcp_ip.ChassisNumber;
								ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
								Logger.Log(Logger.LogSeverity.Information, string.Format("Device: {0} has been connected", tcp_ip.IpAddress));
							}
							else
							{
								WeakReferenceMessenger.Default.Send(new MessageItem
								{
									MessageType = MessageType.Information,
									Data = string.Format("Unable to Connect to Device. Try Again..")
								});
								Logger.Log(Logger.LogSeverity.Information, "Cannot connect to device");
							}
						}
						else
						{
							Application.Current.Dispatcher.Invoke(() =>
						   {
							   RadWindow.Alert(new DialogParameters 
							   { 
								   Content = "Device is already Connected", 
								   Owner = Application.Current.MainWindow 
							   });
						   });
						}
					}
					else if (SelectedConnection is SimulationConnectionSettings)
					{
						SimulationConnectionSettings simulationsettings = SelectedConnection as SimulationConnectionSettings;
						DeviceCommunication.Entities.SimulationConnectionSettings settings = simulationsettings.CovertToDomainEntity();

						var result = ApplicationContext.Instance.MainViewViewModel.Connect(settings, simulationsettings.ChassisNumber);
						if(result.IsOperationSuccessful)
                        {
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ConnectionType = typeof(SimulationConnectionSettings).Name;
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.ChassisNumber = simulationsettings.ChassisNumber;
							ApplicationContext.Instance.MainViewViewModel.ApplicationSettings.Save();
						}
						WeakReferenceMessenger.Default.Send(new MessageItem
						{
							MessageType = MessageType.Information,
							Data = string.Format("Unable to Connect to Device. Try Again..")
						});
					}
					// Runs after every branch that does not throw, whether the connection
					// succeeded or not, and moves the proposed name to the next chassis number.
					onDeviceNameChanged();
				}
				catch (Exception)
				{
					IsSimulationMode = false;
				}
				finally
				{
					WeakReferenceMessenger.Default.Send(new ConnectionLoadingMessageItem
					{
						IsConnectionLoading = false
					});
				}
			});
		}

		/// <summary>
		/// The message payload is ignored. The list is rebuilt in full from MultiDeviceList on the
		/// thread that sent UpdateLoadedDevice.
		/// </summary>
		private void updateLoadedDevices(object item)
		{
			LoadedDevices.Clear();
			foreach (var device in ApplicationContext.Instance.MainViewViewModel.MultiDeviceList)
			{
				LoadedDevices.Add(device.Device.DeviceInfo.Model + " : " + device.Device.DeviceNo);
			}
		}

		private bool CanConnectToDevice(object commandParameter)
		{
			return true;
		}

		private bool CanAutoScanDevices(object commandParameter)
		{
			return true;
		}

		private bool CanDiscoverLxiDevicesCommand(object commandParameter)
		{
			return true;
		}

		/// <summary>
		/// Any text containing '?' is sent as a query through Read, which shows DeviceValue, or
		/// ErrorMessage when DeviceValue is null. All other text goes through Write and leaves the
		/// response blank. For example, "*IDN?" is read and "*RST" is written. Text that is sent
		/// without an exception is added to ScpiCommands once, using an exact, case-sensitive
		/// match.
		/// </summary>
		private void SendScpiCommandToDevice(object commandParameter)
		{
			ResponseFromDevice = "";
			if (Devices != null)
			{
				// Blank or whitespace-only text returns silently, after the response has already
				// been cleared above.
				if (string.IsNullOrWhiteSpace(ScpiCommandText))
				{
					return;
				}

				try
				{
					if (ScpiCommandText.EndsWith("?") || ScpiCommandText.Contains("?"))
					{
						var result = Devices.Device.CommunicationService.Read(ScpiCommandText);
						if (result.DeviceValue != null)
						{
							ResponseFromDevice = result.DeviceValue;
						}
						else
						{
							ResponseFromDevice = result.ErrorMessage;
						}
					}
					else
					{
						

						Devices.Device.CommunicationService.Write(ScpiCommandText);
						ResponseFromDevice = "";
					}

					if (!ScpiCommands.Contains(ScpiCommandText))
					{
						ScpiCommands.Add(ScpiCommandText);
					}
				}
				catch (Exception exc)
				{
					// Any exception from Read or Write shows "No Response" and is logged. In that
					// case the command text is not added to the list.
					RadWindow.Alert(new DialogParameters { Content = "No Response", Owner = Application.Current.MainWindow });
					Logger.Log(exc, exc.Message);
				}
			}
			else
			{
				// Devices stays null until a LoadedDevices entry has been selected, and it also
				// stays null when that entry no longer matches a loaded device.
				RadWindow.Alert(new DialogParameters { Content = "Device not selected", Owner = Application.Current.MainWindow});
			}
		}

		private bool CanSendScpiCommandToDevice(object commandParameter)
		{

			return true;
		}

		private void ClearResponse(object commandParameter)
		{
			ResponseFromDevice = "";
		}

		private bool CanClearResponse(object commandParameter)
		{
			return true;
		}

		public void Run()
		{
		}
	}
}
