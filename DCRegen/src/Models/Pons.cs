/*
 * Holds the settings of one power unit as bindable state. Each numeric setting is a range model
 * object, and each choice setting pairs a selection property with the list of entries it may take.
 * The constructor builds every choice list and marks which operating modes the application type
 * and option flags allow. It then points each selection at a default entry of its list, so a bound
 * list finds that selection among its items. Properties with explicit setters raise change
 * notification by name through ObservableObject. The auto-properties do not, so swapping one of
 * their objects goes unseen by bindings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace DCRegen.Models
{
    /// <summary>
    /// Views bind to this object. The selection properties raise PropertyChanged with literal
    /// names, which must match the property names exactly or the bound controls are not refreshed.
    /// </summary>
    public class Pons : ObservableObject
    {
        /// <summary>
        /// AppType is compared with Standard, PVSIM, Battery and All without regard to letter case,
        /// and it must not be null because ToUpper is called on it. MiBEAMOptions is read only
        /// inside those four branches. For any other AppType, the operating modes keep the
        /// applicability their initializers gave them and BIDIR stays selected. Example: AppType
        /// "battery" enters the Battery branch, sets BATSIM and BATTEST from their option flags,
        /// sets the rest to false and selects BATSIM.
        /// </summary>
        public Pons(string AppType, MiBEAMOptionParams MiBEAMOptions)
        {

            // Every range model below is created here, so readers can dereference it at once.
            // VoltageProgramMode, VoltageProgramSource, VoltageProgramFSC and VoltageProgramFSCR
            // are not created and stay null until assigned elsewhere. The same holds for
            // VoltageProtectcionProgramMode, VoltageProtectcionProgramSource and the four
            // CurrentProgram properties.
            OutputState = new ONOFSetting();
            Volt = new DeviceSettingRangeModel();
            VoltHighLim = new DeviceSettingRangeModel();
            VoltLowLim = new DeviceSettingRangeModel();
            VoltSoftLimit = new DeviceSettingRangeModel();
            Curr = new DeviceSettingRangeModel();
            CurrPositiveLim = new DeviceSettingRangeModel();
            CurrNegativeLim = new DeviceSettingRangeModel();
            CurrSoftLimitHigh = new DeviceSettingRangeModel();
            CurrSoftLimitLow = new DeviceSettingRangeModel();
            Power = new DeviceSettingRangeModel();
            PowerPositiveLim = new DeviceSettingRangeModel();
            PowerNegativeLim = new DeviceSettingRangeModel();
            PowerSoftLimitHigh = new DeviceSettingRangeModel();
            PowerSoftLimitLow = new DeviceSettingRangeModel();
            SeriesResistance = new DeviceSettingRangeModel();
            SinkResistanceSoftLimit = new DeviceSettingRangeModel();
            SinkResistance = new DeviceSettingRangeModel();
            VoltageProtection = new DeviceSettingRangeModel();
            CurrentProtectionPositive = new DeviceSettingRangeModel();
            CurrentProtectionNegative = new DeviceSettingRangeModel();
            RegMode = new RegulationModeData();
            // The regulation modes carry the names the unit uses for the power-on regulation mode,
            // as in DeviceModule, because replies are matched against Name. None is applicable
            // until the view model marks the ones the operating mode, programming type and
            // licensed options allow.
            RegModes = new ObservableCollection<RegulationModeData>()
            {
                new RegulationModeData() { Name = "CV", ModeEnum = RegulationModeEnum.CV, IsApplicable = false },
                new RegulationModeData() { Name = "CC", ModeEnum = RegulationModeEnum.CC, IsApplicable = false },
                new RegulationModeData() { Name = "CP", ModeEnum = RegulationModeEnum.CP, IsApplicable = false },
                new RegulationModeData() { Name = "CR", ModeEnum = RegulationModeEnum.CR, IsApplicable = false },
                new RegulationModeData() { Name = "CV-SER-RES", ModeEnum = RegulationModeEnum.CVSerResistance, IsApplicable = false },
                new RegulationModeData() { Name = "CV/CC", ModeEnum = RegulationModeEnum.CVCC, IsApplicable = false },
                new RegulationModeData() { Name = "CV/CP", ModeEnum = RegulationModeEnum.CVCP, IsApplicable = false },
                new RegulationModeData() { Name = "CC/CV", ModeEnum = RegulationModeEnum.CCCV, IsApplicable = false },
                new RegulationModeData() { Name = "CC/CP", ModeEnum = RegulationModeEnum.CCCP, IsApplicable = false },
                new RegulationModeData() { Name = "CP/CC", ModeEnum = RegulationModeEnum.CPCC, IsApplicable = false },
                new RegulationModeData() { Name = "CP/CV", ModeEnum = RegulationModeEnum.CPCV, IsApplicable = false },
                new RegulationModeData() { Name = "CR/CV", ModeEnum = RegulationModeEnum.CRCV, IsApplicable = false },
                new RegulationModeData() { Name = "CR/CC", ModeEnum = RegulationModeEnum.CRCC, IsApplicable = false },
            };
            // Of the range models made so far, only RegDelay gets limits here, 0.1 to 5. The
            // others are created with whatever the range model starts with.
            RegDelay = new DeviceSettingRangeModel() { MinValue = 0.1, MaxValue = 5 };
            ExtRef = new ExtReferenceProg();
            VoltageProtectcionProgramFSC = new DeviceSettingRangeModel();
            // These selections start as fresh objects and are replaced by an entry of their choice
            // list once the lists are built below, because a list bound to a selection that is none
            // of its items clears it to null.
            OutputSense = new OutputSenseData();
            ACInput = new ACInputData();
            // OutputSenses, RemoteInhibitModes, RemoteInhibitTypes and RemoteInhibitStates are
            // created empty here and filled with Add further down. PolarityStates is instead
            // replaced by a new list further down.
            OutputSenses = new List<OutputSenseData>();
            RemoteInhibitMode = new RemoteInhibitModeData();
            RemoteInhibitModes = new List<RemoteInhibitModeData>();
            RemoteInhibitType = new RemoteInhibitTypeData();
            RemoteInhibitTypes = new List<RemoteInhibitTypeData>();
            RemoteInhibitState = new RemoteInhibitStateData();
            RemoteInhibitStates = new List<RemoteInhibitStateData>();
            PolarityState = new PolarityData();
            PolarityStates = new List<PolarityData>();
            IsolationRelayState = new IsolationRelayData();
            // Both measurement sample counts are limited to 1 through 10.
            CurrMeasSamples = new DeviceSettingRangeModel() { MinValue = 1, MaxValue = 10 };
            VoltMeasSamples = new DeviceSettingRangeModel() { MinValue = 1, MaxValue = 10 };

            // The slew mode names are plain words, NORMAL and FAST, listed in that order.
            SlewModeModes sl1 = new SlewModeModes() { Name = "NORMAL", ModeEnum = SlewModeEnum.NORMAL };
            SlewModeModes sl2 = new SlewModeModes() { Name = "FAST", ModeEnum = SlewModeEnum.FAST };

            SlewModes = new List<SlewModeModes>() { sl1, sl2 };


            // SlewMode starts as a fresh object that is not an entry of SlewModes, and nothing in
            // the constructor points it at one. SlewType is set up the same way two lines further
            // down.
            SlewMode = new SlewModeModes();

            SlewTypeModes sltype1 = new SlewTypeModes() { Name = "SLEW RATE", ModeEnum = SlewTypeEnum.SLEWRATE };
            SlewTypeModes sltype2 = new SlewTypeModes() { Name = "SLEW TIME", ModeEnum = SlewTypeEnum.SLEWTIME };

            SlewTypes = new List<SlewTypeModes>() { sltype1, sltype2 };
            SlewType = new SlewTypeModes();

            // The rising and falling rate and time ranges are separate objects, one pair for each
            // slew type.
            RaisingSlewRate = new DeviceSettingRangeModel();
            FallingSlewRate = new DeviceSettingRangeModel();
            RaisingSlewTime = new DeviceSettingRangeModel();
            FallingSlewTime = new DeviceSettingRangeModel();

            VoltSlew = new DeviceSettingRangeModel();
            CurrSlew = new DeviceSettingRangeModel();
            PowerSlew = new DeviceSettingRangeModel();

            // Each entry carries its own IsApplicable flag, which the AppType branches below set.
            // The list itself says nothing about what may be chosen.
            OperatingModes = new List<OperatingModeData>();
            ProgrammingType = new ProgrammingTypeData();


            // BIDIR's name is written out because its enum member is spelled bi_DIR. The other
            // operating modes take their names from their enum members, so omd1 is named "SOURCE"
            // and omd3 "PVSIM".
            OperatingModeData omd4 = new OperatingModeData() { ModeEnum = OperatingModeEnum.bi_DIR, Name = "BIDIR" };

            OperatingModeData omd1 = new OperatingModeData() { ModeEnum = OperatingModeEnum.SOURCE, Name = OperatingModeEnum.SOURCE.ToString() };

            OperatingModeData omd2 = new OperatingModeData() { ModeEnum = OperatingModeEnum.ELOAD, Name = OperatingModeEnum.ELOAD.ToString() };

            OperatingModeData omd5 = new OperatingModeData() { ModeEnum = OperatingModeEnum.BATSIM, Name = OperatingModeEnum.BATSIM.ToString() };
            OperatingModeData omd6 = new OperatingModeData() { ModeEnum = OperatingModeEnum.BATTEST, Name = OperatingModeEnum.BATTEST.ToString() };
            OperatingModeData omd3 = new OperatingModeData() { ModeEnum = OperatingModeEnum.PVSIM, Name = OperatingModeEnum.PVSIM.ToString() };

            // The list order is BIDIR, SOURCE, ELOAD, BATSIM, BATTEST, PVSIM, and the variable
            // numbers do not follow it.
            OperatingModes.Add(omd4);
            OperatingModes.Add(omd1);
            OperatingModes.Add(omd2);
            OperatingModes.Add(omd5);
            OperatingModes.Add(omd6);
            OperatingModes.Add(omd3);


            // BIDIR stays selected for any AppType that none of the branches below matches.
            OperatingMode = omd4;


            if (AppType.ToUpper() == "Standard".ToUpper())
            {
                // Standard offers the bidirectional, source and load modes as far as the option
                // flags allow, and never the battery or PV modes.
                omd4.IsApplicable = MiBEAMOptions.BiDir_ModeApplicable ;
                omd1.IsApplicable = MiBEAMOptions.Source_ModeApplicable ;
                omd2.IsApplicable = MiBEAMOptions.Eload_ModeApplicable ;
                omd5.IsApplicable = false;
                omd6.IsApplicable = false;
                omd3.IsApplicable = false;

                // Each branch selects its default whether or not the option flag made that entry
                // applicable.
                OperatingMode = (omd4);
            }
            else if (AppType.ToUpper() == "PVSIM".ToUpper())
            {
                // PVSIM offers only the source mode and the PV simulation mode, each by its flag,
                // and selects SOURCE.
                omd4.IsApplicable = false;
                omd1.IsApplicable = MiBEAMOptions.Source_ModeApplicable ;
                omd2.IsApplicable = false;
                omd5.IsApplicable = false;
                omd6.IsApplicable = false;
                omd3.IsApplicable = MiBEAMOptions.Pvsim_ModeApplicable ;


                OperatingMode = (omd1);
            }
            else if (AppType.ToUpper() == "Battery".ToUpper())
            {
                // Battery offers only the two battery modes, each by its flag, and selects BATSIM.
                omd4.IsApplicable = false;
                omd1.IsApplicable = false;
                omd2.IsApplicable = false;
                omd5.IsApplicable = MiBEAMOptions.BatSim_ModeApplicable ;
                omd6.IsApplicable = MiBEAMOptions.BatTest_ModeApplicable ;             
                omd3.IsApplicable = false;

                OperatingMode = (omd5);
            }

            // All is tested by a separate if rather than another else-if. This makes no
            // difference, since an AppType can match only one of the four names. Here every mode
            // follows its own option flag and BIDIR is selected.
            if (AppType.ToUpper() == "All".ToUpper())
            {
                omd4.IsApplicable = MiBEAMOptions.BiDir_ModeApplicable;
                omd1.IsApplicable = MiBEAMOptions.Source_ModeApplicable;
                omd2.IsApplicable = MiBEAMOptions.Eload_ModeApplicable;
                omd5.IsApplicable = MiBEAMOptions.BatSim_ModeApplicable;
                omd6.IsApplicable = MiBEAMOptions.BatTest_ModeApplicable;
                omd3.IsApplicable = MiBEAMOptions.Pvsim_ModeApplicable;



                OperatingMode = (omd4);
            }





            // LOCAL is the first entry and also the default chosen further down.
            OutputSenseData os1 = new OutputSenseData() { Name = "LOCAL", ModeEnum = OutputSenseEnum.LOCAL };
            OutputSenseData os2 = new OutputSenseData() { Name = "REMOTE", ModeEnum = OutputSenseEnum.REMOTE };
            OutputSenses.Add(os1);
            OutputSenses.Add(os2);

            // ACInputs is created here for the first time, with High Line first. That entry is
            // also the default chosen further down.
            ACInputData acdi1 = new ACInputData() { Name = "High Line", ModeEnum = ACInputEnum.HIGHLINE };
            ACInputData acdi2 = new ACInputData() { Name = "Low Line", ModeEnum = ACInputEnum.LOWLINE };


            ACInputs = new List<ACInputData>() { acdi1,acdi2};

            PolarityData pdi1 = new PolarityData() { Name = "NORMAL", ModeEnum = PolarityEnum.NORMAL };
            PolarityData pdi2 = new PolarityData() { Name = "INVERT", ModeEnum = PolarityEnum.INVERT };


            // This new list takes the place of the empty one made earlier, holding NORMAL then
            // INVERT.
            PolarityStates = new List<PolarityData>() { pdi1, pdi2};

            // ENABLE is listed first, but the default chosen further down is DISABLE, the second
            // entry.
            IsolationRelayData ied1 = new IsolationRelayData() { Name = "ENABLE", ModeEnum = IsolationRelayEnum.ENABLE };
            IsolationRelayData ied2 = new IsolationRelayData() { Name = "DISABLE", ModeEnum = IsolationRelayEnum.DISABLE };

            IsolationRelayStates = new List<IsolationRelayData>() { ied1, ied2 };

            // The list reads LATCHING, LIVE, OFF, and LIVE becomes the default further down.
            RemoteInhibitModeData ri1 = new RemoteInhibitModeData() { Name = "LATCHING", ModeEnum = RemoteInhibitModeEnum.LATCHING };
            RemoteInhibitModeData ri2 = new RemoteInhibitModeData() { Name = "LIVE", ModeEnum = RemoteInhibitModeEnum.LIVE };
            RemoteInhibitModeData ri3 = new RemoteInhibitModeData() { Name = "OFF", ModeEnum = RemoteInhibitModeEnum.OFF };

            RemoteInhibitModes.Add(ri1);
            RemoteInhibitModes.Add(ri2);
            RemoteInhibitModes.Add(ri3);

            // ACTIVE SOURCE is first and is the default. The names keep their spaces as written.
            RemoteInhibitTypeData rit1 = new RemoteInhibitTypeData() { Name = "ACTIVE SOURCE", ModeEnum = RemoteInhibitTypeEnum.ACTIVESOURCE };
            RemoteInhibitTypeData rit2 = new RemoteInhibitTypeData() { Name = "CONTACT CLOSURE", ModeEnum = RemoteInhibitTypeEnum.CONTACTCLOSURE };

            RemoteInhibitTypes.Add(rit1);
            RemoteInhibitTypes.Add(rit2);

            // LOW is added before HIGH, so the list reads LOW, HIGH, OPEN, CLOSE, and the LOW
            // default is its first entry. The variable numbers do not follow list order.
            RemoteInhibitStateData ris1 = new RemoteInhibitStateData() { Name = "HIGH", ModeEnum = RemoteInhibitStateEnum.HIGH };
            RemoteInhibitStateData ris2 = new RemoteInhibitStateData() { Name = "LOW", ModeEnum = RemoteInhibitStateEnum.LOW };
            RemoteInhibitStateData ris3 = new RemoteInhibitStateData() { Name = "OPEN", ModeEnum = RemoteInhibitStateEnum.OPEN };
            RemoteInhibitStateData ris4 = new RemoteInhibitStateData() { Name = "CLOSE", ModeEnum = RemoteInhibitStateEnum.CLOSE };

            RemoteInhibitStates.Add(ris2);
            RemoteInhibitStates.Add(ris1);
            RemoteInhibitStates.Add(ris3);
            RemoteInhibitStates.Add(ris4);



            // VOLTAGE is first and is the default programming type.
            ProgrammingTypeData ptd1 = new ProgrammingTypeData() { Name = "VOLTAGE", ModeEnum = ProgrammingTypeEnum.VOLTAGE };
            ProgrammingTypeData ptd2 = new ProgrammingTypeData() { Name = "CURRENT", ModeEnum = ProgrammingTypeEnum.CURRENT };

            ProgrammingTypes = new List<ProgrammingTypeData>() { ptd1, ptd2 };

            // The unit's defaults, until the power-on settings are read from the unit.
            OutputSense = os1;
            ACInput = acdi1;
            PolarityState = pdi1;
            // IsolationRelayState defaults to DISABLE and RemoteInhibitMode to LIVE. Neither of
            // these is the first entry of its list.
            IsolationRelayState = ied2;
            RemoteInhibitMode = ri2;
            RemoteInhibitType = rit1;
            RemoteInhibitState = ris2;
            ProgrammingType = ptd1;
            // First throws when nothing matches. CVCC is in the collection built above, so this
            // finds the "CV/CC" entry, which is still marked not applicable at this point.
            RegMode = RegModes.First(x => x.ModeEnum == RegulationModeEnum.CVCC);




            // These three chassis entries go into ChassisTypes only at the end of the constructor,
            // in the order Parallel, Series, Series Split Phase.
            ChassisTypeData ctd1 = new ChassisTypeData() { Name = "Parallel", ModeEnum = ChassisTypeEnum.PARALLEL };
            ChassisTypeData ctd2 = new ChassisTypeData() { Name = "Series", ModeEnum = ChassisTypeEnum.SERIES };
            ChassisTypeData ctd3 = new ChassisTypeData() { Name = "Series Split Phase", ModeEnum = ChassisTypeEnum.SERIESSPLITPHASE };



            SeriesModeData smd1 = new SeriesModeData() { Name = "NON-Grounded", ModeEnum = SeriesModeEnum.NONGROUNDED };
            SeriesModeData smd2 = new SeriesModeData() { Name = "Grounded", ModeEnum = SeriesModeEnum.GROUNDED };

            // The series mode, parallel operating mode and chassis type selections pass through
            // setters that skip null and unchanged values. Their backing fields start null, so
            // each first assignment here stores the entry and raises PropertyChanged.
            SeriesModes = new ObservableCollection<SeriesModeData>() { smd1,smd2};
            SeriesMode = smd1;

            ParallelOperatingModeData pomd1 = new ParallelOperatingModeData() { Name = "Max Power", ModeEnum = ParallelOperatingModeEnum.MaxPower };
            ParallelOperatingModeData pomd2 = new ParallelOperatingModeData() { Name = "Max Current", ModeEnum = ParallelOperatingModeEnum.MaxCurrent };

            ParOperModes = new ObservableCollection<ParallelOperatingModeData>() { pomd1, pomd2 };
            ParallelOperatingMode = pomd1;

            ChassisTypes = new ObservableCollection<ChassisTypeData>() { ctd1,ctd2,ctd3 };
            ChassisType = ctd1;
                     
        }

        /// <summary>
        /// This is not set by the constructor, so it is null until assigned, and it raises no
        /// notification.
        /// </summary>
        public string Name { get; set; }

        private bool _isCPMode;
        /// <summary>
        /// A flag this class only stores. Every assignment raises PropertyChanged, even when the
        /// value is unchanged.
        /// </summary>
        public bool IsCPMode
        {
            get { return _isCPMode; }
            set
            {
                _isCPMode = value;
                OnPropertyChanged("IsCPMode");
            }
        }

        private bool _isCRMode;
        /// <summary>
        /// Behaves as IsCPMode does: it is only stored, and it notifies on every assignment.
        /// </summary>
        public bool IsCRMode
        {
            get { return _isCRMode; }
            set
            {
                _isCRMode = value;
                OnPropertyChanged("IsCRMode");
            }
        }

        
        /// <summary>
        /// Volt through VoltMeasSamples are plain auto-properties. Replacing one of their objects
        /// raises no notification, so a binding that holds the old object is not told of the swap.
        /// </summary>
        public DeviceSettingRangeModel Volt { get; set; }
        
        public DeviceSettingRangeModel VoltHighLim { get; set; }
        public DeviceSettingRangeModel VoltLowLim { get; set; }
        public DeviceSettingRangeModel Curr { get; set; }
        public DeviceSettingRangeModel CurrPositiveLim { get; set; }
        public DeviceSettingRangeModel CurrNegativeLim { get; set; }
        public DeviceSettingRangeModel SinkResistance { get; set; }
        
        public DeviceSettingRangeModel VoltSoftLimit { get; set; }
        
        public DeviceSettingRangeModel CurrSoftLimitHigh { get; set; }
        public DeviceSettingRangeModel CurrSoftLimitLow { get; set; }
        public DeviceSettingRangeModel SinkResistanceSoftLimit { get; set; }
        public DeviceSettingRangeModel Power { get; set; }
        public DeviceSettingRangeModel PowerPositiveLim { get; set; }
        public DeviceSettingRangeModel PowerNegativeLim { get; set; }
        public DeviceSettingRangeModel PowerSoftLimitHigh { get; set; }
        public DeviceSettingRangeModel PowerSoftLimitLow { get; set; }
        public DeviceSettingRangeModel CurrMeasSamples { get; set; }
        public DeviceSettingRangeModel VoltMeasSamples { get; set; }
        /// <summary>
        /// Replacing the list notifies, but List&lt;T&gt; raises no collection events. Adding to or
        /// removing from the current list therefore does not refresh a bound control.
        /// </summary>
        public List<SlewModeModes> SlewModes
        {
            get { return slewModes; }
            set
            {
                slewModes = value;
                OnPropertyChanged("SlewModes");
            }
        }



        SlewModeModes _slewMode;
        /// <summary>
        /// Null is ignored, so a bound list that clears its selection cannot wipe the stored mode.
        /// Any non-null value, the current one included, is stored and raises PropertyChanged.
        /// </summary>
        public SlewModeModes SlewMode
        {
            get { return _slewMode; }
            set
            {
                if(value != null)
                {
                    _slewMode = value;
                    OnPropertyChanged("SlewMode");
                }
               
            }
        }


        SlewTypeModes _slewType;
        /// <summary>
        /// Same rule as SlewMode: null is ignored, and every non-null assignment notifies.
        /// </summary>
        public SlewTypeModes SlewType
        {
            get { return _slewType; }
            set
            {
                if (value != null)
                {
                    _slewType = value;
                    OnPropertyChanged("SlewType");
                }

                
            }
        }

        /// <summary>
        /// These backing fields are declared after the properties that use them. The constructor
        /// fills them through the properties, which raises PropertyChanged once for each.
        /// </summary>
        List<SlewModeModes> slewModes;
        List<SlewTypeModes> slewTypes;
        public List<SlewTypeModes> SlewTypes
        {
            get { return slewTypes; }
            set
            {
                slewTypes = value;
                OnPropertyChanged("SlewTypes");
            }
        }

        
        /// <summary>
        /// None of the slew ranges has limits set here. Which pair applies depends on SlewType.
        /// </summary>
        public DeviceSettingRangeModel RaisingSlewRate { get; set; }
        public DeviceSettingRangeModel FallingSlewRate { get; set; }
        
        public DeviceSettingRangeModel RaisingSlewTime { get; set; }
        public DeviceSettingRangeModel FallingSlewTime { get; set; }
        public DeviceSettingRangeModel VoltSlew { get; set; }
        public DeviceSettingRangeModel CurrSlew { get; set; }
        public DeviceSettingRangeModel PowerSlew { get; set; }
        /// <summary>
        /// The three protection ranges are created empty in the constructor, like the other setting
        /// ranges.
        /// </summary>
        public DeviceSettingRangeModel VoltageProtection { get; set; }
        public DeviceSettingRangeModel CurrentProtectionPositive { get; set; }
        public DeviceSettingRangeModel CurrentProtectionNegative { get; set; }
        /// <summary>
        /// These program ranges, apart from VoltageProtectcionProgramFSC, are not created by the
        /// constructor and are null until assigned.
        /// </summary>
        public DeviceSettingRangeModel VoltageProgramMode { get; set; }
        public DeviceSettingRangeModel VoltageProgramSource { get; set; }
        public DeviceSettingRangeModel VoltageProgramFSC { get; set; }
        public DeviceSettingRangeModel VoltageProgramFSCR { get; set; }
        public DeviceSettingRangeModel VoltageProtectcionProgramMode { get; set; }
        public DeviceSettingRangeModel VoltageProtectcionProgramSource { get; set; }
        public DeviceSettingRangeModel VoltageProtectcionProgramFSC { get; set; }
        public DeviceSettingRangeModel CurrentProgramMode { get; set; }
        public DeviceSettingRangeModel CurrentProgramSource { get; set; }
        public DeviceSettingRangeModel CurrentProgramFSC { get; set; }
        public DeviceSettingRangeModel CurrentProgramFSCR { get; set; }
        public DeviceSettingRangeModel SeriesResistance { get; set; }

        ProgrammingTypeData _progType;
        /// <summary>
        /// Accepts any value, null included, and notifies on every set. The constructor points it
        /// at the VOLTAGE entry of ProgrammingTypes.
        /// </summary>
        public ProgrammingTypeData ProgrammingType
        {
            get { return _progType; }
            set 
            { 
                _progType = value;
                OnPropertyChanged("ProgrammingType");
            }
        }

        /// <summary>
        /// A plain list. Which modes may be chosen is read from each entry's IsApplicable flag, set
        /// once in the constructor.
        /// </summary>
        public List<OperatingModeData> OperatingModes { get; set; }
        public ExtReferenceProg ExtRef { get; set; }

        public ONOFSetting OutputState { get; set; }


        /// <summary>
        /// Accepts null and always notifies. The constructor points it at the CV/CC entry of
        /// RegModes, so a bound list finds it among its items.
        /// </summary>
        public RegulationModeData RegMode
        {
            get { return regMode; }
            set 
            { 
                regMode = value;
                OnPropertyChanged("RegMode");
            }
        }


        /// <summary>
        /// An ObservableCollection, so adding or removing regulation modes notifies bound lists,
        /// unlike the List&lt;T&gt; properties of this class. Replacing the collection itself
        /// raises nothing.
        /// </summary>
        public ObservableCollection<RegulationModeData> RegModes { get; set; }

        RegulationModeData regMode;

        DeviceSettingRangeModel _regDelay;
        /// <summary>
        /// A replacement object carries its own limits. The 0.1 to 5 range set in the constructor
        /// belongs only to the first object.
        /// </summary>
        public DeviceSettingRangeModel RegDelay
        {
            get { return _regDelay; }
            set 
            { 
                _regDelay = value;
                OnPropertyChanged("RegDelay");
            }
        }



        OperatingModeData operatingMode;
        /// <summary>
        /// Stores any value, null included, without checking IsApplicable, and notifies on every
        /// set.
        /// </summary>
        public OperatingModeData OperatingMode
        {
            get { return operatingMode; }
            set 
            {
                operatingMode = value;
                OnPropertyChanged("OperatingMode");
            }
        }


        OutputSenseData _outputSense;
        /// <summary>
        /// OutputSense through RemoteInhibitType store any value, null included, and raise
        /// PropertyChanged on each set. Unlike ChassisType, they let a bound list that clears its
        /// selection write null into them.
        /// </summary>
        public OutputSenseData OutputSense
        {
            get { return _outputSense; }
            set 
            {
                _outputSense = value;
                OnPropertyChanged("OutputSense");
            }
        }


        ACInputData _aCInput;
        public ACInputData ACInput
        {
            get { return _aCInput; }
            set 
            { 
                _aCInput = value;
                OnPropertyChanged("ACInput");
            }
        }


        PolarityData _polarityState;
        public PolarityData PolarityState
        {
            get { return _polarityState; }
            set 
            { 
                _polarityState = value;
                OnPropertyChanged("PolarityState");
            }
        }


        IsolationRelayData _isolationRelayState;
        public IsolationRelayData IsolationRelayState
        {
            get { return _isolationRelayState; }
            set 
            { 
                _isolationRelayState = value;
                OnPropertyChanged("IsolationRelayState");
            }
        }

        RemoteInhibitModeData _remoteInhibitMode;
        public RemoteInhibitModeData RemoteInhibitMode
        {
            get { return _remoteInhibitMode; }
            set 
            { 
                _remoteInhibitMode = value;
                OnPropertyChanged("RemoteInhibitMode");
            }
        }


        RemoteInhibitStateData _remoteInhibitState;
        public RemoteInhibitStateData RemoteInhibitState
        {
            get { return _remoteInhibitState; }
            set 
            { 
                _remoteInhibitState = value;
                OnPropertyChanged("RemoteInhibitState");
            }
        }


        RemoteInhibitTypeData _remoteInhibitType;
        public RemoteInhibitTypeData RemoteInhibitType
        {
            get { return _remoteInhibitType; }
            set 
            { 
                _remoteInhibitType = value;
                OnPropertyChanged("RemoteInhibitType");
            }
        }


        /// <summary>
        /// These lists are filled once by the constructor. Replacing one raises no notification,
        /// and neither does changing its contents.
        /// </summary>
        public List<OutputSenseData> OutputSenses { get; set; }
        public List<ACInputData> ACInputs { get; set; }
        public List<PolarityData> PolarityStates { get; set; }
        public List<IsolationRelayData> IsolationRelayStates { get; set; }
        public List<RemoteInhibitModeData> RemoteInhibitModes { get; set; }
        public List<RemoteInhibitTypeData> RemoteInhibitTypes { get; set; }
        public List<RemoteInhibitStateData> RemoteInhibitStates { get; set; }


        /// <summary>
        /// Holds VOLTAGE then CURRENT, and is not observable.
        /// </summary>
        public List<ProgrammingTypeData> ProgrammingTypes { get; set; }


        private ObservableCollection<ChassisTypeData> _chassisTypes;
        /// <summary>
        /// Replacing the collection notifies. Its entries themselves are the three built in the
        /// constructor.
        /// </summary>
        public ObservableCollection<ChassisTypeData> ChassisTypes
        {
            get { return _chassisTypes; }
            set 
            { 
                _chassisTypes = value;
                OnPropertyChanged("ChassisTypes");
            }
        }

        ChassisTypeData _chassisType;
        /// <summary>
        /// Null and the current value are both ignored. A bound list clearing its selection, or a
        /// repeated assignment, therefore leaves the chassis type alone and raises nothing.
        /// </summary>
        public ChassisTypeData ChassisType
        {
            get { return _chassisType; }
            set 
            {
                if (value != null)
                {
                    if(value != _chassisType)
                    {
                        _chassisType = value;
                        OnPropertyChanged("ChassisType");
                    }
                }
                   
            }
        }


        private ObservableCollection<SeriesModeData> _seriesModes;
        /// <summary>
        /// Holds NON-Grounded then Grounded, and replacing the collection notifies.
        /// </summary>
        public ObservableCollection<SeriesModeData> SeriesModes
        {
            get { return _seriesModes; }
            set 
            { 
                _seriesModes = value;
                OnPropertyChanged("SeriesModes");
            }
        }

        SeriesModeData _seriesMode;
        /// <summary>
        /// Same rule as ChassisType: only a non-null value that differs from the stored one is kept
        /// and announced.
        /// </summary>
        public SeriesModeData SeriesMode
        {
            get { return _seriesMode; }
            set 
            {
                if (value != null)
                {
                    if (value != _seriesMode)
                    {
                        _seriesMode = value;
                        OnPropertyChanged("SeriesMode");
                    }
                } 
            }
        }

        private ObservableCollection<ParallelOperatingModeData> _parOperModes;
        /// <summary>
        /// Holds Max Power then Max Current, and replacing the collection notifies.
        /// </summary>
        public ObservableCollection<ParallelOperatingModeData> ParOperModes
        {
            get { return _parOperModes; }
            set 
            { 
                _parOperModes = value;
                OnPropertyChanged("ParOperModes");
            }
        }


        ParallelOperatingModeData parallelOperatingMode;
        /// <summary>
        /// Same rule as ChassisType: null and the current value are skipped without notification,
        /// and Max Power is the initial selection.
        /// </summary>
        public ParallelOperatingModeData ParallelOperatingMode
        {
            get { return parallelOperatingMode; }
            set 
            {
                if (value != null)
                {
                    if (value != parallelOperatingMode)
                    {
                        parallelOperatingMode = value;
                        OnPropertyChanged("ParallelOperatingMode");
                    }
                }
            }
        }


    }

}
