/*
 * Holds the bindable state of a battery-simulation device. This covers the chosen model type
 * (two-point or table), the charge status, the profile run flags and status text, the numeric
 * setting ranges, and the collections that feed graphs and catalogue lists. Each wrapped property
 * writes its field and then raises PropertyChanged with a literal name, so a bound view sees every
 * assignment, even one that repeats the current value. The constructor must run first: it creates
 * every range object and collection so bindings never meet null, builds the fixed mode lists, and
 * picks the initial model and configuration name. BatterySOCStatusMode and BatterySimProfileModel
 * are small name-plus-enum items with a shallow Clone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DCRegen.Controls;
using DCRegen.Utility;
using Telerik.Windows.Data;

namespace DCRegen.Models
{
	/// <summary>
	/// Change notifications use string literals rather than nameof, so renaming a property without
	/// updating its string silently stops that binding from refreshing.
	/// </summary>
	public class BatterySimulationDeviceModel : ObservableObject
	{
		/// <summary>
		/// Set once in the constructor from the first option's checked flag; nothing in this class
		/// updates it when the options' flags change later.
		/// </summary>
		string batSimConfigName = null;
		/// <summary>
		/// Order matters: the constructor reads element 0 as the pack option, so reordering the
		/// list changes which configuration name is chosen.
		/// </summary>
		public ObservableCollectionEx<OptionItem> BatSimConfigTypes { get; set; }
		public string BatSimConfigName
		{
			get { return batSimConfigName; }
			set { batSimConfigName = value; OnPropertyChanged("BatSimConfigName"); }
		}

		/// <summary>
		/// None of these commands is assigned in this class; they stay null unless another object
		/// sets them.
		/// </summary>
		public RelayCommand LoadBatSimProfileCommand { get; set; }
		public RelayCommand RunProfileCommand { get; set; }
		public RelayCommand PauseProfileCommand { get; set; }
		public RelayCommand StopProfileCommand { get; set; }
		public RelayCommand SelectedDeviceCommand { get; set; }
		public RelayCommand ViewBatSimTableDataCommand { get; set; }

		private bool isBatteryModel;
		public bool IsBatteryModel
		{
			get { return isBatteryModel; }
			set { isBatteryModel = value; OnPropertyChanged("IsBatteryModel"); }
		}

		private BatterySimProfileModel _battSimModel;
		/// <summary>
		/// Rejects null: assigning null leaves the previous model in place and raises no
		/// notification, so clearing a bound selection cannot empty this property.
		/// </summary>
		public BatterySimProfileModel BatterySimModel
		{
			get
			{
				return _battSimModel;
			}
			set
			{
				if (value != null)
				{
					_battSimModel = value;               
					OnPropertyChanged("BatterySimModel");
				}
			}
		}
		/// <summary>
		/// Filled in the constructor with the two model items. BatterySimProfileModel has no Equals
		/// override, so matching BatterySimModel against this list works by reference, not by Name
		/// or ModeEnum.
		/// </summary>
		private List<BatterySimProfileModel> _battSimModels;
		public List<BatterySimProfileModel> BatterySimModels
		{
			get
			{
				return _battSimModels;
			}
			set
			{
				_battSimModels = value;
				OnPropertyChanged("BatterySimModels");
			}
		}

		/// <summary>
		/// Starts as a blank instance with a null Name and the enum's default value. It is not one
		/// of the three entries in BatterySimSOCStatusModes, so it matches none of them by
		/// reference until it is replaced.
		/// </summary>
		private BatterySOCStatusMode _batterySimSOCStatus;
		public BatterySOCStatusMode BatterySimSOCStatus
		{
			get
			{
				return _batterySimSOCStatus;
			}
			set
			{
				_batterySimSOCStatus = value;
				OnPropertyChanged("BatterySimSOCStatus");
			}
		}


		/// <summary>
		/// Fixed list of IDLE, CHARGING and DISCHARGING in that order; each item's Name equals its
		/// enum member's name.
		/// </summary>
		private List<BatterySOCStatusMode> _batterySimSOCModes;
		public List<BatterySOCStatusMode> BatterySimSOCStatusModes
		{
			get
			{
				return _batterySimSOCModes;
			}
			set
			{
				_batterySimSOCModes = value;
				OnPropertyChanged("BatterySimSOCStatusModes");
			}
		}


		private bool _batterySimProfileLoaded;
		public bool BatterySimProfileLoaded
		{
			get
			{
				return _batterySimProfileLoaded;
			}
			set
			{
				_batterySimProfileLoaded = value;
				OnPropertyChanged("BatterySimProfileLoaded");
			}
		}

		/// <summary>
		/// Both status strings start as null and get no default text here.
		/// </summary>
		private string _batterySimProfilestatus;
		public string BatterySimProfileStatus
		{
			get
			{
				return _batterySimProfilestatus;
			}
			set
			{
				_batterySimProfilestatus = value;
				OnPropertyChanged("BatterySimProfileStatus");
			}
		}

		private string _batterySimProfilesubStatus;
		public string BatterySimProfileSubStatus
		{
			get
			{
				return _batterySimProfilesubStatus;
			}
			set
			{
				_batterySimProfilesubStatus = value;
				OnPropertyChanged("BatterySimProfileSubStatus");
			}
		}

		/// <summary>
		/// Held as text, not a number; this class does no parsing or range check on it.
		/// </summary>
		private string _batterySimTableIndex;
		public string BatterySimTableIndex
		{
			get
			{
				return _batterySimTableIndex;
			}
			set
			{
				_batterySimTableIndex = value;
				OnPropertyChanged("BatterySimTableIndex");
			}
		}

		/// <summary>
		/// These run-state flags are independent plain values; nothing in this class keeps
		/// IsProfileRunning, IsProfileSelected and CanStopProfile consistent with each other.
		/// </summary>
		private bool isProfileRunning;
		public bool IsProfileRunning
		{
			get =>isProfileRunning;
			set
			{
				isProfileRunning = value;
				OnPropertyChanged("IsProfileRunning");
			}
		}

		private bool isProfileSelected;
		public bool IsProfileSelected
		{
			get => isProfileSelected;
			set
			{
				isProfileSelected = value;
				OnPropertyChanged("IsProfileSelected");
			}
		}

		private bool canStopProfile;
		public bool CanStopProfile
		{
			get { return canStopProfile; }
			set { canStopProfile = value; OnPropertyChanged("CanStopProfile"); }
		}

		
		/// <summary>
		/// Each range model is created in the constructor. These auto-properties raise no change
		/// notification, so replacing one after binding is not announced to the view; only changes
		/// inside the range object itself can reach it.
		/// </summary>
		public DeviceSettingRangeModel FullVoltage { get; set; }
		public DeviceSettingRangeModel EmptyVoltage { get; set; }
		public DeviceSettingRangeModel SeriesResistence { get; set; }
		public DeviceSettingRangeModel Capacity { get; set; }
		public DeviceSettingRangeModel Energy { get; set; }
		public DeviceSettingRangeModel ChargeCurrent { get; set; }
		public DeviceSettingRangeModel DischargeCurrent { get; set; }
		public DeviceSettingRangeModel InitialSOC { get; set; }
		public DeviceSettingRangeModel InitialVoltage { get; set; }
		public DeviceSettingRangeModel InitialCapacity { get; set; }
		public DeviceSettingRangeModel BatteriesInParallel { get; set; }
		public DeviceSettingRangeModel BatteriesInSeries { get; set; }
		public DeviceSettingRangeModel CutoffSOC_High { get; set; }
		public DeviceSettingRangeModel CutoffSOC_Low { get; set; }
		public DeviceSettingRangeModel CutoffCapacity_High { get; set; }
		public DeviceSettingRangeModel CutoffCapacity_Low { get; set; }
		public DeviceSettingRangeModel SOC { get; set; }
		public DeviceSettingRangeModel PackCapacity { get; set; }
		public DeviceSettingRangeModel PackFullVolt { get; set; }
		public DeviceSettingRangeModel PackEmptyVolt { get; set; }
		public DeviceSettingRangeModel PackESR { get; set; }
		public DeviceSettingRangeModel ElapsedTime { get; set; }

		private TimeSpan elapsedRunningTime;
		public TimeSpan ElapsedRunningTime
		{
			get => elapsedRunningTime;
			set
			{
				elapsedRunningTime = value;
				OnPropertyChanged("ElapsedRunningTime");
			}
		}
		
		
		/// <summary>
		/// Initialised to an empty range model rather than left null.
		/// </summary>
		private DeviceSettingRangeModel _selectedProfile;
		public DeviceSettingRangeModel SelectedProfile
		{
			get
			{
				return _selectedProfile;
			}
			set
			{
				_selectedProfile = value;
				OnPropertyChanged("SelectedProfile");
			}
		}

		/// <summary>
		/// The catalogue lists start empty and hold plain strings with no link to BatterySimModels.
		/// </summary>
		private ObservableCollection<string> _batteryCatalogue;
		public ObservableCollection<string> BatteryModelCatalogue
		{
			get
			{
				return _batteryCatalogue;
			}
			set
			{
				_batteryCatalogue = value;
				OnPropertyChanged("BatteryModelCatalogue");
			}
		}

		private ObservableCollection<string> _tableCatalogue;

		public ObservableCollection<string> TableModelCatalogue
		{
			get
			{
				return _tableCatalogue;
			}
			set
			{
				_tableCatalogue = value;
				OnPropertyChanged("TableModelCatalogue");
			}
		}

		private ObservableCollection<string> _batterySimCatalogue;
		public ObservableCollection<string> BatterySimCatalogue
		{
			get
			{
				return _batterySimCatalogue;
			}
			set
			{
				_batterySimCatalogue = value;
				OnPropertyChanged("BatterySimCatalogue");
			}
		}

		private string newProfileText = null;
		public string NewProfileText
		{
			get
			{
				return newProfileText;
			}
			set
			{
				newProfileText = value;
				OnPropertyChanged("NewProfileText");
			}
		}

		/// <summary>
		/// The graph collections below are created empty in the constructor. Adding or removing
		/// points raises collection events, while replacing a whole collection goes through the
		/// setter's PropertyChanged.
		/// </summary>
		private ObservableCollectionEx<BatSimGraphParams> batsimGraphParamsCollection;
		public ObservableCollectionEx<BatSimGraphParams> BatSimGraphParamsCollection
		{
			get
			{
				return batsimGraphParamsCollection;
			}
			set
			{
				batsimGraphParamsCollection = value;
				OnPropertyChanged("BatSimGraphParamsCollection");
			}
		}

		private ObservableCollectionEx<BatSimGraphParams> batSimPackedTableCollection;
		public ObservableCollectionEx<BatSimGraphParams> BatSimPackedTableCollection
		{
			get
			{
				return batSimPackedTableCollection;
			}
			set
			{
				batSimPackedTableCollection = value;
				OnPropertyChanged("BatSimPackedTableCollection");
			}
		}

		private ObservableCollectionEx<BatSimGraphParams> batsimClippedGraphParamsCollection;
		public ObservableCollectionEx<BatSimGraphParams> BatSimClippedGraphParamsCollection
		{
			get
			{
				return batsimClippedGraphParamsCollection;
			}
			set
			{
				batsimClippedGraphParamsCollection = value;
				OnPropertyChanged("BatSimClippedGraphParamsCollection");
			}
		}

		private ObservableCollectionEx<BatSimGraphParams> batsimClippedTableSRGraphParamsCollection;
		public ObservableCollectionEx<BatSimGraphParams> BatSimClippedTableSRGraphParamsCollection
		{
			get
			{
				return batsimClippedTableSRGraphParamsCollection;
			}
			set
			{
				batsimClippedTableSRGraphParamsCollection = value;
				OnPropertyChanged("BatSimClippedTableSRGraphParamsCollection");
			}
		}

		private ObservableCollectionEx<BatSimGraphParams> batsimClippedTableVoltGraphParamsCollection;
		public ObservableCollectionEx<BatSimGraphParams> BatSimClippedTableVoltGraphParamsCollection
		{
			get
			{
				return batsimClippedTableVoltGraphParamsCollection;
			}
			set
			{
				batsimClippedTableVoltGraphParamsCollection = value;
				OnPropertyChanged("BatSimClippedTableVoltGraphParamsCollection");
			}
		}

		private ObservableCollectionEx<BatSimGraphParams> batsimClippedSRGraphParamsCollection;
		public ObservableCollectionEx<BatSimGraphParams> BatSimClippedSRGraphParamsCollection
		{
			get
			{
				return batsimClippedSRGraphParamsCollection;
			}
			set
			{
				batsimClippedSRGraphParamsCollection = value;
				OnPropertyChanged("BatSimClippedSRGraphParamsCollection");
			}
		}

		private ObservableCollectionEx<BatSimGraphParams> batsimClippedVoltGraphParamsCollection;
		public ObservableCollectionEx<BatSimGraphParams> BatSimClippedVoltGraphParamsCollection
		{
			get
			{
				return batsimClippedVoltGraphParamsCollection;
			}
			set
			{
				batsimClippedVoltGraphParamsCollection = value;
				OnPropertyChanged("BatSimClippedVoltGraphParamsCollection");
			}
		}
		/// <summary>
		/// Unlike the other graph collections, this one uses Telerik's RadObservableCollection and
		/// holds BatSimMeasurementGraphParams items.
		/// </summary>
		private RadObservableCollection<BatSimMeasurementGraphParams> batSimMeasurementGraphParamsCollection;
		public RadObservableCollection<BatSimMeasurementGraphParams> BatSimMeasurementGraphParamsCollection
		{
			get => batSimMeasurementGraphParamsCollection;
			set
			{
				batSimMeasurementGraphParamsCollection = value;
				OnPropertyChanged("BatSimMeasurementGraphParamsCollection");
			}
		}

		private DeviceSettingRangeModel batSimTableSize;
		public DeviceSettingRangeModel BatSimTableSize
		{
			get => batSimTableSize;
			set
			{
				batSimTableSize = value;
				OnPropertyChanged("BatSimTableSize");
			}
		}


		/// <summary>
		/// BatterySimModels must be filled before one of its items is chosen as BatterySimModel.
		/// BatSimConfigTypes must be filled before element 0 is read for the configuration name.
		/// </summary>
		public BatterySimulationDeviceModel()
		{
			FullVoltage = new DeviceSettingRangeModel();
			EmptyVoltage = new DeviceSettingRangeModel();
			SeriesResistence = new DeviceSettingRangeModel();
			Capacity = new DeviceSettingRangeModel();
			Energy = new DeviceSettingRangeModel();
			ChargeCurrent = new DeviceSettingRangeModel();
			DischargeCurrent = new DeviceSettingRangeModel();
			InitialSOC = new DeviceSettingRangeModel();
			InitialVoltage = new DeviceSettingRangeModel();
			InitialCapacity = new DeviceSettingRangeModel();
			BatteriesInParallel = new DeviceSettingRangeModel();
			BatteriesInSeries = new DeviceSettingRangeModel();
			CutoffSOC_High = new DeviceSettingRangeModel();
			CutoffSOC_Low = new DeviceSettingRangeModel();
			CutoffCapacity_High = new DeviceSettingRangeModel();
			CutoffCapacity_Low = new DeviceSettingRangeModel();
			SOC = new DeviceSettingRangeModel();
			PackCapacity = new DeviceSettingRangeModel();
			PackFullVolt = new DeviceSettingRangeModel();
			PackEmptyVolt = new DeviceSettingRangeModel();
			PackESR = new DeviceSettingRangeModel();
			ElapsedTime = new DeviceSettingRangeModel();
			// new TimeSpan() is zero, so the running time starts at 00:00:00.
			ElapsedRunningTime = new TimeSpan();

			BatterySimSOCStatus = new BatterySOCStatusMode();

			SelectedProfile = new DeviceSettingRangeModel();
			BatSimTableSize = new DeviceSettingRangeModel();

			// The three status items are created once and shared through the list; a Clone of one
			// is a separate object, so changing the clone leaves the list entry untouched.
			BatterySOCStatusMode simulationIDLEMode = new BatterySOCStatusMode() { Name = "IDLE", ModeEnum = BatterySOCStatusEnum.IDLE};
			BatterySOCStatusMode simulationFastChargeMode = new BatterySOCStatusMode() { Name = "CHARGING", ModeEnum= BatterySOCStatusEnum.CHARGING };
			BatterySOCStatusMode simulationFastDischargeMode = new BatterySOCStatusMode() { Name = "DISCHARGING", ModeEnum = BatterySOCStatusEnum.DISCHARGING };

			BatterySimSOCStatusModes = new List<BatterySOCStatusMode>() { simulationIDLEMode, simulationFastChargeMode,simulationFastDischargeMode };

			// Two-point comes first in the list and is also the initial selection below.
			BatterySimProfileModel simulationTwoPointMode = new BatterySimProfileModel() { Name = "BATTERY TWO POINT", ModeEnum = BatteryModelEnum.BatteryTwoPoint};
			BatterySimProfileModel simulationTableMode = new BatterySimProfileModel() { Name = "Battery TABLE", ModeEnum = BatteryModelEnum.BatteryTable };
			BatterySimModels = new List<BatterySimProfileModel>() { simulationTwoPointMode, simulationTableMode };

			// Assigns the same instance stored in BatterySimModels, not a copy, so a reference
			// match against the list succeeds; the setter's null guard passes.
			BatterySimModel = simulationTwoPointMode;

			BatSimGraphParamsCollection = new ObservableCollectionEx<BatSimGraphParams>();
			BatSimPackedTableCollection = new ObservableCollectionEx<BatSimGraphParams>();
			BatSimClippedGraphParamsCollection = new ObservableCollectionEx<BatSimGraphParams>();
			BatSimClippedSRGraphParamsCollection = new ObservableCollectionEx<BatSimGraphParams>();
			BatSimClippedVoltGraphParamsCollection = new ObservableCollectionEx<BatSimGraphParams>();

			BatSimClippedTableSRGraphParamsCollection = new ObservableCollectionEx<BatSimGraphParams>();
			BatSimClippedTableVoltGraphParamsCollection = new ObservableCollectionEx<BatSimGraphParams>();
			BatSimMeasurementGraphParamsCollection = new RadObservableCollection<BatSimMeasurementGraphParams>();
			BatteryModelCatalogue = new ObservableCollection<string>();
			TableModelCatalogue = new ObservableCollection<string>();
			BatterySimCatalogue = new ObservableCollection<string>();

			// Option 0 is the pack option (unchecked) and option 1 the single battery (checked),
			// so the default configuration is a single battery.
			BatSimConfigTypes = new ObservableCollectionEx<OptionItem>()
			{
				new OptionItem()
				{
					Text="Battery Pack",
					IsChecked=false
				},

				new OptionItem()
				{
					Text="Battery",
					IsChecked=true
				}
			};

			// Worked case: BatSimConfigTypes[0].IsChecked is false, so the else branch sets
			// BatSimConfigName to "Battery". The pack name "BatteryPack" lacks the space used in
			// the option text "Battery Pack", so the option text and the configuration name are
			// not interchangeable strings.
			if (BatSimConfigTypes[0].IsChecked)
				BatSimConfigName = "BatteryPack";
			else
				BatSimConfigName = "Battery";

		}
	}

	/// <summary>
	/// Status item pairing a display name with a BatterySOCStatusEnum. IsJustRead is copied by
	/// Clone but is not set anywhere in this file.
	/// </summary>
	public class BatterySOCStatusMode : ObservableObject
	{
		public string Name { get; set; }

		public BatterySOCStatusEnum ModeEnum { get; set; }
		public bool IsJustRead { get; set; }
		/// <summary>
		/// Copies the three properties into a new instance. Name is an immutable string, so sharing
		/// it does not tie the copy to the original. The copy is a different reference, so it does
		/// not match list entries by reference.
		/// </summary>
		public BatterySOCStatusMode Clone()
		{
			return new BatterySOCStatusMode
			{
				ModeEnum = ModeEnum,
				IsJustRead = IsJustRead,
				Name = Name,
			};
		}
	}
	/// <summary>
	/// Model-type item pairing a display name with a BatteryModelEnum, in the same shape as
	/// BatterySOCStatusMode.
	/// </summary>
	public class BatterySimProfileModel : ObservableObject
	{
		public string Name { get; set; }

		public BatteryModelEnum ModeEnum { get; set; }
		public bool IsJustRead { get; set; }
		/// <summary>
		/// Makes the same shallow copy as BatterySOCStatusMode.Clone: a new reference holding
		/// ModeEnum, IsJustRead and Name.
		/// </summary>
		public BatterySimProfileModel Clone()
		{
			return new BatterySimProfileModel
			{
				ModeEnum = ModeEnum,
				IsJustRead = IsJustRead,
				Name = Name,
			};
		}
	}
}
