using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace DCRegen.Models
{
    /// <summary>
    /// State of one connected supply, as DeviceModel.Module. It holds the settings and ranges the
    /// views bind to, their choice lists, the status read back from the unit and the models of the
    /// application modes (PVSIM, battery test, battery simulation, ramp and transient). Everything
    /// except DeviceFault is created in the constructor, so a freshly built module has no null
    /// member. DeviceFault needs the owning DeviceModel and is assigned by the steady-state view
    /// model.
    /// </summary>
    public class DeviceModule : ObservableObject
    {
        /// <summary>
        /// Bits of the status word (DISP:LED?) that UpdateStatus reads. The masks come from
        /// LEDBitValues, so the decoding here and in DeviceFault use the same table.
        /// </summary>
        private static readonly LEDBitValues statusBits = new LEDBitValues();

        /// <summary>
        /// Every status bit from 32 up is a fault. DeviceFault.UpdateDeviceStatus uses the same
        /// boundary to decide HasFault.
        /// </summary>
        private const ulong FaultBitsMask = 0xFFFFFFFF00000000;

        private readonly string appType;

        /// <summary>
        /// AppType selects which operating modes are offered, as in Pons: "Standard", "PVSIM",
        /// "Battery" or "All", compared without regard to case. A null AppType counts as none of
        /// them. MiBEAMOptions may be null (a grouped device is created without options); the
        /// module then works on its own MiBEAMOptionParams with every licence flag at its default.
        /// The same options object is kept as MiBEAMOptionParams, so the licence flags decoded
        /// into it later still govern which operating and programming types are applicable.
        /// </summary>
        public DeviceModule(string AppType, MultiDeviceParameters multideviceProperties, MiBEAMOptionParams MiBEAMOptions)
        {
            appType = AppType ?? string.Empty;
            MiBEAMOptions = MiBEAMOptions ?? new MiBEAMOptionParams();
            MiBEAMOptionParams = MiBEAMOptions;
            MultiDeviceParams = multideviceProperties ?? new MultiDeviceParameters();

            // Application models. Pons gets the same application type and options, so its own
            // operating-mode list follows the same licence flags.
            Pons = new Pons(appType, MiBEAMOptions);
            PVSIMDeviceModel = new PVSIMDeviceModel();
            MPPTTestDeviceModel = new MPPTTestDeviceModel();
            BatteryTestDeviceModel = new BatteryTestDeviceModel();
            BatterySimDeviceModel = new BatterySimulationDeviceModel();
            TransientModel = new TransientModel();
            MeasurementsDeviceModel = new MeasurementsDeviceModel();
            VoltRamp = new RampModel() { RampType = RampType.Volt };
            CurrRamp = new RampModel() { RampType = RampType.Current };
            ExtRef = new ExtReferenceProg();
            Rating = new UnitRating();

            OutputState = new ONOFSetting();

            // Set points, limits and protections are updated from the unit in the background, so
            // they are DeviceSettingRangeModelBGUpdate. Their bounds are read from the unit.
            Volt = new DeviceSettingRangeModelBGUpdate();
            VoltHighLim = new DeviceSettingRangeModelBGUpdate();
            VoltLowLim = new DeviceSettingRangeModelBGUpdate();
            VoltSoftLimit = new DeviceSettingRangeModelBGUpdate();
            Curr = new DeviceSettingRangeModelBGUpdate();
            CurrPositiveLim = new DeviceSettingRangeModelBGUpdate();
            CurrNegativeLim = new DeviceSettingRangeModelBGUpdate();
            CurrSoftLimitHigh = new DeviceSettingRangeModelBGUpdate();
            CurrSoftLimitLow = new DeviceSettingRangeModelBGUpdate();
            Power = new DeviceSettingRangeModelBGUpdate();
            PowerPositiveLim = new DeviceSettingRangeModelBGUpdate();
            PowerNegativeLim = new DeviceSettingRangeModelBGUpdate();
            PowerSoftLimitHigh = new DeviceSettingRangeModelBGUpdate();
            PowerSoftLimitLow = new DeviceSettingRangeModelBGUpdate();
            SeriesResistance = new DeviceSettingRangeModelBGUpdate();
            SinkResistance = new DeviceSettingRangeModelBGUpdate();
            SinkResistanceSoftLimit = new DeviceSettingRangeModelBGUpdate();
            OVP = new DeviceSettingRangeModelBGUpdate();
            OCP_Positive = new DeviceSettingRangeModelBGUpdate();
            OCP_Negative = new DeviceSettingRangeModelBGUpdate();

            // Per-phase values of a series split-phase system. The leader reads both phases.
            Volt1 = new DeviceSettingRangeModelBGUpdate();
            Volt2 = new DeviceSettingRangeModelBGUpdate();
            Curr1 = new DeviceSettingRangeModelBGUpdate();
            Curr2 = new DeviceSettingRangeModelBGUpdate();
            Power1 = new DeviceSettingRangeModelBGUpdate();
            Power2 = new DeviceSettingRangeModelBGUpdate();
            OVP1 = new DeviceSettingRangeModelBGUpdate();
            OVP2 = new DeviceSettingRangeModelBGUpdate();

            // The regulation delay may be set from 0.1 to 5 inclusive, as in Pons.
            RegDelay = new DeviceSettingRangeModelBGUpdate() { MinValue = 0.1, MaxValue = 5 };

            // Current and voltage measurements average between 1 and 10 samples.
            CurrMeasSamples = new DeviceSettingRangeModel() { MinValue = 1, MaxValue = 10 };
            VoltMeasSamples = new DeviceSettingRangeModel() { MinValue = 1, MaxValue = 10 };

            RaisingSlewRate = new DeviceSettingRangeModel();
            FallingSlewRate = new DeviceSettingRangeModel();
            RaisingSlewTime = new DeviceSettingRangeModel();
            FallingSlewTime = new DeviceSettingRangeModel();
            VoltSlew = new DeviceSettingRangeModel();
            CurrSlew = new DeviceSettingRangeModel();
            PowerSlew = new DeviceSettingRangeModel();

            TestVar = new DeviceSettingRangeModel();

            // Name is the text shown for a choice and the text compared with the replies of the
            // unit; ModeEnum is the value it stands for. Keep each pair in step when adding a
            // choice.
            SlewModeModes sl1 = new SlewModeModes() { Name = "NORMAL", ModeEnum = SlewModeEnum.NORMAL };
            SlewModeModes sl2 = new SlewModeModes() { Name = "FAST", ModeEnum = SlewModeEnum.FAST };
            SlewModes = new List<SlewModeModes>() { sl1, sl2 };
            SlewMode = sl1;

            SlewTypeModes sltype1 = new SlewTypeModes() { Name = "SLEW RATE", ModeEnum = SlewTypeEnum.SLEWRATE };
            SlewTypeModes sltype2 = new SlewTypeModes() { Name = "SLEW TIME", ModeEnum = SlewTypeEnum.SLEWTIME };
            SlewTypes = new List<SlewTypeModes>() { sltype1, sltype2 };
            SlewType = sltype1;

            // The regulation modes carry the names the unit uses for OUTP:PROT:FOLD, for example
            // "CV/CC" or "CV-SER-RES", because replies are matched against Name. Number is the
            // value written to a real unit, the integer of ModeEnum. The regulation delay applies
            // to the two-stage modes only. Which modes are applicable is decided by the view
            // models from the programming type and the licence flags.
            RegModes = new ObservableCollection<RegulationModeData>()
            {
                CreateRegMode(RegulationModeEnum.CV, "CV", false),
                CreateRegMode(RegulationModeEnum.CC, "CC", false),
                CreateRegMode(RegulationModeEnum.CP, "CP", false),
                CreateRegMode(RegulationModeEnum.CR, "CR", false),
                CreateRegMode(RegulationModeEnum.CVSerResistance, "CV-SER-RES", false),
                CreateRegMode(RegulationModeEnum.CVCC, "CV/CC", true),
                CreateRegMode(RegulationModeEnum.CVCP, "CV/CP", true),
                CreateRegMode(RegulationModeEnum.CCCV, "CC/CV", true),
                CreateRegMode(RegulationModeEnum.CCCP, "CC/CP", true),
                CreateRegMode(RegulationModeEnum.CPCC, "CP/CC", true),
                CreateRegMode(RegulationModeEnum.CPCV, "CP/CV", true),
                CreateRegMode(RegulationModeEnum.CRCV, "CR/CV", true),
                CreateRegMode(RegulationModeEnum.CRCC, "CR/CC", true),
            };
            // CV/CC is the unit's default regulation mode. DeviceRegMode, the mode the unit is
            // regulating in, starts on the same entry until the status word says otherwise.
            RegMode = RegModes.First(x => x.ModeEnum == RegulationModeEnum.CVCC);
            DeviceRegMode = RegMode;

            // The list order is BIDIR, SOURCE, ELOAD, BATSIM, BATTEST, PVSIM, as in Pons. The
            // bidirectional mode is named BIDIR; the others take their name from the enum.
            OperatingModes = new List<OperatingModeData>()
            {
                new OperatingModeData() { ModeEnum = OperatingModeEnum.bi_DIR, Name = "BIDIR" },
                new OperatingModeData() { ModeEnum = OperatingModeEnum.SOURCE, Name = OperatingModeEnum.SOURCE.ToString() },
                new OperatingModeData() { ModeEnum = OperatingModeEnum.ELOAD, Name = OperatingModeEnum.ELOAD.ToString() },
                new OperatingModeData() { ModeEnum = OperatingModeEnum.BATSIM, Name = OperatingModeEnum.BATSIM.ToString() },
                new OperatingModeData() { ModeEnum = OperatingModeEnum.BATTEST, Name = OperatingModeEnum.BATTEST.ToString() },
                new OperatingModeData() { ModeEnum = OperatingModeEnum.PVSIM, Name = OperatingModeEnum.PVSIM.ToString() },
            };

            ProgrammingTypeData ptd1 = new ProgrammingTypeData() { Name = "VOLTAGE", ModeEnum = ProgrammingTypeEnum.VOLTAGE };
            ProgrammingTypeData ptd2 = new ProgrammingTypeData() { Name = "CURRENT", ModeEnum = ProgrammingTypeEnum.CURRENT };
            ProgrammingTypes = new List<ProgrammingTypeData>() { ptd1, ptd2 };
            ProgrammingType = ptd1;

            // The IsApplicable flags of the operating modes and programming types follow the
            // application type and the licence flags; see UpdateApplicableModes.
            UpdateApplicableModes();

            // Preselection as in Pons. BIDIR is the fallback when AppType matches none of the
            // known names. The preselected mode is not checked against IsApplicable.
            string app = appType.ToUpper();
            if (app == "PVSIM")
            {
                // The PVSIM application preselects SOURCE, not PVSIM.
                OperatingMode = GetOperatingMode(OperatingModeEnum.SOURCE);
            }
            else if (app == "BATTERY")
            {
                OperatingMode = GetOperatingMode(OperatingModeEnum.BATSIM);
            }
            else
            {
                OperatingMode = GetOperatingMode(OperatingModeEnum.bi_DIR);
            }

            OutputSenseData os1 = new OutputSenseData() { Name = "LOCAL", ModeEnum = OutputSenseEnum.LOCAL };
            OutputSenseData os2 = new OutputSenseData() { Name = "REMOTE", ModeEnum = OutputSenseEnum.REMOTE };
            OutputSenses = new List<OutputSenseData>() { os1, os2 };
            OutputSense = os1;

            PolarityData pdi1 = new PolarityData() { Name = "NORMAL", ModeEnum = PolarityEnum.NORMAL };
            PolarityData pdi2 = new PolarityData() { Name = "INVERT", ModeEnum = PolarityEnum.INVERT };
            PolarityStates = new List<PolarityData>() { pdi1, pdi2 };
            PolarityState = pdi1;

            IsolationRelayData ied1 = new IsolationRelayData() { Name = "ENABLE", ModeEnum = IsolationRelayEnum.ENABLE };
            IsolationRelayData ied2 = new IsolationRelayData() { Name = "DISABLE", ModeEnum = IsolationRelayEnum.DISABLE };
            IsolationRelayList = new List<IsolationRelayData>() { ied1, ied2 };
            IsolationRelay = ied2;

            RemoteInhibitModeData ri1 = new RemoteInhibitModeData() { Name = "LATCHING", ModeEnum = RemoteInhibitModeEnum.LATCHING };
            RemoteInhibitModeData ri2 = new RemoteInhibitModeData() { Name = "LIVE", ModeEnum = RemoteInhibitModeEnum.LIVE };
            RemoteInhibitModeData ri3 = new RemoteInhibitModeData() { Name = "OFF", ModeEnum = RemoteInhibitModeEnum.OFF };
            RemoteInhibitModes = new List<RemoteInhibitModeData>() { ri1, ri2, ri3 };
            RemoteInhibitMode = ri2;

            RemoteInhibitTypeData rit1 = new RemoteInhibitTypeData() { Name = "ACTIVE SOURCE", ModeEnum = RemoteInhibitTypeEnum.ACTIVESOURCE };
            RemoteInhibitTypeData rit2 = new RemoteInhibitTypeData() { Name = "CONTACT CLOSURE", ModeEnum = RemoteInhibitTypeEnum.CONTACTCLOSURE };
            RemoteInhibitTypes = new List<RemoteInhibitTypeData>() { rit1, rit2 };
            RemoteInhibitType = rit1;

            RemoteInhibitStateData ris1 = new RemoteInhibitStateData() { Name = "HIGH", ModeEnum = RemoteInhibitStateEnum.HIGH };
            RemoteInhibitStateData ris2 = new RemoteInhibitStateData() { Name = "LOW", ModeEnum = RemoteInhibitStateEnum.LOW };
            RemoteInhibitStateData ris3 = new RemoteInhibitStateData() { Name = "OPEN", ModeEnum = RemoteInhibitStateEnum.OPEN };
            RemoteInhibitStateData ris4 = new RemoteInhibitStateData() { Name = "CLOSE", ModeEnum = RemoteInhibitStateEnum.CLOSE };
            // LOW is listed before HIGH, as in Pons. With the active-source type preselected,
            // only HIGH and LOW are applicable; the view models recompute this on every type read.
            RemoteInhibitStates = new List<RemoteInhibitStateData>() { ris2, ris1, ris3, ris4 };
            foreach (RemoteInhibitStateData state in RemoteInhibitStates)
            {
                state.IsApplicable = state.ModeEnum == RemoteInhibitStateEnum.HIGH || state.ModeEnum == RemoteInhibitStateEnum.LOW;
            }
            RemoteInhibitState = ris2;

            ParallelOperatingModeData pomd1 = new ParallelOperatingModeData() { Name = "Max Power", ModeEnum = ParallelOperatingModeEnum.MaxPower };
            ParallelOperatingModeData pomd2 = new ParallelOperatingModeData() { Name = "Max Current", ModeEnum = ParallelOperatingModeEnum.MaxCurrent };
            ParOperModes = new ObservableCollection<ParallelOperatingModeData>() { pomd1, pomd2 };
            ParallelOperatingMode = pomd1;

            FaultList = CreateFaultList();

            // Connection and chassis status until the connect code reads the real values: a
            // single, not yet connected chassis at address 1 whose chassis type reads parallel
            // and whose series mode is not grounded (the defaults of the Pons lists).
            ConnectionStatusMode = ConnectionStatusEnum.DISCONNECTED;
            ChassisNumber = 1;
            ChassisCount = 1;
            ChassisTypeStatus = "Parallel";
            SeriesModeStatus = "Non Gnd";
            OutputSenseStatus = OutputSense.Name;
            ACInputLineStatus = HighLineName;
            RampStatus = string.Empty;
            RampApplicable = true;

            // The steady-state view model replaces both commands with ones that reach the unit.
            // Until then they do nothing and report that they cannot execute.
            ShowDetailsCommand = new RelayCommand(() => { }, () => false);
            ClearFaultCommand = new RelayCommand(() => { }, () => false);

            ChNo = 1;
            IsAvailable = true;
            IsSeriesMode = false;
        }

        #region Application models

        public Pons Pons { get; set; }
        public PVSIMDeviceModel PVSIMDeviceModel { get; set; }
        public MPPTTestDeviceModel MPPTTestDeviceModel { get; set; }
        public BatteryTestDeviceModel BatteryTestDeviceModel { get; set; }
        public BatterySimulationDeviceModel BatterySimDeviceModel { get; set; }
        public TransientModel TransientModel { get; set; }
        public MeasurementsDeviceModel MeasurementsDeviceModel { get; set; }
        public RampModel VoltRamp { get; set; }
        public RampModel CurrRamp { get; set; }
        public ExtReferenceProg ExtRef { get; set; }
        public UnitRating Rating { get; set; }

        /// <summary>
        /// The multi-device (MPPT test) parameters shared by all devices of the application.
        /// </summary>
        public MultiDeviceParameters MultiDeviceParams { get; set; }

        private MiBEAMOptionParams _miBEAMOptionParams;
        /// <summary>
        /// Licence flags of the unit. The module listens to the object, so when the options are
        /// decoded into it after the module was created (GetMiBEAMOptions), the IsApplicable flags
        /// of OperatingModes and ProgrammingTypes follow. Assigning another object moves the
        /// listener to it and applies its flags at once.
        /// </summary>
        public MiBEAMOptionParams MiBEAMOptionParams
        {
            get { return _miBEAMOptionParams; }
            set
            {
                if (value == null || value == _miBEAMOptionParams)
                    return;

                if (_miBEAMOptionParams != null)
                    _miBEAMOptionParams.PropertyChanged -= MiBEAMOptionParams_PropertyChanged;

                _miBEAMOptionParams = value;
                _miBEAMOptionParams.PropertyChanged += MiBEAMOptionParams_PropertyChanged;
                OnPropertyChanged(nameof(MiBEAMOptionParams));

                // The lists do not exist yet while the constructor assigns the options; the
                // constructor applies the flags itself once they are built.
                if (OperatingModes != null && ProgrammingTypes != null)
                    UpdateApplicableModes();
            }
        }

        private DeviceFault _deviceFault;
        /// <summary>
        /// Fault decoder of the unit. It needs the owning DeviceModel, so it is not created here:
        /// the steady-state view model assigns a new one for its device. It is null until then.
        /// </summary>
        public DeviceFault DeviceFault
        {
            get { return _deviceFault; }
            set
            {
                _deviceFault = value;
                OnPropertyChanged(nameof(DeviceFault));
            }
        }

        /// <summary>
        /// The system faults of the status word (bits 32 and up), one entry per LEDBitValues
        /// fault, with HexValue as a "0x" hex mask. DeviceFault.GetFaults tests every entry against
        /// the fault register and lists those whose mask bits are all set. Names are the
        /// LEDBitValues keys, which the fault view and the view models look up by text.
        /// </summary>
        public List<FaultItem> FaultList { get; set; }

        #endregion

        #region Channel

        private int _chNo;
        public int ChNo
        {
            get { return _chNo; }
            set
            {
                _chNo = value;
                OnPropertyChanged(nameof(ChNo));
            }
        }

        private bool _isAvailable;
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set
            {
                _isAvailable = value;
                OnPropertyChanged(nameof(IsAvailable));
            }
        }

        private bool _isSeriesMode;
        public bool IsSeriesMode
        {
            get { return _isSeriesMode; }
            set
            {
                _isSeriesMode = value;
                OnPropertyChanged(nameof(IsSeriesMode));
            }
        }

        #endregion

        #region Settings and ranges

        /// <summary>
        /// The range properties are plain auto-properties, as in Pons, and raise no
        /// PropertyChanged. Replacing an instance goes unseen by bindings and handlers attached to
        /// the old one, so change its members in place.
        /// </summary>
        public ONOFSetting OutputState { get; set; }

        public DeviceSettingRangeModelBGUpdate Volt { get; set; }
        public DeviceSettingRangeModelBGUpdate VoltHighLim { get; set; }
        public DeviceSettingRangeModelBGUpdate VoltLowLim { get; set; }
        public DeviceSettingRangeModelBGUpdate VoltSoftLimit { get; set; }
        public DeviceSettingRangeModelBGUpdate Curr { get; set; }
        public DeviceSettingRangeModelBGUpdate CurrPositiveLim { get; set; }
        public DeviceSettingRangeModelBGUpdate CurrNegativeLim { get; set; }
        public DeviceSettingRangeModelBGUpdate CurrSoftLimitHigh { get; set; }
        public DeviceSettingRangeModelBGUpdate CurrSoftLimitLow { get; set; }
        public DeviceSettingRangeModelBGUpdate Power { get; set; }
        public DeviceSettingRangeModelBGUpdate PowerPositiveLim { get; set; }
        public DeviceSettingRangeModelBGUpdate PowerNegativeLim { get; set; }
        public DeviceSettingRangeModelBGUpdate PowerSoftLimitHigh { get; set; }
        public DeviceSettingRangeModelBGUpdate PowerSoftLimitLow { get; set; }
        public DeviceSettingRangeModelBGUpdate SeriesResistance { get; set; }
        public DeviceSettingRangeModelBGUpdate SinkResistance { get; set; }
        public DeviceSettingRangeModelBGUpdate SinkResistanceSoftLimit { get; set; }
        public DeviceSettingRangeModelBGUpdate OVP { get; set; }
        public DeviceSettingRangeModelBGUpdate OCP_Positive { get; set; }
        public DeviceSettingRangeModelBGUpdate OCP_Negative { get; set; }

        public DeviceSettingRangeModelBGUpdate Volt1 { get; set; }
        public DeviceSettingRangeModelBGUpdate Volt2 { get; set; }
        public DeviceSettingRangeModelBGUpdate Curr1 { get; set; }
        public DeviceSettingRangeModelBGUpdate Curr2 { get; set; }
        public DeviceSettingRangeModelBGUpdate Power1 { get; set; }
        public DeviceSettingRangeModelBGUpdate Power2 { get; set; }
        public DeviceSettingRangeModelBGUpdate OVP1 { get; set; }
        public DeviceSettingRangeModelBGUpdate OVP2 { get; set; }

        public DeviceSettingRangeModel CurrMeasSamples { get; set; }
        public DeviceSettingRangeModel VoltMeasSamples { get; set; }

        public DeviceSettingRangeModel RaisingSlewRate { get; set; }
        public DeviceSettingRangeModel FallingSlewRate { get; set; }
        public DeviceSettingRangeModel RaisingSlewTime { get; set; }
        public DeviceSettingRangeModel FallingSlewTime { get; set; }
        public DeviceSettingRangeModel VoltSlew { get; set; }
        public DeviceSettingRangeModel CurrSlew { get; set; }
        public DeviceSettingRangeModel PowerSlew { get; set; }

        /// <summary>
        /// Scratch range handed over from the main view model when a device is created.
        /// </summary>
        public DeviceSettingRangeModel TestVar { get; set; }

        private DeviceSettingRangeModelBGUpdate _regDelay;
        public DeviceSettingRangeModelBGUpdate RegDelay
        {
            get { return _regDelay; }
            set
            {
                _regDelay = value;
                OnPropertyChanged(nameof(RegDelay));
            }
        }

        #endregion

        #region Selections and choice lists

        /// <summary>
        /// The selections below notify on every assignment. The view models watch
        /// Module.PropertyChanged for them and write the new choice to the unit unless the chosen
        /// entry has IsJustRead set, which marks a value read back from the unit.
        /// </summary>
        private RegulationModeData _regMode;
        public RegulationModeData RegMode
        {
            get { return _regMode; }
            set
            {
                _regMode = value;
                OnPropertyChanged(nameof(RegMode));
            }
        }

        public ObservableCollection<RegulationModeData> RegModes { get; set; }

        private RegulationModeData _deviceRegMode;
        /// <summary>
        /// The regulation mode the unit is in at the moment, as shown in the status. UpdateStatus
        /// sets it from the CV, CC and CP lights; for a demo device the view models copy RegMode.
        /// </summary>
        public RegulationModeData DeviceRegMode
        {
            get { return _deviceRegMode; }
            set
            {
                _deviceRegMode = value;
                OnPropertyChanged(nameof(DeviceRegMode));
            }
        }

        private bool _isCPMode;
        public bool IsCPMode
        {
            get { return _isCPMode; }
            set
            {
                _isCPMode = value;
                OnPropertyChanged(nameof(IsCPMode));
            }
        }

        private OperatingModeData _operatingMode;
        /// <summary>
        /// Any value is accepted, including null or a mode whose IsApplicable is false, as in
        /// Pons. Enforcing applicability is left to the caller.
        /// </summary>
        public OperatingModeData OperatingMode
        {
            get { return _operatingMode; }
            set
            {
                _operatingMode = value;
                OnPropertyChanged(nameof(OperatingMode));
            }
        }

        public List<OperatingModeData> OperatingModes { get; set; }

        private ProgrammingTypeData _programmingType;
        public ProgrammingTypeData ProgrammingType
        {
            get { return _programmingType; }
            set
            {
                _programmingType = value;
                OnPropertyChanged(nameof(ProgrammingType));
            }
        }

        public List<ProgrammingTypeData> ProgrammingTypes { get; set; }

        private SlewModeModes _slewMode;
        /// <summary>
        /// A null assignment is ignored, so SlewMode keeps its last choice, as in Pons. SlewType
        /// does the same.
        /// </summary>
        public SlewModeModes SlewMode
        {
            get { return _slewMode; }
            set
            {
                if (value != null)
                {
                    _slewMode = value;
                    OnPropertyChanged(nameof(SlewMode));
                }
            }
        }

        private List<SlewModeModes> _slewModes;
        public List<SlewModeModes> SlewModes
        {
            get { return _slewModes; }
            set
            {
                _slewModes = value;
                OnPropertyChanged(nameof(SlewModes));
            }
        }

        private SlewTypeModes _slewType;
        public SlewTypeModes SlewType
        {
            get { return _slewType; }
            set
            {
                if (value != null)
                {
                    _slewType = value;
                    OnPropertyChanged(nameof(SlewType));
                }
            }
        }

        private List<SlewTypeModes> _slewTypes;
        public List<SlewTypeModes> SlewTypes
        {
            get { return _slewTypes; }
            set
            {
                _slewTypes = value;
                OnPropertyChanged(nameof(SlewTypes));
            }
        }

        private OutputSenseData _outputSense;
        public OutputSenseData OutputSense
        {
            get { return _outputSense; }
            set
            {
                _outputSense = value;
                OnPropertyChanged(nameof(OutputSense));
            }
        }

        public List<OutputSenseData> OutputSenses { get; set; }

        private PolarityData _polarityState;
        public PolarityData PolarityState
        {
            get { return _polarityState; }
            set
            {
                _polarityState = value;
                OnPropertyChanged(nameof(PolarityState));
            }
        }

        public List<PolarityData> PolarityStates { get; set; }

        private IsolationRelayData _isolationRelay;
        public IsolationRelayData IsolationRelay
        {
            get { return _isolationRelay; }
            set
            {
                _isolationRelay = value;
                OnPropertyChanged(nameof(IsolationRelay));
            }
        }

        public List<IsolationRelayData> IsolationRelayList { get; set; }

        private RemoteInhibitModeData _remoteInhibitMode;
        public RemoteInhibitModeData RemoteInhibitMode
        {
            get { return _remoteInhibitMode; }
            set
            {
                _remoteInhibitMode = value;
                OnPropertyChanged(nameof(RemoteInhibitMode));
            }
        }

        private RemoteInhibitTypeData _remoteInhibitType;
        public RemoteInhibitTypeData RemoteInhibitType
        {
            get { return _remoteInhibitType; }
            set
            {
                _remoteInhibitType = value;
                OnPropertyChanged(nameof(RemoteInhibitType));
            }
        }

        private RemoteInhibitStateData _remoteInhibitState;
        public RemoteInhibitStateData RemoteInhibitState
        {
            get { return _remoteInhibitState; }
            set
            {
                _remoteInhibitState = value;
                OnPropertyChanged(nameof(RemoteInhibitState));
            }
        }

        public List<RemoteInhibitModeData> RemoteInhibitModes { get; set; }
        public List<RemoteInhibitTypeData> RemoteInhibitTypes { get; set; }
        public List<RemoteInhibitStateData> RemoteInhibitStates { get; set; }

        private ObservableCollection<ParallelOperatingModeData> _parOperModes;
        public ObservableCollection<ParallelOperatingModeData> ParOperModes
        {
            get { return _parOperModes; }
            set
            {
                _parOperModes = value;
                OnPropertyChanged(nameof(ParOperModes));
            }
        }

        private ParallelOperatingModeData _parallelOperatingMode;
        /// <summary>
        /// As in Pons, a null assignment is ignored and assigning the value already held raises
        /// no notification.
        /// </summary>
        public ParallelOperatingModeData ParallelOperatingMode
        {
            get { return _parallelOperatingMode; }
            set
            {
                if (value != null && value != _parallelOperatingMode)
                {
                    _parallelOperatingMode = value;
                    OnPropertyChanged(nameof(ParallelOperatingMode));
                }
            }
        }

        #endregion

        #region Connection and chassis status

        private ConnectionStatusEnum _connectionStatusMode;
        public ConnectionStatusEnum ConnectionStatusMode
        {
            get { return _connectionStatusMode; }
            set
            {
                _connectionStatusMode = value;
                OnPropertyChanged(nameof(ConnectionStatusMode));
            }
        }

        private int _chassisNumber;
        /// <summary>
        /// Chassis address the device was connected with; a reconnect uses it again.
        /// </summary>
        public int ChassisNumber
        {
            get { return _chassisNumber; }
            set
            {
                _chassisNumber = value;
                OnPropertyChanged(nameof(ChassisNumber));
            }
        }

        private double _chassisCount;
        /// <summary>
        /// Number of chassis in the system, as read from the unit. It also sets IsParallelUnit
        /// (more than one chassis) and StandaloneUnit (a single chassis), which the view models may
        /// still set on their own afterwards.
        /// </summary>
        public double ChassisCount
        {
            get { return _chassisCount; }
            set
            {
                _chassisCount = value;
                OnPropertyChanged(nameof(ChassisCount));
                IsParallelUnit = _chassisCount > 1;
                StandaloneUnit = _chassisCount <= 1;
            }
        }

        private bool _isParallelUnit;
        /// <summary>
        /// True when the unit is one of several chassis working together.
        /// </summary>
        public bool IsParallelUnit
        {
            get { return _isParallelUnit; }
            set
            {
                _isParallelUnit = value;
                OnPropertyChanged(nameof(IsParallelUnit));
            }
        }

        private bool _standaloneUnit;
        public bool StandaloneUnit
        {
            get { return _standaloneUnit; }
            set
            {
                _standaloneUnit = value;
                OnPropertyChanged(nameof(StandaloneUnit));
            }
        }

        private string _chassisTypeStatus;
        /// <summary>
        /// Chassis type text shown in the status: "Parallel", "Series" or "Series Split Ph". A
        /// null assignment is stored as an empty text, because the view models lower-case it.
        /// </summary>
        public string ChassisTypeStatus
        {
            get { return _chassisTypeStatus; }
            set
            {
                _chassisTypeStatus = value ?? string.Empty;
                OnPropertyChanged(nameof(ChassisTypeStatus));
                OnPropertyChanged(nameof(IsSeriesConnection));
            }
        }

        /// <summary>
        /// True when the chassis are connected in series, split phase included. It follows
        /// ChassisTypeStatus and is meaningful together with IsParallelUnit.
        /// </summary>
        public bool IsSeriesConnection
        {
            get { return ChassisTypeStatus.StartsWith("Series", StringComparison.OrdinalIgnoreCase); }
        }

        private string _seriesModeStatus;
        /// <summary>
        /// "Grounded" or "Non Gnd" for a series system.
        /// </summary>
        public string SeriesModeStatus
        {
            get { return _seriesModeStatus; }
            set
            {
                _seriesModeStatus = value;
                OnPropertyChanged(nameof(SeriesModeStatus));
            }
        }

        private bool _isSeriesSplitPhaseMode;
        public bool IsSeriesSplitPhaseMode
        {
            get { return _isSeriesSplitPhaseMode; }
            set
            {
                _isSeriesSplitPhaseMode = value;
                OnPropertyChanged(nameof(IsSeriesSplitPhaseMode));
            }
        }

        private bool _leaderUnit;
        /// <summary>
        /// True when this chassis leads the system, from the MST light of the status word. Only
        /// the leader of a split-phase system reads the two phases separately.
        /// </summary>
        public bool LeaderUnit
        {
            get { return _leaderUnit; }
            set
            {
                _leaderUnit = value;
                OnPropertyChanged(nameof(LeaderUnit));
            }
        }

        private string _outputSenseStatus;
        /// <summary>
        /// "LOCAL" or "REMOTE": the sense the unit reports in its status word.
        /// </summary>
        public string OutputSenseStatus
        {
            get { return _outputSenseStatus; }
            set
            {
                _outputSenseStatus = value;
                OnPropertyChanged(nameof(OutputSenseStatus));
            }
        }

        private const string HighLineName = "High Line";
        private const string LowLineName = "Low Line";

        private string _aCInputLineStatus;
        /// <summary>
        /// "High Line" or "Low Line": the AC input range the unit reports. DeviceFault picks the
        /// high- or low-line fault limits by this text.
        /// </summary>
        public string ACInputLineStatus
        {
            get { return _aCInputLineStatus; }
            set
            {
                _aCInputLineStatus = value;
                OnPropertyChanged(nameof(ACInputLineStatus));
            }
        }

        #endregion

        #region Activity flags

        private bool _isDeviceBusy;
        public bool IsDeviceBusy
        {
            get { return _isDeviceBusy; }
            set
            {
                _isDeviceBusy = value;
                OnPropertyChanged(nameof(IsDeviceBusy));
            }
        }

        private bool _isSteadyStateActive;
        public bool IsSteadyStateActive
        {
            get { return _isSteadyStateActive; }
            set
            {
                _isSteadyStateActive = value;
                OnPropertyChanged(nameof(IsSteadyStateActive));
            }
        }

        private bool _isRampRunning;
        public bool IsRampRunning
        {
            get { return _isRampRunning; }
            set
            {
                _isRampRunning = value;
                OnPropertyChanged(nameof(IsRampRunning));
            }
        }

        private bool _rampApplicable;
        public bool RampApplicable
        {
            get { return _rampApplicable; }
            set
            {
                _rampApplicable = value;
                OnPropertyChanged(nameof(RampApplicable));
            }
        }

        private string _rampStatus;
        /// <summary>
        /// Ramp state text as read from the unit, for example "RUNNING".
        /// </summary>
        public string RampStatus
        {
            get { return _rampStatus; }
            set
            {
                _rampStatus = value;
                OnPropertyChanged(nameof(RampStatus));
            }
        }

        #endregion

        #region Commands

        private RelayCommand _showDetailsCommand;
        /// <summary>
        /// Opens the fault details. The steady-state view model assigns the working command.
        /// </summary>
        public RelayCommand ShowDetailsCommand
        {
            get { return _showDetailsCommand; }
            set
            {
                _showDetailsCommand = value;
                OnPropertyChanged(nameof(ShowDetailsCommand));
            }
        }

        private RelayCommand _clearFaultCommand;
        /// <summary>
        /// Clears the faults of the unit (the ClearError command). The steady-state view model
        /// assigns the working command.
        /// </summary>
        public RelayCommand ClearFaultCommand
        {
            get { return _clearFaultCommand; }
            set
            {
                _clearFaultCommand = value;
                OnPropertyChanged(nameof(ClearFaultCommand));
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Applies the status word of the unit (the DISP:LED? reply, e.g. "0x1000" or "1:#H1000")
        /// to the status shown for it. A reply that is empty or not hex changes nothing.
        ///
        /// The output state is taken from the output light only when updateOutputState is true;
        /// the steady-state loop passes false for a few cycles after the user switched the output,
        /// so a status word read before the unit switched does not undo the change. The regulation
        /// lights (CV, CC, CP) set DeviceRegMode, the sense bit OutputSenseStatus, the line bit
        /// ACInputLineStatus and the MST light LeaderUnit. The mode bits select OperatingMode,
        /// with IsJustRead set on the entries while it is assigned, so the change is marked as
        /// read from the unit. The settings selections (programming type, sense, relays and so
        /// on) are left alone: the view models read those with their own commands, because a
        /// change of them has to rebuild dependent settings first.
        /// </summary>
        public void UpdateStatus(string response, bool updateOutputState)
        {
            ulong status;
            if (!TryParseStatus(response, out status))
                return;

            if (updateOutputState)
            {
                bool isOn = IsSet(status, "LED_OUTP_STAT");
                if (OutputState.Value != isOn)
                {
                    OutputState.IsJustRead = true;
                    OutputState.Value = isOn;
                    OutputState.IsJustRead = false;
                }
            }

            // Only one regulation light is lit while the output regulates. With none lit (output
            // off) the last regulation mode is kept.
            RegulationModeEnum? regulating = null;
            if (IsSet(status, "LED_CV_STAT"))
                regulating = RegulationModeEnum.CV;
            else if (IsSet(status, "LED_CC_STAT"))
                regulating = RegulationModeEnum.CC;
            else if (IsSet(status, "LED_CP_STAT"))
                regulating = RegulationModeEnum.CP;

            if (regulating.HasValue)
            {
                RegulationModeData mode = RegModes.FirstOrDefault(x => x.ModeEnum == regulating.Value);
                if (mode != null && mode != DeviceRegMode)
                    DeviceRegMode = mode;
            }

            string sense = OutputSenses.First(x => x.ModeEnum == (IsSet(status, "REM_SENSE") ? OutputSenseEnum.REMOTE : OutputSenseEnum.LOCAL)).Name;
            if (OutputSenseStatus != sense)
                OutputSenseStatus = sense;

            string line = IsSet(status, "AC_INPUT_HIGH_LOW_LINE") ? HighLineName : LowLineName;
            if (ACInputLineStatus != line)
                ACInputLineStatus = line;

            bool leader = IsSet(status, "LED_MST_EN");
            if (LeaderUnit != leader)
                LeaderUnit = leader;

            // The steady-state loop notices a changed OperatingMode on its next cycle and reloads
            // the settings and tabs of the new mode.
            OperatingModeEnum? reportedMode = GetReportedOperatingMode(status);
            if (reportedMode.HasValue && (OperatingMode == null || OperatingMode.ModeEnum != reportedMode.Value))
            {
                OperatingModeData mode = GetOperatingMode(reportedMode.Value);
                if (mode != null)
                {
                    OperatingModes.ForEach(x => x.IsJustRead = true);
                    OperatingMode = mode;
                    OperatingModes.ForEach(x => x.IsJustRead = false);
                }
            }
        }

        /// <summary>
        /// Reads the status word the way DeviceFault does: everything after the first 'H' of a
        /// "#H" reply, or the text without its "0x" prefix, parsed as hex.
        /// </summary>
        private static bool TryParseStatus(string response, out ulong status)
        {
            status = 0;
            if (string.IsNullOrWhiteSpace(response))
                return false;

            string hexResponse = response.Trim();
            if (hexResponse.Contains("#H"))
            {
                hexResponse = hexResponse.Substring(hexResponse.IndexOf("H") + 1);
            }
            else if (hexResponse.Contains("0x"))
            {
                hexResponse = hexResponse.Replace("0x", "");
            }

            return ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out status);
        }

        private static bool IsSet(ulong status, string bitName)
        {
            ulong mask = statusBits.BitValues[bitName];
            return (status & mask) == mask;
        }

        /// <summary>
        /// The operating mode whose bit is set in the status word, or null when none is.
        /// </summary>
        private static OperatingModeEnum? GetReportedOperatingMode(ulong status)
        {
            if (IsSet(status, "SOURCE OPERATING MODE"))
                return OperatingModeEnum.SOURCE;
            if (IsSet(status, "BI-DIRECTIONAL OPERATING MODE"))
                return OperatingModeEnum.bi_DIR;
            if (IsSet(status, "ELOAD OPERATING MODE"))
                return OperatingModeEnum.ELOAD;
            if (IsSet(status, "BATTERY SIMULATOR OPERATING MODE"))
                return OperatingModeEnum.BATSIM;
            if (IsSet(status, "BATTERY TEST OPERATING MODE"))
                return OperatingModeEnum.BATTEST;
            if (IsSet(status, "SAS PV ARRAY OPERATING MODE"))
                return OperatingModeEnum.PVSIM;
            return null;
        }

        #endregion

        #region Applicability

        private void MiBEAMOptionParams_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MiBEAMOptionParams.BiDir_ModeApplicable):
                case nameof(MiBEAMOptionParams.Source_ModeApplicable):
                case nameof(MiBEAMOptionParams.Eload_ModeApplicable):
                case nameof(MiBEAMOptionParams.BatSim_ModeApplicable):
                case nameof(MiBEAMOptionParams.BatTest_ModeApplicable):
                case nameof(MiBEAMOptionParams.Pvsim_ModeApplicable):
                case nameof(MiBEAMOptionParams.Voltage_ProgApplicable):
                case nameof(MiBEAMOptionParams.Current_ProgApplicable):
                    UpdateApplicableModes();
                    break;
            }
        }

        /// <summary>
        /// Sets IsApplicable on the operating modes as Pons does: Standard offers BIDIR, SOURCE and
        /// ELOAD, PVSIM offers SOURCE and PVSIM, Battery offers BATSIM and BATTEST, and All offers
        /// every mode, each only when its licence flag is set. Any other application type leaves
        /// the flags as they are. The programming types follow their licence flags.
        /// </summary>
        private void UpdateApplicableModes()
        {
            MiBEAMOptionParams options = MiBEAMOptionParams;
            string app = appType.ToUpper();

            bool standard = app == "STANDARD";
            bool pvsim = app == "PVSIM";
            bool battery = app == "BATTERY";
            bool all = app == "ALL";

            if (standard || pvsim || battery || all)
            {
                SetApplicable(OperatingModeEnum.bi_DIR, (standard || all) && options.BiDir_ModeApplicable);
                SetApplicable(OperatingModeEnum.SOURCE, (standard || pvsim || all) && options.Source_ModeApplicable);
                SetApplicable(OperatingModeEnum.ELOAD, (standard || all) && options.Eload_ModeApplicable);
                SetApplicable(OperatingModeEnum.BATSIM, (battery || all) && options.BatSim_ModeApplicable);
                SetApplicable(OperatingModeEnum.BATTEST, (battery || all) && options.BatTest_ModeApplicable);
                SetApplicable(OperatingModeEnum.PVSIM, (pvsim || all) && options.Pvsim_ModeApplicable);
            }

            foreach (ProgrammingTypeData type in ProgrammingTypes)
            {
                type.IsApplicable = type.ModeEnum == ProgrammingTypeEnum.VOLTAGE ? options.Voltage_ProgApplicable : options.Current_ProgApplicable;
            }
        }

        private void SetApplicable(OperatingModeEnum mode, bool isApplicable)
        {
            OperatingModeData data = GetOperatingMode(mode);
            if (data != null)
                data.IsApplicable = isApplicable;
        }

        private OperatingModeData GetOperatingMode(OperatingModeEnum mode)
        {
            return OperatingModes.FirstOrDefault(x => x.ModeEnum == mode);
        }

        #endregion

        #region Lists

        private static RegulationModeData CreateRegMode(RegulationModeEnum mode, string name, bool isDelayApplicable)
        {
            return new RegulationModeData()
            {
                Name = name,
                ModeEnum = mode,
                Number = (int)mode,
                IsDelayApplicable = isDelayApplicable,
            };
        }

        /// <summary>
        /// One entry per fault bit of the status word, in the order of LEDBitValues.
        /// </summary>
        private static List<FaultItem> CreateFaultList()
        {
            var list = new List<FaultItem>();
            foreach (KeyValuePair<string, ulong> bit in statusBits.BitValues)
            {
                if ((bit.Value & FaultBitsMask) == 0)
                    continue;

                list.Add(new FaultItem()
                {
                    Name = bit.Key,
                    HexValue = "0x" + bit.Value.ToString("X16", CultureInfo.InvariantCulture),
                    Explanation = bit.Key,
                    Actions = string.Empty,
                });
            }
            return list;
        }

        #endregion
    }
}
