/*
 * Holds the state and commands behind a PV simulator configuration screen for one device. It keeps
 * reference-condition and resource-folder constants, bindable curve, array and display values, and
 * relay commands that each forward to a handler method. The constructor wires the commands, a
 * background worker and PropertyChanged subscriptions on the device's PVSIM parameter objects,
 * then sets up the curve-name mode options and empty collections. Read starts the worker, which
 * waits 300 ms and calls Initialize off the UI thread; loading messages are sent before the work
 * starts and after it ends. UpdateIsJustRead raises the IsJustRead flag on each PVSIM parameter it
 * lists.
 */
#nullable enable
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views.SubViews;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public partial class PVSIMConfigViewModel : ViewModelBase
    {
        #region Member Variable
        /// <summary>
        /// Reference temperature and irradiance. The values 25 and 1000 match the common PV
        /// standard test conditions of 25 °C cell temperature and 1000 W/m² irradiance.
        /// </summary>
        private const double ReferenceTemperature = 25;
        private const double ReferenceIrradiance = 1000;
        /// <summary>
        /// Relative folder paths, written as verbatim strings so the backslashes stay literal. Any
        /// file API given these paths resolves them against the process's current directory, not
        /// the executable's folder. UDCurveDirectory is a subfolder of SNLProfileDirectory, so code
        /// that walks the curves folder recursively will also reach the user-defined curves.
        /// </summary>
        private const string ArrayDirectory = @"Resources\PvSim\Array";
        private const string SNLProfileDirectory = @"Resources\PvSim\Curves";
        private const string UDCurveDirectory = @"Resources\PvSim\Curves\UDCurve";
        private const string IrradianceProfileDirectory = @"Resources\PvSim\Profiles";
        private DeviceModel _selectedDevice;
        private bool canUseFillFactor;
        private string errorMeassage;
        private bool snlSelected = false;
        /// <summary>
        /// The field has the same name as its type. Inside this class, the bare identifier can
        /// still mean either one, depending on where it appears.
        /// </summary>
        private ReadValue ReadValue = new ReadValue();
        private string arrayPath = "";
        /// <summary>
        /// Holds the view passed to the constructor, so this view model keeps that view alive for
        /// as long as it lives.
        /// </summary>
        private PVSIMConfigView Views { get; set; }

        /// <summary>
        /// One worker is reused for every Read call. Its IsBusy flag is the only guard against
        /// overlapping reads.
        /// </summary>
        private BackgroundWorker GetSystemModeSettings = new BackgroundWorker();
        /// <summary>
        /// A separate field from arrayPath above; the two names differ only in letter case.
        /// </summary>
        private string Arraypath = string.Empty;
        private string SelectedArrayDirectory = string.Empty;
        private string UDCpath = string.Empty;
        private string newFileName = "";
        private string path = "";

        #endregion
        #region Properties

        /// <summary>
        /// Unlike most properties here, the setter raises no change notification. A binding on
        /// SelectedDevice will not see the object being reassigned after construction.
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get => _selectedDevice;
            set { _selectedDevice = value; }
        }

        public bool CanUseFillFactor
        {
            get => canUseFillFactor;
            // The notification is raised on every assignment, even when the value does not change.
            set { canUseFillFactor = value; OnPropertyChanged(nameof(CanUseFillFactor)); }
        }

        public string ErrorMeassage
        {
            get => errorMeassage;
            // Raises a notification on every set, so bound error text refreshes even when the same
            // message is assigned again.
            set { errorMeassage = value; OnPropertyChanged(nameof(ErrorMeassage)); }
        }

        public bool SNLSelected
        {
            get => snlSelected;
            // Raises a notification on every set, whether or not the flag actually changes.
            set { snlSelected = value; OnPropertyChanged(nameof(SNLSelected)); }
        }
        #region Commands
        /// <summary>
        /// Triggers when command delete is executed
        /// </summary>
        public RelayCommand DeleteSelectedCurveCommand { get; set; }

        /// <summary>
        /// Triggers when command delete is executed
        /// </summary>
        public RelayCommand DeleteSelectedUserdefinedCurveCommand { get; set; }

        /// <summary>
        /// Triggers when command delete is executed
        /// </summary>
        public RelayCommand DeleteSelectedIrradianceProfileCommand { get; set; }


        /// <summary>
        /// Triggers when command delete is executed
        /// </summary>
        public RelayCommand DeleteSelectedArrayCommand { get; set; }

        /// <summary>
        /// Triggers when command add is executed
        /// </summary>
        public RelayCommand CreateNewCurveCommand { get; set; }

        /// <summary>
        /// Triggers when command add is executed
        /// </summary>
        public RelayCommand CreateNewUserdefinedCurveCommand { get; set; }
        /// <summary>
        /// Triggers when command add is executed
        /// </summary>
        public RelayCommand CreateNewArrayCommand { get; set; }


        /// <summary>
        /// Triggers when command edit is executed
        /// </summary>
        public RelayCommand SaveCurveCommand { get; set; }

        /// <summary>
        /// Triggers when command edit is executed
        /// </summary>
        public RelayCommand SaveUserdefinedCurveCommand { get; set; }

        /// <summary>
        /// Triggers when command edit is executed
        /// </summary>
        public RelayCommand SaveArrayCommand { get; set; }

        /// <summary>
        /// Triggers when command edit is executed
        /// </summary>
        public RelayCommand LoadArrayCommand { get; set; }

        /// <summary>
        /// Triggers when command import
        /// </summary>
        public RelayCommand ImportSamCommand { get; set; }

        /// <summary>
        /// Triggers when command add is executed
        /// </summary>
        public RelayCommand CreateNewIrradianceCommand { get; set; }
        /// <summary>
        /// Triggers when command restore default is executed
        /// </summary>
        public RelayCommand RestoreDefaultsCommand { get; set; }
        /// <summary>
        /// Triggers when command is executed
        /// </summary>
        public RelayCommand SaveListToFileCommand { get; set; }
        /// <summary>
        /// Triggers when command is executed
        /// </summary>
        public RelayCommand LoadFileCommand { get; set; }

        /// <summary>
        /// Triggers when command is executed
        /// </summary>
        public RelayCommand SaveUDcurveToFileCommand { get; set; }
        /// <summary>
        /// Triggers when command is executed
        /// </summary>
        public RelayCommand LoadUDCurveCommand { get; set; }
        #endregion
        /// <summary>
        /// Plain auto-properties with no change notification. Bindings read them once and do not
        /// track later assignments.
        /// </summary>
        public string[] VoltageValue { get; set; }
        public string[] CurrentValue { get; set; }
        public string PowerValue { get; set; }


        /// <summary>
        /// Private auto-properties with no notification; they hold only internal selection state.
        /// </summary>
        private string selectedIrradianceProfile { get; set; }
        private string selectedUserdefinedeProfile { get; set; }
        private string selectedArrayProfile { get; set; }
        private string selectedCurveType { get; set; }
        private double stringvalue { get; set; }
        private double modulevalue { get; set; }

        /// <summary>
        /// Backing field for the IV point collection. The constructor replaces it with an empty
        /// collection.
        /// </summary>
        private ObservableCollectionEx<IVData> pvSimConfigArrayCurveIVCollection;
        public ObservableCollectionEx<IVData> PvSimConfigArrayCurveIVCollection
        {
            get => pvSimConfigArrayCurveIVCollection;
            // Assigning a new collection raises a notification, so bound charts switch to the new
            // instance.
            set { pvSimConfigArrayCurveIVCollection = value; OnPropertyChanged(nameof(PvSimConfigArrayCurveIVCollection)); }
        }
        /// <summary>
        /// Public fields, not properties. WPF data binding only targets properties, so these counts
        /// cannot be bound from XAML.
        /// </summary>
        public int stringCount;
        public int moduleCount;
        private double _arrayVoc;
        /// <summary>
        /// The five array values (Voc, Isc, Vmp, Imp, Pmp) each notify on every set.
        /// </summary>
        public double ArrayVoc
        {
            get => _arrayVoc;
            set { _arrayVoc = value; OnPropertyChanged(nameof(ArrayVoc)); }
        }
        private double _arrayIsc;
        public double ArrayIsc
        {
            get => _arrayIsc;
            set { _arrayIsc = value; OnPropertyChanged(nameof(ArrayIsc)); }
        }
        private double _arrayVmp;
        public double ArrayVmp
        {
            get => _arrayVmp;
            set { _arrayVmp = value; OnPropertyChanged(nameof(ArrayVmp)); }
        }
        private double _arrayImp;
        public double ArrayImp
        {
            get => _arrayImp;
            set { _arrayImp = value; OnPropertyChanged(nameof(ArrayImp)); }
        }
        private double _arrayPmp;
        public double ArrayPmp
        {
            get => _arrayPmp;
            set { _arrayPmp = value; OnPropertyChanged(nameof(ArrayPmp)); }
        }
        /// <summary>
        /// These collections are created in the constructor. Their setters raise no notification,
        /// so replacing an instance later would leave bindings on the old one.
        /// </summary>
        public ObservableCollection<PvCurveData> CurveData { get; set; }
        public ObservableCollection<ArrayData> ArrayDataVar { get; set; }
        public ObservableCollection<ArrayData> eachStringData { get; set; }
        public ObservableCollection<ArrayData> finalIVCurveData { get; set; }
        public ObservableCollection<ArrayData> eachmoduleData { get; set; }
        public ObservableCollection<PvSimSourceGraphParams> GraphParams { get; set; }
        /// <summary>
        /// Holds the two curve-name modes. Only the IsChecked state of the first item decides
        /// whether the curve name can be edited.
        /// </summary>
        public ObservableCollectionEx<OptionItem> CurveNameWritingModes { get; set; }

        public string CurveName
        {
            get => _curveName;
            // Notifies on every set. The mode handler writes this property when it switches back
            // to an existing curve.
            set { _curveName = value; OnPropertyChanged(nameof(CurveName)); }
        }
        private string _curveName;

        public string CurveDirectory
        {
            get => _curvedirectory;
            set { _curvedirectory = value; OnPropertyChanged(nameof(CurveDirectory)); }
        }
        private string _curvedirectory;

        /// <summary>
        /// True only while the first mode option is checked. It is set in the constructor and in
        /// the mode handler.
        /// </summary>
        public bool CanEditCurveName
        {
            get => canEditCurveName;
            set { canEditCurveName = value; OnPropertyChanged(nameof(CanEditCurveName)); }
        }
        private bool canEditCurveName;


        /// <summary>
        /// The five Display values notify on each set, independently of the Array values above.
        /// </summary>
        public double DisplayVoc
        {
            get => _displayVoc;
            set { _displayVoc = value; OnPropertyChanged(nameof(DisplayVoc)); }
        }
        private double _displayVoc;

        public double DisplayIsc
        {
            get => _displayIsc;
            set { _displayIsc = value; OnPropertyChanged(nameof(DisplayIsc)); }
        }
        private double _displayIsc;

        public double DisplayVmp
        {
            get => _displayVmp;
            set { _displayVmp = value; OnPropertyChanged(nameof(DisplayVmp)); }
        }
        private double _displayVmp;

        public double DisplayImp
        {
            get => _displayImp;
            set { _displayImp = value; OnPropertyChanged(nameof(DisplayImp)); }
        }
        private double _displayImp;

        public double DisplayPmp
        {
            get => _displayPmp;
            set { _displayPmp = value; OnPropertyChanged(nameof(DisplayPmp)); }
        }
        private double _displayPmp;

        /// <summary>
        /// Backing field for the IV parameter rows. The constructor replaces it with an empty
        /// collection.
        /// </summary>
        private ObservableCollectionEx<IVParameters> pvsimConfigArrayIVParamsCollection;
        public ObservableCollectionEx<IVParameters> PvSimConfigArrayIVParamsCollection
        {
            get => pvsimConfigArrayIVParamsCollection;
            set { pvsimConfigArrayIVParamsCollection = value; OnPropertyChanged(nameof(PvSimConfigArrayIVParamsCollection)); }
        }

        /// <summary>
        /// Private working values and flags with no notification; nothing in this class's visible
        /// members reads or writes them.
        /// </summary>
        private double Vmp;
        private double Imp;
        private double Voc;
        private double Isc;
        private double Kcoeff;
        private double VocCorrection;
        private bool CanPlotGraph;
        private bool VmpError;
        private bool ImpError;

        #region single cell 
        /// <summary>
        /// One group of eight coefficients for the single cell region.
        /// </summary>
        private double cSi_FFU;
        private double cSi_FFi;
        private double cSi_CG;
        private double cSi_CR;
        private double cSi_CV;
        private double cSi_VL2H;
        private double cSi_Alpha;
        private double cSi_Beta;
        #endregion single cell 

        #region thin-film
        /// <summary>
        /// A second group with the same eight names, for the thin-film region.
        /// </summary>
        private double TF_FFU;
        private double TF_FFi;
        private double TF_CG;
        private double TF_CR;
        private double TF_CV;
        private double TF_VL2H;
        private double TF_Alpha;
        private double TF_Beta;
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Device must not be null, and its Module, PVSIMDeviceModel and each parameter object used
        /// below must not be null either. Otherwise a NullReferenceException is thrown at the first
        /// one that is missing, leaving the view model partly built.
        /// </summary>
        public PVSIMConfigViewModel(DeviceModel Device, PVSIMConfigView pVSIMConfigView)
        {
            SelectedDevice = Device;
            Views = pVSIMConfigView;

            #region Commands
            // Each command wraps its handler in a lambda with no canExecute predicate, so every
            // command always reports itself as executable. LoadUDCurveCommand calls
            // getUDCurvePoints directly.
            DeleteSelectedCurveCommand = new RelayCommand(() => { OnDeleteSelectedCurveCommand(); });
            DeleteSelectedUserdefinedCurveCommand = new RelayCommand(() => { OnDeleteSelectedUserdefinedCurveCommand(); });
            DeleteSelectedArrayCommand = new RelayCommand(() => { OnDeleteSelectedArrayCommand(); });
            DeleteSelectedIrradianceProfileCommand = new RelayCommand(() => { OnDeleteSelectedIrradianceProfileCommand(); });
            CreateNewCurveCommand = new RelayCommand(() => { OnCreateNewCurveCommand(); });
            CreateNewUserdefinedCurveCommand = new RelayCommand(() => { OnCreateNewUserCurveCommand(); });
            CreateNewArrayCommand = new RelayCommand(() => { OnCreateNewArrayCommand(); });
            SaveCurveCommand = new RelayCommand(() => { OnSaveCurveCommand(); });
            SaveUserdefinedCurveCommand = new RelayCommand(() => { OnSaveUserdefinedCurveCommand(); });
            SaveArrayCommand = new RelayCommand(() => { OnSaveArrayCommand(); });
            ImportSamCommand = new RelayCommand(() => { OnImportSamCommand(); });
            CreateNewIrradianceCommand = new RelayCommand(() => { OnCreateIrradianceProfileCommand(); });
            RestoreDefaultsCommand = new RelayCommand(() => { OnRestoreDefaultsCommand(); });
            SaveListToFileCommand = new RelayCommand(() => { OnSaveListToFileCommand(); });
            LoadFileCommand = new RelayCommand(() => { OnLoadLIstFromFileCommand(); });
            LoadArrayCommand = new RelayCommand(() => { OnLoadArrayCommand(); });
            SaveUDcurveToFileCommand = new RelayCommand(() => { OnSaveUDCurve(); });
            LoadUDCurveCommand = new RelayCommand(() => { getUDCurvePoints(); });
            #endregion
            #region Background worker
            // The DoWork and RunWorkerCompleted handlers are attached once, here. Read depends on
            // this wiring being in place.
            GetSystemModeSettings.DoWork += new DoWorkEventHandler(GetSystemModeSettings_DoWork);
            GetSystemModeSettings.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetSystemModeSettings_RunWorkerCompleted);
            #endregion
            #region Eventhandlers
            // Delegate equality includes the target object, so these removals only detach handlers
            // of this same instance. Handlers attached by an earlier view model built on the same
            // device stay attached. The parameter objects then keep that earlier instance alive
            // and keep calling its handlers.
            SelectedDevice.Module.PVSIMDeviceModel.Voc.PropertyChanged -= Voc_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Isc.PropertyChanged -= Isc_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Vmp.PropertyChanged -= Vmp_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Imp.PropertyChanged -= Imp_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.PropertyChanged -= FillFactor_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.βv.PropertyChanged -= βv_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.βp.PropertyChanged -= βp_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.PropertyChanged -= IrradianceE_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.PropertyChanged -= IrradianceVoltage_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.FFI.PropertyChanged -= FFI_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.FFU.PropertyChanged -= FFU_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CG.PropertyChanged -= CG_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.VL2H.PropertyChanged -= VL2H_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CV.PropertyChanged -= CV_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CR.PropertyChanged -= CR_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Beta.PropertyChanged -= Beta_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Alpha.PropertyChanged -= Alpha_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.PropertyChanged -= ModPerString_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.PropertyChanged -= NumPerString_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.PropertyChanged -= StringMultiliper_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.RatedPower.PropertyChanged -= RatedPower_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.PropertyChanged -= RatedVoltage_PropertyChanged;

            // Subscribes to change notifications on each numeric PVSIM parameter. Irradiance and
            // Temperature are not in this list, so their changes do not reach this view model.
            SelectedDevice.Module.PVSIMDeviceModel.Voc.PropertyChanged += Voc_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Isc.PropertyChanged += Isc_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Vmp.PropertyChanged += Vmp_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Imp.PropertyChanged += Imp_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.PropertyChanged += FillFactor_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.βv.PropertyChanged += βv_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.βp.PropertyChanged += βp_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.PropertyChanged += IrradianceE_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.PropertyChanged += IrradianceVoltage_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.FFI.PropertyChanged += FFI_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.FFU.PropertyChanged += FFU_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CG.PropertyChanged += CG_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.VL2H.PropertyChanged += VL2H_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CV.PropertyChanged += CV_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CR.PropertyChanged += CR_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Beta.PropertyChanged += Beta_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.Alpha.PropertyChanged += Alpha_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.PropertyChanged += ModPerString_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.PropertyChanged += NumPerString_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.PropertyChanged += StringMultiliper_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.RatedPower.PropertyChanged += RatedPower_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.PropertyChanged += RatedVoltage_PropertyChanged;
            // The curve-type and technology-type selections use the same detach-then-attach
            // pattern, placed right beside each other.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.PropertyChanged -= SelectedCurveType_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.PropertyChanged += SelectedCurveType_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.PropertyChanged -= SelectedTechnologyType_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.PropertyChanged += SelectedTechnologyType_PropertyChanged;
            #endregion
            // The fill factor starts out disabled.
            CanUseFillFactor = false;

            // Two options are added: "New Curve" unchecked and "Existing Curve" checked. The
            // instance therefore starts in existing-curve mode.
            CurveNameWritingModes = new ObservableCollectionEx<OptionItem>();
            CurveNameWritingModes.Add(new OptionItem()
            {
                Text = "New Curve",
                IsChecked = false
            });

            CurveNameWritingModes.Add(new OptionItem()
            {
                Text = "Existing Curve",
                IsChecked = true
            });
            // With the first option unchecked at this point, this sets CanEditCurveName to false.
            // Unlike the handler, it does not copy the selected curve's name into CurveName.
            if (CurveNameWritingModes[0].IsChecked == true)
            {
                CanEditCurveName = true;
            }
            else
            {
                CanEditCurveName = false;
            }

            // The handler is attached only after both options exist and the initial editable state
            // has been set directly.
            CurveNameWritingModes.ItemPropertyChanged -= CurveNameWritingModes_ItemPropertyChanged;
            CurveNameWritingModes.ItemPropertyChanged += CurveNameWritingModes_ItemPropertyChanged;


            // The collections are created last, so nothing earlier in the constructor may use
            // them; they are null until these lines run.
            PvSimConfigArrayCurveIVCollection = new ObservableCollectionEx<IVData>();
            ArrayDataVar = new ObservableCollection<ArrayData>();
            CurveData = new ObservableCollection<PvCurveData>();

            eachStringData = new ObservableCollection<ArrayData>();
            eachmoduleData = new ObservableCollection<ArrayData>();
            finalIVCurveData = new ObservableCollection<ArrayData>();
            GraphParams = new ObservableCollection<PvSimSourceGraphParams>();
            PvSimConfigArrayIVParamsCollection = new ObservableCollectionEx<IVParameters>();
        }

        /// <summary>
        /// Runs for a property change on any mode item, but it only checks the first item. Example:
        /// checking "New Curve" sets option 0 to true, which makes the name editable and keeps its
        /// current text. Switching back sets option 0 to false, which resets CurveName to
        /// SelectedCurveType.Name and locks it. If both options are unchecked, the handler treats
        /// that as existing-curve mode.
        /// </summary>
        private void CurveNameWritingModes_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CurveNameWritingModes[0].IsChecked == true)
            {
                CanEditCurveName = true;
            }
            else
            {
                CurveName = SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name;
                CanEditCurveName = false;
            }
        }

        #endregion




        /// <summary>
        /// Sets IsJustRead on 31 PVSIM objects. The list covers Irradiance, Temperature and several
        /// selection objects that the constructor does not subscribe to.
        /// </summary>
        private void UpdateIsJustRead()
        {
            SelectedDevice.Module.PVSIMDeviceModel.Voc.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Isc.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.βv.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.βp.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.FFU.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.FFI.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.CG.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.CV.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.CR.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.VL2H.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Alpha.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Beta.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.RatedPower.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Irradiance.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Temperature.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayCurveType.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead=true;
        }
        #region Events
        /// <summary>
        /// Read data from Target Device 
        /// </summary>
        public void Read()
        {
            // If a read is already running, the call is silently ignored; it is neither queued nor
            // reported. The loading message goes out only when a new read actually starts.
            if (!GetSystemModeSettings.IsBusy)
            {
                // Shows the loading state and blocks demo-device loading for the whole duration of
                // the read.
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                GetSystemModeSettings.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Will be executed asynchronously after read button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetSystemModeSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread, not the UI thread. Initialize starts after a 300 ms
            // pause and runs on this worker thread. If it throws, BackgroundWorker catches the
            // exception and passes it to RunWorkerCompleted in e.Error.
            Thread.Sleep(300);
            Initialize();
        }

        /// <summary>
        /// Triggers when read command work execution complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetSystemModeSettings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // Runs on the thread whose synchronization context started the worker, which is
            // normally the UI thread. Because e is never inspected, the loading state is cleared
            // and demo loading is re-enabled even when Initialize failed.
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });


        }
        #endregion
    }

}
