/*
 * Holds the shared state of the steady-state view model as one part of a partial class deriving
 * from ViewModelBase. It covers bindable flags for source, sink and e-load modes, PV curve
 * readouts, battery test values, follower chassis selection, layout sizes and a password prompt,
 * plus the command properties, timers, stopwatches and cancellation sources the class works with.
 * Most setters store the value and then report the property name, so a bound view refreshes. The
 * Password region setters skip that report when the value is unchanged, and setting
 * SelectedFollowerUnit also runs a selection handler after the report. System.Timers.Timer is
 * written out in full because System.Threading is also imported and has its own Timer type.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Views;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Data;
using DCRegen.Utility;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using DCRegen.Views.SubViews.SteadyState;
using DeviceCommunication;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        bool OutputStateChanged;
        int OutputStateChangedResetCounter;

        //These variables are used cancel timers	
        private CancellationTokenSource CancelLiveUpdate;
        /// <summary>
        /// A token taken from a CancellationTokenSource stays tied to that source. Whenever
        /// CancelLiveUpdate is replaced with a new source, this field must be read again from it,
        /// or cancelling the new source will not reach work that still holds the old token.
        /// </summary>
        private CancellationToken CancelLiveUpdateToken;

        //Data Log 
        System.Timers.Timer dataLogTimer;

        //Graph Timer
        System.Diagnostics.Stopwatch steadyStateStatusStopWatch { get; set; }
        /// <summary>
        /// Fully qualified because System.Windows.Controls is also imported and has its own
        /// ContentControl, so the short name would clash. The field is declared nullable and is
        /// null until a dialog is assigned.
        /// </summary>
        private DCRegen.Views.ContentControl? DeviceViewdialog;

        /// <summary>
        /// A private auto-property rather than a field. It is null until a Stopwatch is assigned,
        /// and a new Stopwatch reports zero elapsed time until Start is called on it.
        /// </summary>
        System.Diagnostics.Stopwatch updateStatusStopWatch { get; set; }

        /// <summary>
        /// A plain auto-property, so assigning a different control here sends no change
        /// notification to bindings.
        /// </summary>
        public UserControl userControl { get; set; }

        private DeviceModel _selectedDevice;
        /// <summary>
        /// The setter reports on every assignment, even when the same device is set again, because
        /// it never compares the new value with the stored one. The same holds for every setter
        /// above the Password region.
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                // The name is passed as a literal, so it must match the property name exactly.
                // Unlike the nameof form used by other setters in this class, renaming the
                // property will not update it.
                RaisePropertyChanged("SelectedDevice");
            }
        }

        private DataTemplate _contentControlDataTemplate;

        public DataTemplate ContentControlDataTemplate
        {
            get { return _contentControlDataTemplate; }
            set
            {
                _contentControlDataTemplate = value;
                RaisePropertyChanged("ContentControlDataTemplate");
            }
        }

        const double ReferenceTemperature = 25;
        const double ReferenceIrradiance = 1000;

        /// <summary>
        /// These are relative paths, so the folder they reach depends on what they are combined
        /// with or on the process working directory.
        /// </summary>
        private const string ArrayDirectory = @"Resources\PvSim\Array";
        private const string SNLProfileDirectory = @"Resources\PvSim\Curves";
        /// <summary>
        /// Holds the same text as SNLProfileDirectory, so both constants point at one folder and
        /// both kinds of profile share that location.
        /// </summary>
        private const string CurveProfileDirectory = @"Resources\PvSim\Curves";

        /// <summary>
        /// All three start false. Each setter changes only its own flag, so nothing here keeps the
        /// modes exclusive; setting one to true leaves the others as they were.
        /// </summary>
        private bool _isSourcemode = false;
        private bool _isSinkMode = false;
        private bool _isSourceSeriesmode = false;

        public bool IsSourceMode
        {
            get { return _isSourcemode; }
            set
            {
                _isSourcemode = value;
                OnPropertyChanged(nameof(IsSourceMode));
            }
        }

        public bool IsSinkMode
        {
            get { return _isSinkMode; }
            set
            {
                _isSinkMode = value;
                OnPropertyChanged(nameof(IsSinkMode));
            }
        }

        public bool IsSourceSeriesMode
        {
            get { return _isSourceSeriesmode; }
            set
            {
                _isSourceSeriesmode = value;
                OnPropertyChanged(nameof(IsSourceSeriesMode));
            }
        }

        private bool isDataLogging;

        public bool IsDataLogging
        {
            get { return isDataLogging; }
            set
            {
                isDataLogging = value;
                RaisePropertyChanged("IsDataLogging");
            }
        }

        /// <summary>
        /// All four e-load flags start false. Setting IsEloadMode does not touch the current, power
        /// or resistance flags.
        /// </summary>
        private bool _isEloadMode = false;
        private bool _isEloadCurrentMode = false;
        private bool _isEloadPowerMode = false;
        private bool _isEloadResistanceMode = false;

        public bool IsEloadMode
        {
            get { return _isEloadMode; }
            set
            {
                _isEloadMode = value;
                OnPropertyChanged(nameof(IsEloadMode));
            }
        }
        /// <summary>
        /// A plain auto-property with no notification. A two-way binding from the view can still
        /// write it, but values set in code are not pushed back to the view.
        /// </summary>
        public int SaveRecallSelectedIndex { get; set; }
        /// <summary>
        /// Null until a list is assigned. Adding or removing items afterwards is reported by the
        /// collection itself, not by this property.
        /// </summary>
        public ObservableCollection<int> SaveRecallIndexList { get; set; }
        private bool isSyncEnabled;

        private bool _isSFLimitVisible;
        private bool _isProtectionVisible;
        public bool IsSFLimitVisible
        {
            get { return _isSFLimitVisible; }
            set
            {
                _isSFLimitVisible = value;
                RaisePropertyChanged("IsSFLimitVisible");
            }
        }
        public bool IsProtectionVisible
        {
            get { return _isProtectionVisible; }
            set
            {
                _isProtectionVisible = value;
                RaisePropertyChanged("IsProtectionVisible");
            }
        }

        private ObservableCollection<FaultStatusMode> followerChassisCollection;
        /// <summary>
        /// The setter reports only when the whole collection is replaced. Item additions and
        /// removals are reported by the ObservableCollection itself, so a bound list stays current
        /// either way.
        /// </summary>
        public ObservableCollection<FaultStatusMode> FollowerChassisCollection
        {
            get { return followerChassisCollection; }
            set
            {
                followerChassisCollection = value;
                OnPropertyChanged("FollowerChassisCollection");
            }
        }

        private FaultStatusMode selectedFollowerUnit;
        /// <summary>
        /// The order in the setter matters. The value is stored and reported first, so
        /// onSelecteedFollowerUnitChanged reads the new unit through SelectedFollowerUnit. The
        /// handler runs on every assignment, including null and a repeat of the same unit, because
        /// nothing compares against the previous selection.
        /// </summary>
        public FaultStatusMode SelectedFollowerUnit
        {
            get { return selectedFollowerUnit; }
            set
            {
                selectedFollowerUnit = value;
                OnPropertyChanged("SelectedFollowerUnit");
                onSelecteedFollowerUnitChanged(SelectedFollowerUnit);
            }
        }

        public bool IsSyncEnabled
        {
            get { return isSyncEnabled; }
            set
            {
                isSyncEnabled = value;
                RaisePropertyChanged("IsSyncEnabled");
            }
        }

        private UpdateRegulationModeListbox updateRegulationModeListbox;
        private UpdateProgrammingTypeListbox UpdateProgrammingTypeListbox;
        /// <summary>
        /// This public field has the same name as its type, which C# allows; member access through
        /// that name resolves to either the field or the type as needed.
        /// </summary>
        public UpdateBatteryTestMode UpdateBatteryTestMode;

        public string FileFormat { get; set; }

        public string FileWritingMode { get; set; }

        public RelayCommand StartDataLogCommand { get; set; }

        public RelayCommand ShowGraphCommand { get; set; }

        public RelayCommand ShowDetailsCommand { get; set; }

        public RelayCommand RefreshFaultDetailsCommand { get; set; }
        public RelayCommand LoadFaultDataFromFileCommand { get; set; }
        public RelayCommand ClearFaultCommand { get; set; }
        public RelayCommand RefreshFault_Command { get; set; }
        public RelayCommand LogFaultData_Command { get; set; }
        public RelayCommand RefreshSteadyStateCommand { get; set; }
        public RelayCommand ApplyPvSimSelectionCommand { get; set; }
        /// <summary>
        /// Takes its argument as a string from the binding's CommandParameter. This command and
        /// RecallSteadyStateFromDeviceCommand are null until assigned.
        /// </summary>
        public RelayCommand<string> SaveSteadyStateToDeviceCommand { get; set; }
        public RelayCommand<string> RecallSteadyStateFromDeviceCommand { get; set; }


        public RelayCommand UpdateSFLimitVisibilityCommand { get; set; }
        public RelayCommand UpdateProtectVisibilityCommand { get; set; }

        private double graphHeight;
        public double GraphHeight
        {
            get { return graphHeight; }
            set
            {
                graphHeight = value;
                OnPropertyChanged("GraphHeight");
            }
        }

        private double tableModelHeight;

        public double TableModelHeight
        {
            get { return tableModelHeight; }
            set
            {
                tableModelHeight = value;
                OnPropertyChanged("TableModelHeight");
            }
        }

        private string runText;

        public string RunText
        {
            get { return runText; }
            set
            {
                runText = value;
                OnPropertyChanged("RunText");
            }
        }

        private bool isGridLinesVisible;

        public bool IsGridLinesVisible
        {
            get { return isGridLinesVisible; }
            set
            {
                isGridLinesVisible = value;
                RaisePropertyChanged("IsGridLinesVisible");
            }
        }

        /// <summary>
        /// These arrays are exposed through plain auto-properties. Replacing an array, or writing
        /// into its elements, sends no change notification.
        /// </summary>
        public double[] OCVValue { get; set; }
        public double[] SOCValue { get; set; }
        public double[] SeriesResValue { get; set; }
        public RelayCommand InsertStepCommand { get; set; }
        public RelayCommand InsertStepBelowCommand { get; set; }
        public RelayCommand DeleteStepCommand { get; set; }
        public RelayCommand ClearAllStepsCommand { get; set; }

        public RelayCommand LoadBatSimProfileCommand { get; set; }
        public RelayCommand LoadBatTestProfileCommand { get; set; }
        public RelayCommand RefreshGraphCommand { get; set; }

        /// <summary>
        /// Null until assigned. Once set, item changes are reported by the collection, but
        /// replacing the collection itself is not.
        /// </summary>
        public ObservableCollection<double> StringValue { get; set; }
        public ObservableCollection<double> ModuleValue { get; set; }
        /// <summary>
        /// Private auto-properties, not fields. They are reachable only inside the class and send
        /// no notification.
        /// </summary>
        private string batteryProfileSelected { get; set; }
        private string tableProfileSelected { get; set; }
        public string[] VoltageValue { get; set; }
        public string[] CurrentValue { get; set; }

        public string PowerValue { get; set; }
        const int TIMER_INTERVAL = 1000;
        /// <summary>
        /// Defaults to DateTime.MinValue until it is first assigned. Any elapsed-time comparison
        /// made before that would measure from that minimum.
        /// </summary>
        private DateTime _lastDate;
        public ObservableCollection<double> TimeValue { get; set; }

        private object selectedRegulationSettings;
        /// <summary>
        /// Typed as object, so any value is accepted. Code that reads it must check the runtime
        /// type before using it as particular settings.
        /// </summary>
        public object SelectedRegulationSettings
        {
            get { return selectedRegulationSettings; }
            set
            {
                selectedRegulationSettings = value;
                OnPropertyChanged("SelectedRegulationSettings");
            }
        }
        public ObservableCollection<string> LiveSCPICommandsCollection { get; set; }

        private string _BatteryTestEngagedTime;

        public string BatteryTestEngagedTime
        {
            get { return _BatteryTestEngagedTime; }
            set
            {
                _BatteryTestEngagedTime = value;
                OnPropertyChanged(nameof(BatteryTestEngagedTime));
            }
        }

        private ObservableCollectionEx<RadNumericUpDownOptionItem> _pvSimVoltageModes;
        public ObservableCollectionEx<RadNumericUpDownOptionItem> PvSimVoltageModes
        {
            get { return _pvSimVoltageModes; }
            set
            {
                _pvSimVoltageModes = value;
                OnPropertyChanged(nameof(PvSimVoltageModes));
            }
        }

        /// <summary>
        /// Starts at 0, so it reads 0 until a power level is stored.
        /// </summary>
        private double _pvSimPrevPowLevel = 0;
        public double PvSimPrevPowLevel
        {
            get { return _pvSimPrevPowLevel; }
            set
            {
                _pvSimPrevPowLevel = value;
                OnPropertyChanged(nameof(PvSimPrevPowLevel));
            }
        }
        /// <summary>
        /// Starts true, unlike the other mode flags in this class, which all start false.
        /// </summary>
        bool isStandardMode = true;
        public bool IsStandardMode
        {
            get { return isStandardMode; }
            set
            {
                isStandardMode = value;
                OnPropertyChanged(nameof(IsStandardMode));
            }
        }

        /// <summary>
        /// Starts at 10000, so RatedPower returns that value until something assigns it.
        /// </summary>
        private double _ratedPower = 10000;
        bool _curveState = false;
        /// <summary>
        /// The six display values start at 0 and change only through their public setters, each of
        /// which reports its own name.
        /// </summary>
        double _displayVoc;
        double _displayIsc;
        double _displayVmp;
        double _displayImp;
        double _displayPmp;
        double _displayMmp;

        bool _showPVCurveParams = false;
        private ObservableCollectionEx<IVData> pvSimSourArrayCurveIVCollection;

        private bool canReadArrayDataChecked;

        public RelayCommand LoadCurveCommand { get; set; }
        public RelayCommand LoadEn50530ConfigCommand { get; set; }
        public RelayCommand ApplyPvSimArrayListChangesCommand { get; set; }
        public ObservableCollection<PvCurveData> CurveData { get; set; }
        public ObservableCollection<ArrayData> ArrayDataVar { get; set; }
        /// <summary>
        /// These are public fields, not properties. WPF bindings resolve properties only, so these
        /// cannot act as binding sources, and changing them raises no notification.
        /// </summary>
        public int stringCount = 0;
        public int moduleCount = 0;
        /// <summary>
        /// The three collections are null until assigned. Code that enumerates them first must
        /// handle the null case.
        /// </summary>
        public ObservableCollection<ArrayData> eachStringData { get; set; }
        public ObservableCollection<ArrayData> finalIVCurveData { get; set; }
        public ObservableCollection<ArrayData> eachmoduleData { get; set; }
        public ObservableCollection<PvSimSourceGraphParams> GraphParams { get; set; }
        public double RatedPower
        {
            get { return _ratedPower; }
            set
            {
                _ratedPower = value;
                OnPropertyChanged(nameof(RatedPower));
            }
        }
        public bool CurveState
        {
            get { return _curveState; }
            set
            {
                _curveState = value;
                OnPropertyChanged(nameof(CurveState));
            }
        }
        public double DisplayVoc
        {
            get { return _displayVoc; }
            set
            {
                _displayVoc = value;
                OnPropertyChanged(nameof(DisplayVoc));
            }
        }
        public double DisplayIsc
        {
            get { return _displayIsc; }
            set
            {
                _displayIsc = value;
                OnPropertyChanged(nameof(DisplayIsc));
            }
        }
        public double DisplayVmp
        {
            get { return _displayVmp; }
            set
            {
                _displayVmp = value;
                OnPropertyChanged(nameof(DisplayVmp));
            }
        }
        public double DisplayImp
        {
            get { return _displayImp; }
            set
            {
                _displayImp = value;
                OnPropertyChanged(nameof(DisplayImp));
            }
        }
        public double DisplayPmp
        {
            get { return _displayPmp; }
            set
            {
                _displayPmp = value;
                OnPropertyChanged(nameof(DisplayPmp));
            }
        }
        public double DisplayMmp
        {
            get { return _displayMmp; }
            set
            {
                _displayMmp = value;
                OnPropertyChanged(nameof(DisplayMmp));
            }
        }
        public bool ShowPVCurveParams
        {
            get { return _showPVCurveParams; }
            set
            {
                _showPVCurveParams = value;
                OnPropertyChanged(nameof(ShowPVCurveParams));
            }
        }
        public ObservableCollectionEx<IVData> PvSimSourArrayCurveIVCollection
        {
            get { return pvSimSourArrayCurveIVCollection; }
            set
            {
                pvSimSourArrayCurveIVCollection = value;
                OnPropertyChanged(nameof(PvSimSourArrayCurveIVCollection));
            }
        }
        public bool CanReadArrayDataChecked
        {
            get { return canReadArrayDataChecked; }
            set
            {
                canReadArrayDataChecked = value;
                OnPropertyChanged(nameof(CanReadArrayDataChecked));
            }
        }

        private bool _BatTestState;
        public bool BatTestState
        {
            get { return _BatTestState; }
            set
            {
                _BatTestState = value;
                OnPropertyChanged(nameof(BatTestState));
            }
        }

        private string socPosition;
        public string SOCPosition
        {
            get { return socPosition; }
            set
            {
                socPosition = value;
                OnPropertyChanged("SOCPosition");
            }
        }

        /// <summary>
        /// This property is declared above its backing field _showClippedGraph, which C# permits
        /// because member order inside a type does not matter.
        /// </summary>
        public bool ShowClippedGraph
        {
            get { return _showClippedGraph; }
            set
            {
                _showClippedGraph = value;
                OnPropertyChanged(nameof(ShowClippedGraph));
            }
        }

        public bool IsDataClipped
        {
            get { return _isDataClipped; }
            set
            {
                _isDataClipped = value;
                OnPropertyChanged(nameof(IsDataClipped));
            }
        }

        private bool _showClippedGraph;
        private bool _isDataClipped;
        private double stabilizationTime;
        private double RunningTime;
        public ObservableCollectionEx<OptionItem> BatSimConfigTypes { get; set; }
        private string batSimConfigName;
        public string BatSimConfigName
        {
            get { return batSimConfigName; }
            set
            {
                batSimConfigName = value;
                OnPropertyChanged("BatSimConfigName");
            }
        }

        private double incrementCheck;
        /// <summary>
        /// The setter stores the value but reports no change, so a bound view keeps showing the old
        /// value until the binding is refreshed some other way.
        /// </summary>
        public double IncrementCheck
        {
            get { return incrementCheck; }
            set
            {
                incrementCheck = value;
            }
        }

        private bool mpptInstanceCreated;
        public bool MPPTInstanceCreated
        {
            get { return mpptInstanceCreated; }
            set
            {
                mpptInstanceCreated = value;
                OnPropertyChanged(nameof(MPPTInstanceCreated));
            }
        }

        private int selectedfollowerChasssisNumber;
        public int SelectedFollowerChassisNumber
        {
            get { return selectedfollowerChasssisNumber; }
            set
            {
                selectedfollowerChasssisNumber = value;
                OnPropertyChanged("SelectedFollowerChassisNumber");
            }
        }

        /// <summary>
        /// Starts false until assigned.
        /// </summary>
        private bool ProfileLoaded;

        private FaultWindow faultWindow;

        //Demo
        double DemoCapacity;
        double deltaVoltage;
        double DemoElapsedTime;
        double DemoEnergy;
        int DemoIndex;
        bool canPlotLiveTime;
        bool DataLogFolderSelected;
        
        /// <summary>
        /// This source is separate from CancelLiveUpdate. Cancelling either one has no effect on
        /// work that holds a token from the other.
        /// </summary>
        private CancellationTokenSource _cts;
        private Task _loopTask;

        int StatusCount;
        /// <summary>
        /// C# is case-sensitive, so DeltaVoltage and deltaVoltage above are two separate fields. A
        /// write to one is never seen through the other.
        /// </summary>
        private double DeltaVoltage;
        private double DemoBatTestET;
        private double DemoStopTime;
        private double DemoBatCurrent;
        private bool stopSCPI;
        private double DemoMppt;
        private double calVolt;
        private double incVolt;
		
		#region Password
        /// <summary>
        /// The backing store here is itself a private auto-property, so the public property wraps
        /// another property rather than a field.
        /// </summary>
        private bool _CanBeViewed { get; set; }
        public bool CanBeViewed
        {
            get { return _CanBeViewed; }
            set
            {
                // Compares before storing, so assigning the same value again raises no
                // notification. This differs from the setters above this region, which report on
                // every assignment.
                if (_CanBeViewed != value)
                {
                    _CanBeViewed = value;
                    OnPropertyChanged("CanBeViewed");
                }
            }
        }

        private string _ValidationMessage { get; set; }
        public string ValidationMessage
        {
            get { return _ValidationMessage; }
            set
            {
                // String != compares text, so a different string instance with the same text
                // causes no notification. Null and an empty string count as different, so
                // switching between them does notify.
                if (_ValidationMessage != value)
                {
                    _ValidationMessage = value;
                    OnPropertyChanged("ValidationMessage");
                }
            }
        }

        private bool _PasswordError { get; set; }
        public bool PasswordError
        {
            get { return _PasswordError; }
            set
            {
                // Same pattern as the other Password region setters: the change is reported only
                // when the flag actually flips.
                if (_PasswordError != value)
                {
                    _PasswordError = value;
                    OnPropertyChanged("PasswordError");
                }
            }
        }

        private string _CalibrationPassInput { get; set; }
        public string CalibrationPassInput
        {
            get { return _CalibrationPassInput; }
            set
            {
                // Same value check as ValidationMessage, so re-entering identical text sends no
                // notification.
                if (_CalibrationPassInput != value)
                {
                    _CalibrationPassInput = value;
                    OnPropertyChanged("CalibrationPassInput");
                }
            }
        }
        /// <summary>
        /// Null until a command is assigned. A button bound to it stays without an action until
        /// then.
        /// </summary>
        public RelayCommand ValidatePasswordCommand { get; set; }
        #endregion
    }
}
