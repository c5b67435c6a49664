/*
 * Holds the state and commands behind the battery test sequence screen for one device: the charge
 * profile, discharge profile and sequence catalogs, limit and termination switches, preview graph
 * data and headers, and an engaged-time display. The constructor binds every command to its On...
 * handler, places the run, stop and load sequence commands on the device's battery test model, and
 * subscribes to that model's limit, selection and timer events. A static weak table records which
 * view-model currently owns each device model, so a newly built one first unhooks the previous
 * owner's handlers. onLoading and onUnloading start and stop the device model's one-second
 * sequence timer.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using DeviceCommunication;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Controls;
using System.ComponentModel;
using System.Windows;
using DCRegen.Views.SubViews.SteadyState;
using System;
using DCRegen.Views.SubViews;

namespace DCRegen.ViewModel
{
    public partial class BatTestSequenceViewModel : ViewModelBase
    {

        private DeviceModel _selectedDevice;
        /// <summary>
        /// Filled once by the constructor from the communication object's GetSimParameters.
        /// </summary>
        public ProductSimulationParameters DeviceParam { get; set; }
        /// <summary>
        /// Set first in the constructor, which reads CommunicationService and Module through it.
        /// Unlike most properties here, its setter raises no change notification.
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
            }
        }

        private List<string> _ChargeProfileCatalog;
        /// <summary>
        /// The setter notifies only when the whole list is replaced. List&lt;string&gt; raises no
        /// collection events, so items added to the existing list reach bindings only after a
        /// reassignment.
        /// </summary>
        public List<string> ChargeProfileCatalog
        {
            get => _ChargeProfileCatalog;
            set
            {
                _ChargeProfileCatalog = value;
                OnPropertyChanged("ChargeProfileCatalog");
            }
        }

        private List<string> _DischargeProfileCatalog;
        /// <summary>
        /// Same notification rule as ChargeProfileCatalog: replace the list to refresh bindings.
        /// </summary>
        public List<string> DischargeProfileCatalog
        {
            get => _DischargeProfileCatalog;
            set
            {
                _DischargeProfileCatalog = value;
                OnPropertyChanged("DischargeProfileCatalog");
            }
        }

        private List<string> _sequenceCatalog;
        /// <summary>
        /// Same notification rule as ChargeProfileCatalog: replace the list to refresh bindings.
        /// </summary>
        public List<string> SequenceCatalog
        {
            get => _sequenceCatalog;
            set
            {
                _sequenceCatalog = value;
                OnPropertyChanged("SequenceCatalog");
            }
        }

       





        /// <summary>
        /// Built by the constructor with two options, "Sequence" checked and "Profiles" unchecked.
        /// Item property changes go to ProfileTypes_ItemPropertyChanged.
        /// </summary>
        public ObservableCollectionEx<OptionItem> ProfileTypes { get; set; }


        string configProfileName;
        /// <summary>
        /// Set to "Sequence" or "Profiles" from the first ProfileTypes option when the constructor
        /// runs.
        /// </summary>
        public string ConfigProfileName
        {
            get { return configProfileName; }
            set
            {
                configProfileName = value;
                OnPropertyChanged("ConfigProfileName");
            }
        }



        /// <summary>
        /// The view passed to the constructor, kept for the lifetime of this view-model.
        /// </summary>
        private BatTestSequenceView Views { get; set; }

        /// <summary>
        /// Runs getTermCurreEnableDetails.
        /// </summary>
        public RelayCommand EnableProfileTerminationCurrentCommand { get; set; }

        /// <summary>
        /// Private auto-property that acts as the backing store; the public property below adds the
        /// change notification.
        /// </summary>
        bool _enableChargeLimitCapacity { get; set; }
        public bool EnableChargeLimitCapacity
        {
            get { return _enableChargeLimitCapacity; }
            set
            {
                _enableChargeLimitCapacity = value;
                RaisePropertyChanged("EnableChargeLimitCapacity");
            }
        }

        /// <summary>
        /// Private backing store for EnableDischargeLimitCapacity.
        /// </summary>
        bool _enableDischargeLimitCapacity { get; set; }
        public bool EnableDischargeLimitCapacity
        {
            get { return _enableDischargeLimitCapacity; }
            set
            {
                _enableDischargeLimitCapacity = value;
                RaisePropertyChanged("EnableDischargeLimitCapacity");
            }
        }

        /// <summary>
        /// Private backing store for EnableChargeTimeLimit.
        /// </summary>
        bool _enableChargeTimeLimit { get; set; }
        public bool EnableChargeTimeLimit
        {
            get { return _enableChargeTimeLimit; }
            set
            {
                _enableChargeTimeLimit = value;
                RaisePropertyChanged("EnableChargeTimeLimit");
            }
        }

        /// <summary>
        /// Private backing store for EnableDischargeTimeLimit.
        /// </summary>
        bool _enableDischargeTimeLimit { get; set; }
        public bool EnableDischargeTimeLimit
        {
            get { return _enableDischargeTimeLimit; }
            set
            {
                _enableDischargeTimeLimit = value;
                RaisePropertyChanged("EnableDischargeTimeLimit");
            }
        }



        /// <summary>
        /// The constructor creates each of these from a parameterless action that calls the
        /// matching On... method. No can-execute check is supplied.
        /// </summary>
        public RelayCommand InsertStepCommand { get; set; }
        public RelayCommand InsertStepBelowCommand { get; set; }
        public RelayCommand DeleteStepCommand { get; set; }
        public RelayCommand ClearAllStepsCommand { get; set; }
        public RelayCommand FileOpenCommand { get; set; }
        public RelayCommand FileSaveCommand { get; set; }
        public RelayCommand ProfileTransferToDeviceCommand { get; set; }
        public RelayCommand DeleteProfileCommand { get; set; }
        public RelayCommand DeleteAllProfileCommand { get; set; }
        public RelayCommand CreateNewProfileCommand { get; set; }
        public RelayCommand CreateNewSeqCommand { get; set; }
        public RelayCommand AddDelayCommand { get; set; }
        /// <summary>
        /// Runs OnPreviewProfile.
        /// </summary>
        public RelayCommand PreviewProfile { get; set; }
        public RelayCommand SaveSequenceCommand { get; set; }
        public RelayCommand DeleteSequenceCommand { get; set; }
        public RelayCommand DeleteAllSequenceCommand { get; set; }

        /// <summary>
        /// Run OnAddProfileToSeqCommand and OnRemoveProfileFromSeqCommand.
        /// </summary>
        public RelayCommand AddProfileToSeqCommand { get; set; }
        public RelayCommand RemoveProfilefromSeqCommand { get; set; }

        bool isGridLinesVisible;
        /// <summary>
        /// The constructor sets this to true, so grid lines show by default.
        /// </summary>
        public bool IsGridLinesVisible
        {
            get
            {
                return isGridLinesVisible;
            }
            set
            {
                isGridLinesVisible = value;
                RaisePropertyChanged("IsGridLinesVisible");
            }
        }
        /// <summary>
        /// Private selection names with no change notification, so the view cannot bind to them.
        /// </summary>
        private string chargeProfileSelected { get; set; }
        private string dischargeProfileSelected { get; set; }
        private string testSequenceSelected { get; set; }

        private double setDelay { get; set; }

        /// <summary>
        /// Backed by the private auto-property setDelay. Runs of OnAddDelay read it.
        /// </summary>
        public double SetDelay
        {
            get => setDelay;
            set
            {
                setDelay = value;
                RaisePropertyChanged("SetDelay");
            }
        }

        private string _TestEngagedTime;
        /// <summary>
        /// The constructor sets it to "--:--:--", which stays on screen until another value is
        /// written.
        /// </summary>
        public string TestEngagedTime
        {
            get => _TestEngagedTime;
            set
            {
                _TestEngagedTime = value;
                OnPropertyChanged("TestEngagedTime");
            }
        }

        private int[] testCount { get; set; }
        /// <summary>
        /// The setter notifies only when the whole array is replaced. Writing a single element
        /// raises nothing.
        /// </summary>
        public int[] TestCount
        {
            get => testCount;
            set
            {
                testCount = value;
                OnPropertyChanged("TestCount");
            }
        }

        int _XlineInteravel;
        /// <summary>
        /// Stays 0 until it is set.
        /// </summary>
        public int XlineInteravel
        {
            get { return _XlineInteravel; }
            set
            {
                _XlineInteravel = value;
                RaisePropertyChanged("XlineInteravel");
            }
        }

        /// <summary>
        /// Relative path, Resources then BatTest joined with the platform separator. File APIs
        /// resolve it against the process's current directory.
        /// </summary>
        static readonly string BatTestDirectory = System.IO.Path.Combine("Resources", "BatTest");

        ///These properties are used to handle the previewing of the test profiles. These aren't the properties 
        ///that are send to the backend device for testing. Those are much similar to this      
        ///to easily handle the parameters from the device likes units during readback
        private ObservableCollectionEx<ChargePRofileGraphParams> _previewChargeGraphParamsCollection;

        /// <summary>
        /// The constructor sets it to an empty collection, so it is never null after construction
        /// unless reassigned.
        /// </summary>
        public ObservableCollectionEx<ChargePRofileGraphParams> PreviewChargeGraphParamsCollection
        {
            get => _previewChargeGraphParamsCollection;
            set
            {
                _previewChargeGraphParamsCollection = value;
                OnPropertyChanged("PreviewChargeGraphParamsCollection");
            }
        }

        private ObservableCollectionEx<DischargePRofileGraphParams> _previewDischargeGraphParamsCollection;

        /// <summary>
        /// The constructor also sets this to an empty collection.
        /// </summary>
        public ObservableCollectionEx<DischargePRofileGraphParams> PreviewDischargeGraphParamsCollection
        {
            get => _previewDischargeGraphParamsCollection;
            set
            {
                _previewDischargeGraphParamsCollection = value;
                OnPropertyChanged("PreviewDischargeGraphParamsCollection");
            }
        }

        private bool isPreviewProfile { get; set; }
        /// <summary>
        /// The constructor starts with IsPreviewProfile true and both the charge and discharge
        /// preview flags false.
        /// </summary>
        public bool IsPreviewProfile
        {
            get => isPreviewProfile;
            set
            {
                isPreviewProfile = value;
                OnPropertyChanged("IsPreviewProfile");
            }
        }

        private bool isChargePreviewProfile { get; set; }
        public bool IsChargePreviewProfile
        {
            get => isChargePreviewProfile;
            set
            {
                isChargePreviewProfile = value;
                OnPropertyChanged("IsChargePreviewProfile");
            }
        }

        private bool isDichargePreviewProfile { get; set; }

        public bool IsDichargePreviewProfile
        {
            get => isDichargePreviewProfile;
            set
            {
                isDichargePreviewProfile = value;
                OnPropertyChanged("IsDichargePreviewProfile");
            }
        }

        double voltageAnnotations;
        /// <summary>
        /// Backed by the field voltageAnnotations.
        /// </summary>
        public double VoltageAnnotationValue
        {
            get { return voltageAnnotations; }
            set
            {
                voltageAnnotations = value;
                RaisePropertyChanged("VoltageAnnotationValue");
            }
        }

        //*************************************IMPORT-EXPORT Data Tab Properties*****************************************/
        
        bool _copyProfData;
        /// <summary>
        /// Options for the import-export tab. They are plain flags and text with change
        /// notification.
        /// </summary>
        public bool CopyProfData
        {
            get => _copyProfData;
            set
            {
                _copyProfData = value;
                OnPropertyChanged("CopyProfData");
            }
        }

        string _newSeqText;
        /// <summary>
        /// Text for a new sequence name, bound with change notification.
        /// </summary>
        public string NewSeqText
        {
            get => _newSeqText;
            set
            {
                _newSeqText = value;
                OnPropertyChanged("NewSeqText");
            }
        }
        bool _copySeqData;
        public bool CopySeqData
        {
            get => _copySeqData;
            set
            {
                _copySeqData = value;
                OnPropertyChanged("CopySeqData");
            }

        }

        //*************************************SEQUNCE INFORMATION Tab Properties*****************************************/
        public double[] ChargeVoltagePoints { get; set; }

        /// <summary>
        /// Plain auto-properties with no change notification, so a reassignment does not refresh
        /// bindings.
        /// </summary>
        public double[] ChargeCurrentPoints { get; set; }

        public double[] DischargeCurrentPoints { get; set; }

        public double[] DischargeVoltagePoints { get; set; }

        /// <summary>
        /// Also plain auto-properties with no notification.
        /// </summary>
        public string[] TestSeqPoints { get; set; }
        public int[] TestLinkPoints { get; set; }
        public int[] TestLoopPoints { get; set; }

        /// <summary>
        /// Holds a FaultWindow reference. It stays null until assigned.
        /// </summary>
        FaultWindow faultWindow;

        bool _isSeqProfileSelected;

        /// <summary>
        /// Compact notifying properties: each setter stores the value and then raises
        /// OnPropertyChanged with its own name.
        /// </summary>
        public bool IsSeqProfileSelected { get => _isSeqProfileSelected; set { _isSeqProfileSelected = value; OnPropertyChanged("IsSeqProfileSelected"); } }

        bool _isSequenceSelected;

        public bool IsSequenceSelected { get => _isSequenceSelected; set { _isSequenceSelected = value; OnPropertyChanged("IsSequenceSelected"); } }

        bool _isChargeMode;

        /// <summary>
        /// Starts false, the default for bool.
        /// </summary>
        public bool IsChargeMode { get => _isChargeMode; set { _isChargeMode = value; OnPropertyChanged("IsChargeMode"); } }
        string previewName;

        /// <summary>
        /// Notifying text property for the preview name.
        /// </summary>
        public string PreviewName
        {
            get => previewName;
            set
            {
                previewName = value;
                OnPropertyChanged("PreviewName");
            }
        }

        string profileName;
        /// <summary>
        /// Profile name, type and charge type, each raising change notification when set.
        /// </summary>
        public string ProfileName
        {
            get => profileName;
            set { profileName = value; OnPropertyChanged("ProfileName"); }
        }

        string profileType;
        public string ProfileType
        {
            get => profileType;
            set { profileType = value; OnPropertyChanged("ProfileType"); }
        }

        string profileChargeType;
        public string ProfileChargeType
        {
            get => profileChargeType;
            set { profileChargeType = value; OnPropertyChanged("ProfileChargeType"); }
        }

        //**************************Profile preview Headers for charge and discharge
        string previewCapacityHeader;
        /// <summary>
        /// Column headers for the charge and discharge profile preview, bound with change
        /// notification.
        /// </summary>
        public string PreviewCapacityHeader
        {
            get => previewCapacityHeader;
            set
            {
                previewCapacityHeader = value;
                OnPropertyChanged("PreviewCapacityHeader");
            }
        }

        string previewVoltageHeader;
        public string PreviewVoltageHeader
        {
            get => previewVoltageHeader;
            set
            {
                previewVoltageHeader = value;
                OnPropertyChanged("PreviewVoltageHeader");
            }
        }

        string previewCurrentHeader;
        public string PreviewCurrentHeader
        {
            get => previewCurrentHeader;
            set
            {
                previewCurrentHeader = value;
                OnPropertyChanged("PreviewCurrentHeader");
            }
        }

        string previewChargeTypeHeader;
        public string PreviewChargeTypeHeader
        {
            get => previewChargeTypeHeader;
            set
            {
                previewChargeTypeHeader = value;
                OnPropertyChanged("PreviewChargeTypeHeader");
            }
        }

        double voltageLimit;
        /// <summary>
        /// Stop condition values shown for a profile. Each raises change notification and starts at
        /// 0 until set.
        /// </summary>
        public double VoltageLimit
        {
            get => voltageLimit;
            set
            {
                voltageLimit = value;
                OnPropertyChanged("VoltageLimit");
            }
        }
        double stopCapacity;
        public double StopCapacity
        {
            get => stopCapacity;
            set
            {
                stopCapacity = value;
                OnPropertyChanged("StopCapacity");
            }
        }

        double stopTime;
        public double StopTime
        {
            get => stopTime;
            set
            {
                stopTime = value;
                OnPropertyChanged("StopTime");
            }
        }

        double termCurrent;
        public double TermCurrent
        {
            get => termCurrent;
            set
            {
                termCurrent = value;
                OnPropertyChanged("TermCurrent");
            }
        }


        /// <summary>
        /// A BackgroundWorker runs DoWork on a pool thread and raises RunWorkerCompleted through
        /// the synchronization context that was current when RunWorkerAsync was called. Under WPF
        /// this lets the completion handler update bound properties. Its handlers are attached in
        /// the constructor.
        /// </summary>
        BackgroundWorker readSequenceSettingsWorker = new BackgroundWorker();

        /// <summary>
        /// Field named the same as its type and created with this view-model.
        /// </summary>
        ReadValue ReadValue = new ReadValue();

        /// <summary>
        /// Plain flags with no notification, false until assigned.
        /// </summary>
        bool SeqConfigSelected;

        /// <summary>
        /// Paths start as empty strings and are assigned elsewhere in the class.
        /// </summary>
        string ProfileSavePath = "";
        string ProfileChargePath = "";
        string ProfileDischargePath = "";

        bool Profilefound;

        /// <summary>
        /// Private state flag, false until assigned.
        /// </summary>
        private bool _testSeqState;
        /// <summary>
        /// Maps each battery test device model, compared by reference, to the view-model that last
        /// hooked its events. Keys are held weakly, so an entry does not keep a device model alive.
        /// While a device model lives, its entry keeps the current owner alive. The table is
        /// static, so it is shared by all instances and devices.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, BatTestSequenceViewModel> _deviceOwners = new System.Runtime.CompilerServices.ConditionalWeakTable<object, BatTestSequenceViewModel>();
        /// <summary>
        /// Device must be non-null and must have CommunicationService.communication,
        /// Module.BatteryTestDeviceModel and that model's limit, selection and timer members set.
        /// Any null on those paths throws NullReferenceException during construction.
        /// </summary>
        public BatTestSequenceViewModel(DeviceModel Device, BatTestSequenceView BatTestSequenceView)
        {
            SelectedDevice = Device;
            // Must follow the SelectedDevice assignment, because it reads through that property.
            DeviceParam = SelectedDevice.CommunicationService.communication.GetSimParameters();
            this.Views = BatTestSequenceView;

            // Attached once per instance; this worker is new with each view-model, so nothing is
            // doubled here.
            readSequenceSettingsWorker.DoWork += ReadSequenceSettingsWorker_DoWork;
            readSequenceSettingsWorker.RunWorkerCompleted += ReadSequenceSettingsWorker_RunWorkerCompleted;


            // Each command wraps its On... call in a lambda, so the handler is looked up only when
            // the command executes.
            InsertStepCommand = new RelayCommand(() =>
            {
                OnInsertStepCommand();
            });
            InsertStepBelowCommand = new RelayCommand(() =>
            {
                OnInsertStepBelowCommand();
            });
            DeleteStepCommand = new RelayCommand(() =>
            {
                OnDeleteStepCommand();
            });
            ClearAllStepsCommand = new RelayCommand(() =>
            {
                OnClearAllStepsCommand();
            });
            FileOpenCommand = new RelayCommand(() =>
            {
                OnFileOpenCommand();
            });
            FileSaveCommand = new RelayCommand(() =>
            {
                OnFileSaveCommand();
            });
            ProfileTransferToDeviceCommand = new RelayCommand(() =>
            {
                OnProfileTransferToDeviceCommand();
            });

            DeleteProfileCommand = new RelayCommand(() =>
            {
                OnDeleteProfileCommand();
            });

            DeleteAllProfileCommand = new RelayCommand(() =>
            {
                OnDeleteAllProfileCommand();
            });
            CreateNewProfileCommand = new RelayCommand(() =>
            {
                OnCreateNewProfileCommand();
            });
            // These three commands live on the shared device model, so the view-model built last
            // for a device replaces the earlier instance's commands.
            SelectedDevice.Module.BatteryTestDeviceModel.RunSequenceCommand = new RelayCommand(() =>
            {
                OnRunSequenceCommand();
            });
            SelectedDevice.Module.BatteryTestDeviceModel.StopSequenceCommand = new RelayCommand(() =>
            {
                OnStopSequenceCommand();
            });
            CreateNewSeqCommand = new RelayCommand(() =>
            {
                OnCreateNewSeqCommand();
            });

            AddDelayCommand = new RelayCommand(() =>
            {
                OnAddDelay();
            });

            PreviewProfile = new RelayCommand(() =>
            {
                OnPreviewProfile();
            });

            SaveSequenceCommand = new RelayCommand(() =>
            {
                OnSaveSequenceCommand();
            });

            SelectedDevice.Module.BatteryTestDeviceModel.LoadSequenceCommand = new RelayCommand(() =>
            {
                OnLoadSequenceCommand();
            });

            AddProfileToSeqCommand = new RelayCommand(() =>
            {
                OnAddProfileToSeqCommand();
            });
            RemoveProfilefromSeqCommand = new RelayCommand(() =>
            {
                OnRemoveProfileFromSeqCommand();
            });

            DeleteSequenceCommand = new RelayCommand(() =>
            {
                OnDeleteSequenceCommand();
            });

            DeleteAllSequenceCommand = new RelayCommand(() =>
            {
                OnDeleteAllSequenceCommand();
            });
            // Fresh, empty preview collections for this instance, separate from the device model's
            // graph collections.
            PreviewChargeGraphParamsCollection = new ObservableCollectionEx<ChargePRofileGraphParams>();
            PreviewDischargeGraphParamsCollection = new ObservableCollectionEx<DischargePRofileGraphParams>();


            EnableProfileTerminationCurrentCommand = new RelayCommand(() =>
            {
                getTermCurreEnableDetails();
            });

            // Screen defaults: grid lines on, profile preview on, both charge and discharge
            // previews off.
            IsGridLinesVisible = true;
            IsPreviewProfile = true;
            IsChargePreviewProfile = false;
            IsDichargePreviewProfile = false;
            TestEngagedTime = "--:--:--";
            // Tick period of one second on the device model's shared timer.
            SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.Interval = new TimeSpan(0, 0, 1);
            // The view-model built last for a device owns its handlers; an earlier one's are removed.
            BatTestSequenceViewModel previousOwner;
            // If no owner is recorded, previousOwner becomes this instance. The removals below
            // then target handlers never added and have no effect.
            if (!_deviceOwners.TryGetValue(SelectedDevice.Module.BatteryTestDeviceModel, out previousOwner))
            {
                previousOwner = this;
            }
            // Remove comes before Add because ConditionalWeakTable.Add throws when the key already
            // exists. Example: A is built for model M, so the table holds M to A. When B is then
            // built for M, the lookup yields A, the entry becomes M to B, and A's handlers are
            // removed.
            _deviceOwners.Remove(SelectedDevice.Module.BatteryTestDeviceModel);
            _deviceOwners.Add(SelectedDevice.Module.BatteryTestDeviceModel, this);
            // Removing previousOwner.TestSeqTimer_Tick matches on both target and method, so only
            // the earlier owner's delegate is removed. Because the timer is shared, each device
            // model ends up with one tick handler.
            SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.Tick -= previousOwner.TestSeqTimer_Tick;
            SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.Tick += TestSeqTimer_Tick;

            // Two options: "Sequence" checked and "Profiles" unchecked.
            ProfileTypes = new ObservableCollectionEx<OptionItem>()
            {
                new OptionItem(){ Text = "Sequence" ,IsChecked = true},
                new OptionItem(){ Text = "Profiles" }
            };
            // The first option was just checked, so this always picks "Sequence" at construction.
            if (ProfileTypes[0].IsChecked)
            {
                ConfigProfileName = "Sequence";
            }
            else
            {
                ConfigProfileName = "Profiles";
            }
            // The collection is new, so the removal finds nothing; together the two lines leave
            // exactly one subscription.
            ProfileTypes.ItemPropertyChanged -= ProfileTypes_ItemPropertyChanged;
            ProfileTypes.ItemPropertyChanged += ProfileTypes_ItemPropertyChanged;


            // The earlier view-model's handlers for this device are removed before these are
            // added, so the same device model objects do not fire them twice. Removing a handler
            // that was never added has no effect.
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.PropertyChanged -= previousOwner.ChargeProfVoltLimit_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.PropertyChanged -= previousOwner.ChargeProfTermCurrent_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.PropertyChanged -= previousOwner.ChargeProfLimitCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.PropertyChanged -= previousOwner.ChargeProfLimitTime_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.PropertyChanged -= previousOwner.BatDisCharProfVoltLimit_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.PropertyChanged -= previousOwner.DischargeProfLimitCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.PropertyChanged -= previousOwner.DischargeProfLimitTime_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.PropertyChanged -= previousOwner.SelectedChargeProfile_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.PropertyChanged -= previousOwner.SelectedDischargeProfile_PropertyChanged;

            // SelectedSequence gets the same earlier-owner removal as the profile selections above
            // it.
            SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.PropertyChanged -= previousOwner.SelectedSequence_PropertyChanged;



            // These handlers bind to this instance, which is now the owner recorded in
            // _deviceOwners, so the next view-model built for this device will remove them.
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfVoltLimit.PropertyChanged += ChargeProfVoltLimit_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfTermCurr.PropertyChanged += ChargeProfTermCurrent_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitCapacity.PropertyChanged += ChargeProfLimitCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatCharProfLimitTime.PropertyChanged += ChargeProfLimitTime_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfVoltLimit.PropertyChanged += BatDisCharProfVoltLimit_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitCapacity.PropertyChanged += DischargeProfLimitCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatDisCharProfLimitTime.PropertyChanged += DischargeProfLimitTime_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.PropertyChanged += SelectedChargeProfile_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.PropertyChanged += SelectedDischargeProfile_PropertyChanged;


            SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.PropertyChanged += SelectedSequence_PropertyChanged;


            // Replaces the device model's charge, discharge and sequence-table collections with
            // new empty ones. Whatever the earlier collections held is no longer reachable through
            // the model.
            SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection = new ObservableCollectionEx<ChargePRofileGraphParams>();

            SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection = new ObservableCollectionEx<DischargePRofileGraphParams>();

            SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams = new ObservableCollectionEx<TestSequenceTableParams>();
        }

        /// <summary>
        /// Starts the device model's sequence timer unless it is already running.
        /// </summary>
        public void onLoading()
        {
            // IsEnabled is true while the timer runs, so calling Start again is skipped.
            if (!SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.IsEnabled)
            {
                SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.Start();
            }
        }

        /// <summary>
        /// Stops the shared timer outright. Ticks stop for whichever view-model currently owns this
        /// device until onLoading runs again.
        /// </summary>
        public void onUnloading()
        {
            SelectedDevice.Module.BatteryTestDeviceModel.SequenceTimer.Stop();
        }
    }
}
