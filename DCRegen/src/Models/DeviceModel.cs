/*
 * Holds the state of one instrument for the views: identity, connection settings, group
 * membership, status and connection flags, data-logging options, and the collections of live SCPI
 * values. Most setters raise PropertyChanged on every assignment. The constructor builds the
 * DeviceModule from the application type and the multi-device and option parameters, then fills
 * defaults, including a data-log folder read from application settings. UpdateDevice takes
 * identity info and derives voltage and current ratings from the model text. It then drains the
 * instrument's error queue and reads the maximum power, storing all three values on Module.Rating.
 * The constructor does not set CommunicationService, so it must be assigned before UpdateDevice
 * receives a non-empty model.
 */
using DeviceCommunication;
using DeviceCommunication.Logging;
using DeviceCommunication.TFTP;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using DCRegen.Utility;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DCRegen.Controls;

namespace DCRegen.Models
{
    public class DeviceModel : ObservableObject
    {
        //Generic fields
        public TFTPTransfer TFTPServer { get; set; }
        public DeviceModule Module { get; set; }
        public string SelectedTab { get; set; }
        public bool TFTPError { get; set; }

        public List<string> AvailableTabs { get; set; }
        public ProductSimulationParameters DeviceParam { get; set; }

        public RelayCommand ClearFaultCommand { get; set; }
        public RelayCommand StartDataLogCommand { get; set; }

        public RelayCommand GetFaultCommand { get; set; }

        private DeviceIdentificationInfo _deviceInfo;
        public DeviceIdentificationInfo DeviceInfo
        {
            get { return _deviceInfo; }
            set
            {
                _deviceInfo = value;
                OnPropertyChanged("DeviceInfo");
            }
        }

        /// <summary>
        /// Entries the user can select for data logging; the constructor creates the collection
        /// empty.
        /// </summary>
        public ObservableCollectionEx<OptionItemDataLog> SCPI_ToDataLog { get; set; }

        private bool _isGroupDevice;
        public bool IsGroupDevice
        {
            get { return _isGroupDevice; }
            set
            {
                _isGroupDevice = value;
                OnPropertyChanged("IsGroupDevice");
            }
        }
        private int _groupNumber;
        public int GroupNumber
        {
            get { return _groupNumber; }
            set
            {
                _groupNumber = value;
                OnPropertyChanged("GroupNumber");
            }
        }

        public string _deviceStatus;
        public string DeviceStatus
        {
            get { return _deviceStatus; }
            set
            {
                _deviceStatus = value;
                OnPropertyChanged("DeviceStatus");
            }
        }

        public int _deviceNo;
        public int DeviceNo
        {
            get { return _deviceNo; }
            set
            {
                _deviceNo = value;
                OnPropertyChanged("DeviceNo");
            }
        }

        private bool _devicePopUp;
        public bool DevicePopUp
        {
            get { return _devicePopUp; }
            set
            {
                _devicePopUp = value;
                OnPropertyChanged("DevicePopUp");
            }
        }

        private bool _deviceClosed;
        public bool DeviceClosed
        {
            get { return _deviceClosed; }
            set
            {
                _deviceClosed = value;
                OnPropertyChanged("DeviceClosed");
            }
        }

        private bool ischecked;
        public bool IsChecked { get { return ischecked; } set { ischecked = value; OnPropertyChanged("IsChecked"); } }

        private bool isReconnecting;
        /// <summary>
        /// IsReconnecting and CanReconnect raise PropertyChanged only when the value actually
        /// changes; the other setters in this class notify on every assignment, even when the value
        /// is the same.
        /// </summary>
        public bool IsReconnecting { get { return isReconnecting; } set { if (value != isReconnecting) { isReconnecting = value; OnPropertyChanged("IsReconnecting"); } } }

        private bool canReconnect;
        public bool CanReconnect { get { return canReconnect; } set { if (value != canReconnect) { canReconnect = value; OnPropertyChanged("CanReconnect"); } } }

