/*
 * Sets up the steady-state screen for one device. Field initializers create the worker and helper
 * objects, and the constructor stores the device and view, then connects the view model to the
 * rest of the program. Once built, the view model is reached in three ways: messenger messages
 * sent to its handlers, RelayCommands set both on its own properties and on the device's shared
 * model objects, and PropertyChanged events from the device's setting objects. SelectedDevice must
 * be assigned first, because almost every later step goes through it. After the wiring, the
 * constructor starts the stopwatches and the task loop, marks steady state as active, and builds
 * the live-command and PV simulation collections.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// Worker for reading settings. Its DoWork and RunWorkerCompleted handlers are attached in
        /// the constructor. BackgroundWorker raises RunWorkerCompleted on the thread that called
        /// RunWorkerAsync when that thread has a synchronization context, such as the WPF UI
        /// thread, so the completion handler can touch UI-bound state while DoWork cannot.
        /// </summary>
        private BackgroundWorker readResettingsworker = new BackgroundWorker();
        /// <summary>
        /// The field has the same name as its type, which C# allows. In instance code, a bare
        /// ReadValue refers to this per-instance object.
        /// </summary>
        private ReadValue ReadValue = new ReadValue();

        /// <summary>
        /// LEDBitValues Object
        /// </summary>
        private LEDBitValues lEDBitValues = new LEDBitValues();

        /// <summary>
        /// Starts as an empty string rather than null, so string operations on it before a real
        /// path is assigned do not throw.
        /// </summary>
        private string arrayPath = "";

        /// <summary>
        /// Starts as an empty string rather than null, so comparing it with a mode name before any
        /// mode is recorded gives a plain inequality instead of a null check.
        /// </summary>
        private String previousMode = "";

        /// <summary>
        /// Takes the device whose Module and DeviceParam are read throughout, and the view that is
        /// kept in userControl. A null device throws NullReferenceException as soon as its Module
        /// is reached a few statements below.
        /// </summary>
        public SteadyStateViewModel(DeviceModel device, UserControl view)
        {
            // FindResource searches the application resources and throws if no resource has the
            // key DefaultMode. The as cast yields null instead of throwing when the resource
            // exists but is not a DataTemplate.
            ContentControlDataTemplate = Application.Current.FindResource("DefaultMode") as DataTemplate;
            // Each instance gets its own token source. The token is stored so that code observing
            // CancelLiveUpdateToken sees cancellation once CancelLiveUpdate is cancelled.
            CancelLiveUpdate = new CancellationTokenSource();
            CancelLiveUpdateToken = CancelLiveUpdate.Token;
            SelectedDevice = device;
            userControl = view;
            // Each construction replaces the module's DeviceFault with a new object bound to this
            // device. Fault state held by an earlier DeviceFault is then no longer reachable
            // through the module.
            SelectedDevice.Module.DeviceFault = new DeviceFault(SelectedDevice);
            // Every new view model resets the PV simulation profile flag to not running, whatever
            // the flag held before.
            SelectedDevice.Module.PVSIMDeviceModel.IsProfileRunning = false;
            // DoWork runs on a thread-pool thread, so ReadResettingsworker_DoWork cannot update
            // WPF elements directly.
            readResettingsworker.DoWork += ReadResettingsworker_DoWork;
            readResettingsworker.RunWorkerCompleted += ReadResettingsworker_RunWorkerCompleted;
            // Removing the handler before adding it leaves exactly one subscription for this
            // instance. Removing a handler that is not attached does nothing. The delegate targets
            // this instance, so this does not detach handlers that an earlier view model added to
            // the same device.
            SelectedDevice.PropertyChanged -= SelectedDevice_PropertyChanged;
            SelectedDevice.PropertyChanged += SelectedDevice_PropertyChanged;
            TableVariablesToShow();
            updateRegulationModeListbox = new UpdateRegulationModeListbox();
            UpdateProgrammingTypeListbox = new UpdateProgrammingTypeListbox();
            UpdateBatteryTestMode = new UpdateBatteryTestMode();
            // Read position by position, the two lists pair up as (1,1), (1,2), (2,1), (2,2),
            // which covers every combination of 1 and 2.
            StringValue = new ObservableCollection<double>() { 1, 1, 2, 2 };
            ModuleValue = new ObservableCollection<double>() { 1, 2, 1, 2 };

            //Register Messeges and Commands
            WeakReferenceMessenger.Default.Register<UpdateRegModeListBoxMessageItem>(
                this,
                 (ob, item) =>
                {
                     // Handlers registered with WeakReferenceMessenger run synchronously on
                     // whichever thread sends the message. The messenger holds this recipient only
                     // weakly, so these registrations do not keep the view model alive. This
                     // handler ignores the message payload and only refreshes the listbox.
                     UpdateRegulationModeListBox();
                }
            );

            // Registering the same recipient twice for one message type on the default channel
            // throws, so each message type is registered only once in this list.
            WeakReferenceMessenger.Default.Register<UpdateProgrammingTypeListBoxMessageItem>(
                this,
                 (ob, item) =>
                {
                    // Like the regulation-mode handler, this one ignores the payload; the arrival
                    // of the message is the only trigger.
                    UpdateProgrammingTypeListBox();
                }
            );
            WeakReferenceMessenger.Default.Register<ReadSettingsMessegeItem>(
                this,
                 (ob, item) =>
                 {
                     // Unlike the listbox handlers, this one passes the message item on, so
                     // ReadSettingsOnConnect receives what the sender put in it.
                     ReadSettingsOnConnect(item);
                 }
                 );
            WeakReferenceMessenger.Default.Register<OperatingModeChangedMessageItem>(
                this,
                 (ob, item) =>
                 {
                     OnOperatingModeChanged(item);
                 }
                 );

            WeakReferenceMessenger.Default.Register<CloseDispatcherMessageItem>(
                this,
                 (ob, item) =>
                 {
                     CloseDispather(item);
                 }
                 );

            WeakReferenceMessenger.Default.Register<DataLoggingMessegeItem>(
                this,
                 (ob, item) =>
                 {
                     DataLogging(item);
                 }
                 );

            WeakReferenceMessenger.Default.Register<BatteryTestModeListBoxMessageItem>(
               this,
                (ob, item) =>
                {
                    // The battery-test listbox refresh also ignores the payload, matching the
                    // other two listbox handlers.
                    UpdateBatteryTestModeListBox();
                }
           );
            WeakReferenceMessenger.Default.Register<BatterySimTabChangedBoxMessageItem>(
                 this,
                  (ob, item) =>
                  {
                      onTabChanged(item);
                  }
             );

            WeakReferenceMessenger.Default.Register<WindowHeightMessageItem>(
                this,
                 (ob, item) =>
                {
                    OnWindowHeightChanged(item);
                }
            );

            WeakReferenceMessenger.Default.Register<CloseAllDialogs>(
                this,
                 (ob, item) =>
                {
                    ClearOpenedWindows(item);
                }
            );

            // These commands are stored on the shared BatterySimDeviceModel rather than on this
            // view model. Controls bound to the device model therefore call handlers of the view
            // model most recently built for this device, because each construction overwrites the
            // previous instance's commands.
            SelectedDevice.Module.BatterySimDeviceModel.RunProfileCommand = new RelayCommand(() =>
            {
                OnRunProfileCommand();
            });

            SelectedDevice.Module.BatterySimDeviceModel.StopProfileCommand = new RelayCommand(() =>
            {
                OnStopProfileCommand();
            });

            SelectedDevice.Module.BatterySimDeviceModel.PauseProfileCommand = new RelayCommand(() =>
            {
                OnPauseProfileCommand();
            });

            SelectedDevice.Module.BatterySimDeviceModel.SelectedDeviceCommand = new RelayCommand(() =>
            {
                OnSelectedDeviceCommand();
            });

            SelectedDevice.Module.BatterySimDeviceModel.LoadBatSimProfileCommand = new RelayCommand(() =>
            {
                OnLoadBatSimProfileCommand();
            });
            // The view model property holds the same RelayCommand object as the device model, not
            // a second command, so bindings to either one run OnLoadBatSimProfileCommand on this
            // instance.
            LoadBatSimProfileCommand = SelectedDevice.Module.BatterySimDeviceModel.LoadBatSimProfileCommand;

            SelectedDevice.Module.BatterySimDeviceModel.ViewBatSimTableDataCommand = new RelayCommand(() =>
            {
                OnViewBatSimTableData();
            });

            // The battery-test model's termination-current command is also overwritten per
            // construction and routes into getTermCurreEnableDetails here.
            SelectedDevice.Module.BatteryTestDeviceModel.EnableTerminationCurrentCommand = new RelayCommand(() =>
            {
                 getTermCurreEnableDetails();
            });

            // The view model and the device each get their own RelayCommand for starting data
            // logging. Both call OnStartDataLogging, so either binding takes the same path.
            StartDataLogCommand = new RelayCommand(() =>
            {
                OnStartDataLogging();
            });

            SelectedDevice.StartDataLogCommand = new RelayCommand(() =>
            {
                OnStartDataLogging();
            });

            RefreshSteadyStateCommand = new RelayCommand(() =>
            {
                OnRefresh();
            });

            ApplyPvSimSelectionCommand = new RelayCommand(() =>
            {
                OnApplyPvSimSelection();
            });

            ShowDetailsCommand = new RelayCommand(() =>
            {
                OnShowDetails();
            });

            // RefreshFaultDetailsCommand calls OnFaultTabChanged, so refreshing fault details and
            // changing to the fault tab run the same code.
            RefreshFaultDetailsCommand = new RelayCommand(() =>
            {
                OnFaultTabChanged();
            });

            SelectedDevice.Module.ShowDetailsCommand = new RelayCommand(() =>
            {
                OnShowDetails();
            });

            // Clearing faults is reachable through three separate commands: this view model's, the
            // module's and the device's. All three call OnClearFault on this instance.
            ClearFaultCommand = new RelayCommand(() =>
            {
                OnClearFault();
            });

            SelectedDevice.Module.ClearFaultCommand = new RelayCommand(() =>
            {
                OnClearFault();
            });

            SelectedDevice.ClearFaultCommand = new RelayCommand(() =>
            {
                OnClearFault();
            });

            // The device's GetFaultCommand routes to getSystFaultData. This is separate from
            // RefreshFault_Command below, which calls OnRefreshFault.
            SelectedDevice.GetFaultCommand = new RelayCommand(() =>
            {
                getSystFaultData();
            });



            RefreshFault_Command = new RelayCommand(() =>
            {
                OnRefreshFault();
            });

            LogFaultData_Command = new RelayCommand(() =>
            {
                LogFaultData();
            });

            LoadFaultDataFromFileCommand = new RelayCommand(() =>
            {
                OnLoadFaultDataFromFile();
            });

            // RelayCommand<string> passes the binding's CommandParameter on as a string. A null
            // parameter arrives as null, and a parameter of another type makes the toolkit command
            // throw when it executes.
            SaveSteadyStateToDeviceCommand = new RelayCommand<string>(parameter =>
            {
                OnSaveSteadyStateToDevice(parameter);
            });

            // Recall uses the same string-parameter shape as save, so both buttons can pass the
            // same kind of CommandParameter.
            RecallSteadyStateFromDeviceCommand = new RelayCommand<string>(parameter =>
            {
                OnRecallFromDevice(parameter);
            });

            UpdateSFLimitVisibilityCommand = new RelayCommand(() =>
            {
                UpdateSFLimitVisibility();
            });

            UpdateProtectVisibilityCommand = new RelayCommand(() =>
            {
                UpdateProtectVisibility();
            });

            LoadCurveCommand = new RelayCommand(() =>
            {
                OnLoadCurve();
            });

            // The PV simulation model's LoadCurveCommand calls Load, while this view model's
            // LoadCurveCommand above calls OnLoadCurve. The two are distinct paths despite sharing
            // a name.
            SelectedDevice.Module.PVSIMDeviceModel.LoadCurveCommand = new RelayCommand(() =>
            {
                Load();
            });

            LoadEn50530ConfigCommand = new RelayCommand(() =>
            {
                LoadENCoefficients();
            });

            ApplyPvSimArrayListChangesCommand = new RelayCommand(() =>
            {
                OnApplyPvSimArrayListChanges();
            });

            RefreshGraphCommand = new RelayCommand(() =>
            {
                OnRefreshGraph();
            });

            // Detaches timer_Tick from any timer already held in dataLogTimer before that field is
            // replaced, so the old timer stops calling into this handler.
            if (dataLogTimer != null)
            {
                dataLogTimer.Elapsed -= new System.Timers.ElapsedEventHandler(timer_Tick);
            }

            // A new System.Timers.Timer does not run until it is enabled or started. It raises
            // Elapsed on a thread-pool thread, so timer_Tick runs off the UI thread.
            dataLogTimer = new System.Timers.Timer();
            dataLogTimer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Tick);
            SaveRecallIndexList = new ObservableCollection<int>();

            // The loop bound is inclusive, so the list receives indices 0 through 7, eight entries
            // in all, for the save and recall selectors.
            for (int i = 0; i <= 7; i++)
            {
                SaveRecallIndexList.Add(i);
            }

            SelectedDevice.Module.BatteryTestDeviceModel.LoadBatTestProfileCommand = new RelayCommand(() =>
            {
                OnLoadBatTestProfile();
            });
            // As with the battery-sim load command, the view model property and the device model
            // share one command object.
            LoadBatTestProfileCommand = SelectedDevice.Module.BatteryTestDeviceModel.LoadBatTestProfileCommand;

            SelectedDevice.Module.BatteryTestDeviceModel.ViewBatTestProfileConfigCommand = new RelayCommand(() =>
            {
                OnViewBatTestCongigData();
            });

            // Initial engaged-time text, shaped as hours:minutes:seconds with no digits.
            BatteryTestEngagedTime = "--:--:--";
            // This block removes the handlers, and the later block adds them back, so each stays
            // attached once for this instance. The PV test-type, curve-type, Volt1, Volt2, OVP1
            // and OVP2 handlers are instead removed and re-added right away, side by side.
            SelectedDevice.Module.Volt.PropertyChanged -= Volt_PropertyChanged;
            SelectedDevice.Module.VoltHighLim.PropertyChanged -= VoltLimitHigh_PropertyChanged;
            SelectedDevice.Module.VoltLowLim.PropertyChanged -= VoltLimitLow_PropertyChanged;
            SelectedDevice.Module.Curr.PropertyChanged -= Curr_PropertyChanged;
            SelectedDevice.Module.CurrPositiveLim.PropertyChanged -= CurrPositive_PropertyChanged;
            SelectedDevice.Module.CurrNegativeLim.PropertyChanged -= CurrNeg_PropertyChanged;
            SelectedDevice.Module.OVP.PropertyChanged -= OVP_PropertyChanged;
            SelectedDevice.Module.OCP_Positive.PropertyChanged -= OCP_Positive_PropertyChanged;
            SelectedDevice.Module.OCP_Negative.PropertyChanged -= OCP_Negative_PropertyChanged;
            SelectedDevice.Module.Power.PropertyChanged -= Power_PropertyChanged;
            SelectedDevice.Module.CurrPositiveLim.PropertyChanged -= CurrPositive_PropertyChanged;
            SelectedDevice.Module.PowerPositiveLim.PropertyChanged -= PowerPositive_PropertyChanged;
            SelectedDevice.Module.PowerNegativeLim.PropertyChanged -= PowerNeg_PropertyChanged;
            SelectedDevice.Module.SinkResistance.PropertyChanged -= Resistance_PropertyChanged;
            SelectedDevice.Module.SinkResistanceSoftLimit.PropertyChanged -= ResistanceSoftLimit_PropertyChanged;
            SelectedDevice.Module.PropertyChanged -= Module_PropertyChanged;
            SelectedDevice.Module.RegDelay.PropertyChanged -= RegDelay_PropertyChanged;
            SelectedDevice.Module.VoltSoftLimit.PropertyChanged -= VoltSoftLimit_PropertyChanged;
            SelectedDevice.Module.PowerSoftLimitHigh.PropertyChanged -= PowerSoftLimitHigh_PropertyChanged;
            SelectedDevice.Module.PowerSoftLimitLow.PropertyChanged -= PowerSoftLimitLow_PropertyChanged;
            SelectedDevice.Module.SeriesResistance.PropertyChanged -= SeriesResistance_PropertyChanged;
            SelectedDevice.Module.OutputState.PropertyChanged -= OutputState_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.PropertyChanged -= BatteryTestChargeVolt_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.PropertyChanged -= BatteryTestChargeCurr_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.PropertyChanged -= BatteryTestDischargeVolt_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.PropertyChanged -= BatteryTestDischargeCurr_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.PropertyChanged -= BatteryTestTermCurr_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.PropertyChanged -= BatteryTestStopTime_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.PropertyChanged -= BatteryTestStopChargeCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.PropertyChanged -= BatteryTestStopDischargeCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.PropertyChanged -= BatteryTestStopChargeVoltage_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.PropertyChanged -= BatteryTestStopDischargeVoltage_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.PropertyChanged -= BatteryTestInitialCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.PropertyChanged -= BatteryTypeSelected_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.PropertyChanged -= BatterySimFullVolt_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.PropertyChanged -= BatterySimEmptyVolt_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.PropertyChanged -= BatterySimSeriesResistence_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.Capacity.PropertyChanged -= BatterySimCapacity_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.PropertyChanged -= BatterySimChargeCurrent_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.PropertyChanged -= BatterySimDischargeCurrent_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.PropertyChanged -= BatterySimInitialSOC_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.PropertyChanged -= BatterySimBatteriesInParallel_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.PropertyChanged -= BatterySimBatteriesInSeries_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.PropertyChanged -= BatterySimCutoffSOCHigh_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.PropertyChanged -= BatterySimCutoffSOCLow_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.PropertyChanged -= BatterySimCutoffCapacityHigh_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.PropertyChanged -= BatterySimCutoffCapacityLow_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.PropertyChanged -= SelectedBATSIMModel_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.PropertyChanged -= SelectedBatSimProfile_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.PropertyChanged -= CurveIrradiance_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.PropertyChanged -= CurveTemperature_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.PropertyChanged -= SourceRatedPowerDisplay_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.PropertyChanged -= SourceVoltage_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.PropertyChanged -= SourceRatedPowerLevel_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.PropertyChanged -= SourceSelectedTestType_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.PropertyChanged += SourceSelectedTestType_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.PropertyChanged -= SourceSelectedCurveType_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.PropertyChanged += SourceSelectedCurveType_PropertyChanged;
            SelectedDevice.Module.Volt1.PropertyChanged -= Volt1_PropertyChanged;
            SelectedDevice.Module.Volt1.PropertyChanged += Volt1_PropertyChanged;
            SelectedDevice.Module.Volt2.PropertyChanged -= Volt2_PropertyChanged;
            SelectedDevice.Module.Volt2.PropertyChanged += Volt2_PropertyChanged;
            SelectedDevice.Module.OVP1.PropertyChanged -= OVP1_PropertyChanged;
            SelectedDevice.Module.OVP1.PropertyChanged += OVP1_PropertyChanged;
            SelectedDevice.Module.OVP2.PropertyChanged -= OVP2_PropertyChanged;
            SelectedDevice.Module.OVP2.PropertyChanged += OVP2_PropertyChanged;

            // Attaches the handlers removed above. From here on, edits to these shared setting
            // objects raise events into this view model. The CurrSoftLimitHigh and
            // CurrSoftLimitLow handlers are added only in this block.
            SelectedDevice.Module.Volt.PropertyChanged += Volt_PropertyChanged;
            SelectedDevice.Module.Curr.PropertyChanged += Curr_PropertyChanged;
            SelectedDevice.Module.CurrPositiveLim.PropertyChanged += CurrPositive_PropertyChanged;
            SelectedDevice.Module.CurrNegativeLim.PropertyChanged += CurrNeg_PropertyChanged;
            SelectedDevice.Module.OVP.PropertyChanged += OVP_PropertyChanged;
            SelectedDevice.Module.OCP_Positive.PropertyChanged += OCP_Positive_PropertyChanged;
            SelectedDevice.Module.OCP_Negative.PropertyChanged += OCP_Negative_PropertyChanged;
            SelectedDevice.Module.Power.PropertyChanged += Power_PropertyChanged;
            SelectedDevice.Module.PowerPositiveLim.PropertyChanged += PowerPositive_PropertyChanged;
            SelectedDevice.Module.PowerNegativeLim.PropertyChanged += PowerNeg_PropertyChanged;
            SelectedDevice.Module.SinkResistance.PropertyChanged += Resistance_PropertyChanged;
            SelectedDevice.Module.SinkResistanceSoftLimit.PropertyChanged += ResistanceSoftLimit_PropertyChanged;
            SelectedDevice.Module.PropertyChanged += Module_PropertyChanged;
            SelectedDevice.Module.RegDelay.PropertyChanged += RegDelay_PropertyChanged;
            SelectedDevice.Module.VoltSoftLimit.PropertyChanged += VoltSoftLimit_PropertyChanged;
            SelectedDevice.Module.VoltHighLim.PropertyChanged += VoltLimitHigh_PropertyChanged;
            SelectedDevice.Module.VoltLowLim.PropertyChanged += VoltLimitLow_PropertyChanged;
            SelectedDevice.Module.CurrSoftLimitHigh.PropertyChanged += CurrSoftLimitHigh_PropertyChanged;
            SelectedDevice.Module.CurrSoftLimitLow.PropertyChanged += CurrSoftLimitLow_PropertyChanged;
            SelectedDevice.Module.PowerSoftLimitHigh.PropertyChanged += PowerSoftLimitHigh_PropertyChanged;
            SelectedDevice.Module.PowerSoftLimitLow.PropertyChanged += PowerSoftLimitLow_PropertyChanged;
            SelectedDevice.Module.SeriesResistance.PropertyChanged += SeriesResistance_PropertyChanged;
            SelectedDevice.Module.OutputState.PropertyChanged += OutputState_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.PropertyChanged += BatteryTestChargeVolt_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.PropertyChanged += BatteryTestChargeCurr_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.PropertyChanged += BatteryTestDischargeVolt_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.PropertyChanged += BatteryTestDischargeCurr_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.TermCurrent.PropertyChanged += BatteryTestTermCurr_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopTime.PropertyChanged += BatteryTestStopTime_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeCapacity.PropertyChanged += BatteryTestStopChargeCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeCapacity.PropertyChanged += BatteryTestStopDischargeCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopChargeVoltage.PropertyChanged += BatteryTestStopChargeVoltage_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.StopDischargeVoltage.PropertyChanged += BatteryTestStopDischargeVoltage_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.PropertyChanged += BatteryTestInitialCapacity_PropertyChanged;
            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.PropertyChanged += BatteryTypeSelected_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.PropertyChanged += BatterySimFullVolt_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.PropertyChanged += BatterySimEmptyVolt_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.PropertyChanged += BatterySimSeriesResistence_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.Capacity.PropertyChanged += BatterySimCapacity_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.PropertyChanged += BatterySimChargeCurrent_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.PropertyChanged += BatterySimDischargeCurrent_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.PropertyChanged += BatterySimInitialSOC_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.PropertyChanged += BatterySimBatteriesInParallel_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.PropertyChanged += BatterySimBatteriesInSeries_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.PropertyChanged += BatterySimCutoffSOCHigh_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.PropertyChanged += BatterySimCutoffSOCLow_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.PropertyChanged += BatterySimCutoffCapacityHigh_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.PropertyChanged += BatterySimCutoffCapacityLow_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.PropertyChanged += SelectedBATSIMModel_PropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.PropertyChanged += SelectedBatSimProfile_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.PropertyChanged += CurveIrradiance_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.PropertyChanged += CurveTemperature_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.PropertyChanged += SourceRatedPowerDisplay_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.PropertyChanged += SourceVoltage_PropertyChanged;
            SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.PropertyChanged += SourceRatedPowerLevel_PropertyChanged;
            // IncrementCheck is set to 1.0 before the task loop starts, so the loop sees this
            // value from its first pass.
            IncrementCheck = 1.0;
            // steadyStateStatusStopWatch is running before StartTaskLoop is called, while
            // updateStatusStopWatch is created and started only after that call returns.
            steadyStateStatusStopWatch = new Stopwatch();
            steadyStateStatusStopWatch.Start();
            StartTaskLoop();
            updateStatusStopWatch = new Stopwatch();
            updateStatusStopWatch.Start();
            // Marks steady state as active on the shared module, so other code reading the module
            // sees this view model's screen as in use.
            SelectedDevice.Module.IsSteadyStateActive = true;
            IsSFLimitVisible = false;
            IsProtectionVisible = false;
            GraphHeight = 287;
            TableModelHeight = 568;
            FillData();
            SOCPosition = "Left";
            RunText = "Run";
            // Builds the device's live SCPI list from its simulation parameters.
            // ParameterAccessType must equal Read or ReadWrite exactly, because the comparison is
            // case-sensitive, so any other spelling or a write-only access type is skipped.
            foreach (ProductSimulationParametersSimulationParameter item in SelectedDevice.DeviceParam.SimulationParameter)
            {
                if ((item.ParameterAccessType == "Read") || (item.ParameterAccessType == "ReadWrite"))
                {
                    // Names are lowered before the substring checks, so names containing list,
                    // pons or ramp are skipped whatever their case. For example, VoltRamp or
                    // SeqLIST would both be excluded.
                    if (!item.ParameterName.ToLower().Contains("list") && !item.ParameterName.ToLower().Contains("pons") && !item.ParameterName.ToLower().Contains("ramp"))
                    {
                        // New entries start with IsDatalog false. They are appended to whatever
                        // the device collection already holds; nothing here clears it first.
                        SelectedDevice.LiveSCPICommandsCollection.Add(new SCPIValueParams { CommandName = item.ParameterName, Command = item.GetSCPICommand, IsDatalog = false });
                    }
                }
            }

            // This property holds plain names and is separate from
            // SelectedDevice.LiveSCPICommandsCollection, which holds SCPIValueParams. These names
            // decide which device entries are flagged for live update in the loop below.
            LiveSCPICommandsCollection = new ObservableCollection<string>()
            {
                "MeasVoltage",
                "MeasCurrent",
                "MeasPower",
                "MeasEnergy",
                "MeasSOC",
                "MeasCapacity",
                "PvSimMeasMppt",
            };

            // Each device entry is compared with every name, ignoring case. An entry named
            // measvoltage matches MeasVoltage and gets both IsLiveUpdate and IsValueUpdated set to
            // true. Entries with no match are not touched here and keep whatever flags they
            // already had.
            foreach (SCPIValueParams scpicommands in SelectedDevice.LiveSCPICommandsCollection)
            {
                for (int i = 0; i < LiveSCPICommandsCollection.Count; i++)
                {
                    if (LiveSCPICommandsCollection[i].ToLower() == scpicommands.CommandName.ToLower())
                    {
                        scpicommands.IsLiveUpdate = true;
                        scpicommands.IsValueUpdated = true;
                    }
                }
            }

            // Three voltage options, each bounded by the MinValue and MaxValue of SourceVoltage.
            // Max starts at the maximum, Rated starts at the current value and is the one checked,
            // and Min starts at the minimum. All of these are read once, at construction.
            PvSimVoltageModes = new ObservableCollectionEx<RadNumericUpDownOptionItem>();
            PvSimVoltageModes.Add(new RadNumericUpDownOptionItem
            {
                Text = "Max (V)",
                Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue,
                MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue,
                MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue
            });
            PvSimVoltageModes.Add(new RadNumericUpDownOptionItem
            {
                Text = "Rated (V)",
                IsChecked = true,
                Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value,
                MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue,
                MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue
            });
            PvSimVoltageModes.Add(new RadNumericUpDownOptionItem
            {
                Text = "Min (V)",
                Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue,
                MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue,
                MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue

            });
            // Same remove-then-add pattern as the PropertyChanged handlers, applied to changes
            // inside the option items themselves, such as one of them being checked.
            PvSimVoltageModes.ItemPropertyChanged -= PvSimVoltageModes_ItemPropertyChanged;
            PvSimVoltageModes.ItemPropertyChanged += PvSimVoltageModes_ItemPropertyChanged;
            // These collections start empty rather than null, so bindings and later additions
            // always find an instance to work with.
            ArrayDataVar = new ObservableCollection<ArrayData>();
            CurveData = new ObservableCollection<PvCurveData>();
            eachStringData = new ObservableCollection<ArrayData>();
            eachmoduleData = new ObservableCollection<ArrayData>();
            finalIVCurveData = new ObservableCollection<ArrayData>();
            GraphParams = new ObservableCollection<PvSimSourceGraphParams>();
            PvSimSourArrayCurveIVCollection = new ObservableCollectionEx<IVData>();
            // Reading array data starts unchecked for every new view model.
            CanReadArrayDataChecked = false;
            // Item-level changes in the shared battery-sim configuration types are routed here.
            // Removing first keeps this instance subscribed only once.
            SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigTypes.ItemPropertyChanged -= BatSimConfigTypes_ItemPropertyChanged;
            SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigTypes.ItemPropertyChanged += BatSimConfigTypes_ItemPropertyChanged;
            // Password-gated content starts hidden with no error showing. ValidationMessage is
            // filled in now, so the text is ready whenever PasswordError is set.
            CanBeViewed = false;
            PasswordError = false;
            ValidationMessage = "Invalid password. Access denied";
            // The password command is created last, after all the state it reads has been
            // initialized above.
            ValidatePasswordCommand = new RelayCommand(() =>
            {
                OnValidatePasswordCommand();
            });
        }
    }
}
