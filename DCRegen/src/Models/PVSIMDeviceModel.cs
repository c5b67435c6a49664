/*
 * Holds the bindable state of a PV simulator screen: numeric settings with ranges, selections,
 * curve and array lists, chart point collections, state and mode choices, and a profile timer.
 * Every notifying property stores its value and then raises PropertyChanged through
 * ObservableObject, so a bound view refreshes whenever a setter runs. The constructor must finish
 * before any view binds. It creates every range model and collection that is used, pre-fills the
 * chart pointer and curve collections with zeroed points, and builds the fixed lists of states,
 * operating modes, operating types, curve types, technologies, test types and power levels. Other
 * code then reads and replaces these members; nothing here talks to a device.
 */
namespace DCRegen.Models
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using DCRegen.Controls;
    using DCRegen.Utility;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Threading;
    using Telerik.Windows.Controls.ChartView;
    /// <summary>
    /// Most setters name their property with a string literal, while a few later ones use nameof.
    /// Renaming a property without also changing its literal leaves the binding unrefreshed, and no
    /// exception is raised to show it.
    /// </summary>
    public class PVSIMDeviceModel : ObservableObject
    {
        /// <summary>
        /// The constructor does not create this command, so it stays null until the owner assigns
        /// it. The auto-property raises no notification, so a view that bound before the assignment
        /// will not see the new command.
        /// </summary>
        public RelayCommand LoadCurveCommand { get; set; }

        private bool _curveState;
        /// <summary>
        /// Like the other plain flags here, the setter raises PropertyChanged on every assignment,
        /// even when the value is unchanged. The selection properties further down work
        /// differently: they compare first and stay silent on a repeat.
        /// </summary>
        public bool CurveState
        {
            get => _curveState;

            set
            {
                _curveState = value;
                OnPropertyChanged("CurveState");
            }
        }

        private bool _iscurveLoaded;
        /// <summary>
        /// Raises notification on every set. The constructor never assigns it, so it starts at the
        /// default false.
        /// </summary>
        public bool IsCurveLoaded
        {
            get => _iscurveLoaded;

            set
            {
                _iscurveLoaded = value;
                OnPropertyChanged("IsCurveLoaded");
            }
        }

        private bool _curveSelected;
        /// <summary>
        /// Plain notifying flag with no guard. Setting it to its current value still raises
        /// PropertyChanged.
        /// </summary>
        public bool CurveSelected
        {
            get => _curveSelected;

            set
            {
                _curveSelected = value;
                OnPropertyChanged("CurveSelected");
            }
        }

        private double _displayVoc;
        /// <summary>
        /// The five Display values are standalone doubles. They are separate from the Voc, Isc,
        /// Vmp, Imp and Pmp range models, and no code in this class copies values between the two
        /// groups. Each starts at 0.0 until assigned.
        /// </summary>
        public double DisplayVoc
        {
            get => _displayVoc;

            set
            {
                _displayVoc = value;
                OnPropertyChanged("DisplayVoc");
            }
        }

        private double _displayIsc;
        public double DisplayIsc
        {
            get => _displayIsc;

            set
            {
                _displayIsc = value;
                OnPropertyChanged("DisplayIsc");
            }
        }

        private double _displayVmp;
        public double DisplayVmp
        {
            get => _displayVmp;

            set
            {
                _displayVmp = value;
                OnPropertyChanged("DisplayVmp");
            }
        }

        private double _displayImp;
        public double DisplayImp
        {
            get => _displayImp;

            set
            {
                _displayImp = value;
                OnPropertyChanged("DisplayImp");
            }
        }

        private double _displayPmp;
        public double DisplayPmp
        {
            get => _displayPmp;

            set
            {
                _displayPmp = value;
                OnPropertyChanged("DisplayPmp");
            }
        }


        private string status;
        /// <summary>
        /// Never assigned by the constructor, so a view bound to Status sees null until the first
        /// message is set.
        /// </summary>
        public string Status
        {
            get => status;

            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
        /// <summary>
        /// Created in the constructor with no interval and no Tick handler attached, and it is not
        /// started there. A DispatcherTimer binds to the dispatcher of the thread that constructs
        /// it. The model therefore has to be built on the UI thread if Tick handlers are meant to
        /// run there.
        /// </summary>
        public DispatcherTimer ProfileTimer { get; set; }

        /// <summary>
        /// Backing fields for IsDataReadError, IsMPPTTestApplicable, IsMPPTTestViewLoaded and
        /// ModuleCountError. The constructor resets all four to false through their properties at
        /// its end, not through these fields.
        /// </summary>
        bool isDataReadError;
        bool isMPPTTestApplicable;
        bool isMPPTTestViewLoaded;
        bool moduleCountError;

        /// <summary>
        /// Order matters only in that everything a view may bind to exists before the constructor
        /// returns. Range models come first, then lists, pointer seeds, the 1024-point curves, the
        /// fixed choice lists and the default selections, and the flag resets come last. Curve,
        /// IrradianceProfile, LoadCurveCommand and the string properties are not created here and
        /// start null.
        /// </summary>
        public PVSIMDeviceModel()
        {
            //Creating object for profile timer
            ProfileTimer = new DispatcherTimer();

            //Initialize Range and default values
            Offset = new DeviceSettingRangeModel();
            // Each range setting gets its own DeviceSettingRangeModel instance, so changing one
            // never affects another. Curve and IrradianceProfile are left out of this list and
            // remain null.
            Speed = new DeviceSettingRangeModel();
            Voc = new DeviceSettingRangeModel();
            Isc = new DeviceSettingRangeModel();
            Vmp = new DeviceSettingRangeModel();
            Imp = new DeviceSettingRangeModel();
            FillFactor = new DeviceSettingRangeModel();
            // Assigned through the property, so PropertyChanged fires during construction. No view
            // is usually attached yet at that point.
            FillFactorState = false;
            βv = new DeviceSettingRangeModel();
            βp = new DeviceSettingRangeModel();
            Mppt = new DeviceSettingRangeModel();
            Pmp = new DeviceSettingRangeModel();
            IrradianceCorrectionVoltage = new DeviceSettingRangeModel();
            IrradianceCorrectionE = new DeviceSettingRangeModel();
            VoltageMultiplier = new DeviceSettingRangeModel();
            CurrentMultiplier = new DeviceSettingRangeModel();
            FFU = new DeviceSettingRangeModel();
            FFI = new DeviceSettingRangeModel();
            CG = new DeviceSettingRangeModel();
            CV = new DeviceSettingRangeModel();
            CR = new DeviceSettingRangeModel();
            VL2H = new DeviceSettingRangeModel();
            Alpha = new DeviceSettingRangeModel();
            Beta = new DeviceSettingRangeModel();
            SourceRatedPower = new DeviceSettingRangeModel();
            // SourceRatedPowerDisplay is a separate instance from SourceRatedPower. Nothing in
            // this class keeps the two in step.
            SourceRatedPowerDisplay = new DeviceSettingRangeModel();
            SourceVoltage = new DeviceSettingRangeModel();
            RatedPower = new DeviceSettingRangeModel();
            EN50530MaxVolt = new DeviceSettingRangeModel();
            EN50530MinVolt = new DeviceSettingRangeModel();
            RatedVoltage = new DeviceSettingRangeModel();
            ModPerString = new DeviceSettingRangeModel();
            NumPerString = new DeviceSettingRangeModel();
            Irradiance = new DeviceSettingRangeModel();
            // Name kept as declared; the property at the same name below is the one views bind to.
            StringMultiliper = new DeviceSettingRangeModel();
            CurveIrradiance = new DeviceSettingRangeModel();
            CurveTemperature = new DeviceSettingRangeModel();
            Temperature = new DeviceSettingRangeModel();
            // The selection holders are created here, so the compare-before-set setters start from
            // a non-null value rather than comparing against null on the first assignment.
            SourceSelectedCurveType = new DeviceSettingRangeModel();
            ProfileSelectedCurve = new DeviceSettingRangeModel();
            ArraySelectedCurveType = new DeviceSettingRangeModel();
            SelectedCurveType = new DeviceSettingRangeModel();
            SelectedArrayType = new DeviceSettingRangeModel();
            SelectedIrradianceProfileType = new DeviceSettingRangeModel();
            SelectedArrayCurveType = new DeviceSettingRangeModel();
            SelectedArrayConfigProfileType = new DeviceSettingRangeModel();
            SourceIrradianceProfileType = new DeviceSettingRangeModel();
            SourceArrayType = new DeviceSettingRangeModel();

            //Initialize Various lists
            AvailableCurveList = new ObservableCollection<string>();
            // All name lists start empty. The class adds no entries to them, so any curve, array
            // or profile names have to be supplied by other code.
            AvailableConfigCurveList = new ObservableCollection<string>();
            AvailableArrayList = new ObservableCollection<string>();
            AvailableIrradianceProfileList = new ObservableCollection<string>();
            AvailablePvSimProfileList = new ObservableCollection<string>();
            // The table and graph-parameter collections start empty. This includes the SNL
            // collections and the separate source and profile variants, which are distinct
            // instances.
            PvsimArrayConfigurationTable = new ObservableCollectionEx<PvsimArrayConfigurationTable>();
            PvSimSourceArrayConfigurationTable = new ObservableCollectionEx<PvsimSourceArrayConfigurationTable>();
            PvSimENCurveGraphParamsCollection = new ObservableCollectionEx<PvSimENCurveGraphParams>();
            PvSimConfigArrayGraphParamsCollection = new ObservableCollectionEx<PvSimConfigArrayGraphParams>();
            PvSimIrradianceGraphParamsCollection = new ObservableCollectionEx<PvSimIrradianceGraphParams>();
            PvsimIrradianceTable = new ObservableCollectionEx<PvsimIrradianceTable>();
            // PvSimSNLCurveGraphParamsCollection is created here as an empty collection,
            // independent of the source and profile SNL collections on the next two lines.
            PvSimSNLCurveGraphParamsCollection = new ObservableCollectionEx<PvSimSNLCurveGraphParams>();
            PvSimSourceSNLCurveGraphParamsCollection = new ObservableCollectionEx<PvSimSNLCurveGraphParams>();
            PvSimProfileSNLCurveGraphParamsCollection = new ObservableCollectionEx<PvSimSNLCurveGraphParams>();
            PvSimSourceGraphParamsCollection = new ObservableCollectionEx<PvSimSourceGraphParams>();
            PvSimProfileCurveGraphParamsCollection = new ObservableCollectionEx<PvSimSourceGraphParams>();
            PvSimSourceProfileGraphParamsCollection = new ObservableCollectionEx<PvSimSourceProfileGraphParams>();

            //Initialize auxiliary values and system states
            PvSimState = new PvSimStateMode();
            PvSimConfigArrayIVDataCollection = new ObservableCollectionEx<PvsimArrayIVData>();
            PvSimSourArrayIVDataCollection = new ObservableCollectionEx<PvsimArrayIVData>();
            PvSimSourArrayIVParamsCollection = new ObservableCollectionEx<IVParameters>();
            // These four pointer collections are created empty here and receive their single seed
            // point just below.
            PvSimSourceGraphParamsCollectionPointer = new ObservableCollectionEx<PvSimSourceGraphParams>();
            PvSimSourceGraphPowerPointer = new ObservableCollectionEx<PvSimSourceGraphParams>();
            PvSimProfileGraphIVPointer = new ObservableCollectionEx<PvSimSourceGraphParams>();
            PvSimProfileGraphPowerPointer = new ObservableCollectionEx<PvSimSourceGraphParams>();
            // CurrentProfileTime is created with the other range models even though it sits in
            // this group.
            CurrentProfileTime = new DeviceSettingRangeModel();

            //Initialize auxiliary values and voltage pointer collection
            PvSimSourceGraphParams newPower = new PvSimSourceGraphParams();
            // A single zero point for the power charts. Voltage and Power are set to 0, while
            // Current keeps whatever default the type gives it.
            newPower.Voltage = 0;
            newPower.Power = 0;
            // Inserting at index 0 into an empty collection gives each power pointer collection
            // exactly one element. Chart series bound to them therefore have one point to draw
            // from the start.
            PvSimProfileGraphPowerPointer.Insert(0, newPower);
            PvSimSourceGraphPowerPointer.Insert(0, newPower);

            // PvSimPowerPointer is created only now and receives the same zero power point, so it
            // also starts with Count 1.
            PvSimPowerPointer = new ObservableCollectionEx<PvSimSourceGraphParams>();
            PvSimPowerPointer.Insert(0, newPower);

            // A zero point for the IV charts, with Voltage and Current set to 0. It seeds the IV
            // pointer collections and PvSimVoltgaePointer.
            PvSimSourceGraphParams newIVPower = new PvSimSourceGraphParams();
            newIVPower.Voltage = 0;
            newIVPower.Current = 0;
            PvSimProfileGraphIVPointer.Insert(0, newIVPower);
            PvSimSourceGraphParamsCollectionPointer.Insert(0, newIVPower);

            PvSimVoltgaePointer = new ObservableCollectionEx<PvSimSourceGraphParams>();
            // PvSimVoltgaePointer gets the IV seed point (voltage and current), not the power seed
            // point. It starts with one element.
            PvSimVoltgaePointer.Insert(0, newIVPower);

            //Initialize curve parameters objects for BehaviourModel curve type
            for (int i = 0; i < 1024; i++)
            {
                // The loop runs 1024 times. Each pass builds one all-zero point and adds it to
                // both the profile and the source curve collections. Both collections end with
                // Count 1024, and index k in each holds the point built on pass k. For example,
                // entry 0 and entry 1023 both read Voltage 0.0, Current 0.0 and Power 0.0.
                PvSimSourceGraphParams pvSimGraphParams = new PvSimSourceGraphParams();
                pvSimGraphParams.Voltage = 0.0;
                pvSimGraphParams.Current = 0.0;
                pvSimGraphParams.Power = 0.0;
                PvSimProfileCurveGraphParamsCollection.Add(pvSimGraphParams);
                PvSimSourceGraphParamsCollection.Add(pvSimGraphParams);
            }

            //PvSim state defines current state of simulator.
            PvSimStateMode idle = new PvSimStateMode()
            {
                Name = "IDLE",
                ModeEnum = PvSimStateEnum.IDLE
            };
            PvSimStateMode running = new PvSimStateMode()
            {
                Name = "RUNNING",
                ModeEnum = PvSimStateEnum.RUNNING
            };
            PvSimStateMode pause = new PvSimStateMode()
            {
                Name = "PAUSE",
                ModeEnum = PvSimStateEnum.PAUSE
            };

            // List order is IDLE, RUNNING, PAUSE, so index 0 is IDLE. Name is the display text,
            // while ModeEnum is the value to test against PvSimStateEnum.
            PvSimStateModes = new List<PvSimStateMode>()
            {
                idle,
                running,
                pause
            };

            //PvSim OperatingModes defines what mode the system operates in
            PvSimOperatingMode standard = new PvSimOperatingMode()
            {
                Name = "STANDARD",
                ModeEnum = PvSimOperatingModesEnum.Standard
            };
            PvSimOperatingMode array = new PvSimOperatingMode()
            {
                Name = "ARRAY",
                ModeEnum = PvSimOperatingModesEnum.Array
            };

            // Two entries, STANDARD then ARRAY, each pairing display text with a
            // PvSimOperatingModesEnum value.
            PvSimOperatingModes = new List<PvSimOperatingMode>()
            {
                standard,
                array
            };

            // The current mode starts as a default instance, not as one of the two list entries.
            // The setter below ignores null, so once this line runs the property is never null.
            PvSimOperatingMode = new PvSimOperatingMode();

            //PvSim OperatingTypes defines what mode the system operates in
            PvSimOperatingType steadystate = new PvSimOperatingType()
            {
                Name = "STEADY STATE",
                ModeEnum = PvSimOperatingTypesEnum.SteadyState
            };
            PvSimOperatingType profile = new PvSimOperatingType()
            {
                Name = "PROFILES",
                ModeEnum = PvSimOperatingTypesEnum.Profiles
            };

            // Two operating types are built: STEADY STATE, then PROFILES.
            PvSimOperatingTypes = new List<PvSimOperatingType>()
            {
                steadystate,
                profile
            };

            // As with the operating mode, the current type starts as a default instance outside
            // the list, and null assignments are ignored afterwards.
            PvSimOperatingType = new PvSimOperatingType();

            PvSimCurveTypeMode sNL = new PvSimCurveTypeMode()
            {
                Name = "SNL",
                ModeEnum = PvSimCurveTypeEnum.SNL
            };
            PvSimCurveTypeMode en50530 = new PvSimCurveTypeMode()
            {
                Name = "EN50530",
                ModeEnum = PvSimCurveTypeEnum.EN50530
            };
            PvSimCurveTypeMode userdefined = new PvSimCurveTypeMode()
            {
                Name = "USER DEFINED",
                ModeEnum = PvSimCurveTypeEnum.Userdefined
            };

            // Three curve types are offered for the source view: SNL, EN50530 and USER DEFINED.
            // The profile list further down has only the first two.
            PvSimCurveTypes = new ObservableCollection<PvSimCurveTypeMode>()
            {
                sNL,
                en50530,
                userdefined
            };

            // Starts as a default instance rather than a list entry. Unlike the operating type,
            // this setter accepts null.
            PvSimSelectedCurveType = new PvSimCurveTypeMode();

            // The two technology names shown for selection. The chosen one is stored in a
            // DeviceSettingRangeModel, not in a string.
            TechnologyType = new ObservableCollection<string>()
            {
                "cSi",
                "ThinFilm"
            };

            //To store and as UI dependency property.
            SourceSelectedTechnologyType = new DeviceSettingRangeModel();
            // The source and general technology selections are separate holders, so a choice made
            // in one view does not change the other.
            SelectedTechnologyType = new DeviceSettingRangeModel();

            // The two test types, Static and Dynamic, offered to the views.
            TestType = new ObservableCollection<string>
            {
                "Static",
                "Dynamic"
            };

            // Three independent test-type selections: general, source and profile. Each starts as
            // its own empty range model.
            SelectedTestType = new DeviceSettingRangeModel();
            SourceSelectedTestType = new DeviceSettingRangeModel();
            ProfileSelectedTestType = new DeviceSettingRangeModel();

            // Eight power levels in ascending order, from 5 to 100.
            PowerLevelList = new ObservableCollection<double>
            {
                5,
                10,
                20,
                25,
                30,
                50,
                75,
                100
            };

            SelectedPowerLevel = new DeviceSettingRangeModel();
            // The default power level is 100, which matches the last and largest entry of
            // PowerLevelList.
            SelectedPowerLevel.Value = 100;

            //Initialize curve parameters object for user defined curveType
            AvailableConfigUserdefinedCurveList = new ObservableCollection<string>();
            // Holds the chosen user-defined curve. Like the other selections, it starts as an
            // empty range model.
            SelectedUserdefinedCurveType = new DeviceSettingRangeModel();
            // Assigns the backing field directly, so no PropertyChanged is raised. During
            // construction this has the same effect as going through the property.
            pvSimUserdefinedGraphParamsCollection = new ObservableCollectionEx<PvSimUserdefinedGraphParams>();

            // The voltage range mode list starts empty.
            PvSimVoltageModes = new ObservableCollectionEx<RadNumericUpDownOptionItem>();

            PvSimProfileCurveTypeMode sNLProfileMode = new PvSimProfileCurveTypeMode()
            {
                Name = "SNL",
                ModeEnum = PvSimCurveTypeEnum.SNL
            };
            PvSimProfileCurveTypeMode en50530ProfileMode = new PvSimProfileCurveTypeMode()
            {
                Name = "EN50530",
                ModeEnum = PvSimCurveTypeEnum.EN50530
            };

            // The profile curve types offer only SNL and EN50530; there is no user-defined entry.
            PvSimProfileCurveTypes = new ObservableCollection<PvSimProfileCurveTypeMode>()
            {
                sNLProfileMode,
                en50530ProfileMode
            };

            // The selection is set to the same instance that sits in PvSimProfileCurveTypes. A
            // selector bound to both properties therefore finds it in the list and shows SNL from
            // the start.
            PvSimProfileSelectedCurveType = sNLProfileMode;

            // Starts as an empty string rather than null.
            PreviousSlectedArrayName = "";

            // Each flag is assigned through its property, so every one raises PropertyChanged on
            // its way to false.
            ModuleCountError = false;
            IsDataReadError = false;
            IsMPPTTestApplicable = false;
            IsMPPTTestViewLoaded = false;
        }

        /// <summary>
        /// This flag and the three after it name themselves with nameof, so a rename keeps their
        /// notification working.
        /// </summary>
        public bool IsDataReadError
        {
            get => isDataReadError;

            set 
            {
                isDataReadError = value;
                OnPropertyChanged(nameof(IsDataReadError));
            }
        }
        /// <summary>
        /// Set to false by the constructor. It raises PropertyChanged on every set, with no check
        /// for an unchanged value.
        /// </summary>
        public bool IsMPPTTestApplicable
        {
            get => isMPPTTestApplicable;

            set 
            {
                isMPPTTestApplicable = value;
                OnPropertyChanged(nameof(IsMPPTTestApplicable));
            }
        }

        /// <summary>
        /// Starts false. It notifies on every assignment, like the neighbouring flags.
        /// </summary>
        public bool IsMPPTTestViewLoaded
        {
            get => isMPPTTestViewLoaded;

            set
            {
                isMPPTTestViewLoaded = value;
                OnPropertyChanged(nameof(IsMPPTTestViewLoaded));
            }
        }

        /// <summary>
        /// Starts false. A bound view sees each change, including repeats of the same value.
        /// </summary>
        public bool ModuleCountError
        {
            get => moduleCountError;

            set
            {
                moduleCountError = value;
                OnPropertyChanged(nameof(ModuleCountError));
            }
        }

        private bool _sourceCurveSelected;
        /// <summary>
        /// Plain notifying flag. It is not assigned by the constructor, so it starts false.
        /// </summary>
        public bool SourceCurveSelected
        {
            get => _sourceCurveSelected;
            set
            {
                _sourceCurveSelected = value;
                OnPropertyChanged("SourceCurveSelected");
            }
        }

        bool profileViewLoaded;
        /// <summary>
        /// This setter raises no PropertyChanged, unlike the flags around it. A view bound to
        /// ProfileViewLoaded picks up a new value only when it reads the property again.
        /// </summary>
        public bool ProfileViewLoaded
        {
            get => profileViewLoaded;
            set
            {
                profileViewLoaded = value;
            }
        }

        bool arraySelected;
        /// <summary>
        /// Raises notification on each set. It is not initialized by the constructor, so it starts
        /// false.
        /// </summary>
        public bool ArraySelected
        {
            get => arraySelected;
            set
            {
                arraySelected = value;
                OnPropertyChanged("ArraySelected");
            }
        }

        private bool _isSelectedArrayAvailable;
        /// <summary>
        /// Plain notifying flag that starts false.
        /// </summary>
        public bool IsSelectedArrayAvailable
        {
            get => _isSelectedArrayAvailable;
            set
            {
                _isSelectedArrayAvailable = value;
                OnPropertyChanged("IsSelectedArrayAvailable");
            }
        }

        PvSimOperatingType _pvSimOperatingtype;
        public PvSimOperatingType PvSimOperatingType
        {
            get => _pvSimOperatingtype;
            set
            {
                // A null assignment is ignored without notification, and the previous type is
                // kept. Clearing a selector bound to this property therefore leaves the last real
                // value in place.
                if (value!=null)
                {
                    _pvSimOperatingtype = value;
                    OnPropertyChanged("PvSimOperatingType");
                }
            }
        }

        /// <summary>
        /// Filled by the constructor with STEADY STATE and PROFILES. Replacing the list through the
        /// setter notifies, but adding to it in place does not, because List raises no change
        /// events.
        /// </summary>
        List<PvSimOperatingType> _pvSimOperatingTypes;
        /// <summary>
        /// PvSim Operating types supported
        /// </summary>
        public List<PvSimOperatingType> PvSimOperatingTypes
        {
            get => _pvSimOperatingTypes;
            set
            {
                _pvSimOperatingTypes = value;
                OnPropertyChanged("PvSimOperatingTypes");
            }
        }

        PvSimOperatingMode _pvSimOperatingMode;
        public PvSimOperatingMode PvSimOperatingMode
        {
            get => _pvSimOperatingMode;
            set
            {
                // Same null guard as the operating type: assigning null keeps the previous mode
                // and raises nothing.
                if (value != null)
                {
                    _pvSimOperatingMode = value;
                    OnPropertyChanged("PvSimOperatingMode");
                }
            }
        }

        /// <summary>
        /// PvSim Operating modes supported
        /// </summary>
        List<PvSimOperatingMode> _pvSimOperatingModes;
        /// <summary>
        /// A List, not an ObservableCollection, so items added after a view binds are not
        /// announced. Replacing the whole list through the setter is announced.
        /// </summary>
        public List<PvSimOperatingMode> PvSimOperatingModes
        {
            get => _pvSimOperatingModes;
            set
            {
                _pvSimOperatingModes = value;
                OnPropertyChanged("PvSimOperatingModes");
            }
        }

        PvSimCurveTypeMode _pvSimSelectedCurveType;
        public PvSimCurveTypeMode PvSimSelectedCurveType
        {
            get => _pvSimSelectedCurveType;
            // Has no null guard, so null is stored and announced like any other value.
            set
            {
                _pvSimSelectedCurveType = value;
                OnPropertyChanged("PvSimSelectedCurveType");
            }
        }

        ObservableCollection<PvSimCurveTypeMode> _pvSimCurveTypes;
        /// <summary>
        /// PvSim curve types supported
        /// </summary>
        public ObservableCollection<PvSimCurveTypeMode> PvSimCurveTypes
        {
            // An ObservableCollection, so adding or removing entries raises CollectionChanged
            // without going through this setter.
            get => _pvSimCurveTypes;
            set
            {
                _pvSimCurveTypes = value;
                OnPropertyChanged("PvSimCurveTypes");
            }
        }

        PvSimProfileCurveTypeMode _pvSimProfileSelectedCurveType;
        public PvSimProfileCurveTypeMode PvSimProfileSelectedCurveType
        {
            get => _pvSimProfileSelectedCurveType;
            // Stores and announces any value, including null. The constructor points it at the SNL
            // entry of PvSimProfileCurveTypes.
            set
            {
                _pvSimProfileSelectedCurveType = value;
                OnPropertyChanged("PvSimProfileSelectedCurveType");
            }
        }

        ObservableCollection<PvSimProfileCurveTypeMode> _pvSimProfileCurveTypes;
        /// <summary>
        /// PvSim profile curve types supported
        /// </summary>
        public ObservableCollection<PvSimProfileCurveTypeMode> PvSimProfileCurveTypes
        {
            get => _pvSimProfileCurveTypes;
            set
            {
                _pvSimProfileCurveTypes = value;
                OnPropertyChanged("PvSimProfileCurveTypes");
            }
        }


        /// <summary>
        /// An auto-property, so swapping in a new list raises no PropertyChanged. Changes made to
        /// the existing list in place do notify through ObservableCollection.
        /// </summary>
        public ObservableCollection<double> PowerLevelList { get; set; }

        //Values and Ranges associated with Steady State Simulation
        public DeviceSettingRangeModel SelectedPowerLevel { get; set; }
        /// <summary>
        /// These range settings are auto-properties without notification. Replacing an instance
        /// leaves bindings attached to the old object, so updates should go into the existing
        /// instance instead.
        /// </summary>
        public DeviceSettingRangeModel Offset { get; set; }
        public DeviceSettingRangeModel Speed { get; set; }
        public DeviceSettingRangeModel Voc { get; set; }
        public DeviceSettingRangeModel Isc { get; set; }
        public DeviceSettingRangeModel Vmp { get; set; }
        public DeviceSettingRangeModel Imp { get; set; }
        public DeviceSettingRangeModel FillFactor { get; set; }

        bool fillFactorState;
        /// <summary>
        /// Set to false by the constructor through this property. It notifies on every assignment.
        /// </summary>
        public bool FillFactorState
        {
            get => fillFactorState;
            set
            {
                fillFactorState = value;
                OnPropertyChanged("FillFactorState");
            }
        }
        /// <summary>
        /// Auto-properties like the other range settings, each holding its own instance created in
        /// the constructor.
        /// </summary>
        public DeviceSettingRangeModel βv { get; set; }
        public DeviceSettingRangeModel βp { get; set; }
        public DeviceSettingRangeModel Mppt { get; set; }
        public DeviceSettingRangeModel Pmp { get; set; }
        public DeviceSettingRangeModel Irradiance { get; set; }
        public DeviceSettingRangeModel Temperature { get; set; }
        public DeviceSettingRangeModel IrradianceCorrectionVoltage { get; set; }
        public DeviceSettingRangeModel IrradianceCorrectionE { get; set; }
        public DeviceSettingRangeModel VoltageMultiplier { get; set; }
        public DeviceSettingRangeModel CurrentMultiplier { get; set; }
        public DeviceSettingRangeModel FFU { get; set; }
        public DeviceSettingRangeModel FFI { get; set; }
        public DeviceSettingRangeModel CG { get; set; }
        public DeviceSettingRangeModel CV { get; set; }
        public DeviceSettingRangeModel CR { get; set; }
        public DeviceSettingRangeModel VL2H { get; set; }
        public DeviceSettingRangeModel Alpha { get; set; }
        public DeviceSettingRangeModel Beta { get; set; }

        //Values and Ranges associated with Array Simulation
        public DeviceSettingRangeModel ModPerString { get; set; }
        /// <summary>
        /// Created in the constructor next to ModPerString. Replacing the instance is not
        /// announced.
        /// </summary>
        public DeviceSettingRangeModel NumPerString { get; set; }

        public DeviceSettingRangeModel StringMultiliper { get; set; }

        /// <summary>
        /// Unlike the other range settings, Curve and IrradianceProfile are not created by the
        /// constructor. They are null until something assigns them, so reading a member through
        /// them before then throws.
        /// </summary>
        public DeviceSettingRangeModel Curve { get; set; }
        public DeviceSettingRangeModel IrradianceProfile { get; set; }

        /// <summary>
        /// Created in the constructor and independent of SourceRatedPowerDisplay.
        /// </summary>
        public DeviceSettingRangeModel SourceRatedPower { get; set; }

        public DeviceSettingRangeModel SourceRatedPowerDisplay { get; set; }

        public DeviceSettingRangeModel SourceVoltage { get; set; }

        public DeviceSettingRangeModel RatedPower { get; set; }

        public DeviceSettingRangeModel EN50530MaxVolt { get; set; }

        public DeviceSettingRangeModel EN50530MinVolt { get; set; }

        public DeviceSettingRangeModel RatedVoltage { get; set; }

        /// <summary>
        /// CurveIrradiance and CurveTemperature are instances separate from Irradiance and
        /// Temperature, so each pair can hold different values.
        /// </summary>
        public DeviceSettingRangeModel CurveIrradiance { get; set; }
        public DeviceSettingRangeModel CurveTemperature { get; set; }

        /// <summary>
        /// Created in the constructor among the pointer collections, not with the other range
        /// settings.
        /// </summary>
        public DeviceSettingRangeModel CurrentProfileTime { get; set; }

        ObservableCollection<string> _availableCurveList;

        /// <summary>
        /// Available curve list - All curves available for simulation
        /// </summary>
        public ObservableCollection<string> AvailableCurveList
        {
            // Starts as an empty collection. Both replacing it and editing it in place reach bound
            // views.
            get => _availableCurveList;
            set
            {
                _availableCurveList = value;
                OnPropertyChanged("AvailableCurveList");
            }
        }

        ObservableCollection<string> _availableconfigCurveList;

        /// <summary>
        /// Available config curve list - Curves available for configuration 
        /// </summary>
        public ObservableCollection<string> AvailableConfigCurveList
        {
            // Starts empty and is independent of AvailableCurveList; nothing here copies names
            // between the two.
            get => _availableconfigCurveList;
            set
            {
                _availableconfigCurveList = value;
                OnPropertyChanged("AvailableConfigCurveList");
            }
        }
       
        ObservableCollection<string> _availableArrayList;
        /// <summary>
        /// Available ArrayList List
        /// </summary>
        public ObservableCollection<string> AvailableArrayList
        {
            // Starts empty. Entries added in place notify through the collection itself.
            get => _availableArrayList;
            set
            {
                _availableArrayList = value;
                OnPropertyChanged("AvailableArrayList");
            }
        }

        ObservableCollection<string> _availableIrradianceProfileList;
        /// <summary>
        /// IrradianceProfile List
        /// </summary>
        public ObservableCollection<string> AvailableIrradianceProfileList
        {
            // Starts empty. Replacing it through this setter rebinds any view to the new
            // collection.
            get => _availableIrradianceProfileList;
            set
            {
                _availableIrradianceProfileList = value;
                OnPropertyChanged("AvailableIrradianceProfileList");
            }
        }

        ObservableCollection<string> _availablePvSimProfileList;
        /// <summary>
        /// PvSim Profile List
        /// </summary>
        public ObservableCollection<string> AvailablePvSimProfileList
        {
            // Starts empty and is the only profile name list in this class.
            get => _availablePvSimProfileList;
            set
            {
                _availablePvSimProfileList = value;
                OnPropertyChanged("AvailablePvSimProfileList");
            }
        }
        ObservableCollection<string> _technologytype;

        /// <summary>
        /// Technology
        /// </summary>
        public ObservableCollection<string> TechnologyType
        {
            // Filled by the constructor with cSi and ThinFilm in that order.
            get => _technologytype;
            set
            {
                _technologytype = value;
                OnPropertyChanged("TechnologyType");
            }
        }

        ObservableCollection<string> _testtype;

        /// <summary>
        /// TestType
        /// </summary>
        public ObservableCollection<string> TestType
        {
            // Filled by the constructor with Static and Dynamic in that order.
            get => _testtype;
            set
            {
                _testtype = value;
                OnPropertyChanged("TestType");
            }
        }

        ObservableCollectionEx<PvsimArrayConfigurationTable> pvsimArrayConfigurationTable;
        /// <summary>
        /// Configuration Curve values list
        /// </summary>
        public ObservableCollectionEx<PvsimArrayConfigurationTable> PvsimArrayConfigurationTable
        {
            // Starts empty. Replacing the table through this setter is announced to bound grids.
            get => pvsimArrayConfigurationTable;
            set
            {
                pvsimArrayConfigurationTable = value;
                OnPropertyChanged("PvsimArrayConfigurationTable");
            }
        }

        ObservableCollectionEx<PvsimSourceArrayConfigurationTable> pvsimSourceArrayConfigurationTable;
        /// <summary>
        /// Source Curve values list
        /// </summary>
        public ObservableCollectionEx<PvsimSourceArrayConfigurationTable> PvSimSourceArrayConfigurationTable
        {
            // Source-side table, kept as a separate empty collection from the configuration table.
            get => pvsimSourceArrayConfigurationTable;
            set
            {
                pvsimSourceArrayConfigurationTable = value;
                OnPropertyChanged("PvSimSourceArrayConfigurationTable");
            }
        }

        ObservableCollectionEx<PvsimArrayIVData> pvsimConfigArrayIVDataCollection;
        /// <summary>
        /// Configuration array IV cuver points
        /// </summary>
        public ObservableCollectionEx<PvsimArrayIVData> PvSimConfigArrayIVDataCollection
        {

            // Starts empty and is distinct from the source IV collection below.
            get => pvsimConfigArrayIVDataCollection;
            set
            {
                pvsimConfigArrayIVDataCollection = value;
                OnPropertyChanged("PvSimConfigArrayIVDataCollection");
            }
        }

        ObservableCollectionEx<PvsimArrayIVData> pvsimSourArrayIVDataCollection;
        /// <summary>
        /// Source array IV cuver points
        /// </summary>
        public ObservableCollectionEx<PvsimArrayIVData> PvSimSourArrayIVDataCollection
        {
            // Starts empty and is filled independently of the configuration IV collection.
            get => pvsimSourArrayIVDataCollection;
            set
            {
                pvsimSourArrayIVDataCollection = value;
                OnPropertyChanged("PvSimSourArrayIVDataCollection");
            }
        }

        ObservableCollectionEx<IVParameters> pvsimSourArrayIVParamsCollection;
        /// <summary>
        /// Source Array IV points
        /// </summary>
        public ObservableCollectionEx<IVParameters> PvSimSourArrayIVParamsCollection
        {
            // Starts empty. Its element type is IVParameters, not PvsimArrayIVData.
            get => pvsimSourArrayIVParamsCollection;
            set
            {
                pvsimSourArrayIVParamsCollection = value;
                OnPropertyChanged("PvSimSourArrayIVParamsCollection");
            }
        }

        ObservableCollectionEx<PvsimIrradianceTable> pvsimIrradianceTable;
        /// <summary>
        /// Current Curve values list
        /// </summary>
        public ObservableCollectionEx<PvsimIrradianceTable> PvsimIrradianceTable
        {
            // Starts empty. Replacing it notifies under the name PvsimIrradianceTable.
            get => pvsimIrradianceTable;
            set
            {
                pvsimIrradianceTable = value;
                OnPropertyChanged("PvsimIrradianceTable");
            }
        }

        string newCurveText;
        public string NewCurveText
        {
            // Not set by the constructor, so it starts null, as do NewArrayText and
            // NewIrradianceProfileText.
            get => newCurveText;
            set
            {
                newCurveText = value;
                OnPropertyChanged("NewCurveText");
            }
        }

        string newArrayText;
        public string NewArrayText
        {
            // Starts null and notifies on every set.
            get => newArrayText;
            set
            {
                newArrayText = value;
                OnPropertyChanged("NewArrayText");
            }
        }

        string newIrradianceProfileText;
        public string NewIrradianceProfileText
        {
            // Starts null and notifies on every set.
            get => newIrradianceProfileText;
            set
            {
                newIrradianceProfileText = value;
                OnPropertyChanged("NewIrradianceProfileText");
            }
        }

        DeviceSettingRangeModel _arraySelectedCurveType;
        public DeviceSettingRangeModel ArraySelectedCurveType
        {
            get
            {
                return _arraySelectedCurveType;
            }
            set
            {
                // Compares with the current value first. Assigning the value already held raises
                // no notification, and any different value, including null, is stored and
                // announced.
                if (value != ArraySelectedCurveType)
                {
                    _arraySelectedCurveType = value;
                    OnPropertyChanged("ArraySelectedCurveType");
                }
            }
        }

        DeviceSettingRangeModel _sourceSelectedCurveType;
        public DeviceSettingRangeModel SourceSelectedCurveType
        {
            get
            {
                return _sourceSelectedCurveType;
            }
            set
            {
                // Same rule: an assignment equal to the current value under != is dropped
                // silently.
                if (value != SourceSelectedCurveType)
                {
                    _sourceSelectedCurveType = value;
                    OnPropertyChanged("SourceSelectedCurveType");
                }
            }
        }

        DeviceSettingRangeModel _profileSelectedCurve;
        public DeviceSettingRangeModel ProfileSelectedCurve
        {
            get
            {
                return _profileSelectedCurve;
            }
            set
            {
                // Stores and announces only when the new value differs from the current one.
                if (value != ProfileSelectedCurve)
                {
                    _profileSelectedCurve = value;
                    OnPropertyChanged("ProfileSelectedCurve");
                }
            }
        }

        DeviceSettingRangeModel _sourceIrradianceProfileType;
        public DeviceSettingRangeModel SourceIrradianceProfileType
        {
            get
            {
                return _sourceIrradianceProfileType;
            }
            set
            {
                // Repeat assignments of the current value are ignored.
                if (value != SourceIrradianceProfileType)
                {
                    _sourceIrradianceProfileType = value;
                    OnPropertyChanged("SourceIrradianceProfileType");
                }
            }
        }
        DeviceSettingRangeModel _sourceArrayType;
        public DeviceSettingRangeModel SourceArrayType
        {
            get
            {
                return _sourceArrayType;
            }
            set
            {
                // Notifies only on a real change of the held value.
                if (value != SourceArrayType)
                {
                    _sourceArrayType = value;
                    OnPropertyChanged("SourceArrayType");
                }
            }
        }

        string previousArraySelect;
        public string PreviousSlectedArrayName
        {
            // Starts as an empty string. The setter announces every assignment, even a repeat.
            get => previousArraySelect;
            set
            {
                previousArraySelect = value;
                OnPropertyChanged("PreviousSlectedArrayName");
            }
        }

        DeviceSettingRangeModel _selectedCurveType;
        public DeviceSettingRangeModel SelectedCurveType
        {
            get
            {
                return _selectedCurveType;
            }
            set
            {
                // A repeat of the current value is skipped without notification.
                if (value != SelectedCurveType)
                {
                    _selectedCurveType = value;
                    OnPropertyChanged("SelectedCurveType");
                }
            }
        }

        DeviceSettingRangeModel _selectedArrayType;
        public DeviceSettingRangeModel SelectedArrayType
        {
            get
            {
                return _selectedArrayType;
            }
            set
            {
                // Notification is raised only when the held value changes.
                if (value != SelectedArrayType)
                {
                    _selectedArrayType = value;
                    OnPropertyChanged("SelectedArrayType");
                }
            }
        }

        DeviceSettingRangeModel _selectedIrradianceProfileType;
        public DeviceSettingRangeModel SelectedIrradianceProfileType
        {
            get
            {
                return _selectedIrradianceProfileType;
            }
            set
            {
                // Same compare-then-set rule as the other selection holders.
                if (value != SelectedIrradianceProfileType)
                {
                    _selectedIrradianceProfileType = value;
                    OnPropertyChanged("SelectedIrradianceProfileType");
                }
            }
        }

        DeviceSettingRangeModel _sourceSelectedTechnologyType;
        public DeviceSettingRangeModel SourceSelectedTechnologyType
        {
            get
            {
                return _sourceSelectedTechnologyType;
            }
            set
            {
                // A value equal to the current one under != is dropped without notification.
                if (value != SourceSelectedTechnologyType)
                {
                    _sourceSelectedTechnologyType = value;
                    OnPropertyChanged("SourceSelectedTechnologyType");
                }
            }
        }

        DeviceSettingRangeModel _sourceSelectedTestType;
        public DeviceSettingRangeModel SourceSelectedTestType
        {
            get
            {
                return _sourceSelectedTestType;
            }
            set
            {
                // Only a different value is stored and announced.
                if (value != SourceSelectedTestType)
                {
                    _sourceSelectedTestType = value;
                    OnPropertyChanged("SourceSelectedTestType");
                }
            }
        }

        DeviceSettingRangeModel _profileSelectedTestType;
        public DeviceSettingRangeModel ProfileSelectedTestType
        {
            get
            {
                return _profileSelectedTestType;
            }
            set
            {
                // Compares against the backing field rather than the getter. Since the getter
                // simply returns that field, the result is the same.
                if (value != _profileSelectedTestType)
                {
                    _profileSelectedTestType = value;
                    OnPropertyChanged("ProfileSelectedTestType");
                }
            }
        }

        DeviceSettingRangeModel _selectedTechnologyType;
        public DeviceSettingRangeModel SelectedTechnologyType
        {
            get
            {
                return _selectedTechnologyType;
            }
            set
            {
                // Repeat assignments are ignored; any different value is stored and announced.
                if (value != SelectedTechnologyType)
                {
                    _selectedTechnologyType = value;
                    OnPropertyChanged("SelectedTechnologyType");
                }
            }
        }

        DeviceSettingRangeModel _selectedTestType;
        public DeviceSettingRangeModel SelectedTestType
        {
            get
            {
                return _selectedTestType;
            }
            set
            {
                // Stores and notifies only on a change.
                if (value != SelectedTestType)
                {
                    _selectedTestType = value;
                    OnPropertyChanged("SelectedTestType");
                }
            }
        }

        DeviceSettingRangeModel _selectedArrayCurveType;
        public DeviceSettingRangeModel SelectedArrayCurveType
        {
            get
            {
                return _selectedArrayCurveType;
            }
            set
            {
                // Compares against the backing field directly and skips repeats.
                if (value != _selectedArrayCurveType)
                {
                    _selectedArrayCurveType = value;
                    OnPropertyChanged("SelectedArrayCurveType");
                }
            }
        }

        DeviceSettingRangeModel _selectedArrayConfigProfileType;
        public DeviceSettingRangeModel SelectedArrayConfigProfileType
        {
            get
            {
                return _selectedArrayConfigProfileType;
            }
            set
            {
                // Same backing-field comparison; an equal value raises nothing.
                if (value != _selectedArrayConfigProfileType)
                {
                    _selectedArrayConfigProfileType = value;
                    OnPropertyChanged("SelectedArrayConfigProfileType");
                }
            }
        }

        PvSimStateMode _pvSimState;
        /// <summary>
        /// No null guard. It starts as the default instance built in the constructor, not as one of
        /// the PvSimStateModes entries.
        /// </summary>
        public PvSimStateMode PvSimState
        {
            get => _pvSimState;
            set
            {
                _pvSimState = value;
                OnPropertyChanged("PvSimState");
            }
        }

        List<PvSimStateMode> _pvSimStateModes;
        /// <summary>
        /// Holds IDLE, RUNNING and PAUSE in that order. As a List, its in-place changes are not
        /// announced.
        /// </summary>
        public List<PvSimStateMode> PvSimStateModes
        {
            get => _pvSimStateModes;
            set
            {
                _pvSimStateModes = value;
                OnPropertyChanged("PvSimStateModes");
            }
        }

        bool _isProfileRunning;
        /// <summary>
        /// Not set by the constructor, so it starts false. It notifies on every assignment.
        /// </summary>
        public bool IsProfileRunning
        {
            get => _isProfileRunning;
            set
            {
                _isProfileRunning = value;
                OnPropertyChanged("IsProfileRunning");
            }
        }

        ObservableCollectionEx<PvSimSNLCurveGraphParams> pvSimSourceSNLCurveGraphParamsCollection;
        /// <summary>
        /// Source SNL curve points
        /// </summary>
        public ObservableCollectionEx<PvSimSNLCurveGraphParams> PvSimSourceSNLCurveGraphParamsCollection
        {
            // Starts empty and is separate from both the general and the profile SNL collections.
            get => pvSimSourceSNLCurveGraphParamsCollection;
            set
            {
                pvSimSourceSNLCurveGraphParamsCollection = value;
                OnPropertyChanged("PvSimSourceSNLCurveGraphParamsCollection");
            }
        }

        ObservableCollectionEx<PvSimSNLCurveGraphParams> pvSimProfileSNLCurveGraphParamsCollection;
        /// <summary>
        /// Profile SNL curve points
        /// </summary>
        public ObservableCollectionEx<PvSimSNLCurveGraphParams> PvSimProfileSNLCurveGraphParamsCollection
        {
            // Starts empty and is independent of the source SNL collection.
            get => pvSimProfileSNLCurveGraphParamsCollection;
            set
            {
                pvSimProfileSNLCurveGraphParamsCollection = value;
                OnPropertyChanged("PvSimProfileSNLCurveGraphParamsCollection");
            }
        }

        ObservableCollectionEx<PvSimSourceGraphParams> pvSimSourceGraphParamsCollection;
        /// <summary>
        /// PvSims the source graph parameters collection.
        /// </summary>
        public ObservableCollectionEx<PvSimSourceGraphParams> PvSimSourceGraphParamsCollection
        {
            // Starts with the 1024 zeroed points added by the constructor. Assigning a new
            // collection discards them, and the index alignment with the profile curve collection
            // then holds only if the replacement keeps it.
            get => pvSimSourceGraphParamsCollection;
            set
            {
                pvSimSourceGraphParamsCollection = value;
                OnPropertyChanged("PvSimSourceGraphParamsCollection");
            }
        }

        ObservableCollectionEx<PvSimSourceGraphParams> pvSimProfileCurveGraphParamsCollection;
        /// <summary>
        /// PvSims the profile curve graph parameters collection.
        /// </summary>
        public ObservableCollectionEx<PvSimSourceGraphParams> PvSimProfileCurveGraphParamsCollection
        {
            // Also starts with the 1024 zeroed points from the constructor loop, index-aligned
            // with PvSimSourceGraphParamsCollection.
            get => pvSimProfileCurveGraphParamsCollection;
            set
            {
                pvSimProfileCurveGraphParamsCollection = value;
                OnPropertyChanged("PvSimProfileCurveGraphParamsCollection");
            }
        }

        ObservableCollectionEx<PvSimSNLCurveGraphParams> pvSimSNLCurveGraphParamsCollection;
        /// <summary>
        /// PvSims the SNL curve graph parameters collection.
        /// </summary>
        public ObservableCollectionEx<PvSimSNLCurveGraphParams> PvSimSNLCurveGraphParamsCollection
        {
            // Created empty by the constructor, like the source and profile variants.
            get => pvSimSNLCurveGraphParamsCollection;
            set
            {
                pvSimSNLCurveGraphParamsCollection = value;
                OnPropertyChanged("PvSimSNLCurveGraphParamsCollection");
            }
        }

        ObservableCollectionEx<PvSimSourceProfileGraphParams> pvSimSourceProfileGraphParamsCollection;
        /// <summary>
        /// PvSims the source profile graph parameters collection.
        /// </summary>
        public ObservableCollectionEx<PvSimSourceProfileGraphParams> PvSimSourceProfileGraphParamsCollection
        {
            // Starts empty and is announced under its own property name when replaced.
            get => pvSimSourceProfileGraphParamsCollection;
            set
            {
                pvSimSourceProfileGraphParamsCollection = value;
                OnPropertyChanged("PvSimSourceProfileGraphParamsCollection");
            }
        }

        ObservableCollectionEx<PvSimENCurveGraphParams> pvSimENCurveGraphParamsCollection;
        /// <summary>
        /// PvSims the EN50530 curve graph parameters collection.
        /// </summary>
        public ObservableCollectionEx<PvSimENCurveGraphParams> PvSimENCurveGraphParamsCollection
        {
            // Starts empty; replacing it notifies bound charts.
            get => pvSimENCurveGraphParamsCollection;
            set
            {
                pvSimENCurveGraphParamsCollection = value;
                OnPropertyChanged("PvSimENCurveGraphParamsCollection");
            }
        }

        ObservableCollectionEx<PvSimConfigArrayGraphParams> pvSimConfigArrayGraphParamsCollection;
        /// <summary>
        /// PvSims the configuration array graph parameters collection.
        /// </summary>
        public ObservableCollectionEx<PvSimConfigArrayGraphParams> PvSimConfigArrayGraphParamsCollection
        {
            // Starts empty and is independent of the IV data collections.
            get => pvSimConfigArrayGraphParamsCollection;
            set
            {
                pvSimConfigArrayGraphParamsCollection = value;
                OnPropertyChanged("PvSimConfigArrayGraphParamsCollection");
            }
        }

        ObservableCollectionEx<PvSimIrradianceGraphParams> pvSimIrradianceGraphParamsCollection;
        /// <summary>
        /// PvSims the irradiance graph parameters collection.
        /// </summary>
        public ObservableCollectionEx<PvSimIrradianceGraphParams> PvSimIrradianceGraphParamsCollection
        {
            // Starts empty; in-place additions notify through the collection.
            get => pvSimIrradianceGraphParamsCollection;
            set
            {
                pvSimIrradianceGraphParamsCollection = value;
                OnPropertyChanged("PvSimIrradianceGraphParamsCollection");
            }
        }

        ObservableCollectionEx<PvSimSourceGraphParams> pvSimSourceGraphParamsCollectionTest;

        /// <summary>
        /// PvSim Source Graph IV pointer
        /// </summary>
        public ObservableCollectionEx<PvSimSourceGraphParams> PvSimSourceGraphParamsCollectionPointer
        {
            // The backing field has a different name from the property. Renames need to keep the
            // field, the property and the notification literal consistent.
            get => pvSimSourceGraphParamsCollectionTest;
            set
            {
                pvSimSourceGraphParamsCollectionTest = value;
                OnPropertyChanged("PvSimSourceGraphParamsCollectionPointer");
            }
        }

        ObservableCollectionEx<PvSimSourceGraphParams> pvSimSourceGraphPowerPointer;

        /// <summary>
        /// PvSim Source Graph Power pointer
        /// </summary>
        public ObservableCollectionEx<PvSimSourceGraphParams> PvSimSourceGraphPowerPointer
        {
            // Starts with one zero power point inserted by the constructor.
            get => pvSimSourceGraphPowerPointer;
            set
            {
                pvSimSourceGraphPowerPointer = value;
                OnPropertyChanged("PvSimSourceGraphPowerPointer");
            }
        }

        ObservableCollectionEx<PvSimSourceGraphParams> pvSimVoltagePointer;

        /// <summary>
        /// PvSim Source Graph Voltage pointer
        /// </summary>
        public ObservableCollectionEx<PvSimSourceGraphParams> PvSimVoltgaePointer
        {
            // Starts with the IV seed point (Voltage 0, Current 0), so Count is 1 before any
            // update.
            get => pvSimVoltagePointer;
            set
            {
                pvSimVoltagePointer = value;
                OnPropertyChanged("PvSimVoltgaePointer");
            }
        }

        ObservableCollectionEx<PvSimSourceGraphParams> pvSimPowerPointer;

        /// <summary>
        /// PvSim Source Graph Power pointer
        /// </summary>
        public ObservableCollectionEx<PvSimSourceGraphParams> PvSimPowerPointer
        {
            // Starts with one zero power point.
            get => pvSimPowerPointer;
            set
            {
                pvSimPowerPointer = value;
                OnPropertyChanged("PvSimPowerPointer");
            }
        }

        ObservableCollectionEx<PvSimSourceGraphParams> pvSimProfileGraphIVPointer;

        /// <summary>
        /// PvSim profile Graph IV pointer
        /// </summary>
        public ObservableCollectionEx<PvSimSourceGraphParams> PvSimProfileGraphIVPointer
        {
            // Starts with one zero IV point.
            get => pvSimProfileGraphIVPointer;
            set
            {
                pvSimProfileGraphIVPointer = value;
                OnPropertyChanged("PvSimProfileGraphIVPointer");
            }
        }

        ObservableCollectionEx<PvSimSourceGraphParams> pvSimProfileGraphPowerPointer;

        /// <summary>
        /// PvSim profile Graph Power pointer
        /// </summary>
        public ObservableCollectionEx<PvSimSourceGraphParams> PvSimProfileGraphPowerPointer
        {
            // Starts with one zero power point, like the source power pointer.
            get => pvSimProfileGraphPowerPointer;
            set
            {
                pvSimProfileGraphPowerPointer = value;
                OnPropertyChanged("PvSimProfileGraphPowerPointer");
            }
        }

        ObservableCollectionEx<PvSimUserdefinedGraphParams> pvSimUserdefinedGraphParamsCollection;
        /// <summary>
        /// PvSims the user defined curve graph parameters collection.
        /// </summary>
        public ObservableCollectionEx<PvSimUserdefinedGraphParams> PvSimUserdefinedGraphParamsCollection
        {
            // The constructor sets this through its backing field, so it is non-null from the
            // start even though no notification was raised then.
            get => pvSimUserdefinedGraphParamsCollection;
            set
            {
                pvSimUserdefinedGraphParamsCollection = value;
                OnPropertyChanged("PvSimUserdefinedGraphParamsCollection");
            }
        }

        ObservableCollection<string> _availableconfigUserdefinedCurveList;
        /// <summary>
        /// Available config curve list - User defined curves available for configuration 
        /// </summary>
        public ObservableCollection<string> AvailableConfigUserdefinedCurveList
        {
            // Not created by the constructor, so it stays null until assigned.
            get => _availableconfigUserdefinedCurveList;
            set
            {
                _availableconfigUserdefinedCurveList = value;
                OnPropertyChanged("AvailableConfigUserdefinedCurveList");
            }
        }

        DeviceSettingRangeModel _selectedUserdefinedCurveType;
        public DeviceSettingRangeModel SelectedUserdefinedCurveType
        {
            get
            {
                return _selectedUserdefinedCurveType;
            }
            set
            {
                // Compares with the current value and ignores repeats. It starts as the empty
                // range model created in the constructor.
                if (value != SelectedUserdefinedCurveType)
                {
                    _selectedUserdefinedCurveType = value;
                    OnPropertyChanged("SelectedUserdefinedCurveType");
                }
            }
        }

        ObservableCollectionEx<RadNumericUpDownOptionItem> _pvSimVoltageModes;

        /// <summary>
        /// List of Source Voltage range modes supported in PvSim instruments.
        /// </summary>
        public ObservableCollectionEx<RadNumericUpDownOptionItem> PvSimVoltageModes
        {
            // Starts as an empty collection. Any voltage range modes have to be added or assigned
            // after construction.
            get => _pvSimVoltageModes;
            set
            {
                _pvSimVoltageModes = value;
                OnPropertyChanged("PvSimVoltageModes");
            }
        }
    }
}