        private bool isconnected;
        public bool IsConnected
        {
            get { return isconnected; }
            set
            {
                isconnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        private ConnectionSettings _connectionParam;
        public ConnectionSettings ConnectionParam
        {
            get { return _connectionParam; }
            set
            {
                _connectionParam = value;
                OnPropertyChanged("ConnectionParam");
            }
        }

        public bool isDemoDevice { get; set; }
        /// <summary>
        /// This property is backed by the public auto-property isDemoDevice rather than a private
        /// field, so code that assigns isDemoDevice directly changes this value without raising
        /// PropertyChanged.
        /// </summary>
        public bool IsDemoDevice
        {
            get { return isDemoDevice; }
            set
            {
                isDemoDevice = value;
                OnPropertyChanged("IsDemoDevice");
            }
        }
        private bool isERDADevice;
        public bool IsERDADevice
        {
            get { return isERDADevice; }
            set
            {
                isERDADevice = value;
                OnPropertyChanged("IsERDADevice");
            }
        }
        private bool isSERDevice;
        public bool IsSERDevice
        {
            get { return isSERDevice; }
            set
            {
                isSERDevice = value;
                OnPropertyChanged("IsSERDevice");
            }
        }

        private int statusUpdateTimeInterval;
        public int StatusUpdateTimeInterval
        {
            get { return statusUpdateTimeInterval; }
            set
            {
                statusUpdateTimeInterval = value;
                OnPropertyChanged("StatusUpdateTimeInterval");
            }
        }
        private int dataLoggingTimeInterval;
        public int DataLoggingTimeInterval
        {
            get
            {
                return dataLoggingTimeInterval;
            }
            set
            {
                dataLoggingTimeInterval = value;
                OnPropertyChanged("DataLoggingTimeInterval");
            }
        }
        
        private string filepath;
        public string DataLoggingFilepath
        {
            get
            {
                return filepath;
            }
            set
            {
                filepath = value;
                OnPropertyChanged("DataLoggingFilepath");
            }
        }

        private string folderpath;
        public string DataLoggingFolderpath
        {
            get
            {
                return folderpath;
            }
            set
            {
                folderpath = value;
                OnPropertyChanged("DataLoggingFolderpath");
            }
        }
        private string fileFormat;
        public string DataLoggingFileFormat
        {
            get
            {
                return fileFormat;
            }
            set
            {
                fileFormat = value;
                OnPropertyChanged("DataLoggingFileFormat");
            }
        }

        private string fileWritingMode;
        public string DataLoggingFileWritingMode
        {
            get
            {
                return fileWritingMode;
            }
            set
            {
                fileWritingMode = value;
                OnPropertyChanged("FileWritingMode");
            }
        }

        private bool isDataLogging;
        public bool IsDataLogging
        {
            get
            {
                return isDataLogging;
            }
            set
            {
                isDataLogging = value;
                OnPropertyChanged("IsDataLogging");
            }
        }

        private bool isMonitorUpdating;
        public bool IsMonitorUpdating
        {
            get
            {
                return isMonitorUpdating;
            }
            set
            {
                isMonitorUpdating = value;
                OnPropertyChanged("IsMonitorUpdating");
            }
        }

        private bool canDataLog;
        public bool CanDataLog
        {
            get
            {
                return canDataLog;
            }
            set
            {
                canDataLog = value;
                OnPropertyChanged("CanDataLog");
            }
        }

        private bool isDataLoggingChecked;
        public bool IsDataLoggingChecked
        {
            get
            {
                return isDataLoggingChecked;
            }
            set
            {
                isDataLoggingChecked = value;
                OnPropertyChanged("IsDataLoggingChecked");
            }
        }

        private ObservableCollection<SCPIValueParams> liveSCPICommands;
        /// <summary>
        /// Neither live collection raises PropertyChanged when it is replaced, so a binding is not
        /// told about a new instance; changes to the items inside are reported by the collection
        /// itself.
        /// </summary>
        public ObservableCollection<SCPIValueParams> LiveSCPICommandsCollection
        {
            get { return liveSCPICommands; } 
            set { liveSCPICommands = value; }
        }

        private ObservableCollection<string> liveSCPICommandsMissed;
        public ObservableCollection<string> LiveSCPICommandsCollectionMissed
        {
            get { return liveSCPICommandsMissed; }
            set { liveSCPICommandsMissed = value; }
        }

        public DeviceCommunicationService CommunicationService { get; set; }

        public Guid DeviceViewId { get; private set; }

        public UnitRating Rating { get; set; }
        private bool _isDeviceErrorCheck;
        public bool IsDeviceErrorCheck
        {
            get { return _isDeviceErrorCheck; }
            set
            {
                _isDeviceErrorCheck = value;
                OnPropertyChanged("IsDeviceErrorCheck");
            }
        }

        #region Constructor

        /// <summary>
        /// Defaults are assigned through the property setters, so each one raises PropertyChanged
        /// as it is set. The module starts on channel 1, available and not in series mode.
        /// </summary>
        public DeviceModel(TFTPTransfer TFTPServerin, string AppType, MultiDeviceParameters multideviceProperties, MiBEAMOptionParams MiBEAMOptions)
        {
            IsGroupDevice = false;
            // The group number is -1 while IsGroupDevice is false.
            GroupNumber = -1;
            TFTPServer = TFTPServerin;
            Module = new DeviceModule(AppType, multideviceProperties, MiBEAMOptions)
            {
                ChNo = 1,
                IsAvailable = true,
                IsSeriesMode = false
            };
            Rating = new UnitRating();
            DeviceInfo = new DeviceIdentificationInfo();
            SelectedTab = "";
            TFTPError = false; 

            AvailableTabs = new List<string>();

            StatusUpdateTimeInterval = 1;
            DataLoggingTimeInterval = 5;
            DataLoggingFileWritingMode = "Create New File";
            DataLoggingFileFormat = "CSV File";
            // Reads the saved folder from application settings. An empty setting is replaced by
            // prompt text, so DataLoggingFolderpath may hold that text instead of a real path.
            DataLoggingFolderpath = DCRegen.Properties.Settings.Default.DataLogFolder;
            if (DataLoggingFolderpath == String.Empty)
            {
                DataLoggingFolderpath = "Select a folder to log the file";
            }
            SCPI_ToDataLog = new ObservableCollectionEx<OptionItemDataLog>();
            
            LiveSCPICommandsCollection = new ObservableCollection<SCPIValueParams>();
            LiveSCPICommandsCollectionMissed = new ObservableCollection<string>();

            DeviceClosed = false;
            // The data-logging checkbox starts checked, while IsDataLogging keeps its default
            // false.
            IsDataLoggingChecked = true;
            IsERDADevice = false;
            IsSERDevice = false;
        }
        #endregion Constructor

        /// <summary>
        /// Copies identity from deviceInfo. When a model name is present, it derives voltage and
        /// current ratings from the model text and queries the maximum power through
        /// CommunicationService. All three values go to Module.Rating, not to this model's own
        /// Rating property.
        /// </summary>
        public void UpdateDevice(DeviceIdentificationInfo deviceInfo)
        {
            // Only Model and Manufacturer are copied into the existing DeviceInfo object. Its
            // other fields, such as the ChassisAddress used below, keep their earlier values, and
            // the DeviceInfo setter's notification is not raised.
            DeviceInfo.Model = deviceInfo.Model;
            DeviceInfo.Manufacturer = deviceInfo.Manufacturer;

            // With an empty model nothing is parsed or queried, and the module ratings keep their
            // previous values.
            if (DeviceInfo.Model != "")
            {
                // Drops the first three characters of the model; the model must be at least three
                // characters long or Substring throws.
                string strtemp = DeviceInfo.Model.Substring(3);
                

                string ratingStr = "";
                string currStr = "";
                int result;
                // Splits the remaining text into a voltage part and a current part. The voltage
                // part is the first character plus any zeros directly after it, and the current
                // part starts at the next non-zero character. For "XYZ10020" the text is "10020",
                // giving "100" and "20"; for "XYZ1520" it gives "1" and "520". If no non-zero
                // character follows the first, the loop never breaks and the current part stays
                // empty.
                foreach (char x in strtemp)
                {

                    ratingStr += x.ToString();
                    if (ratingStr.Length > 1 && x != '0')
                    {
                        ratingStr = ratingStr.Remove(ratingStr.Length - 1);
                        currStr = strtemp.Remove(0, ratingStr.Length);
                        break;
                    }
                }
              
                // int.TryParse sets result to 0 when the text is empty or not an integer, so a
                // failed parse stores a rating of 0. The same result variable is reused for all
                // three parses.
                int.TryParse(currStr, out result);
                Module.Rating.Curr = result;
                int.TryParse(ratingStr, out result);
                Module.Rating.Volt = result;

                // Reads the error queue until the instrument reports "No error", logging each
                // entry on the way. This empties the queue before the power query, so an old error
                // cannot be confused with the reply. The loop ends on a "No error" reply, an empty
                // reply, or after 100 reads.
                bool error;
                int reads = 0;
                do
                {
                    var Err = CommunicationService.ReadWithoutUpdatingBusMonitor("SYST:ERROR?");
                    Thread.Sleep(5);
                    // A null reply object ends the loop, as does an empty value. So does "No
                    // error" in any letter case, because both sides are lowered before Contains.
                    string errValue = Err?.DeviceValue;
                    if (string.IsNullOrEmpty(errValue) || errValue.ToLowerInvariant().Contains("No error".ToLowerInvariant()))
                    {
                        error = false;
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Information, errValue);
                        // Only replies that get logged count toward the limit; the hundredth
                        // logged error sets error to false and stops the loop.
                        error = ++reads < 100;
                    }

                } while (error == true);

                // Builds the channel query from the chassis address, for example "SOUR2:POW:MAX?"
                // when ChassisAddress is 2. A reply that is not a plain integer, such as one with
                // a decimal point, parses to 0.
                int.TryParse(CommunicationService.Read("SOUR"+ DeviceInfo.ChassisAddress.ToString() + ":" + "POW:MAX?").DeviceValue, out result);
                Module.Rating.Power = result;
            }
        }
    }
}
