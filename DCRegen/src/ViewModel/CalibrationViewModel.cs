/*
 * Drives a five-point calibration screen for one device. The constructor builds fixed voltage and
 * current point lists, seven calibration-type entries and LOCAL/REMOTE sense options, and wires
 * each command to a handler method. A numeric password check sets CanBeViewed. Checking a point
 * sends that point's percentage to the device through the item-change handler. Set Value then
 * sends the point number and the entered meter reading, and the coefficient, store and lock
 * commands follow. CalFivePoint refers to the same collection object as either VoltageFivePoint or
 * CurrentFivePoint, and the sense mode is read back from the device, with IsJustRead holding back
 * the writes that this read-back would trigger.
 */
using DCRegen.Models;
using DCRegen.Utility;
using System;
using System.Linq;
using System.Net.Sockets;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using DCRegen.Controls;

namespace DCRegen.ViewModel
{
    internal class CalibrationViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;

        /// <summary>
        /// The device that every command handler and OutputSensesUIUpdate dereference to reach
        /// CommunicationService, DeviceParam and DeviceInfo, so the constructor assigns it before
        /// anything that talks to the device.
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged(nameof(SelectedDevice));
            }
        }
        /// <summary>
        /// Helper that OutputSensesUIUpdate uses to query the current sense mode as a string; the
        /// field has the same name as its type.
        /// </summary>
        ReadValue ReadValue = new ReadValue();
        /// <summary>
        /// The collections are created and their item events are subscribed before any items are
        /// added, so later IsChecked changes on those items reach Module_PropertyChanged. The items
        /// are built with IsChecked false, which equals the default, so building them raises no
        /// change.
        /// </summary>
        public CalibrationViewModel(DeviceModel Device)
        {
            SelectedDevice = Device;
            VoltageFivePoint = new ObservableCollectionEx<CalibrationData>();
            CurrentFivePoint = new ObservableCollectionEx<CalibrationData>();
            OutputSenses = new ObservableCollectionEx<OutputSenseData>();
            OutputSense = new OutputSenseData();
            calibrationListDatas = new ObservableCollectionEx<CalibrationListData>();

            // Each RelayCommand only forwards to its matching On...Command method and has no
            // can-execute condition.
            ValidatePasswordCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
            {
                OnValidatePasswordCommand();
            });

            CalculateCoeffCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
            {
                OnCalculateCoeffCommand();
            });
            SaveCalCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
            {
                OnSaveCalCommand();
            });
            SetMeasuredCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
            {
                OnSetMeasuredCommand();
            });
            CalStateResetCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
            {
                OnCalStateResetCommand();
            });
            // Routes property changes of any voltage point, current point or sense item to one
            // shared handler, which tells the kinds apart by casting the sender.
            VoltageFivePoint.ItemPropertyChanged += Module_PropertyChanged;
            CurrentFivePoint.ItemPropertyChanged += Module_PropertyChanged;
            OutputSenses.ItemPropertyChanged += Module_PropertyChanged;
            CalProcedure = "Enter the measured value from external meter and click on 'Set Value' for each point (point 1-5). After entering the measured value for all the points click on 'Calculate Coefficient' and click on 'Store Calibration' to store the calculated coefficients to the unit.";

            VoltageFivePoint.Clear();
            CurrentFivePoint.Clear();

            // The second space-separated word of each Description is the point number that
            // OnSetMeasuredCommand sends, for example "Point 3 (50%)" gives "3". PercentageValue
            // is appended as text to the percentage command when the point is checked.
            CalibrationData Volt10point = new CalibrationData { CalType = "voltage", PercentageValue = "10", Description = "Point 1 (10%)", IsChecked = false };
            CalibrationData Volt30point = new CalibrationData { CalType = "voltage", PercentageValue = "30", Description = "Point 2 (30%)", IsChecked = false };
            CalibrationData Volt50point = new CalibrationData { CalType = "voltage", PercentageValue = "50", Description = "Point 3 (50%)", IsChecked = false };
            CalibrationData Volt70point = new CalibrationData { CalType = "voltage", PercentageValue = "70", Description = "Point 4 (70%)", IsChecked = false };
            CalibrationData Volt90point = new CalibrationData { CalType = "voltage", PercentageValue = "90", Description = "Point 5 (90%)", IsChecked = false };
            VoltageFivePoint.Add(Volt10point);
            VoltageFivePoint.Add(Volt30point);
            VoltageFivePoint.Add(Volt50point);
            VoltageFivePoint.Add(Volt70point);
            VoltageFivePoint.Add(Volt90point);

            // The current points are sent as -90, -40, 20, 45 and 90 percent, taken from
            // PercentageValue. CalType "current" selects the current percentage command in
            // Module_PropertyChanged.
            CalibrationData Curr10point = new CalibrationData { CalType = "current", PercentageValue = "-90", Description = "Point 1 (-90%)", IsChecked = false };
            CalibrationData Curr30point = new CalibrationData { CalType = "current", PercentageValue = "-40", Description = "Point 2 (-40%)", IsChecked = false };
            CalibrationData Curr50point = new CalibrationData { CalType = "current", PercentageValue = "20", Description = "Point 3 (20%)", IsChecked = false };
            CalibrationData Curr70point = new CalibrationData { CalType = "current", PercentageValue = "45", Description = "Point 4 (45%)", IsChecked = false };
            CalibrationData Curr90point = new CalibrationData { CalType = "current", PercentageValue = "90", Description = "Point 5 (90%)", IsChecked = false };

            CurrentFivePoint.Add(Curr10point);
            CurrentFivePoint.Add(Curr30point);
            CurrentFivePoint.Add(Curr50point);
            CurrentFivePoint.Add(Curr70point);
            CurrentFivePoint.Add(Curr90point);


            // Add all the calibration types to the combo box
            CalibrationListData VoltCalibration = new CalibrationListData { Description = "Voltage Calibration", IsChecked = true };
            // These Description texts are compared literally in OnCalculateCoeffCommand,
            // OnSetMeasuredCommand and CalibrationTypeChanged. Only "Voltage Calibration" and
            // "Current Calibration" match there, so the other five entries cause no action in
            // those methods.
            CalibrationListData CurrCalibration = new CalibrationListData { Description = "Current Calibration", IsChecked = false };
            CalibrationListData ExtProgVoltCalibration = new CalibrationListData { Description = "External Prog Voltage Calibration", IsChecked = false };
            CalibrationListData ExtProgCurrCalibration = new CalibrationListData { Description = "External Prog Current Calibration", IsChecked = false };
            CalibrationListData ExtProgOVPCalibration = new CalibrationListData { Description = "External Prog OVP Calibration", IsChecked = false };
            CalibrationListData IMONCalibration = new CalibrationListData { Description = "IMON Calibration", IsChecked = false };
            CalibrationListData VMONCalibration = new CalibrationListData { Description = "VMON Calibration", IsChecked = false };
            calibrationListDatas.Add(VoltCalibration);
            calibrationListDatas.Add(CurrCalibration);
            calibrationListDatas.Add(ExtProgVoltCalibration);
            calibrationListDatas.Add(ExtProgCurrCalibration);
            calibrationListDatas.Add(ExtProgOVPCalibration);
            calibrationListDatas.Add(IMONCalibration);
            calibrationListDatas.Add(VMONCalibration);
            SelectedCalibrationType = new CalibrationListData();
            // Starts on the voltage entry, which matches CalFivePoint being pointed at
            // VoltageFivePoint below.
            SelectedCalibrationType = calibrationListDatas[0];

            //Output Sense
            OutputSenseData Local = new OutputSenseData { Name = "LOCAL", ModeEnum = OutputSenseEnum.LOCAL, IsEnabled = true };
            // Name must equal the enum's ToString() text, because Module_PropertyChanged only
            // handles sense items whose Name is "LOCAL" or "REMOTE".
            OutputSenseData Remote = new OutputSenseData { Name = "REMOTE", ModeEnum = OutputSenseEnum.REMOTE, IsEnabled = false };
            OutputSenses.Add(Local);
            OutputSenses.Add(Remote);
            // Provisional selection; OutputSensesUIUpdate at the end of the constructor replaces
            // it with the mode the device reports.
            OutputSense = OutputSenses[0];

            CalFivePoint = new ObservableCollectionEx<CalibrationData>();
            // CalFivePoint now refers to the VoltageFivePoint instance itself. IsCalibrated
            // changes made through either reference show in both.
            CalFivePoint = VoltageFivePoint;
            // The calibration view stays hidden until OnValidatePasswordCommand succeeds.
            // ValidationMessage is fixed text, and only PasswordError changes with the input.
            CanBeViewed = false;
            PasswordError = false;
            ValidationMessage = "Invalid calibration password. Access denied";

            // Reads the active sense mode from the device, so the LOCAL/REMOTE check state matches
            // the unit when the screen opens.
            OutputSensesUIUpdate();
        }

        public ObservableCollectionEx<CalibrationData> CurrentFivePoint { get; set; }

        public ObservableCollectionEx<CalibrationListData> calibrationListDatas { get; set; }
        public ObservableCollectionEx<CalibrationData> VoltageFivePoint { get; set; }

        public ObservableCollectionEx<CalibrationData> CalFivePoint { get; set; }

        /// <summary>
        /// Setting this only raises PropertyChanged. IsVoltageCalibration, IsCurrentCalibration and
        /// CalFivePoint change only when CalibrationTypeChanged is called.
        /// </summary>
        public CalibrationListData SelectedCalibrationType
        {
            get
            { return _SelectedCalibrationType; }
            set
            {
                _SelectedCalibrationType = value;
                RaisePropertyChanged(nameof(SelectedCalibrationType));
            }
        }
        private CalibrationListData _SelectedCalibrationType;

        private bool _CanBeViewed { get; set; }
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool CanBeViewed
        {
            get { return _CanBeViewed; }
            set
            {
                if (_CanBeViewed != value)
                {
                    _CanBeViewed = value;
                    OnPropertyChanged(nameof(CanBeViewed));
                }
            }
        }

        /// <summary>
        /// Meter reading entered by the user. OnSetMeasuredCommand reads it and formats it with the
        /// invariant culture, so the decimal separator is always '.'.
        /// </summary>
        public double MeasuredValue { get; set; }

        public CommunityToolkit.Mvvm.Input.RelayCommand CalculateCoeffCommand { get; set; }
        public CommunityToolkit.Mvvm.Input.RelayCommand SaveCalCommand { get; set; }
        public CommunityToolkit.Mvvm.Input.RelayCommand SetMeasuredCommand { get; set; }
        public CommunityToolkit.Mvvm.Input.RelayCommand ValidatePasswordCommand { get; set; }
        public CommunityToolkit.Mvvm.Input.RelayCommand CalStateResetCommand { get; set; }
        private bool isVoltageCalibration { get; set; }
        /// <summary>
        /// Set only by CalibrationTypeChanged. Both this flag and IsCurrentCalibration start false,
        /// because the constructor does not call that method.
        /// </summary>
        public bool IsVoltageCalibration
        {
            get
            {
                return isVoltageCalibration;
            }
            set
            {
                isVoltageCalibration = value;
                RaisePropertyChanged(nameof(IsVoltageCalibration));
            }
        }
        private bool isCurrentCalibration { get; set; }
        public bool IsCurrentCalibration
        {
            get
            {
                return isCurrentCalibration;
            }
            set
            {
                isCurrentCalibration = value;
                RaisePropertyChanged(nameof(IsCurrentCalibration));
            }
        }

        /// <summary>
        /// The sense item currently taken as selected. Module_PropertyChanged tests this item's
        /// IsJustRead flag, not the flag of the item that raised the event.
        /// </summary>
        public OutputSenseData OutputSense
        {
            get { return _outputSense; }
            set
            {
                _outputSense = value;
                OnPropertyChanged(nameof(OutputSense));
            }
        }
        public ObservableCollectionEx<OutputSenseData> OutputSenses { get; set; }
        private string _CalibrationPassInput { get; set; }
        /// <summary>
        /// Raw text that OnValidatePasswordCommand parses as an integer.
        /// </summary>
        public string CalibrationPassInput
        {
            get { return _CalibrationPassInput; }
            set
            {
                if (_CalibrationPassInput != value)
                {
                    _CalibrationPassInput = value;
                    OnPropertyChanged(nameof(CalibrationPassInput));
                }
            }
        }

        private string _ValidationMessage { get; set; }
        public string ValidationMessage
        {
            get { return _ValidationMessage; }
            set
            {
                if (_ValidationMessage != value)
                {
                    _ValidationMessage = value;
                    OnPropertyChanged(nameof(ValidationMessage));
                }
            }
        }

        private bool _PasswordError { get; set; }
        /// <summary>
        /// Set true on any failed validation and false on success. It changes only when the value
        /// differs.
        /// </summary>
        public bool PasswordError
        {
            get { return _PasswordError; }
            set
            {
                if (_PasswordError != value)
                {
                    _PasswordError = value;
                    OnPropertyChanged(nameof(PasswordError));
                }
            }
        }

        public string CalProcedure { get; set; }
        /// <summary>
        /// One calibration point. CalType picks which percentage command is sent when the point is
        /// checked. IsChecked marks the active point. IsCalibrated is set once a measured value has
        /// been written for the point.
        /// </summary>
        public class CalibrationData : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
        {
            public CalibrationData() { }
            public string CalType { get; set; }
            public string PercentageValue { get; set; }

            public string Description { get; set; }
            public bool IsJustRead { get; set; }

            /// <summary>
            /// Backed by a private auto-property. Setting the same value again raises nothing, so
            /// re-checking an already checked point sends no command.
            /// </summary>
            private bool _isChecked { get; set; }
            public bool IsChecked
            {
                get { return _isChecked; }

                set
                {
                    if (_isChecked != value)
                    {
                        _isChecked = value;
                        OnPropertyChanged(nameof(IsChecked));
                    }
                }
            }

            private bool _IsCalibrated { get; set; }
            public bool IsCalibrated
            {
                get { return _IsCalibrated; }

                set
                {
                    if (_IsCalibrated != value)
                    {
                        _IsCalibrated = value;
                        OnPropertyChanged(nameof(IsCalibrated));
                    }
                }
            }

            public double MeasuredValue { get; set; }

            /// <summary>
            /// Copies Description, IsJustRead, PercentageValue, IsChecked and MeasuredValue. The
            /// copy's CalType stays null and its IsCalibrated stays false.
            /// </summary>
            public CalibrationData Clone()
            {
                return new CalibrationData
                {
                    Description = this.Description,
                    IsJustRead = this.IsJustRead,
                    PercentageValue = this.PercentageValue,
                    IsChecked = this.IsChecked,
                    MeasuredValue = this.MeasuredValue,
                };
            }
        }
        /// <summary>
        /// One entry of the calibration-type list. Only Description is used by the view model's
        /// logic.
        /// </summary>
        public class CalibrationListData : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
        {
            public CalibrationListData() { }
            private string _description { get; set; }
            public string Description
            {
                get { return _description; }

                set
                {
                    if (_description != value)
                    {
                        _description = value;
                        OnPropertyChanged(nameof(Description));
                    }
                }
            }

            public bool IsJustRead { get; set; }

            private bool _isChecked { get; set; }
            public bool IsChecked
            {
                get { return _isChecked; }

                set
                {
                    if (_isChecked != value)
                    {
                        _isChecked = value;
                        OnPropertyChanged(nameof(IsChecked));
                    }
                }
            }

            public CalibrationListData Clone()
            {
                return new CalibrationListData
                {
                    Description = this.Description,
                    IsJustRead = this.IsJustRead,
                    IsChecked = this.IsChecked,
                };
            }
        }
        /// <summary>
        /// One sense-mode option. Name doubles as the text sent to the device and as the key
        /// matched against the device's reply.
        /// </summary>
        public class OutputSenseData : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
        {
            public OutputSenseData() { }
            public string Name { get; set; }

            public OutputSenseEnum ModeEnum { get; set; }

            private bool _isChecked { get; set; }
            public bool IsChecked
            {
                get { return _isChecked; }

                set
                {
                    if (_isChecked != value)
                    {
                        _isChecked = value;
                        OnPropertyChanged(nameof(IsChecked));
                    }
                }
            }

            private bool _isEnabled { get; set; }
            public bool IsEnabled
            {
                get { return _isEnabled; }

                set
                {
                    if (_isEnabled != value)
                    {
                        _isEnabled = value;
                        OnPropertyChanged(nameof(IsEnabled));
                    }
                }
            }

            public bool IsJustRead { get; set; }
            /// <summary>
            /// Copies every settable property into a new instance.
            /// </summary>
            public OutputSenseData Clone()
            {
                return new OutputSenseData
                {
                    ModeEnum = this.ModeEnum,
                    IsJustRead = this.IsJustRead,
                    Name = this.Name,
                    IsChecked = this.IsChecked,
                    IsEnabled = this.IsEnabled,
                };
            }
        }

        /// <summary>
        /// int.Parse uses the default integer style, so surrounding whitespace and a sign are
        /// accepted, e.g. " 42 " parses as 42. Null, empty, non-numeric or out-of-range text throws
        /// and lands in the catch. A parse failure and a mismatch end the same way: view hidden and
        /// error shown.
        /// </summary>
        public void OnValidatePasswordCommand()
        {
            int CalibrationPass = 6867;
            int InputPass = 0;
            try
            {
                InputPass = int.Parse(CalibrationPassInput);
                if (CalibrationPass == InputPass)
                {
                    CanBeViewed = true;
                    PasswordError = false;
                }
                else
                {
                    CanBeViewed = false;
                    PasswordError = true;
                }
            }
            catch
            {
                CanBeViewed = false;
                PasswordError = true;
            }

        }
        /// <summary>
        /// Sends the coefficient calculation for the selected type only. Any other selection sends
        /// nothing. An exception from Write is not caught here.
        /// </summary>
        public void OnCalculateCoeffCommand()
        {
            if (SelectedCalibrationType.Description == "Current Calibration")
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CalculateCurrCoeff, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
            }
            else if (SelectedCalibrationType.Description == "Voltage Calibration")
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CalculateVoltCoeff, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
            }
        }

        /// <summary>
        /// Store is written before lock, in that order. Both are sent whatever calibration type is
        /// selected and however many points were set.
        /// </summary>
        public void OnSaveCalCommand()
        {
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CalStore, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CalLock, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
        }

        /// <summary>
        /// Acts on the first checked point of the list for the selected type. If no point is
        /// checked, it returns without writing. Other calibration types do nothing.
        /// </summary>
        public void OnSetMeasuredCommand()
        {
            if (SelectedCalibrationType.Description == "Current Calibration")
            {
                var calibrationDataCurrent = CurrentFivePoint.FirstOrDefault(x => x.IsChecked);
                if (calibrationDataCurrent == null)
                    return;
                // Takes the point number from the Description, e.g. "Point 4 (45%)" gives "4".
                // This relies on the "Point N (...)" layout set in the constructor.
                var PointNoCurr = calibrationDataCurrent.Description.Split(' ')[1];
                // The reading is stored on the point before the write is tried, so it stays on the
                // point even if Write throws.
                calibrationDataCurrent.MeasuredValue = MeasuredValue;
                try
                {
                    // The point number and the meter reading are added to the command with a space
                    // between them, e.g. "...3 1.234". The reading uses the invariant culture's
                    // number format. IsCalibrated is set only if Write does not throw.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CalCurr_5Point, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + PointNoCurr + " " + MeasuredValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    calibrationDataCurrent.IsCalibrated = true;
                }
                catch (Exception ex)
                {
                }
            }
            else if (SelectedCalibrationType.Description == "Voltage Calibration")
            {
                var calibrationDataVolt = VoltageFivePoint.FirstOrDefault(x => x.IsChecked);
                if (calibrationDataVolt == null)
                    return;
                // This branch does not copy MeasuredValue onto the point; only the command text
                // carries it.
                var PointNoVolt = calibrationDataVolt.Description.Split(' ')[1];
                try
                {
                    // Built like the current command, e.g. point 5 with a reading of 12.5 gives
                    // "...5 12.5". If Write throws, IsCalibrated stays false and the exception is
                    // dropped.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CalVolt_5Point, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + PointNoVolt + " " + MeasuredValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    calibrationDataVolt.IsCalibrated = true;
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Clears IsCalibrated only in the list CalFivePoint currently refers to. The other list,
        /// and every IsChecked and MeasuredValue, stay as they are.
        /// </summary>
        public void OnCalStateResetCommand()
        {
            foreach (var calibrationData in CalFivePoint)
            {
                calibrationData.IsCalibrated = false;
            }
        }
        /// <summary>
        /// Handles IsChecked changes only. The sender is cast to both item types, and the non-null
        /// result decides the branch.
        /// </summary>
        private void Module_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "IsChecked")
            {
                var calibrationDataItem = sender as CalibrationData;
                var outputItem = sender as OutputSenseData;


                // Only a change to checked sends a command. Unchecking a point sends nothing. The
                // percentage follows one space, e.g. "... 50".
                if (calibrationDataItem != null && calibrationDataItem.CalType == "voltage" && calibrationDataItem.IsChecked == true)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CalVoltagePercentage, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + calibrationDataItem.PercentageValue);
                    }
                    catch (Exception ex)
                    {
                        // If the write fails, the point is unchecked again. The resulting change
                        // event reaches this handler with IsChecked false and matches no branch.
                        calibrationDataItem.IsChecked = false;
                    }
                }
                else if (calibrationDataItem != null && calibrationDataItem.CalType == "current" && calibrationDataItem.IsChecked == true)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.CalCurrentPercentage, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + calibrationDataItem.PercentageValue);
                    }
                    catch (Exception ex)
                    { calibrationDataItem.IsChecked = false; }
                }
                else if (outputItem != null)
                {
                    // Filters out any sense item whose Name is not one of the two enum texts.
                    if (outputItem.Name == OutputSenseEnum.LOCAL.ToString() || outputItem.Name == OutputSenseEnum.REMOTE.ToString())
                    {
                        try
                        {
                            // A false flag means the change came from the user. The new mode is
                            // written, then read back through OutputSensesUIUpdate. That call
                            // changes IsChecked again and so re-enters this handler, but with the
                            // flags set.
                            if (OutputSense.IsJustRead == false)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputSense, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + outputItem.Name);
                                OutputSensesUIUpdate(); //Reading and Updating UI
                            }
                            // Clears the suppression on OutputSense after every sense event,
                            // whether or not a write was made.
                            OutputSense.IsJustRead = false;
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
        }

        private OutputSenseData _outputSense;

        /// <summary>
        /// The IsJustRead flags are set on every item before any IsChecked change, because each
        /// change runs Module_PropertyChanged, which skips the device write while
        /// OutputSense.IsJustRead is true. Matching ignores case, so a reply of "remote" selects
        /// the "REMOTE" item. With two items, the first non-matching item is the other option,
        /// which is unchecked before the matching one is checked. The flags are cleared afterwards
        /// so later user changes are written again.
        /// </summary>
        public void OutputSensesUIUpdate()
        {
            string responseData = ReadValue.ReadString(SelectedDevice, CommandNames.OutputSense);

            OutputSenses.ForEach(x => x.IsJustRead = true);
            OutputSenses.FirstOrDefault(x => x.Name.ToLower() != responseData.ToLower()).IsChecked = false;
            OutputSense = OutputSenses.FirstOrDefault(x => x.Name.ToLower() == responseData.ToLower());
            OutputSense.IsChecked = true;
            OutputSenses.ForEach(x => x.IsJustRead = false);
        }
        /// <summary>
        /// Points CalFivePoint at the shared list of the chosen type and sets the two visibility
        /// flags. Selecting any other type leaves CalFivePoint and both flags unchanged.
        /// </summary>
        public void CalibrationTypeChanged()
        {
            if (SelectedCalibrationType.Description == "Current Calibration")
            {
                IsCurrentCalibration = true;
                IsVoltageCalibration = false;
                CalFivePoint = new ObservableCollectionEx<CalibrationData>();

                // CalFivePoint now shares the CurrentFivePoint instance, so OnCalStateResetCommand
                // acts on the current points.
                CalFivePoint = CurrentFivePoint;
            }
            else if (SelectedCalibrationType.Description == "Voltage Calibration")
            {
                IsVoltageCalibration = true;
                IsCurrentCalibration = false;

                CalFivePoint = new ObservableCollectionEx<CalibrationData>();
                // Back to the shared voltage list, the same state the constructor sets up.
                CalFivePoint = VoltageFivePoint;
            }
        }
    }
}
