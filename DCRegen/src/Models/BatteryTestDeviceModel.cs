/*
 * Holds the bindable state of a battery test screen in a single ObservableObject. It covers choice
 * lists, the selected modes, range and time settings, status text, run flags, elapsed times, row
 * collections for charts and tables, six command slots and a timer; the small row classes further
 * down supply the items of those collections. Values only enter through property setters, and the
 * class stores and announces them without reaching any device or starting the timer. The
 * constructor fills the fixed choice lists and default selections. It leaves the commands, the
 * sequence settings and several collections null for other code to assign.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DCRegen.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Core;
using DCRegen.Controls;

namespace DCRegen.Models
{
    /// <summary>
    /// Auto-properties here raise no change notification. That covers the commands, the range and
    /// time models, the mode collections and TestEngaged, so replacing one of them after a view has
    /// bound leaves the view on the old object. Only properties with a backing field and an
    /// OnPropertyChanged call announce a new value.
    /// </summary>
    public class BatteryTestDeviceModel : ObservableObject
    {
        /// <summary>
        /// The constructor creates none of the six commands. Each stays null until other code
        /// assigns it, and a late assignment does not notify bindings because these are
        /// auto-properties.
        /// </summary>
        public RelayCommand LoadBatTestProfileCommand { get; set; }
        public RelayCommand EnableTerminationCurrentCommand { get; set; }
        public RelayCommand ViewBatTestProfileConfigCommand { get; set; }
        public RelayCommand LoadSequenceCommand { get; set; }
        public RelayCommand RunSequenceCommand { get; set; }
        public RelayCommand StopSequenceCommand { get; set; }
        /// <summary>
        /// Built in the constructor with no Interval and no Tick handler, and it is not started.
        /// The parameterless DispatcherTimer constructor binds the timer to the dispatcher of the
        /// thread that creates this model, so its Tick events would run on that thread.
        /// </summary>
        public DispatcherTimer SequenceTimer { get; set; }

        private BattTestChargeTypeMode _batteryChargeType;
        /// <summary>
        /// Choice list for BatteryChargeType. Its CC and CC/CV entries are separate objects from
        /// the like-named entries in BatCharProfChargeTypeModes.
        /// </summary>
        public ObservableCollection<BattTestChargeTypeMode> BattTestChargeTypeModes { get; set; }
        public BattTestChargeTypeMode BatteryChargeType
        {
            get { return _batteryChargeType; }
            set
            {
                // Compares with != before storing, so assigning the value already held raises no
                // PropertyChanged. Equality here means reference identity unless
                // BattTestChargeTypeMode overloads the operator.
                if (_batteryChargeType != value)
                {
                    _batteryChargeType = value;
                    OnPropertyChanged(nameof(BatteryChargeType));
                }
            }
        }


        private bool sequenceViewLoaded;
        public bool SequenceViewLoaded
        {
            get { return sequenceViewLoaded; }
            // Like most setters in this class, this one raises PropertyChanged on every
            // assignment, even when the value is unchanged. It names the property with a string
            // literal, so renaming the property means changing the literal too, or bindings stop
            // updating.
            set { sequenceViewLoaded = value; OnPropertyChanged("SequenceViewLoaded"); }
        }

        private bool batSeqLoaded;
        public bool BatSeqLoaded
        {
            get { return batSeqLoaded; }
            set { batSeqLoaded = value; OnPropertyChanged("BatSeqLoaded"); }
        }

        private bool _batterySimProfileLoaded;
        public bool BatterySimProfileLoaded 
        {
            get { return _batterySimProfileLoaded; }
            set { _batterySimProfileLoaded = value; OnPropertyChanged("BatterySimProfileLoaded"); }
        }

        private string battTestProfileStatus;
        public string BatteryTestProfileStatus 
        {
            get { return battTestProfileStatus; }
            set { battTestProfileStatus = value; OnPropertyChanged("BatteryTestProfileStatus"); }
        }
        private string _batteryTestProfilesubStatus;
        public string BatteryTestProfileSubStatus
        {
            get { return _batteryTestProfilesubStatus; }
            set { _batteryTestProfilesubStatus = value; OnPropertyChanged("BatteryTestProfileSubStatus"); }
        }

        private string battTestSeqStatus;
        public string BattTestSeqStatus
        {
            get { return battTestSeqStatus; }
            set { battTestSeqStatus = value; OnPropertyChanged("BattTestSeqStatus"); }
        }
        private string battTestSeqSubStatus;
        public string BattTestSeqSubStatus
        {
            get { return battTestSeqSubStatus; }
            set { battTestSeqSubStatus = value; OnPropertyChanged("BattTestSeqSubStatus"); }
        }
        private string battTestState;
        public string BatteryTestState
        {
            get { return battTestState; }
            set { battTestState = value; OnPropertyChanged("BatteryTestState"); }
        }
        /// <summary>
        /// Starts as a blank BatterySOCStatusMode, not as one of the three entries in
        /// BatteryTestSOCStatusModes. A list bound to both therefore shows no selection until a
        /// caller picks an entry.
        /// </summary>
        private BatterySOCStatusMode _batteryTestSOCStatus;
        public BatterySOCStatusMode BatteryTestSOCStatus 
        {
            get { return _batteryTestSOCStatus; }
            set 
            {
                _batteryTestSOCStatus = value; OnPropertyChanged("BatteryTestSOCStatus");
            }
        }
        /// <summary>
        /// A plain List rather than an observable collection. Adding or removing items in place
        /// raises nothing; only assigning a whole new list through this setter notifies.
        /// </summary>
        private List<BatterySOCStatusMode> _batteryTestSOCModes;
        public List<BatterySOCStatusMode> BatteryTestSOCStatusModes{ 
            get { return _batteryTestSOCModes; }
            set { _batteryTestSOCModes = value;  OnPropertyChanged("BatteryTestSOCStatusModes"); }
        }
        private bool isProfileRunning;
        public bool IsProfileRunning
        {
            get { return isProfileRunning; }
            set { isProfileRunning = value; OnPropertyChanged("IsProfileRunning"); }
        }
        private bool isSequenceRunning;
        public bool IsSequenceRunning
        {
            get { return isSequenceRunning; }
            set { isSequenceRunning = value; OnPropertyChanged("IsSequenceRunning"); }
        }
        /// <summary>
        /// Starts at TimeSpan zero and is only changed by whoever assigns it.
        /// </summary>
        private TimeSpan stopTimeElapsed;
        public TimeSpan StopTimeElapsed
        {
            get { return stopTimeElapsed; }
            set { stopTimeElapsed = value; OnPropertyChanged("StopTimeElapsed"); }
        }

        /// <summary>
        /// Initialised to a fresh, unnamed BatteryTestMode, which is not either of the two objects
        /// in BatteryTestmodes. No entry of that list matches it by reference at start.
        /// </summary>
        private BatteryTestMode _batteryMode;
        public BatteryTestMode BatteryMode
        {
            get { return _batteryMode; }
            set { _batteryMode = value; OnPropertyChanged("BatteryMode"); }
        }
        public ObservableCollection<BatteryTestMode> BatteryTestmodes { get; set; }
        /// <summary>
        /// The constructor gives each range slot from here down to BatDischargeCurrLimit a new
        /// DeviceSettingRangeModel and sets no bounds on it.
        /// </summary>
        public DeviceSettingRangeModel ChargeCurrent { get; set; }
        public DeviceSettingRangeModel DischargeVoltage { get; set; }
        public DeviceSettingRangeModel ChargeVoltage { get; set; }
        public DeviceSettingRangeModel DischargeCurrent { get; set; }
        public DeviceSettingRangeModel InitialCapacity { get; set; }
        public DeviceSettingRangeModel Capacity { get; set; }
        public DeviceSettingRangeModel SOC { get; set; }
        public DeviceSettingRangeModel TermCurrent { get; set; }
        /// <summary>
        /// Starts true, while the charge-profile counterpart BatCharProfTermCurrEnabled starts
        /// false.
        /// </summary>
        private bool termCurrEnable;
        public bool TermCurrEnable
        {
            get { return termCurrEnable; }
            set { termCurrEnable = value; OnPropertyChanged("TermCurrEnable"); }
        }
        public DeviceSettingRangeModel StopChargeCapacity { get; set; }
        public DeviceSettingRangeModel StopDischargeCapacity { get; set; }
        public TimeSettingsModel StopTime { get; set; }
        public DeviceSettingRangeModel StopChargeVoltage { get; set; }
        public DeviceSettingRangeModel StopDischargeVoltage { get; set; }
        public DeviceSettingRangeModel BatCapacityLimit { get; set; }
        public DeviceSettingRangeModel BatVoltageMin { get; set; }
        public DeviceSettingRangeModel BatVoltageMax { get; set; }
        public DeviceSettingRangeModel BatChargeCurrLimit { get; set; }
        public DeviceSettingRangeModel BatDischargeCurrLimit { get; set; }

        /// <summary>
        /// One of only two range models whose MinValue and MaxValue the constructor sets, to 0.0
        /// and 3500.0. The other is BatDisCharProfLimitCapacity.
        /// </summary>
        public DeviceSettingRangeModel BatCharProfLimitCapacity { get; set; }
        public TimeSettingsModel BatCharProfLimitTime { get; set; }

        public DeviceSettingRangeModel BatCharProfTermCurr { get; set; }
        /// <summary>
        /// Choice list for BatCharProfChargeType. The constructor makes its CC entry the default
        /// selection.
        /// </summary>
        public ObservableCollection<BattTestChargeTypeMode> BatCharProfChargeTypeModes { get; set; }
        private BattTestChargeTypeMode _batCharProfChargeType;
        public BattTestChargeTypeMode BatCharProfChargeType
        {
            get { return _batCharProfChargeType; }
            set
            {
                // Same guard as BatteryChargeType: equal values (by !=) are not stored again and
                // raise no notification.
                if (_batCharProfChargeType != value)
                {
                    _batCharProfChargeType = value;
                    OnPropertyChanged(nameof(BatCharProfChargeType));
                }
            }
        }
        private bool _batCharProfTermCurrEnabled;

        public bool BatCharProfTermCurrEnabled
        {
            get { return _batCharProfTermCurrEnabled; }
            set { _batCharProfTermCurrEnabled = value; OnPropertyChanged("BatCharProfTermCurrEnabled"); }
        }




        public DeviceSettingRangeModel BatCharProfVoltLimit { get; set; }

        public DeviceSettingRangeModel BatDisCharProfVoltLimit { get; set; }
        /// <summary>
        /// Never created in the constructor, so it reads null until assigned.
        /// </summary>
        public DeviceSettingRangeModel BatDisCharProfMode { get; set; }
        public DeviceSettingRangeModel BatDisCharProfLimitCapacity { get; set; }
        public TimeSettingsModel BatDisCharProfLimitTime { get; set; }
        public DeviceSettingRangeModel BatDisCharProfStopVolt { get; set; }
        /// <summary>
        /// All of the sequence-related range slots from here through BatTestSeqExecutionLoop are
        /// left null by the constructor. Code that reads them before assigning them gets null.
        /// </summary>
        public DeviceSettingRangeModel BatTestSeqCatalog { get; set; }
        public DeviceSettingRangeModel BatTestSeqSelect { get; set; }
        public DeviceSettingRangeModel BatTestSeqAdd { get; set; }
        public DeviceSettingRangeModel BatTestSeqSave { get; set; }
        public DeviceSettingRangeModel BatTestSeqDelete { get; set; }
        public DeviceSettingRangeModel BatTestSeqDeleteAll { get; set; }
        public DeviceSettingRangeModel BatTestSequencePoints { get; set; }
        public DeviceSettingRangeModel BatTestSeqLinkPoints { get; set; }
        public DeviceSettingRangeModel BatTestSeqLoopPoints { get; set; }
        public DeviceSettingRangeModel BatTestSeqState { get; set; }
        public DeviceSettingRangeModel BatTestSeqExecutioIndex { get; set; }
        public DeviceSettingRangeModel BatTestSeqExecutionLoop { get; set; }
        /// <summary>
        /// A double auto-property with no notification, starting at 0.
        /// </summary>
        public double TestEngaged { get; set; }


        /// <summary>
        /// Starts as an empty string, whereas NewSeqText is never initialised and starts null.
        /// </summary>
        private string newProfileText;
        public string NewProfileText
        {
            get { return newProfileText; }
            set { newProfileText = value;
                OnPropertyChanged("NewProfileText"); }
        }
        /// <summary>
        /// A range model kept next to ElapsedRunningTime, the TimeSpan below. The constructor
        /// creates both, the TimeSpan at zero.
        /// </summary>
        public DeviceSettingRangeModel ElapsedTime { get; set; }
        private TimeSpan elapsedRunningTime;
        public TimeSpan ElapsedRunningTime
        {
            get { return elapsedRunningTime; }
            set { elapsedRunningTime = value; OnPropertyChanged("ElapsedRunningTime"); }
        }
        private bool isProfileSelected;
        public bool IsProfileSelected
        {
            get { return isProfileSelected; }
            set { isProfileSelected = value; OnPropertyChanged("IsProfileSelected"); }
        }

        /// <summary>
        /// Starts as an empty range model instead of null.
        /// </summary>
        private DeviceSettingRangeModel _batteryTypeSelected;

        public DeviceSettingRangeModel BatteryTypeSelected
        {
            get { return _batteryTypeSelected; }
            set { _batteryTypeSelected = value;
                OnPropertyChanged("BatteryTypeSelected");
            }
        }



        /// <summary>
        /// Starts as an empty collection. Entries added later through Add notify the collection's
        /// observers, while assigning a new collection raises BatteryTestTypes.
        /// </summary>
        private ObservableCollection<string> _batteryTestTypes;

        public ObservableCollection<string> BatteryTestTypes
        {
            get { return _batteryTestTypes; }
            set { _batteryTestTypes = value; OnPropertyChanged("BatteryTestTypes"); }
        }


        private DeviceSettingRangeModel _selectedChargeProfile;

        public DeviceSettingRangeModel SelectedChargeProfile
        {
            get { return _selectedChargeProfile; }
            set { _selectedChargeProfile = value;
                OnPropertyChanged("SelectedChargeProfile");
            }
        }

        private DeviceSettingRangeModel _selectedDischargeProfile;

        public DeviceSettingRangeModel SelectedDischargeProfile
        {
            get { return _selectedDischargeProfile; }
            set { _selectedDischargeProfile = value;
                OnPropertyChanged("SelectedDischargeProfile");
            }
        }
        
        /// <summary>
        /// Holds ChargePRofileGraphParams rows and starts empty.
        /// </summary>
        private ObservableCollectionEx<ChargePRofileGraphParams> chargeGraphParamsCollection;
        public ObservableCollectionEx<ChargePRofileGraphParams> ChargeGraphParamsCollection
        {
            get { return chargeGraphParamsCollection; }
            set {
                chargeGraphParamsCollection = value;
                OnPropertyChanged("ChargeGraphParamsCollection");
            }
        }

        /// <summary>
        /// Holds PRofileGraphParams rows and starts empty. SequenceDataParamsCollection below uses
        /// the same row type.
        /// </summary>
        private ObservableCollectionEx<PRofileGraphParams> profileGraphParamsCollection;
        public ObservableCollectionEx<PRofileGraphParams> ProfileGraphParamsCollection
        {
            get { return profileGraphParamsCollection; }
            set {
                profileGraphParamsCollection = value;
                OnPropertyChanged("ProfileGraphParamsCollection");
            }
        }
        private ObservableCollectionEx<PRofileGraphParams> sequenceDataParamsCollection;
        public ObservableCollectionEx<PRofileGraphParams> SequenceDataParamsCollection
        {
            get { return sequenceDataParamsCollection; }
            set
            {
                sequenceDataParamsCollection = value;
                OnPropertyChanged("SequenceDataParamsCollection");
            }
        }

        /// <summary>
        /// Not created in the constructor, so it stays null until assigned. The literal passed to
        /// OnPropertyChanged matches the property's spelling exactly, which bindings rely on.
        /// </summary>
        private ObservableCollectionEx<ChargePRofileGraphParams> selectedChargeGraphParamsCollection;

        public ObservableCollectionEx<ChargePRofileGraphParams> SelectedCargeGraphParamsCollection
        {
            get { return selectedChargeGraphParamsCollection; }
            set
            {
                selectedChargeGraphParamsCollection = value;
                OnPropertyChanged("SelectedCargeGraphParamsCollection");
            }
        }

        private ObservableCollectionEx<DischargePRofileGraphParams> dischargeGraphParamsCollection;
        public ObservableCollectionEx<DischargePRofileGraphParams> DischargeGraphParamsCollection
        {
            get { return dischargeGraphParamsCollection; }
            set
            {
                dischargeGraphParamsCollection = value;
                OnPropertyChanged("DischargeGraphParamsCollection");
            }
        }
        /// <summary>
        /// Also left null by the constructor, unlike DischargeGraphParamsCollection, which starts
        /// empty.
        /// </summary>
        private ObservableCollectionEx<DischargePRofileGraphParams> selectedDischargeGraphParamsCollection;

        public ObservableCollectionEx<DischargePRofileGraphParams> SelectedDischargeGraphParamsCollection
        {
            get { return selectedDischargeGraphParamsCollection; }
            set
            {
                selectedDischargeGraphParamsCollection = value;
                OnPropertyChanged("SelectedDischargeGraphParamsCollection");
            }
        }


        /// <summary>
        /// Starts as an empty range model.
        /// </summary>
        private DeviceSettingRangeModel _selectedSequence;

        public DeviceSettingRangeModel SelectedSequence
        {
            get { return _selectedSequence; }
            set
            {
                _selectedSequence = value;
                OnPropertyChanged("SelectedSequence");
            }
        }

        /// <summary>
        /// Rows of ProfileList (a type and a name each), starting as an empty collection.
        /// </summary>
        private ObservableCollectionEx<ProfileList> _profileCollection;

        public ObservableCollectionEx<ProfileList> ProfileCollection
        {
            get { return _profileCollection; }
            set
            {
                _profileCollection = value;
                OnPropertyChanged("ProfileCollection");
            }
        }


        /// <summary>
        /// The property has the same name as its row type. C# resolves the name to the type or to
        /// the property by context, so the class can still refer to the type. The constructor never
        /// assigns it, so it starts null.
        /// </summary>
        private ObservableCollectionEx<TestSequenceTableParams> _testSequenceTableParams;

        public ObservableCollectionEx<TestSequenceTableParams> TestSequenceTableParams
        {
            get { return _testSequenceTableParams; }
            set
            {
                _testSequenceTableParams = value;
                OnPropertyChanged("TestSequenceTableParams");
            }
        }


        /// <summary>
        /// Also left null by the constructor.
        /// </summary>
        private ObservableCollectionEx<TestSequenceTableParams> _selectedTestSequenceTableParams;

        public ObservableCollectionEx<TestSequenceTableParams> SelectedTestSequenceTableParams
        {
            get { return _selectedTestSequenceTableParams; }
            set
            {
                _selectedTestSequenceTableParams = value;
                OnPropertyChanged("SelectedTestSequenceTableParams");
            }
        }
        private BatteryTestOperatingType _batteryTestOperatingType;

        public BatteryTestOperatingType BatteryTestOperatingType
        {
            get { return _batteryTestOperatingType; }
            set
            {
                // Null is ignored: the old value stays and no PropertyChanged fires, so assigning
                // null cannot clear the selection.
                if (value != null)
                {
                    _batteryTestOperatingType = value;
                    OnPropertyChanged("BatteryTestOperatingType");
                }
            }
        }


        /// <summary>
        /// A plain List holding STANDARD and SEQUENCE. In-place edits raise nothing; only a new
        /// list assigned here notifies.
        /// </summary>
        private List<BatteryTestOperatingType> _batteryTestOperatingTypes;

        public List<BatteryTestOperatingType> BatteryTestOperatingTypes
        {
            get { return _batteryTestOperatingTypes; }
            set { _batteryTestOperatingTypes = value;
                OnPropertyChanged("BatteryTestOperatingTypes");
            }
        }

        private string _newSeqText;

        public string NewSeqText
        {
            get { return _newSeqText; }
            set
            {
                _newSeqText = value;
                OnPropertyChanged("NewSeqText");
            }
        }

        /// <summary>
        /// Defaults to the Charge entry of SequenceBatteryTestModes.
        /// </summary>
        private BatteryTestMode _SeqBatteryMode;
        public BatteryTestMode SequenceBatteryTestMode
        {
            get { return _SeqBatteryMode; }
            set { _SeqBatteryMode = value; OnPropertyChanged("SequenceBatteryTestMode"); }
        }
        /// <summary>
        /// Its Charge and Discharge objects are distinct from those in BatteryTestmodes. An item
        /// taken from one list is not reference-equal to its namesake in the other.
        /// </summary>
        private ObservableCollection<BatteryTestMode> seqBatteryTestmodes;
        public ObservableCollection<BatteryTestMode> SequenceBatteryTestModes
        {
            get { return seqBatteryTestmodes; }
            set { seqBatteryTestmodes = value; OnPropertyChanged("SequenceBatteryTestModes"); }
        }

        /// <summary>
        /// This catalog and the two below it start as empty collections.
        /// </summary>
        private ObservableCollection<string> _ChargeProfileCatalog;

        public ObservableCollection<string> ChargeProfileCatalog
        {
            get { return _ChargeProfileCatalog; }
            set
            {
                _ChargeProfileCatalog = value;
                OnPropertyChanged("ChargeProfileCatalog");
            }
        }

        private ObservableCollection<string> _DischargeProfileCatalog;

        public ObservableCollection<string> DischargeProfileCatalog
        {
            get { return _DischargeProfileCatalog; }
            set
            {
                _DischargeProfileCatalog = value;
                OnPropertyChanged("DischargeProfileCatalog");
            }
        }

        private ObservableCollection<string> _sequenceCatalog;

        public ObservableCollection<string> SequenceCatalog
        {
            get { return _sequenceCatalog; }
            set
            {
                _sequenceCatalog = value;
                OnPropertyChanged("SequenceCatalog");
            }
        }
        /// <summary>
        /// Both profile stop-time values start at TimeSpan zero.
        /// </summary>
        private TimeSpan chargeProfileStopTimeElapsed;
        public TimeSpan ChargeProfileStopTimeElapsed
        {
            get { return chargeProfileStopTimeElapsed; }
            set { chargeProfileStopTimeElapsed = value; OnPropertyChanged("ChargeProfileStopTimeElapsed"); }
        }
        private TimeSpan dischargeProfileStopTimeElapsed;
        public TimeSpan DischargeProfileStopTimeElapsed
        {
            get { return dischargeProfileStopTimeElapsed; }
            set { dischargeProfileStopTimeElapsed = value; OnPropertyChanged("DischargeProfileStopTimeElapsed"); }
        }
        /// <summary>
        /// Starts as an empty collection. BatTestSeqConfigProfileDataCollection below does the
        /// same.
        /// </summary>
        private ObservableCollectionEx<ProfileData> batTestSeqProfileDataCollection;

        public ObservableCollectionEx<ProfileData> BatTestSeqProfileDataCollection
        {
            get { return batTestSeqProfileDataCollection; }
            set
            {
                batTestSeqProfileDataCollection = value;
                OnPropertyChanged("BatTestSeqProfileDataCollection");
            }
        }
        private ObservableCollectionEx<ProfileData> batTestSeqConfigProfileDataCollection;

        public ObservableCollectionEx<ProfileData> BatTestSeqConfigProfileDataCollection
        {
            get { return batTestSeqConfigProfileDataCollection; }
            set
            {
                batTestSeqConfigProfileDataCollection = value;
                OnPropertyChanged("BatTestSeqConfigProfileDataCollection");
            }
        }
        /// <summary>
        /// Order matters. BatCharProfChargeTypeModes must be filled before BatCharProfChargeType
        /// and BatteryChargeType read its [0], and SequenceBatteryTestModes must be filled before
        /// SequenceBatteryTestMode reads its [0]. Moving either read above the list it uses throws
        /// NullReferenceException. Setters already fire PropertyChanged here, before any view can
        /// have subscribed.
        /// </summary>
        public BatteryTestDeviceModel()
        {
            BatteryTestmodes = new ObservableCollection<BatteryTestMode>();
            // These two mode objects are the only entries BatteryTestmodes receives.
            var charge = new BatteryTestMode(){Name = "Charge", ModeEnum = BatteryTestOperatingModeEnum.Charge};
            var discharge = new BatteryTestMode(){Name = "Discharge", ModeEnum = BatteryTestOperatingModeEnum.Discharge};
            BatteryTestmodes.Add(charge);
            BatteryTestmodes.Add(discharge);
            // A blank mode, not either entry just added, so no item of BatteryTestmodes is
            // selected at start.
            BatteryMode = new BatteryTestMode();
            ChargeVoltage = new DeviceSettingRangeModel();
            DischargeVoltage = new DeviceSettingRangeModel();
            DischargeCurrent = new DeviceSettingRangeModel();
            ChargeCurrent = new DeviceSettingRangeModel();
            InitialCapacity = new DeviceSettingRangeModel();
            TermCurrent = new DeviceSettingRangeModel();
            // Termination current for the standard test starts enabled.
            TermCurrEnable = true;
            StopChargeCapacity = new DeviceSettingRangeModel();
            StopDischargeCapacity = new DeviceSettingRangeModel();
            StopTime = new TimeSettingsModel();
            StopChargeVoltage = new DeviceSettingRangeModel();
            StopDischargeVoltage = new DeviceSettingRangeModel();
            StopTimeElapsed = new TimeSpan();
            Capacity = new DeviceSettingRangeModel();
            SOC = new DeviceSettingRangeModel();
            BatteryTestTypes = new ObservableCollection<string>();

            BatteryTypeSelected = new DeviceSettingRangeModel();

            BatCapacityLimit = new DeviceSettingRangeModel();
            BatVoltageMax = new DeviceSettingRangeModel();
            BatVoltageMin = new DeviceSettingRangeModel();
            BatChargeCurrLimit = new DeviceSettingRangeModel();
            BatDischargeCurrLimit = new DeviceSettingRangeModel();

            SelectedChargeProfile = new DeviceSettingRangeModel();
            SelectedDischargeProfile = new DeviceSettingRangeModel();
            ProfileGraphParamsCollection = new ObservableCollectionEx<PRofileGraphParams>();
            SequenceDataParamsCollection = new ObservableCollectionEx<PRofileGraphParams>();

            ChargeGraphParamsCollection = new ObservableCollectionEx<ChargePRofileGraphParams>();
            DischargeGraphParamsCollection = new ObservableCollectionEx<DischargePRofileGraphParams>();
            ProfileCollection = new ObservableCollectionEx<ProfileList>();

            BatCharProfTermCurr = new DeviceSettingRangeModel();
            // Termination current for the charge profile starts disabled, the reverse of
            // TermCurrEnable.
            BatCharProfTermCurrEnabled = false;
            BatCharProfChargeTypeModes = new ObservableCollection<BattTestChargeTypeMode>()
                {
                   
                    new BattTestChargeTypeMode(){Name="CC",ModeEnum=BatteryTestChargeTypeEnum.CC },
                     new BattTestChargeTypeMode(){Name="CC/CV",ModeEnum=BatteryTestChargeTypeEnum.CCCV }

                };
            // Index 0 is the CC entry, because CC is added first.
            BatCharProfChargeType = BatCharProfChargeTypeModes[0];

            // With these bounds, a value such as 4000.0 falls outside MinValue..MaxValue
            // (0.0..3500.0), while 3500.0 is the upper edge.
            BatCharProfLimitCapacity = new DeviceSettingRangeModel() { MinValue = 0.0, MaxValue = 3500.0 };
            BatCharProfLimitTime = new TimeSettingsModel();


            BatDisCharProfStopVolt = new DeviceSettingRangeModel();
            BatDisCharProfLimitCapacity = new DeviceSettingRangeModel() { MinValue = 0.0, MaxValue = 3500.0 };
            BatDisCharProfLimitTime = new TimeSettingsModel();
            SelectedSequence = new DeviceSettingRangeModel();
            ElapsedRunningTime = new TimeSpan();
            ElapsedTime = new DeviceSettingRangeModel();
            // The status and state texts start as empty strings, not null.
            BatteryTestProfileStatus = "";
            BatteryTestProfileSubStatus = "";
            BatteryTestState = "";
            BattTestSeqStatus = "";
            BattTestSeqSubStatus = "";
            BatterySimProfileLoaded = false;
            DischargeProfileStopTimeElapsed = new TimeSpan();
            ChargeProfileStopTimeElapsed = new TimeSpan();
            // A blank SOC status, assigned before the three named modes below are built, so it is
            // none of them.
            BatteryTestSOCStatus = new BatterySOCStatusMode();
            BatterySOCStatusMode idle_state = new BatterySOCStatusMode() { Name = "IDLE", ModeEnum = BatterySOCStatusEnum.IDLE };
            BatterySOCStatusMode charging_state = new BatterySOCStatusMode() { Name = "CHARGING", ModeEnum = BatterySOCStatusEnum.CHARGING };
            BatterySOCStatusMode discharging_state = new BatterySOCStatusMode() { Name = "DISCHARGING", ModeEnum = BatterySOCStatusEnum.DISCHARGING };
            // List order is IDLE, CHARGING, DISCHARGING, so index 0 is IDLE.
            BatteryTestSOCStatusModes = new List<BatterySOCStatusMode> { idle_state, charging_state, discharging_state };
            ChargeProfileCatalog = new ObservableCollection<string>();
            DischargeProfileCatalog = new ObservableCollection<string>();
            SequenceCatalog = new ObservableCollection<string>();
            SequenceBatteryTestModes = new ObservableCollection<BatteryTestMode>() {
                new BatteryTestMode(){Name = "Charge", ModeEnum = BatteryTestOperatingModeEnum.Charge},
                 new BatteryTestMode(){Name = "Discharge", ModeEnum = BatteryTestOperatingModeEnum.Discharge}
            };
            // Index 0 is the Charge entry added first above.
            SequenceBatteryTestMode = SequenceBatteryTestModes[0];
            BatteryTestOperatingTypes = new List<BatteryTestOperatingType>()
            {
                new BatteryTestOperatingType(){Name ="STANDARD", ModeEnum = BatteryTestOperatingTypeEnum.Standard},
                new BatteryTestOperatingType(){Name = "SEQUENCE",ModeEnum=BatteryTestOperatingTypeEnum.Sequence}
            };
            // A new, non-null blank instance, so the null-rejecting setter accepts it. It is not
            // either entry of BatteryTestOperatingTypes.
            BatteryTestOperatingType = new BatteryTestOperatingType();
            BatCharProfVoltLimit = new DeviceSettingRangeModel();
            BatDisCharProfVoltLimit = new DeviceSettingRangeModel();
            NewProfileText = "";
            BatTestSeqProfileDataCollection = new ObservableCollectionEx<ProfileData>();
            BatTestSeqConfigProfileDataCollection = new ObservableCollectionEx<ProfileData>();
            // Built after BatCharProfChargeTypeModes and holding its own CC and CC/CV objects.
            BattTestChargeTypeModes = new ObservableCollection<BattTestChargeTypeMode>()
                {

                    new BattTestChargeTypeMode(){Name="CC",ModeEnum=BatteryTestChargeTypeEnum.CC },
                     new BattTestChargeTypeMode(){Name="CC/CV",ModeEnum=BatteryTestChargeTypeEnum.CCCV }

                };
            // Takes the CC entry from BatCharProfChargeTypeModes, which must already exist at this
            // point.
            BatteryChargeType = BatCharProfChargeTypeModes[0];
            BatSeqLoaded = false;
            // Only constructed here; interval, handler and start are left to other code.
            SequenceTimer = new DispatcherTimer();
        }
    }
    /// <summary>
    /// Row type for ProfileGraphParamsCollection and SequenceDataParamsCollection. Its change
    /// notification comes from Telerik's PropertyChangedBase, and each setter raises
    /// PropertyChanged on every assignment without comparing values.
    /// </summary>
    public class PRofileGraphParams:Telerik.Windows.Core.PropertyChangedBase
    {
       
        private double _BatteryCurrent;
        
        public double BatteryCurrent
        {
            get { return _BatteryCurrent; }
            set
            {
                _BatteryCurrent = value;
                OnPropertyChanged("BatteryCurrent");
            }
        }
        private double _stopVoltage;
        
        public double StopVoltage
        {
            get { return _stopVoltage; }
            set
            {
                _stopVoltage = value;
                OnPropertyChanged("StopVoltage");
            }
        }
        private string _status;

        public string Status
        {
            get { return _status; }
            set { _status = value;
                OnPropertyChanged("Status");
            }
        }

    }
    /// <summary>
    /// Row type for ChargeGraphParamsCollection and SelectedCargeGraphParamsCollection. Each setter
    /// raises PropertyChanged unconditionally.
    /// </summary>
    public class ChargePRofileGraphParams:Telerik.Windows.Core.PropertyChangedBase
    {
        private double _profileChargeCurrent;
        
        public double ProfileChargeCurrent
        {
            get { return _profileChargeCurrent; }
            set
            {
                _profileChargeCurrent = value;
                OnPropertyChanged("ProfileChargeCurrent");
            }
        }
        /// <summary>
        /// The string passed to OnPropertyChanged must match this property name letter for letter,
        /// or views bound to it stop refreshing.
        /// </summary>
        private double _profileBattteryVoltage;
        public double ProfileBattteryVoltage
        {
            get { return _profileBattteryVoltage; }
            set
            {
                _profileBattteryVoltage = value;
                OnPropertyChanged("ProfileBattteryVoltage");
            }
        }
    }

    /// <summary>
    /// Row type for DischargeGraphParamsCollection and SelectedDischargeGraphParamsCollection. It
    /// has the same shape as the charge row but names its current ProfileDischargeCurrent.
    /// </summary>
    public class DischargePRofileGraphParams:Telerik.Windows.Core.PropertyChangedBase
    {
        private double _profileDischargeCurrent;
        
        public double ProfileDischargeCurrent
        {
            get { return _profileDischargeCurrent; }
            set
            {
                _profileDischargeCurrent = value;
                OnPropertyChanged("ProfileDischargeCurrent");
            }
        }
        private double _profileBattteryVoltage;

        public double ProfileBattteryVoltage
        {
            get { return _profileBattteryVoltage; }
            set
            {
                _profileBattteryVoltage = value;
                OnPropertyChanged("ProfileBattteryVoltage");
            }
        }

    }

    /// <summary>
    /// Row type for TestSequenceTableParams and SelectedTestSequenceTableParams, pairing two texts
    /// and a status with a link and a loop count.
    /// </summary>
    public class TestSequenceTableParams:Telerik.Windows.Core.PropertyChangedBase
    {
        private string _testProfileType;

        public string TestProfileType
        {
            get { return _testProfileType; }
            set { _testProfileType = value; OnPropertyChanged("TestProfileType"); }
        }

        private string _testSequence;

        public string TestSequence
        {
            get { return _testSequence; }
            set { _testSequence = value; OnPropertyChanged("TestSequence"); }
        }
        private string _status;

        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }
        /// <summary>
        /// TestLink and TestLoop accept any int, including zero and negatives; nothing here checks
        /// their range.
        /// </summary>
        private int _testlink;

        public int TestLink
        {
            get { return _testlink; }
            set
            {
                _testlink = value;
                OnPropertyChanged("TestLink");
            }
        }

        private int _testLoop;

        public int TestLoop
        {
            get { return _testLoop; }
            set
            {
                _testLoop = value;
                OnPropertyChanged("TestLoop");
            }
        }
    }

    /// <summary>
    /// Row type for ProfileCollection. Both strings start null and each setter notifies on every
    /// assignment.
    /// </summary>
    public class ProfileList : Telerik.Windows.Core.PropertyChangedBase
    {
        private string _profileType;

        public string ProfileType
        {
            get { return _profileType; }
            set { _profileType = value; OnPropertyChanged("ProfileType"); }
        }

        private string _profileName;

        public string ProfileName
        {
            get { return _profileName; }
            set { _profileName = value; OnPropertyChanged("ProfileName"); }
        }
    }

}
