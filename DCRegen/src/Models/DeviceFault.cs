/*
 * Turns hex and comma-separated device replies into fault flags, LED states and debug tables. The
 * hex parsers strip a '#H' or '0x' prefix, read the rest as hex and count a mask as active when
 * (mask & value) == mask. Fault lists are compared with their previous contents and rebuilt on the
 * UI dispatcher when a change is detected. Status and debug tables keep fixed rows whose Status or
 * Data text is overwritten. Per-module views copy shared source tables, so a source must hold a
 * module's reply before that module's combine method runs. The constructor builds every table and
 * loads a CSV of fault limits chosen by the device's voltage limit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Linq;
using System.Windows;
using Telerik.Windows.Diagrams.Core;
using Path = System.IO.Path;
using System.IO;

namespace DCRegen.Models
{
    /// <summary>
    /// The constructor creates each public collection except deviceStatuses, which stays null until
    /// assigned. The old/Current collection pairs are private scratch copies, used only for change
    /// detection inside the Get*Faults methods. Application.Current must exist whenever these
    /// methods run, because many of them, and the constructor itself, marshal work through its
    /// dispatcher.
    /// </summary>
    public class DeviceFault : ObservableObject
    {
        /// <summary>
        /// Holds the raw reply last passed to CheckFault, with its prefix, so a caller can still
        /// tell a '1:#H' reply from others after the check. No other method in the class writes it.
        /// </summary>
        public string LastFaultResponse { get; set; }

        /// <summary>
        /// The device whose replies are decoded. getLimitsData uses its CommunicationService,
        /// IsDemoDevice and DeviceInfo.ModelID. GetFaults reads Module.FaultList, and the
        /// getDebugFault_ModN methods read Module.ACInputLineStatus. The constructor calls
        /// getLimitsData and the getDebugFault methods, so these members must already be set when a
        /// DeviceFault is built.
        /// </summary>
        private DeviceModel selectedDevice;

        /// <summary>
        /// Folder holding the fault-limit CSV files, combined with a bare file name in
        /// getLimitsData. Because it is relative, it resolves against the process's current
        /// directory. Inside this class the name hides System.IO.Directory, so that type would need
        /// its full name here.
        /// </summary>
        private const string Directory = "Resources";

        private bool _isLoading;

        /// <summary>
        /// Like every notifying property in this class, the setter raises PropertyChanged on each
        /// assignment, even when the value is unchanged. The name string passed must match the
        /// property name exactly for bindings to refresh.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }


        private bool _hasFault;

        /// <summary>
        /// Written by CheckFault (only for '1:#H' replies), by UpdateDeviceStatus from the upper 32
        /// bits, and by UpdateDeviceStatustoUI for the LED_FLT_STAT key. Its value is whatever the
        /// latest of those calls set.
        /// </summary>
        public bool HasFault
        {
            get { return _hasFault; }
            set
            {
                _hasFault = value;
                OnPropertyChanged("HasFault");
            }
        }


        private bool _selectedFollowerFault;

        public bool SelectedFollowerFault
        {
            get { return _selectedFollowerFault; }
            set
            {
                _selectedFollowerFault = value;
                OnPropertyChanged("SelectedFollowerFault");
            }
        }


        private bool _isAvaialble_Module1;

        public bool IsAvaialble_Module1
        {
            get { return _isAvaialble_Module1; }
            set
            {
                _isAvaialble_Module1 = value;
                OnPropertyChanged("IsAvaialble_Module1");
            }
        }

        private bool _isAvaialble_Module2;

        public bool IsAvaialble_Module2
        {
            get { return _isAvaialble_Module2; }
            set
            {
                _isAvaialble_Module2 = value;
                OnPropertyChanged("IsAvaialble_Module2");
            }
        }

        private bool _isAvaialble_Module3;

        public bool IsAvaialble_Module3
        {
            get { return _isAvaialble_Module3; }
            set
            {
                _isAvaialble_Module3 = value;
                OnPropertyChanged("IsAvaialble_Module3");
            }
        }

        #region FAULT LIGHTS

        /// <summary>
        /// Set to true by GetFaults only when the reply carries the '1:#H' prefix.
        /// UpdateDeviceStatustoUI sets it to true or false for the 'Overvoltage Protection Fault'
        /// key. GetFaults never sets it back to false.
        /// </summary>
        private bool _isOVPFault;

        public bool IsOVPFault
        {
            get { return _isOVPFault; }
            set
            {
                _isOVPFault = value;
                OnPropertyChanged("IsOVPFault");
            }
        }
        /// <summary>
        /// Same writers as IsOVPFault, using the 'overcurrent protection fault' name in GetFaults
        /// and the 'OverCurrent Protection Fault' key in UpdateDeviceStatustoUI, where keys are
        /// matched case-sensitively.
        /// </summary>
        private bool _isOCPFault;

        public bool IsOCPFault
        {
            get { return _isOCPFault; }
            set
            {
                _isOCPFault = value;
                OnPropertyChanged("IsOCPFault");
            }
        }
        /// <summary>
        /// Summary flag with many writers. GetFaults sets it true for most named faults.
        /// UpdateDeviceStatustoUI writes it true or false for many LED keys, each write overwriting
        /// the last, so a clear bit processed after a set one leaves it false.
        /// </summary>
        private bool _isHardFault;

        public bool IsHardFault
        {
            get { return _isHardFault; }
            set
            {
                _isHardFault = value;
                OnPropertyChanged("IsHardFault");
            }
        }

        /// <summary>
        /// Set true by GetFaults for any of the three 'module N fault' names, together with the
        /// matching IsModuleNFault flag. No method in this class sets these back to false.
        /// </summary>
        private bool _isModuleFault;

        public bool IsModuleFault
        {
            get { return _isModuleFault; }
            set
            {
                _isModuleFault = value;
                OnPropertyChanged("IsModuleFault");
            }
        }

        private bool _isModule1Fault;

        public bool IsModule1Fault
        {
            get { return _isModule1Fault; }
            set
            {
                _isModule1Fault = value;
                OnPropertyChanged("IsModule1Fault");
            }
        }

        private bool _isModule2Fault;

        public bool IsModule2Fault
        {
            get { return _isModule2Fault; }
            set
            {
                _isModule2Fault = value;
                OnPropertyChanged("IsModule2Fault");
            }
        }

        private bool _isModule3Fault;

        public bool IsModule3Fault
        {
            get { return _isModule3Fault; }
            set
            {
                _isModule3Fault = value;
                OnPropertyChanged("IsModule3Fault");
            }
        }

        /// <summary>
        /// Set true by GetFaults, together with the per-module OTP flag, for the 'module N over
        /// temperature fault' names. No method here clears it.
        /// </summary>
        private bool _isModuleOTP_Fault;

        public bool IsModuleOTP_Fault
        {
            get { return _isModuleOTP_Fault; }
            set
            {
                _isModuleOTP_Fault = value;
                OnPropertyChanged("IsModuleOTP_Fault");
            }
        }

        private bool _isModule1OTP_Fault;

        public bool IsModule1OTP_Fault
        {
            get { return _isModule1OTP_Fault; }
            set
            {
                _isModule1OTP_Fault = value;
                OnPropertyChanged("IsModule1OTP_Fault");
            }
        }

        private bool _isModule2OTP_Fault;

        public bool IsModule2OTP_Fault
        {
            get { return _isModule2OTP_Fault; }
            set
            {
                _isModule2OTP_Fault = value;
                OnPropertyChanged("IsModule2OTP_Fault");
            }
        }

        private bool _isModule3OTP_Fault;

        public bool IsModule3OTP_Fault
        {
            get { return _isModule3OTP_Fault; }
            set
            {
                _isModule3OTP_Fault = value;
                OnPropertyChanged("IsModule3OTP_Fault");
            }
        }

        /// <summary>
        /// Set true only by the 'foldback fault' case in GetFaults, together with IsHardFault.
        /// </summary>
        private bool _isRegulationFault;

        public bool IsRegulationFault
        {
            get { return _isRegulationFault; }
            set
            {
                _isRegulationFault = value;
                OnPropertyChanged("IsRegulationFault");
            }
        }
        /// <summary>
        /// Set true by GetFaults for 'external shutdown' on '1:#H' replies, and to true or false by
        /// UpdateDeviceStatustoUI for the 'External Shutdown' key.
        /// </summary>
        private bool _isInhibitFault;

        public bool IsInhibitFault
        {
            get { return _isInhibitFault; }
            set
            {
                _isInhibitFault = value;
                OnPropertyChanged("IsInhibitFault");
            }
        }

        #endregion

        #region LEDS

        /// <summary>
        /// Private auto-properties act as backing stores for the notifying LED properties. The
        /// public setters raise PropertyChanged; the private ones do not.
        /// </summary>
        private bool _LED_OUTP_STAT { get; set; }
        public bool LED_OUTP_STAT
        {
            get { return _LED_OUTP_STAT; }
            set { _LED_OUTP_STAT = value; OnPropertyChanged("LED_OUTP_STAT"); }
        }
        private bool _LED_REM_STAT { get; set; }
        public bool LED_REM_STAT
        {
            get { return _LED_REM_STAT; }
            set { _LED_REM_STAT = value; OnPropertyChanged("LED_REM_STAT"); }
        }
        private bool _LED_FLT_STAT { get; set; }
        public bool LED_FLT_STAT
        {
            get { return _LED_FLT_STAT; }
            set { _LED_FLT_STAT = value; OnPropertyChanged("LED_FLT_STAT"); }
        }
        private bool _LED_CP_STAT { get; set; }
        public bool LED_CP_STAT
        {
            get { return _LED_CP_STAT; }
            set { _LED_CP_STAT = value; OnPropertyChanged("LED_CP_STAT"); }
        }
        private bool _LED_CC_STAT { get; set; }
        public bool LED_CC_STAT
        {
            get { return _LED_CC_STAT; }
            set { _LED_CC_STAT = value; OnPropertyChanged("LED_CC_STAT"); }
        }
        private bool _LED_CV_STAT { get; set; }
        public bool LED_CV_STAT
        {
            get { return _LED_CV_STAT; }
            set { _LED_CV_STAT = value; OnPropertyChanged("LED_CV_STAT"); }
        }
        /// <summary>
        /// From here down, the LED and system properties are plain auto-properties.
        /// UpdateDeviceStatustoUI writes them but raises no PropertyChanged, so a view sees a new
        /// value only when it reads the property again.
        /// </summary>
        public bool LED_LXI_STAT { get; set; }
        public bool LED_MST_EN { get; set; }
        public bool LED_SERIES_CH { get; set; }

        public bool LED_PARALLEL_CH { get; set; }
        public bool LED_MULTI_CH { get; set; }
        public bool SYST_REMOTE_LOCAL { get; set; }
        public bool SYST_OUTP_SENSE { get; set; }
        public bool Firmware_Update_Mode { get; set; }

        /// <summary>
        /// Source of (key, mask) pairs walked by UpdateDeviceStatus. Each key is dispatched by
        /// exact string match in UpdateDeviceStatustoUI, so a key with no case there is still
        /// tested but changes nothing.
        /// </summary>
        LEDBitValues lEDBitValues = new LEDBitValues();


        #endregion

        #region
        /// <summary>
        /// Module fault masks keyed by text. GetModuleFaults shows each whole key in the module
        /// columns. GetModule_1/2/3Faults split the key on commas into name, explanation and
        /// actions, so every key needs at least three comma-separated parts. Values are hex
        /// strings, with or without '0x'.
        /// </summary>
        private ModuleFaultBitValues moduleFaultBitValues = new ModuleFaultBitValues();

        /// <summary>
        /// Over-temperature masks. Keys are used as plain names, and values are hex strings parsed
        /// after removing '0x'.
        /// </summary>
        private ModuleOTPFaultBitValues moduleOTPFaultBitValues = new ModuleOTPFaultBitValues();

        /// <summary>
        /// Regulation fault masks. GetRegulationFaults reads Key[0] as the name and Key[1] as the
        /// explanation, and turns Value into text with ToString before parsing it back.
        /// </summary>
        private RegulationFaultBitValues regulationFaultBitValues = new RegulationFaultBitValues();

        #endregion

        #region List


        /// <summary>
        /// Rebuilt from moduleFaultBitValues at the start of each successful GetModuleFaults call:
        /// one row per mask, with the key copied into all three module columns.
        /// </summary>
        public List<ModuleFaultItem> ModuleFaultList { get; set; }
        /// <summary>
        /// Shared scratch list that each GetModule_NFaults call clears and refills before its
        /// dispatcher work, so its contents reflect whichever of those methods ran last.
        /// </summary>
        public List<ModuleFaultNewItem> ModuleFaultList_New { get; set; }
        public List<ModuleFaultItem> Module_OTP_FaultList { get; set; }
        public List<FaultItem> RegulationFaultList { get; set; }
        /// <summary>
        /// Filled by getFaultCommandList, which the constructor does not call.
        /// </summary>
        public List<FultCommandItem> FultCommandList { get; set; }
        /// <summary>
        /// DebugModule1_Fault holds every PFC, DAB and buck fault row for module 1 with its limit.
        /// DebugModule1_FaultShow is the filtered view built by getDebug_Mod1FaultData, holding
        /// only active rows with their measured data. The Mod2 and Mod3 pairs follow the same
        /// split.
        /// </summary>
        public ObservableCollection<ModuleDebugFaultItem> DebugModule1_Fault { get; set; }
        public ObservableCollection<ModuleDebugFaultItem> DebugModule1_FaultShow { get; set; }
        public ObservableCollection<ModuleDebugFaultItem> DebugModule2_FaultShow { get; set; }
        public ObservableCollection<ModuleDebugFaultItem> DebugModule3_FaultShow { get; set; }
        /// <summary>
        /// Shared source tables for all three modules. GetPFCFaults, GetDABFaults and GetBUCKFaults
        /// overwrite their Status text, and getDebugFault_Mod1/2/3 copy them into the per-module
        /// lists.
        /// </summary>
        public ObservableCollection<ModuleDebugFaultItem> PFC_Faults { get; set; }
        public ObservableCollection<ModuleDebugFaultItem> DAB_Faults { get; set; }
        public ObservableCollection<ModuleDebugFaultItem> BUCK_Faults { get; set; }
        public ObservableCollection<ModuleDebugFaultItem> DebugModule2_Fault { get; set; }
        public ObservableCollection<ModuleDebugFaultItem> DebugModule3_Fault { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> DebugPrimary_Status { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> DebugSecondary_Status { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> Debug_Status_Mod1 { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> Debug_Status_Mod2 { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> Debug_Status_Mod3 { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> CNTLSIG_REGS { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> MOD_GOOD_STATUS { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> PRI_SEC_MOD_STATUS { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> MOD_FLT_REGS { get; set; }
        public ObservableCollection<ModuleDebugStatusItem> System_Status { get; set; }
        /// <summary>
        /// Fifteen fixed rows, matched by position rather than by name to the comma-separated
        /// values that GetSystem_Data writes.
        /// </summary>
        public ObservableCollection<ModuleDebugDataItem> System_Data { get; set; }
        public ObservableCollection<ModuleDebugDataItem> DebugData_Mod1 { get; set; }
        public ObservableCollection<ModuleDebugDataItem> DebugData_Mod2 { get; set; }
        public ObservableCollection<ModuleDebugDataItem> DebugData_Mod3 { get; set; }
        /// <summary>
        /// These five log tables feed all three modules. GetDebugLogData_Mod1, _Mod2 and _Mod3 each
        /// copy from them, so they hold whichever module's log replies were parsed last.
        /// </summary>
        public ObservableCollection<ModuleDebugDataItem> PrimaryLog_Data_Mod1 { get; set; }
        public ObservableCollection<ModuleDebugDataItem> PrimaryDABLog_Data_Mod1 { get; set; }
        public ObservableCollection<ModuleDebugDataItem> SecondaryBUCKLog_Data_Mod1 { get; set; }
        public ObservableCollection<ModuleDebugDataItem> PrimaryTemperatureLog_Data_Mod1 { get; set; }
        public ObservableCollection<ModuleDebugDataItem> SecondaryTemperatureLog_Data_Mod1 { get; set; }
        public ObservableCollection<DebugFaultItem> DebugFault_Data_Mod1 { get; set; }
        public ObservableCollection<DebugFaultItem> DebugFault_Data_Mod2 { get; set; }
        public ObservableCollection<DebugFaultItem> DebugFault_Data_Mod3 { get; set; }
        /// <summary>
        /// Empty until GetSystemState, GetPrimaryState and GetSecondaryState parse a reply.
        /// Module1State to Module3State are copies that GetModule_NState makes from PrimaryState
        /// and SecondaryState.
        /// </summary>
        public ObservableCollection<StateItem> SystemState { get; set; }
        public ObservableCollection<StateItem> PrimaryState { get; set; }
        public ObservableCollection<StateItem> SecondaryState { get; set; }
        public ObservableCollection<StateItem> Module1State { get; set; }
        public ObservableCollection<StateItem> Module2State { get; set; }
        public ObservableCollection<StateItem> Module3State { get; set; }
        public ObservableCollection<DeviceStatus> deviceStatuses { get; set; }
        /// <summary>
        /// Faults is the shown list. oldFaultData is a copy taken at the start of GetFaults, and
        /// CurrentFaultData is the freshly decoded set compared against it before Faults is
        /// rebuilt. The same shown/old/current triple exists below for module, module OTP and
        /// regulation faults.
        /// </summary>
        public ObservableCollection<FaultItem> Faults { get; set; }
        private ObservableCollection<FaultItem> oldFaultData { get; set; }
        private ObservableCollection<FaultItem> CurrentFaultData { get; set; }
        public ObservableCollection<ModuleFaultItem> ModuleFaults { get; set; }
        private ObservableCollection<ModuleFaultItem> oldModuleFaultData { get; set; }
        private ObservableCollection<ModuleFaultItem> CurrentModuleFaultData { get; set; }
        public ObservableCollection<ModuleFaultItem> Module_OTP_Faults { get; set; }
        private ObservableCollection<ModuleFaultItem> oldModule_OTP_FaultData { get; set; }
        private ObservableCollection<ModuleFaultItem> CurrentModule_OTP_FaultData { get; set; }
        public ObservableCollection<FaultItem> Regulation_Faults { get; set; }
        private ObservableCollection<FaultItem> oldRegulation_FaultData { get; set; }
        private ObservableCollection<FaultItem> CurrentRegulation_FaultData { get; set; }


        public ObservableCollection<ModuleFaultNewItem> ModuleFaults_New { get; set; }
        /// <summary>
        /// Per-module fault lists, each filled by GetModule_1Faults, GetModule_2Faults or
        /// GetModule_3Faults from a single reply.
        /// </summary>
        public ObservableCollection<ModuleFaultNewItem> Module_1_Faults { get; set; }

        public ObservableCollection<ModuleFaultNewItem> Module_2_Faults { get; set; }

        public ObservableCollection<ModuleFaultNewItem> Module_3_Faults { get; set; }

        /// <summary>
        /// Per-module over-temperature lists filled by GetModuleOTPFaults_1/2/3. Their rows carry a
        /// Module tag naming the list.
        /// </summary>
        public ObservableCollection<ModuleFaultNewItem> Module_OTP_Faults_1 { get; set; }
        public ObservableCollection<ModuleFaultNewItem> Module_OTP_Faults_2 { get; set; }

        public ObservableCollection<ModuleFaultNewItem> Module_OTP_Faults_3 { get; set; }
        /// <summary>
        /// Rows of FaultType, FaultName, LowLineLimit and HighLineLimit read from a CSV by
        /// getLimitsData, which replaces this list instance on success.
        /// </summary>
        public List<FaultDataLimitItem> FaultDataLimitList { get; set; }


        #endregion

        /// <summary>
        /// Builds every table in dependency order. A combined or copied table is always created and
        /// filled after its sources, because the copy methods read whatever the sources hold at
        /// that moment. Construction also performs a device read through getLimitsData, which can
        /// show a dialog if it fails.
        /// </summary>
        public DeviceFault(DeviceModel Device)
        {
            selectedDevice = Device;
            Faults = new ObservableCollection<FaultItem>();
            ModuleFaults = new ObservableCollection<ModuleFaultItem>();
            Module_OTP_Faults = new ObservableCollection<ModuleFaultItem>();
            ModuleFaultList = new List<ModuleFaultItem>();
            Module_OTP_FaultList = new List<ModuleFaultItem>();
            Regulation_Faults = new ObservableCollection<FaultItem>();
            RegulationFaultList = new List<FaultItem>();
            ModuleFaultList_New = new List<ModuleFaultNewItem>();
            ModuleFaults_New = new ObservableCollection<ModuleFaultNewItem>();
            Module_1_Faults = new ObservableCollection<ModuleFaultNewItem>();
            Module_2_Faults = new ObservableCollection<ModuleFaultNewItem>();
            Module_3_Faults = new ObservableCollection<ModuleFaultNewItem>();
            Module_OTP_Faults_1 = new ObservableCollection<ModuleFaultNewItem>();
            Module_OTP_Faults_2 = new ObservableCollection<ModuleFaultNewItem>();
            Module_OTP_Faults_3 = new ObservableCollection<ModuleFaultNewItem>();
            FultCommandList = new List<FultCommandItem>();
            FaultDataLimitList = new List<FaultDataLimitItem>();
            // This must run before getDebugFault_Mod1/2/3 further down. Those methods look up each
            // fault's limit in FaultDataLimitList, and a fault with no matching row gets no limit.
            getLimitsData();
            DebugFault_Data_Mod1 = new ObservableCollection<DebugFaultItem>();
            DebugFault_Data_Mod2 = new ObservableCollection<DebugFaultItem>();
            DebugFault_Data_Mod3 = new ObservableCollection<DebugFaultItem>();
            CNTLSIG_REGS = new ObservableCollection<ModuleDebugStatusItem>();
            // The four register tables must be filled before GetSystem_StatusItems copies them a
            // few lines below. At this point every Status is empty text.
            AddCNTLSIG_REGSItems();
            MOD_GOOD_STATUS = new ObservableCollection<ModuleDebugStatusItem>();
            AddMOD_GOOD_STATUSItems();
            PRI_SEC_MOD_STATUS = new ObservableCollection<ModuleDebugStatusItem>();
            AddPRI_SEC_MOD_STATUSItems();
            MOD_FLT_REGS = new ObservableCollection<ModuleDebugStatusItem>();
            AddMOD_FLT_REGSItems();
            System_Status = new ObservableCollection<ModuleDebugStatusItem>();
            GetSystem_StatusItems();
            System_Data = new ObservableCollection<ModuleDebugDataItem>();
            AddSystem_DataItems();
            // The PFC, DAB and buck tables are filled before the getDebugFault_ModN calls, which
            // copy their rows and look up a limit for each.
            PFC_Faults = new ObservableCollection<ModuleDebugFaultItem>();
            AddPFC_Fault();
            DAB_Faults = new ObservableCollection<ModuleDebugFaultItem>();
            AddDAB_Faults();
            BUCK_Faults = new ObservableCollection<ModuleDebugFaultItem>();
            AddBUCK_Fault();
            // DebugModule1_Fault and the three Show lists are created before getDebugFault_Mod1
            // fills the first. The Show lists stay empty until getDebug_ModNFaultData runs.
            DebugModule1_Fault = new ObservableCollection<ModuleDebugFaultItem>();
            DebugModule1_FaultShow = new ObservableCollection<ModuleDebugFaultItem>();
            DebugModule2_FaultShow = new ObservableCollection<ModuleDebugFaultItem>();
            DebugModule3_FaultShow = new ObservableCollection<ModuleDebugFaultItem>();
            getDebugFault_Mod1();
            DebugModule2_Fault = new ObservableCollection<ModuleDebugFaultItem>();
            getDebugFault_Mod2();
            DebugModule3_Fault = new ObservableCollection<ModuleDebugFaultItem>();
            getDebugFault_Mod3();
            // The primary and secondary status tables are filled before getDebugStatus_Mod1/2/3
            // combine them.
            DebugPrimary_Status = new ObservableCollection<ModuleDebugStatusItem>();
            AddPrimaryDebug_Status();
            DebugSecondary_Status = new ObservableCollection<ModuleDebugStatusItem>();
            AddSecondaryDebug_Status();
            Debug_Status_Mod1 = new ObservableCollection<ModuleDebugStatusItem>();
            getDebugStatus_Mod1();
            Debug_Status_Mod2 = new ObservableCollection<ModuleDebugStatusItem>();
            getDebugStatus_Mod2();
            Debug_Status_Mod3 = new ObservableCollection<ModuleDebugStatusItem>();
            getDebugStatus_Mod3();
            // The five log tables are filled before GetDebugLogData_Mod1/2/3 copy them, so each
            // DebugData list starts with every row and empty Data.
            PrimaryLog_Data_Mod1 = new ObservableCollection<ModuleDebugDataItem>();
            AddPrimaryLog_Data();
            PrimaryDABLog_Data_Mod1 = new ObservableCollection<ModuleDebugDataItem>();
            AddPrimaryDABLog_Data();
            SecondaryBUCKLog_Data_Mod1 = new ObservableCollection<ModuleDebugDataItem>();
            AddSecondaryBUCKLog_Data();
            PrimaryTemperatureLog_Data_Mod1 = new ObservableCollection<ModuleDebugDataItem>();
            AddPrimaryTempLog_Data();
            SecondaryTemperatureLog_Data_Mod1 = new ObservableCollection<ModuleDebugDataItem>();
            AddSecondaryTempLog_Data();
            DebugData_Mod1 = new ObservableCollection<ModuleDebugDataItem>();
            GetDebugLogData_Mod1();
            DebugData_Mod2 = new ObservableCollection<ModuleDebugDataItem>();
            GetDebugLogData_Mod2();
            DebugData_Mod3 = new ObservableCollection<ModuleDebugDataItem>();
            GetDebugLogData_Mod3();
            SystemState = new ObservableCollection<StateItem>();
            PrimaryState = new ObservableCollection<StateItem>();
            SecondaryState = new ObservableCollection<StateItem>();
            Module1State = new ObservableCollection<StateItem>();
            Module2State = new ObservableCollection<StateItem>();
            Module3State = new ObservableCollection<StateItem>();
        }

        #region GetData
        /// <summary>
        /// Loads FaultDataLimitList from a CSV in Directory. The file name is chosen from the
        /// module voltage limit the device reports, and for 80 V also from its current limit. Any
        /// exception, from the device read, the number conversion, the file read or a short CSV
        /// line, is caught and reported in a dialog rather than thrown.
        /// </summary>
        public void getLimitsData()
        {
            try
            {
                string fileName = "";
                // The query is sent without updating the bus monitor. For a demo device,
                // DeviceValue is overwritten below by model ID, but IsOperationSuccessful still
                // comes from this read.
                var value = selectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("CAL:MOD:VOLT:LIM?");
                // Demo devices get a fixed voltage-limit string for each group of model IDs. A
                // model ID outside these groups keeps the reply it received.
                if (selectedDevice.IsDemoDevice)
                {
                    if (selectedDevice.DeviceInfo.ModelID == "MIB600" || selectedDevice.DeviceInfo.ModelID == "MIB1500" || selectedDevice.DeviceInfo.ModelID == "MIB2000")
                    {
                        value.DeviceValue = "600";
                    }
                    else if (selectedDevice.DeviceInfo.ModelID == "MIB800")
                    {
                        value.DeviceValue = "800";
                    }
                    else if (selectedDevice.DeviceInfo.ModelID == "MIB400" || selectedDevice.DeviceInfo.ModelID == "MIB1200")
                    {
                        value.DeviceValue = "400";
                    }
                    else if (selectedDevice.DeviceInfo.ModelID == "MIB80")
                    {
                        value.DeviceValue = "80";
                    }
                }
                // If the read failed, or the value matches none of the branches below, fileName
                // stays empty and the file read at the path built from it throws, ending in the
                // generic 'File Read Error' dialog.
                if (value.IsOperationSuccessful)
                {
                    if (Convert.ToDouble(value.DeviceValue) == 600 || Convert.ToDouble(value.DeviceValue) == 500 || (Convert.ToDouble(value.DeviceValue) > 666 && Convert.ToDouble(value.DeviceValue) < 667))
                    {
                        fileName = "ModuleFaultLimits_600V.csv";
                    }
                    else if (Convert.ToDouble(value.DeviceValue) == 800)
                    {
                        fileName = "ModuleFaultLimits_800V.csv";
                    }
                    else if (Convert.ToDouble(value.DeviceValue) == 400)
                    {
                        fileName = "ModuleFaultLimits_400V.csv";
                    }
                    else if (Convert.ToDouble(value.DeviceValue) == 80)
                    {
                        // For an 80 V limit, the module current limit decides between two files.
                        // Exactly 80 selects the _SER file; any other successfully read value
                        // selects the plain 80 V file. If this second read fails, no file name is
                        // set.
                        var currVal = selectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("CAL:MOD:CURR:LIM?");
                        if (currVal.IsOperationSuccessful)
                        {
                            if (Convert.ToDouble(currVal.DeviceValue) == 80)
                            {
                                fileName = "ModuleFaultLimits_80V_SER.csv";
                            }
                            else
                            {
                                fileName = "ModuleFaultLimits_80V.csv";
                            }
                        }
                    }
                }
                // The whole file is read before the list is touched, so a missing or locked file
                // leaves FaultDataLimitList unchanged.
                string[] data = File.ReadAllLines(Path.Combine(Directory, fileName));
                string[] cells = new string[] { };
                // Clearing runs on the UI thread through the dispatcher. After this point, a
                // failure while splitting lines leaves the old list instance empty.
                Application.Current.Dispatcher.Invoke(delegate { FaultDataLimitList.Clear(); });




                var res = new List<FaultDataLimitItem>();

                // Every line becomes one row, including a header line if the file has one. Each
                // line needs at least four comma-separated cells; a blank or short line throws
                // IndexOutOfRangeException and the whole load goes to the catch. Extra cells are
                // ignored and each cell is trimmed. For example, 'PFC Fault,Ir over current
                // fault,10,12' gives FaultType 'PFC Fault', a low-line limit '10' and a high-line
                // limit '12'.
                foreach (string item in data)
                {
                    cells = item.Split(",");
                    res.Add(new FaultDataLimitItem { FaultType = cells[0].Trim(), FaultName = cells[1].Trim(), LowLineLimit = cells[2].Trim(), HighLineLimit = cells[3].Trim() });


                }
                // The list is swapped for a new instance rather than refilled, so code holding the
                // earlier reference keeps the cleared old list. Readers should always go through
                // the property.
                Application.Current.Dispatcher.Invoke(delegate { FaultDataLimitList = res; });
            }
            catch (Exception ex)
            {
                // Failures are sorted by lower-cased message text, so the choice depends on the
                // wording of the exception messages. A file locked by another process gets its own
                // dialog, a matching number-format message gets 'Invalid File Data', and anything
                // else gets 'File Read Error'. Each dialog is shown through the dispatcher, owned
                // by the main window, and nothing is rethrown.
                if (ex.Message.ToLower().Contains("it is being used by another process".ToLower()))
                {
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters { Content = "Cannot read file.!" + Environment.NewLine + "it is being used by another process", Owner = Application.Current.MainWindow });
                    });
                }
                else if (ex.Message.ToLower().Contains("Input string was not in a correct format".ToLower()))
                {
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters { Content = "Invalid File Data", Owner = Application.Current.MainWindow });
                    });

                }
                else
                {
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters { Content = "File Read Error", Owner = Application.Current.MainWindow });
                    });

                }

            }
        }

        /// <summary>
        /// Decodes a top-level fault reply against selectedDevice.Module.FaultList, raises the
        /// matching summary flags, and refreshes Faults when the active set changed. A reply that
        /// does not parse still refreshes the oldFaultData snapshot but changes neither Faults nor
        /// any flag.
        /// </summary>
        public void GetFaults(string response)
        {
            ulong decValue;
            string hexResponse = "";
            // Prefix handling shared by the hex parsers. When '#H' is present, the text after the
            // first 'H' is kept, so '1:#H00000041' gives '00000041'. Otherwise every '0x' is
            // removed, or else the reply is used as is. A null reply throws at Contains.
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }
            bool updateFauts = false;
            // Parses hex with the invariant culture. A non-hex character, or a value too wide for
            // 64 bits, makes TryParse fail; '00000041' parses to 0x41.
            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);

            // Deep copy of the rows shown now, taken before any dispatcher work, so the comparison
            // below sees the list as it was before this call.
            oldFaultData = new ObservableCollection<FaultItem>();
            Faults.ForEach(x => oldFaultData.Add(new FaultItem { Name = x.Name, Actions = x.Actions, HexValue = x.HexValue, Explanation = x.Explanation }));


            if (parseSuccess)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    // CurrentFaultData is rebuilt from scratch on the UI thread each call, so it
                    // holds only this reply's active faults.
                    CurrentFaultData = new ObservableCollection<FaultItem>();
                    // Each FaultList HexValue is a mask, active when all its bits are set in the
                    // reply. With value 0x41, masks 0x1 and 0x40 match and 0x2 does not; a mask of
                    // 0 would always match. HexValue text that is not valid hex throws here,
                    // inside the dispatcher call.
                    foreach (var item in selectedDevice.Module.FaultList)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                        if ((bitValue & decValue) == bitValue)
                        {

                            CurrentFaultData.Add(new FaultItem { HexValue = item.HexValue, Name = item.Name, Explanation = item.Explanation, Actions = item.Actions });
                            // Names are compared in lower case, so each case label must equal a
                            // FaultList name lowercased, character for character. A name with no
                            // matching case is still listed in Faults but sets no flag. This
                            // switch only sets flags to true; in this class,
                            // UpdateDeviceStatustoUI is the method that also writes false.
                            switch (item.Name.ToLower())
                            {

                                // OVP, OCP and external shutdown raise their flags only for
                                // replies carrying '1:#H'. Without that prefix the fault is still
                                // listed, but the light stays as it was.
                                case "overvoltage protection fault":
                                    if (response.Contains("1:#H"))
                                        IsOVPFault = true;
                                    break;
                                case "overcurrent protection fault":
                                    if (response.Contains("1:#H"))
                                        IsOCPFault = true;
                                    break;
                                case "external shutdown":
                                    if (response.Contains("1:#H"))
                                        IsInhibitFault = true;
                                    break;
                                // Foldback counts as both a regulation fault and a hard fault.
                                case "foldback fault":

                                    IsHardFault = true;
                                    IsRegulationFault = true;
                                    break;
                                // Each module fault sets three flags: the hard-fault summary, the
                                // any-module flag and that module's own flag. The over-temperature
                                // cases below follow the same pattern with the OTP flags.
                                case "module 1 fault":

                                    IsHardFault = true;
                                    IsModuleFault = true;
                                    IsModule1Fault = true;
                                    break;
                                case "module 2 fault":
                                    IsHardFault = true;
                                    IsModuleFault = true;
                                    IsModule2Fault = true;
                                    break;
                                case "module 3 fault":
                                    IsHardFault = true;
                                    IsModuleFault = true;
                                    IsModule3Fault = true;
                                    break;
                                case "module 1 over temperature fault":
                                    IsHardFault = true;
                                    IsModuleOTP_Fault = true;
                                    IsModule1OTP_Fault = true;
                                    break;
                                case "module 2 over temperature fault":
                                    IsHardFault = true;
                                    IsModuleOTP_Fault = true;
                                    IsModule2OTP_Fault = true;
                                    break;
                                case "module 3 over temperature fault":
                                    IsHardFault = true;
                                    IsModuleOTP_Fault = true;
                                    IsModule3OTP_Fault = true;
                                    break;
                                // Each of the remaining named faults raises only the hard-fault
                                // summary.
                                case "remote analog programming error":
                                    IsHardFault = true;
                                    break;
                                case "ac input line fault":
                                    IsHardFault = true;
                                    break;
                                case "input phase misssing fault":
                                    IsHardFault = true;
                                    break;
                                case "fan 1 fault":
                                    IsHardFault = true;
                                    break;
                                case "fan 2 fault":
                                    IsHardFault = true;
                                    break;
                                case "fan 3 fault":
                                    IsHardFault = true;
                                    break;
                                case "calibration fault":
                                    IsHardFault = true;
                                    break;
                                case "remote sense fault":
                                    IsHardFault = true;
                                    break;
                                case "parallel cable fault":
                                    IsHardFault = true;
                                    break;
                                case "paralleled system incompitable":
                                    IsHardFault = true;
                                    break;
                                case "parallel system fault":
                                    IsHardFault = true;
                                    break;
                                case "parallel chassis current sharing fault":
                                    IsHardFault = true;
                                    break;

                            }

                        }
                    }

                    // The list is rebuilt when the new set contains a hex value that was absent
                    // from the previous list, or when the number of faults changed. If the new set
                    // is equal to the old one, the list is left as it was.
                    foreach (var fault in CurrentFaultData)
                    {
                        if (oldFaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString()) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (CurrentFaultData.Count != oldFaultData.Count)
                        updateFauts = true;
                    if (updateFauts)
                    {
                        // Rows are rebuilt from fresh copies rather than moved, so items in Faults
                        // never share instances with CurrentFaultData.
                        Faults.Clear();
                        foreach (var fault in CurrentFaultData)
                        {
                            Faults.Add(new FaultItem { HexValue = fault.HexValue, Name = fault.Name, Explanation = fault.Explanation, Actions = fault.Actions });
                        }
                        updateFauts = false;
                    }
                });

            }
        }
        /// <summary>
        /// Decodes one fault reply per module into a single table. There is one row per known mask,
        /// with a column per module that holds the key text when that module reports the mask and
        /// 'NA' otherwise. Rows where no module reports the mask are dropped, and ModuleFaults is
        /// rebuilt when the rows changed.
        /// </summary>
        public void GetModuleFaults(string[] ModuleResponse)
        {
            bool updateFauts = false;
            // Holds one parsed value per reply. The row-building step reads indexes 0, 1 and 2, so
            // the array must hold at least three entries; entries past the third are parsed but
            // not used.
            ulong[] decValue = new ulong[ModuleResponse.Length];

            bool parseSuccess = false;
            for (int i = 0; i <= ModuleResponse.Length - 1; i++)
            {
                // A null entry is skipped and its value stays 0, so that module shows 'NA' for
                // every non-zero mask.
                if (ModuleResponse[i] != null)
                {
                    if (ModuleResponse[i].Contains("#H"))
                    {
                        ModuleResponse[i] = ModuleResponse[i].Substring((ModuleResponse[i].IndexOf("H") + 1));
                    }
                    else if (ModuleResponse[i].Contains("0x"))
                    {
                        // The prefix is stripped in place, so the caller's array holds bare hex
                        // text after the call.
                        ModuleResponse[i] = ModuleResponse[i].Replace("0x", "");
                    }

                    // parseSuccess is overwritten for each non-null entry, so it reports only the
                    // last one. An earlier entry that fails to parse keeps the value 0 without
                    // stopping the update.
                    parseSuccess = ulong.TryParse(ModuleResponse[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue[i]);
                }
            }
            oldModuleFaultData = new ObservableCollection<ModuleFaultItem>();
            ModuleFaults.ForEach(x => oldModuleFaultData.Add(new ModuleFaultItem { HexValue = x.HexValue, Module_1_Fault = x.Module_1_Fault, Module_2_Fault = x.Module_2_Fault, Module_3_Fault = x.Module_3_Fault }));

            if (parseSuccess)
            {
                // The mask table is rebuilt from moduleFaultBitValues on every successful call.
                ModuleFaultList.Clear();
                foreach (var item in moduleFaultBitValues.BitValues)
                {
                    ModuleFaultList.Add(new ModuleFaultItem { Module_1_Fault = item.Key, Module_2_Fault = item.Key, Module_3_Fault = item.Key, HexValue = item.Value });
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    CurrentModuleFaultData = new ObservableCollection<ModuleFaultItem>();
                    foreach (var item in ModuleFaultList)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                        // Example: with values 0x3, 0x0 and 0x2, the row for mask 0x2 shows its
                        // key for modules 1 and 3 and 'NA' for module 2. The row for mask 0x4
                        // shows 'NA' in all three columns and is dropped by the next step.
                        CurrentModuleFaultData.Add(new ModuleFaultItem { Module_1_Fault = (bitValue & decValue[0]) == bitValue ? item.Module_1_Fault : "NA", Module_2_Fault = (bitValue & decValue[1]) == bitValue ? item.Module_2_Fault : "NA", Module_3_Fault = (bitValue & decValue[2]) == bitValue ? item.Module_3_Fault : "NA", HexValue = item.HexValue });
                    }

                    // A row is kept when at least one of its module columns does not contain 'NA',
                    // that is, when some module reports that mask.
                    var result = CurrentModuleFaultData.Where(x => x.Module_1_Fault.Contains("NA") == false || x.Module_2_Fault.Contains("NA") == false || x.Module_3_Fault.Contains("NA") == false);
                    var results = new ObservableCollection<ModuleFaultItem>();
                    foreach (var item in result)
                    {
                        results.Add(new ModuleFaultItem { HexValue = item.HexValue, Module_1_Fault = item.Module_1_Fault, Module_2_Fault = item.Module_2_Fault, Module_3_Fault = item.Module_3_Fault });
                    }

                    // The filtered copies replace CurrentModuleFaultData, so the comparison and
                    // rebuild below work only on active rows.
                    CurrentModuleFaultData = new ObservableCollection<ModuleFaultItem>();
                    foreach (var item in results)
                    {
                        CurrentModuleFaultData.Add(item);
                    }
                    foreach (var fault in CurrentModuleFaultData)
                    {
                        // Change detection compares rows by mask and by each module column, so a
                        // change in which modules report a listed fault triggers a rebuild.
                        if (oldModuleFaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString() && x.Module_1_Fault == fault.Module_1_Fault && x.Module_2_Fault == fault.Module_2_Fault && x.Module_3_Fault == fault.Module_3_Fault) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (CurrentModuleFaultData.Count != oldModuleFaultData.Count)
                        updateFauts = true;
                    // ModuleFaults is cleared and refilled with fresh copies only when the row
                    // comparison or the count check found a difference.
                    if (updateFauts)
                    {
                        ModuleFaults.Clear();
                        foreach (var fault in CurrentModuleFaultData)
                        {
                            ModuleFaults.Add(new ModuleFaultItem { HexValue = fault.HexValue, Module_1_Fault = fault.Module_1_Fault, Module_2_Fault = fault.Module_2_Fault, Module_3_Fault = fault.Module_3_Fault });
                        }
                        updateFauts = false;
                    }
                });
            }
        }
        /// <summary>
        /// Decodes module 1's fault reply into Module_1_Faults. Each row's name, explanation and
        /// actions come from the comma-split key of moduleFaultBitValues. A null or unparseable
        /// reply leaves the list unchanged.
        /// </summary>
        public void GetModule_1Faults(string ModuleResponse)
        {
            bool updateFauts = false;
            ulong decValue = 0;

            bool parseSuccess = false;
            // A null reply skips parsing, leaving parseSuccess false.
            if (ModuleResponse != null)
            {
                if (ModuleResponse.Contains("#H"))
                {
                    ModuleResponse = ModuleResponse.Substring((ModuleResponse.IndexOf("H") + 1));
                }
                else if (ModuleResponse.Contains("0x"))
                {
                    ModuleResponse = ModuleResponse.Replace("0x", "");
                }

                parseSuccess = ulong.TryParse(ModuleResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            }
            // This local snapshot shadows the oldModuleFaultData field, which this method neither
            // reads nor writes.
            ObservableCollection<ModuleFaultNewItem> oldModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
            Module_1_Faults.ForEach(x => oldModuleFaultData.Add(new ModuleFaultNewItem { HexValue = x.HexValue, Name = x.Name, Explanation = x.Explanation, Actions = x.Actions }));
            if (parseSuccess)
            {

                // ModuleFaultList_New is shared with the module 2 and 3 methods and refilled here
                // on each call. Each key must split into at least three comma parts, or
                // IndexOutOfRangeException is thrown to the caller. Parts beyond the third are
                // dropped, and parts are not trimmed, so a space after a comma stays in the text.
                ModuleFaultList_New.Clear();
                foreach (var item in moduleFaultBitValues.BitValues)
                {
                    var arr = item.Key.Split(",");
                    ModuleFaultList_New.Add(new ModuleFaultNewItem { Name = arr[0], Explanation = arr[1], Actions = arr[2], HexValue = item.Value });
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    ObservableCollection<ModuleFaultNewItem> CurrentModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
                    foreach (var item in ModuleFaultList_New)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                        // Same all-bits-set test as GetFaults. With value 0x5, masks 0x1 and 0x4
                        // are active and 0x2 is not.
                        if ((bitValue & decValue) == bitValue)
                        {
                            CurrentModuleFaultData.Add(new ModuleFaultNewItem { HexValue = item.HexValue, Name = item.Name, Explanation = item.Explanation, Actions = item.Actions });

                        }
                    }


                    // Same rebuild rule as GetFaults: the list is refreshed when a mask appears
                    // that was not shown before, or when the number of faults changed.
                    foreach (var fault in CurrentModuleFaultData)
                    {
                        if (oldModuleFaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString()) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (CurrentModuleFaultData.Count != oldModuleFaultData.Count)
                        updateFauts = true;
                    if (updateFauts)
                    {
                        // The list is refilled with new copies; rows here carry no Module tag.
                        Module_1_Faults.Clear();
                        foreach (var fault in CurrentModuleFaultData)
                        {
                            Module_1_Faults.Add(new ModuleFaultNewItem { HexValue = fault.HexValue, Name = fault.Name, Explanation = fault.Explanation, Actions = fault.Actions });
                        }
                        updateFauts = false;
                    }
                });
            }
        }
        /// <summary>
        /// Same steps as GetModule_1Faults, applied to module 2's reply and Module_2_Faults. It
        /// also refills the shared ModuleFaultList_New.
        /// </summary>
        public void GetModule_2Faults(string ModuleResponse)
        {
            bool updateFauts = false;
            ulong decValue = 0;

            bool parseSuccess = false;
            if (ModuleResponse != null)
            {
                if (ModuleResponse.Contains("#H"))
                {
                    ModuleResponse = ModuleResponse.Substring((ModuleResponse.IndexOf("H") + 1));
                }
                else if (ModuleResponse.Contains("0x"))
                {
                    ModuleResponse = ModuleResponse.Replace("0x", "");
                }

                parseSuccess = ulong.TryParse(ModuleResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            }
            ObservableCollection<ModuleFaultNewItem> oldModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
            Module_2_Faults.ForEach(x => oldModuleFaultData.Add(new ModuleFaultNewItem { HexValue = x.HexValue, Name = x.Name, Explanation = x.Explanation, Actions = x.Actions }));
            if (parseSuccess)
            {

                ModuleFaultList_New.Clear();
                foreach (var item in moduleFaultBitValues.BitValues)
                {
                    var arr = item.Key.Split(",");
                    ModuleFaultList_New.Add(new ModuleFaultNewItem { Name = arr[0], Explanation = arr[1], Actions = arr[2], HexValue = item.Value });
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    ObservableCollection<ModuleFaultNewItem> CurrentModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
                    foreach (var item in ModuleFaultList_New)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                        if ((bitValue & decValue) == bitValue)
                        {
                            CurrentModuleFaultData.Add(new ModuleFaultNewItem { HexValue = item.HexValue, Name = item.Name, Explanation = item.Explanation, Actions = item.Actions });

                        }
                    }


                    foreach (var fault in CurrentModuleFaultData)
                    {
                        if (oldModuleFaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString()) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (CurrentModuleFaultData.Count != oldModuleFaultData.Count)
                        updateFauts = true;
                    if (updateFauts)
                    {
                        Module_2_Faults.Clear();
                        foreach (var fault in CurrentModuleFaultData)
                        {
                            Module_2_Faults.Add(new ModuleFaultNewItem { HexValue = fault.HexValue, Name = fault.Name, Explanation = fault.Explanation, Actions = fault.Actions });
                        }
                        updateFauts = false;
                    }
                });
            }
        }
        /// <summary>
        /// Same steps as GetModule_1Faults, applied to module 3's reply and Module_3_Faults. It
        /// also refills the shared ModuleFaultList_New.
        /// </summary>
        public void GetModule_3Faults(string ModuleResponse)
        {
            bool updateFauts = false;
            ulong decValue = 0;

            bool parseSuccess = false;
            if (ModuleResponse != null)
            {
                if (ModuleResponse.Contains("#H"))
                {
                    ModuleResponse = ModuleResponse.Substring((ModuleResponse.IndexOf("H") + 1));
                }
                else if (ModuleResponse.Contains("0x"))
                {
                    ModuleResponse = ModuleResponse.Replace("0x", "");
                }

                parseSuccess = ulong.TryParse(ModuleResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            }
            ObservableCollection<ModuleFaultNewItem> oldModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
            Module_3_Faults.ForEach(x => oldModuleFaultData.Add(new ModuleFaultNewItem { HexValue = x.HexValue, Name = x.Name, Explanation = x.Explanation, Actions = x.Actions }));
            if (parseSuccess)
            {

                ModuleFaultList_New.Clear();
                foreach (var item in moduleFaultBitValues.BitValues)
                {
                    var arr = item.Key.Split(",");
                    ModuleFaultList_New.Add(new ModuleFaultNewItem { Name = arr[0], Explanation = arr[1], Actions = arr[2], HexValue = item.Value });
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    ObservableCollection<ModuleFaultNewItem> CurrentModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
                    foreach (var item in ModuleFaultList_New)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                        if ((bitValue & decValue) == bitValue)
                        {
                            CurrentModuleFaultData.Add(new ModuleFaultNewItem { HexValue = item.HexValue, Name = item.Name, Explanation = item.Explanation, Actions = item.Actions });

                        }
                    }


                    foreach (var fault in CurrentModuleFaultData)
                    {
                        if (oldModuleFaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString()) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (CurrentModuleFaultData.Count != oldModuleFaultData.Count)
                        updateFauts = true;
                    if (updateFauts)
                    {
                        Module_3_Faults.Clear();
                        foreach (var fault in CurrentModuleFaultData)
                        {
                            Module_3_Faults.Add(new ModuleFaultNewItem { HexValue = fault.HexValue, Name = fault.Name, Explanation = fault.Explanation, Actions = fault.Actions });
                        }
                        updateFauts = false;
                    }
                });
            }
        }
        /// <summary>
        /// Builds the same table shape as GetModuleFaults from moduleOTPFaultBitValues: one row per
        /// over-temperature mask, each module column holding the key or 'NA', and rows with no
        /// reporting module dropped. The same preconditions hold: at least three replies, null
        /// entries count as 0, and parseSuccess follows the last non-null reply.
        /// </summary>
        public void GetModule_OTP_Faults(string[] ModuleResponse)
        {
            bool updateFauts = false;
            ulong[] decValue = new ulong[ModuleResponse.Length];

            bool parseSuccess = false;
            for (int i = 0; i <= ModuleResponse.Length - 1; i++)
            {
                if (ModuleResponse[i] != null)
                {
                    if (ModuleResponse[i].Contains("#H"))
                    {
                        ModuleResponse[i] = ModuleResponse[i].Substring((ModuleResponse[i].IndexOf("H") + 1));
                    }
                    else if (ModuleResponse[i].Contains("0x"))
                    {
                        // The prefix is stripped in place in the caller's array.
                        ModuleResponse[i] = ModuleResponse[i].Replace("0x", "");
                    }

                    parseSuccess = ulong.TryParse(ModuleResponse[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue[i]);
                }
            }
            oldModule_OTP_FaultData = new ObservableCollection<ModuleFaultItem>();
            Module_OTP_Faults.ForEach(x => oldModule_OTP_FaultData.Add(new ModuleFaultItem { HexValue = x.HexValue, Module_1_Fault = x.Module_1_Fault, Module_2_Fault = x.Module_2_Fault, Module_3_Fault = x.Module_3_Fault }));

            if (parseSuccess)
            {
                Module_OTP_FaultList.Clear();
                foreach (var item in moduleOTPFaultBitValues.BitValues)
                {
                    Module_OTP_FaultList.Add(new ModuleFaultItem { Module_1_Fault = item.Key, Module_2_Fault = item.Key, Module_3_Fault = item.Key, HexValue = item.Value });
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    CurrentModule_OTP_FaultData = new ObservableCollection<ModuleFaultItem>();
                    foreach (var item in Module_OTP_FaultList)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                        // Example: replies '#H1', null and '0x3' give values 1, 0 and 3. The row
                        // for mask 0x1 shows the key for modules 1 and 3 and 'NA' for module 2.
                        CurrentModule_OTP_FaultData.Add(new ModuleFaultItem { Module_1_Fault = (bitValue & decValue[0]) == bitValue ? item.Module_1_Fault : "NA", Module_2_Fault = (bitValue & decValue[1]) == bitValue ? item.Module_2_Fault : "NA", Module_3_Fault = (bitValue & decValue[2]) == bitValue ? item.Module_3_Fault : "NA", HexValue = item.HexValue });
                    }

                    var result = CurrentModule_OTP_FaultData.Where(x => x.Module_1_Fault.Contains("NA") == false || x.Module_2_Fault.Contains("NA") == false || x.Module_3_Fault.Contains("NA") == false);
                    var results = new ObservableCollection<ModuleFaultItem>();
                    foreach (var item in result)
                    {
                        results.Add(new ModuleFaultItem { HexValue = item.HexValue, Module_1_Fault = item.Module_1_Fault, Module_2_Fault = item.Module_2_Fault, Module_3_Fault = item.Module_3_Fault });
                    }

                    CurrentModule_OTP_FaultData = new ObservableCollection<ModuleFaultItem>();
                    foreach (var item in results)
                    {
                        CurrentModule_OTP_FaultData.Add(item);
                    }
                    // Here a rebuild happens only when some current row's mask is absent from the
                    // shown list. Rows are matched by mask alone, without the module columns or
                    // the row count.
                    foreach (var fault in CurrentModule_OTP_FaultData)
                    {
                        if (oldModule_OTP_FaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString()) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (updateFauts)
                    {
                        Module_OTP_Faults.Clear();
                        foreach (var fault in CurrentModule_OTP_FaultData)
                        {
                            Module_OTP_Faults.Add(new ModuleFaultItem { HexValue = fault.HexValue, Module_1_Fault = fault.Module_1_Fault, Module_2_Fault = fault.Module_2_Fault, Module_3_Fault = fault.Module_3_Fault });
                        }
                        updateFauts = false;
                    }
                });
            }
        }
        /// <summary>
        /// Decodes module 1's over-temperature reply into Module_OTP_Faults_1. The mask table is a
        /// local list rebuilt on each call from moduleOTPFaultBitValues, with the key as the name
        /// and empty explanation and actions.
        /// </summary>
        public void GetModuleOTPFaults_1(string ModuleResponse)
        {
            bool updateFauts = false;
            ulong decValue = 0;

            bool parseSuccess = false;
            if (ModuleResponse != null)
            {
                if (ModuleResponse.Contains("#H"))
                {
                    ModuleResponse = ModuleResponse.Substring((ModuleResponse.IndexOf("H") + 1));
                }
                else if (ModuleResponse.Contains("0x"))
                {
                    ModuleResponse = ModuleResponse.Replace("0x", "");
                }

                parseSuccess = ulong.TryParse(ModuleResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            }
            ObservableCollection<ModuleFaultNewItem> oldModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
            Module_OTP_Faults_1.ForEach(x => oldModuleFaultData.Add(new ModuleFaultNewItem { HexValue = x.HexValue, Name = x.Name, Explanation = x.Explanation, Actions = x.Actions }));
            if (parseSuccess)
            {
                List<ModuleFaultNewItem> ModuleOTPFaultList = new List<ModuleFaultNewItem>();
                foreach (var item in moduleOTPFaultBitValues.BitValues)
                {

                    ModuleOTPFaultList.Add(new ModuleFaultNewItem { Name = item.Key, Explanation = "", Actions = "", HexValue = item.Value });
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    ObservableCollection<ModuleFaultNewItem> CurrentModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
                    foreach (var item in ModuleOTPFaultList)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                        if ((bitValue & decValue) == bitValue)
                        {
                            CurrentModuleFaultData.Add(new ModuleFaultNewItem { HexValue = item.HexValue, Name = item.Name, Explanation = item.Explanation, Actions = item.Actions });

                        }
                    }


                    foreach (var fault in CurrentModuleFaultData)
                    {
                        if (oldModuleFaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString()) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (CurrentModuleFaultData.Count != oldModuleFaultData.Count)
                        updateFauts = true;
                    if (updateFauts)
                    {
                        Module_OTP_Faults_1.Clear();
                        foreach (var fault in CurrentModuleFaultData)
                        {
                            // Rows in this list are tagged Module = 'Module_OTP_1'. The snapshot
                            // above does not copy the tag, which does not affect the comparison
                            // because rows are matched by mask.
                            Module_OTP_Faults_1.Add(new ModuleFaultNewItem { HexValue = fault.HexValue, Name = fault.Name, Explanation = fault.Explanation, Actions = fault.Actions, Module = "Module_OTP_1" });
                        }
                        updateFauts = false;
                    }
                });
            }
        }
        /// <summary>
        /// Same steps as GetModuleOTPFaults_1 for module 2, filling Module_OTP_Faults_2 and tagging
        /// rows 'Module_OTP_2'.
        /// </summary>
        public void GetModuleOTPFaults_2(string ModuleResponse)
        {
            bool updateFauts = false;
            ulong decValue = 0;

            bool parseSuccess = false;
            if (ModuleResponse != null)
            {
                if (ModuleResponse.Contains("#H"))
                {
                    ModuleResponse = ModuleResponse.Substring((ModuleResponse.IndexOf("H") + 1));
                }
                else if (ModuleResponse.Contains("0x"))
                {
                    ModuleResponse = ModuleResponse.Replace("0x", "");
                }

                parseSuccess = ulong.TryParse(ModuleResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            }
            ObservableCollection<ModuleFaultNewItem> oldModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
            Module_OTP_Faults_2.ForEach(x => oldModuleFaultData.Add(new ModuleFaultNewItem { HexValue = x.HexValue, Name = x.Name, Explanation = x.Explanation, Actions = x.Actions }));
            if (parseSuccess)
            {
                List<ModuleFaultNewItem> ModuleOTPFaultList = new List<ModuleFaultNewItem>();
                foreach (var item in moduleOTPFaultBitValues.BitValues)
                {

                    ModuleOTPFaultList.Add(new ModuleFaultNewItem { Name = item.Key, Explanation = "", Actions = "", HexValue = item.Value });
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    ObservableCollection<ModuleFaultNewItem> CurrentModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
                    foreach (var item in ModuleOTPFaultList)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                        if ((bitValue & decValue) == bitValue)
                        {
                            CurrentModuleFaultData.Add(new ModuleFaultNewItem { HexValue = item.HexValue, Name = item.Name, Explanation = item.Explanation, Actions = item.Actions });

                        }
                    }


                    foreach (var fault in CurrentModuleFaultData)
                    {
                        if (oldModuleFaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString()) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (CurrentModuleFaultData.Count != oldModuleFaultData.Count)
                        updateFauts = true;
                    if (updateFauts)
                    {
                        Module_OTP_Faults_2.Clear();
                        foreach (var fault in CurrentModuleFaultData)
                        {
                            Module_OTP_Faults_2.Add(new ModuleFaultNewItem { HexValue = fault.HexValue, Name = fault.Name, Explanation = fault.Explanation, Actions = fault.Actions, Module = "Module_OTP_2" });
                        }
                        updateFauts = false;
                    }
                });
            }
        }
        /// <summary>
        /// Same steps as GetModuleOTPFaults_1 for module 3, filling Module_OTP_Faults_3 and tagging
        /// rows 'Module_OTP_3'.
        /// </summary>
        public void GetModuleOTPFaults_3(string ModuleResponse)
        {
            bool updateFauts = false;
            ulong decValue = 0;

            bool parseSuccess = false;
            if (ModuleResponse != null)
            {
                if (ModuleResponse.Contains("#H"))
                {
                    ModuleResponse = ModuleResponse.Substring((ModuleResponse.IndexOf("H") + 1));
                }
                else if (ModuleResponse.Contains("0x"))
                {
                    ModuleResponse = ModuleResponse.Replace("0x", "");
                }

                parseSuccess = ulong.TryParse(ModuleResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            }
            ObservableCollection<ModuleFaultNewItem> oldModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
            Module_OTP_Faults_3.ForEach(x => oldModuleFaultData.Add(new ModuleFaultNewItem { HexValue = x.HexValue, Name = x.Name, Explanation = x.Explanation, Actions = x.Actions }));
            if (parseSuccess)
            {
                List<ModuleFaultNewItem> ModuleOTPFaultList = new List<ModuleFaultNewItem>();
                foreach (var item in moduleOTPFaultBitValues.BitValues)
                {

                    ModuleOTPFaultList.Add(new ModuleFaultNewItem { Name = item.Key, Explanation = "", Actions = "", HexValue = item.Value });
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    ObservableCollection<ModuleFaultNewItem> CurrentModuleFaultData = new ObservableCollection<ModuleFaultNewItem>();
                    foreach (var item in ModuleOTPFaultList)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                        if ((bitValue & decValue) == bitValue)
                        {
                            CurrentModuleFaultData.Add(new ModuleFaultNewItem { HexValue = item.HexValue, Name = item.Name, Explanation = item.Explanation, Actions = item.Actions });

                        }
                    }


                    foreach (var fault in CurrentModuleFaultData)
                    {
                        if (oldModuleFaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString()) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (CurrentModuleFaultData.Count != oldModuleFaultData.Count)
                        updateFauts = true;
                    if (updateFauts)
                    {
                        Module_OTP_Faults_3.Clear();
                        foreach (var fault in CurrentModuleFaultData)
                        {
                            Module_OTP_Faults_3.Add(new ModuleFaultNewItem { HexValue = fault.HexValue, Name = fault.Name, Explanation = fault.Explanation, Actions = fault.Actions, Module = "Module_OTP_3" });
                        }
                        updateFauts = false;
                    }
                });
            }
        }

        /// <summary>
        /// Decodes the regulation fault reply against regulationFaultBitValues and refreshes
        /// Regulation_Faults when the active set changed. A reply that does not parse refreshes
        /// only the snapshot.
        /// </summary>
        public void GetRegulationFaults(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }
            bool updateFauts = false;
            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);

            oldRegulation_FaultData = new ObservableCollection<FaultItem>();
            Regulation_Faults.ForEach(x => oldRegulation_FaultData.Add(new FaultItem { Name = x.Name, Actions = x.Actions, HexValue = x.HexValue, Explanation = x.Explanation }));


            if (parseSuccess)
            {
                RegulationFaultList.Clear();
                foreach (var item in regulationFaultBitValues.BitValues)
                {
                    // Name and Explanation come from Key[0] and Key[1], and Actions is not
                    // assigned. HexValue holds Value.ToString(), which the parse below reads as a
                    // decimal number because no hex style is given.
                    RegulationFaultList.Add(new FaultItem { Name = item.Key[0], Explanation = item.Key[1], HexValue = item.Value.ToString() });
                }
                Application.Current.Dispatcher.Invoke(delegate
                {
                    CurrentRegulation_FaultData = new ObservableCollection<FaultItem>();
                    foreach (var item in RegulationFaultList)
                    {
                        var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""));
                        if ((bitValue & decValue) == bitValue)
                        {
                            // The shown rows get '0x' in front of the stored text. Snapshot rows
                            // carry the same prefix, so the mask comparison below matches across
                            // calls.
                            CurrentRegulation_FaultData.Add(new FaultItem { HexValue = "0x" + item.HexValue, Name = item.Name, Explanation = item.Explanation, Actions = item.Actions });
                        }
                    }

                    foreach (var fault in CurrentRegulation_FaultData)
                    {
                        if (oldRegulation_FaultData.FirstOrDefault(x => x.HexValue.ToString() == fault.HexValue.ToString()) == null)
                        {
                            updateFauts = true;
                        }
                    }
                    if (CurrentRegulation_FaultData.Count != oldRegulation_FaultData.Count)
                        updateFauts = true;
                    if (updateFauts)
                    {
                        Regulation_Faults.Clear();
                        foreach (var fault in CurrentRegulation_FaultData)
                        {
                            Regulation_Faults.Add(new FaultItem { HexValue = fault.HexValue, Name = fault.Name, Explanation = fault.Explanation, Actions = fault.Actions });
                        }
                        updateFauts = false;
                    }
                });
            }
        }
        /// <summary>
        /// Reports whether any of the low 32 bits of a status reply is set. For '1:#H' replies it
        /// also stores that result in HasFault. A reply that does not parse returns false and
        /// leaves HasFault untouched.
        /// </summary>
        public bool CheckFault(string response)
        {
            LastFaultResponse = response;
            bool fault;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }
            ulong decValue;

            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            if (parseSuccess == false)
            { fault = false; return false; }

            // Only bits 0-31 count here. '1:#H100000000' parses to 0x100000000 and returns false,
            // while '1:#H00000004' returns true. UpdateDeviceStatus reads the other half, bits
            // 32-63, for its fault decision.
            if ((decValue & 0xFFFFFFFF) != 0)
            {
                fault = true;
            }
            else
            {
                fault = false;
            }

            // A reply without the '1:#H' prefix, such as a bare hex value, returns the result
            // without touching HasFault.
            if (response.Contains("1:#H"))
            {

                HasFault = fault;

            }

            return fault;
        }

        /// <summary>
        /// Applies a 64-bit status word to the LED and fault properties. Every mask in lEDBitValues
        /// is tested, and its property is written true or false through UpdateDeviceStatustoUI;
        /// then HasFault is set from the upper 32 bits. A reply that does not parse changes
        /// nothing.
        /// </summary>
        public void UpdateDeviceStatus(string response)
        {
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }
            {
                ulong ul;
                bool success = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ul);

                if (!success)
                    return;
                // A mask with several bits is active only when all of them are set. Every key is
                // written on every call, so a property whose bit is clear is reset to false.
                foreach (var item in lEDBitValues.BitValues)
                {
                    if ((ul & item.Value) == item.Value)
                    {
                        UpdateDeviceStatustoUI(item, true);
                    }
                    else
                    {
                        UpdateDeviceStatustoUI(item, false);
                    }
                }

                // This runs after the loop, so it overrides whatever the LED_FLT_STAT key wrote to
                // HasFault. 0x0000000100000000 sets HasFault true, while 0x00000000FFFFFFFF sets
                // it false even though every low bit is set.
                if ((ul & 0xFFFFFFFF00000000) != 0)
                {
                    HasFault = true;
                    return;
                }
                HasFault = false;
            }
        }

        /// <summary>
        /// Maps one LED key to its property. Keys are matched exactly, including case, and an
        /// unknown key is ignored. Several fault keys write IsHardFault, so within one
        /// UpdateDeviceStatus pass, whichever of them is enumerated last decides its final value.
        /// </summary>
        public void UpdateDeviceStatustoUI(KeyValuePair<string, ulong> item, bool FaultStatus)
        {
            switch (item.Key.ToString())
            {
                case "LED_OUTP_STAT":
                    {
                        LED_OUTP_STAT = FaultStatus;
                        break;
                    }
                case "LED_REM_STAT":
                    {
                        LED_REM_STAT = FaultStatus;
                        break;
                    }
                // The fault LED also drives HasFault, but UpdateDeviceStatus overwrites HasFault
                // from the upper 32 bits right after its loop.
                case "LED_FLT_STAT":
                    {
                        LED_FLT_STAT = FaultStatus;
                        HasFault = FaultStatus;
                        break;
                    }
                case "LED_CP_STAT":
                    {
                        LED_CP_STAT = FaultStatus;
                        break;
                    }
                case "LED_CC_STAT":
                    {
                        LED_CC_STAT = FaultStatus;
                        break;
                    }
                case "LED_CV_STAT":
                    {
                        LED_CV_STAT = FaultStatus;
                        break;
                    }
                // LED_LXI_STAT through Firmware_Update_Mode are auto-properties, so these
                // assignments raise no change notification.
                case "LED_LXI_STAT":
                    {
                        LED_LXI_STAT = FaultStatus;
                        break;
                    }
                case "LED_MST_EN":
                    {
                        LED_MST_EN = FaultStatus;
                        break;
                    }
                case "LED_SERIES_CH":
                    {
                        LED_SERIES_CH = FaultStatus;
                        break;
                    }
                case "LED_PARALLEL_CH":
                    {
                        LED_PARALLEL_CH = FaultStatus;
                        break;
                    }
                case "LED_MULTI_CH":
                    {
                        LED_MULTI_CH = FaultStatus;
                        break;
                    }
                case "SYST_REMOTE_LOCAL":
                    {
                        SYST_REMOTE_LOCAL = FaultStatus;
                        break;
                    }
                case "SYST_OUTP_SENSE":
                    {
                        SYST_OUTP_SENSE = FaultStatus;
                        break;
                    }
                case "Firmware_Update_Mode":
                    {
                        Firmware_Update_Mode = FaultStatus;
                        break;
                    }
                // The keys from here down drive the fault lights. Their spelling and case differ
                // from the names GetFaults matches, so each source needs its own labels.
                case "Overvoltage Protection Fault":
                    {
                        IsOVPFault = FaultStatus;
                        break;
                    }
                case "OverCurrent Protection Fault":
                    {
                        IsOCPFault = FaultStatus;
                        break;
                    }
                case "External Shutdown":
                    {
                        IsInhibitFault = FaultStatus;
                        break;
                    }
                // Each of these keys writes IsHardFault directly, true or false, without combining
                // it with the other keys' results.
                case "Foldback Mode Operation Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Remote Programming Error":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Fan Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Line Drop Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Line Status Changed":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Parallel Cable Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Follower System Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Remote Sense Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Regulation Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Over temperature fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Module 1 Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Module 2 Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }
                case "Module 3 Fault":
                    {
                        IsHardFault = FaultStatus;
                        break;
                    }



            }
        }
        #endregion

        #region SET DATA
        /// <summary>
        /// Appends the full query list for three modules on each call without clearing it, so a
        /// second call adds every entry again.
        /// </summary>
        public void getFaultCommandList(int moduleCount)
        {
            // ModuleCount is -1 for the top-level, regulation and per-module fault-status queries.
            FultCommandList.Add(new FultCommandItem { CommandName = ":FAULT:STATUS?", ModuleCount = -1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":OUTP:REG:FAULT?", ModuleCount = -1 });

            FultCommandList.Add(new FultCommandItem { CommandName = ":MOD1:FAULT:STATUS?", ModuleCount = -1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":MOD2:FAULT:STATUS?", ModuleCount = -1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":MOD3:FAULT:STATUS?", ModuleCount = -1 });


            // Per-module debug queries carry in ModuleCount the module number from their command
            // text, 1 to 3.
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY1:STATUS?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY2:STATUS?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY3:STATUS?", ModuleCount = 3 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY1:STATUS?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY2:STATUS?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY3:STATUS?", ModuleCount = 3 });

            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY1:PFC:FAULT?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY1:DAB:FAULT?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY1:FAULT?", ModuleCount = 1 });

            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY2:PFC:FAULT?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY2:DAB:FAULT?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY2:FAULT?", ModuleCount = 2 });

            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY3:PFC:FAULT?", ModuleCount = 3 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY3:DAB:FAULT?", ModuleCount = 3 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY3:FAULT?", ModuleCount = 3 });


            // The control-signal and interface log queries carry ModuleCount 0.
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:CONTROL:SIG?", ModuleCount = 0 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:INTERFACE:LOG:DATA?", ModuleCount = 0 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY1:LOG:DATA?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY2:LOG:DATA?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY3:LOG:DATA?", ModuleCount = 3 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY1:DAB:LOG:DATA?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY2:DAB:LOG:DATA?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY3:DAB:LOG:DATA?", ModuleCount = 3 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY1:BUCK:LOG:DATA?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY2:BUCK:LOG:DATA?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY3:BUCK:LOG:DATA?", ModuleCount = 3 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY1:TEMPERATURE:LOG:DATA?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY2:TEMPERATURE:LOG:DATA?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY3:TEMPERATURE:LOG:DATA?", ModuleCount = 3 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY1:TEMPERATURE:LOG:DATA?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY2:TEMPERATURE:LOG:DATA?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY3:TEMPERATURE:LOG:DATA?", ModuleCount = 3 });

            // State queries follow the same numbering: 0 for the interface, and 1 to 3 for the
            // primary and secondary of each module.
            FultCommandList.Add(new FultCommandItem { CommandName = ":INTERFACE:STATE?", ModuleCount = 0 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY1:STATE?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY2:STATE?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:PRIMARY3:STATE?", ModuleCount = 3 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY1:STATE?", ModuleCount = 1 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY2:STATE?", ModuleCount = 2 });
            FultCommandList.Add(new FultCommandItem { CommandName = ":DEBUG:SECONDARY3:STATE?", ModuleCount = 3 });
        }

        /// <summary>
        /// Fixed register map for the control-signal reply, one bit mask per row. Status starts as
        /// empty text until GetCNTLSIG_REGSStatus writes 'True' or 'False'. Clear runs first, so
        /// calling this again resets every Status.
        /// </summary>
        private void AddCNTLSIG_REGSItems()
        {
            CNTLSIG_REGS.Clear();
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00001", FaultName = "Control Signal Regs", Explanation = "SOFT_START_RELAY_ON", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00002", FaultName = "Control Signal Regs", Explanation = "MAIN_RELAY_ON", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00004", FaultName = "Control Signal Regs", Explanation = "AUTO_INPUT_USER_SET", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00008", FaultName = "Control Signal Regs", Explanation = "LOW_LINE_USER_SET", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00010", FaultName = "Control Signal Regs", Explanation = "HIGH_LINE_USER_SET", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00020", FaultName = "Control Signal Regs", Explanation = "AUTO_LOW_LINE", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00040", FaultName = "Control Signal Regs", Explanation = "AUTO_HIGH_LINE", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00080", FaultName = "Control Signal Regs", Explanation = "PFC_ENABLE", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00100", FaultName = "Control Signal Regs", Explanation = "DAB_ENABLE", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00200", FaultName = "Control Signal Regs", Explanation = "BUCK_ENABLE", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00400", FaultName = "Control Signal Regs", Explanation = "CLEAR_FAULT", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x00800", FaultName = "Control Signal Regs", Explanation = "SYSTEM_RESET", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x01000", FaultName = "Control Signal Regs", Explanation = "ALL_CONTROLLER_GOOD", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x02000", FaultName = "Control Signal Regs", Explanation = "PARALLEL_MODULE", Status = "" });
            CNTLSIG_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x04000", FaultName = "Control Signal Regs", Explanation = "SERIES_MODULE", Status = "" });
        }
        /// <summary>
        /// Bit map for the module-good register: bits 0-5, alternating primary and secondary for
        /// each module.
        /// </summary>
        private void AddMOD_GOOD_STATUSItems()
        {
            MOD_GOOD_STATUS.Clear();
            MOD_GOOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x01", FaultName = "Module Good Status", Explanation = "PRIMARY1_GOOD", Status = "" });
            MOD_GOOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x02", FaultName = "Module Good Status", Explanation = "SECONDARY1_GOOD", Status = "" });
            MOD_GOOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x04", FaultName = "Module Good Status", Explanation = "PRIMARY2_GOOD", Status = "" });
            MOD_GOOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x08", FaultName = "Module Good Status", Explanation = "SECONDARY2_GOOD", Status = "" });
            MOD_GOOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x10", FaultName = "Module Good Status", Explanation = "PRIMARY3_GOOD", Status = "" });
            MOD_GOOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x20", FaultName = "Module Good Status", Explanation = "SECONDARY3_GOOD", Status = "" });
        }
        /// <summary>
        /// Bit map for the third part of the system status reply, with masks from 0x01 to 0x800.
        /// </summary>
        private void AddPRI_SEC_MOD_STATUSItems()
        {
            PRI_SEC_MOD_STATUS.Clear();
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x01", FaultName = "Pre Sec Module Status", Explanation = "PFC1_INPUT_GOOD", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x02", FaultName = "Pre Sec Module Status", Explanation = "PFC2_INPUT_GOOD", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x04", FaultName = "Pre Sec Module Status", Explanation = "PFC3_INPUT_GOOD", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x08", FaultName = "Pre Sec Module Status", Explanation = "AC_RMS1_GOOD", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x10", FaultName = "Pre Sec Module Status", Explanation = "AC_RMS2_GOOD", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x20", FaultName = "Pre Sec Module Status", Explanation = "AC_RMS3_GOOD", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x40", FaultName = "Pre Sec Module Status", Explanation = "PFC1_READY", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x80", FaultName = "Pre Sec Module Status", Explanation = "PFC2_READY", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x100", FaultName = "Pre Sec Module Status", Explanation = "PFC3_READY", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x200", FaultName = "Pre Sec Module Status", Explanation = "DAB1_READY", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x400", FaultName = "Pre Sec Module Status", Explanation = "DAB2_READY", Status = "" });
            PRI_SEC_MOD_STATUS.Add(new ModuleDebugStatusItem { HexValue = "0x800", FaultName = "Pre Sec Module Status", Explanation = "DAB3_READY", Status = "" });
        }
        /// <summary>
        /// Bit map for the module fault register, the fourth part of the system status reply.
        /// </summary>
        private void AddMOD_FLT_REGSItems()
        {
            MOD_FLT_REGS.Clear();
            MOD_FLT_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x01", FaultName = "Module Fault Register", Explanation = "MOD1_PRI_FAULT", Status = "" });
            MOD_FLT_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x02", FaultName = "Module Fault Register", Explanation = "MOD2_PRI_FAULT", Status = "" });
            MOD_FLT_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x04", FaultName = "Module Fault Register", Explanation = "MOD3_PRI_FAULT", Status = "" });
            MOD_FLT_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x08", FaultName = "Module Fault Register", Explanation = "MOD1_SEC_FAULT", Status = "" });
            MOD_FLT_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x10", FaultName = "Module Fault Register", Explanation = "MOD2_SEC_FAULT", Status = "" });
            MOD_FLT_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x20", FaultName = "Module Fault Register", Explanation = "MOD3_SEC_FAULT", Status = "" });
            MOD_FLT_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x40", FaultName = "Module Fault Register", Explanation = "EXTERNAL_SWITCH_OFF", Status = "" });
            MOD_FLT_REGS.Add(new ModuleDebugStatusItem { HexValue = "0x80", FaultName = "Module Fault Register", Explanation = "PRECHARGE_TIME_EXCEEDED", Status = "" });
        }


        /// <summary>
        /// Splits a comma-separated reply into four 'name:value' parts and feeds each value, in
        /// fixed order, to the matching register parser. 'A:#H81,B:#H3,C:#H0,D:#H40' gives CNTLSIG
        /// 0x81, MOD_GOOD 0x3, PRI_SEC 0x0 and MOD_FLT 0x40. Fewer than four parts, or a part
        /// without ':', throws IndexOutOfRangeException, and text after a second ':' in a part is
        /// dropped.
        /// </summary>
        public void GetSystemStatus(string response)
        {
            var res = response.Split(",");
            GetCNTLSIG_REGSStatus((res[0].Split(":")[1]).Trim());
            GetMOD_GOOD_STATUSStatus((res[1].Split(":")[1]).Trim());
            GetPRI_SEC_MOD_STATUSStatus((res[2].Split(":")[1]).Trim());
            GetMOD_FLT_REGSStatus((res[3].Split(":")[1]).Trim());
        }
        /// <summary>
        /// Writes 'True' or 'False' into the Status of every CNTLSIG_REGS row on the UI thread,
        /// testing each row's mask with the all-bits-set rule.
        /// </summary>
        public void GetCNTLSIG_REGSStatus(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }



            // If parsing fails, TryParse leaves the value at 0, so every row is set to 'False'.
            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (var item in CNTLSIG_REGS)
                {
                    var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                    // Example: value 0x81 makes SOFT_START_RELAY_ON (0x00001) and PFC_ENABLE
                    // (0x00080) 'True' and every other row 'False'.
                    if ((bitValue & decValue) == bitValue)
                    {
                        item.Status = "True";
                    }
                    else
                    {
                        item.Status = "False";
                    }

                }
            });
        }
        /// <summary>
        /// Same steps as GetCNTLSIG_REGSStatus, applied to MOD_GOOD_STATUS. Value 0x3 marks
        /// PRIMARY1_GOOD and SECONDARY1_GOOD 'True'.
        /// </summary>
        public void GetMOD_GOOD_STATUSStatus(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }

            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (var item in MOD_GOOD_STATUS)
                {
                    var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                    if ((bitValue & decValue) == bitValue)
                    {
                        item.Status = "True";
                    }
                    else
                    {
                        item.Status = "False";
                    }

                }
            });
        }
        /// <summary>
        /// Same steps, applied to PRI_SEC_MOD_STATUS. Value 0x240 marks PFC1_READY and DAB1_READY
        /// 'True'.
        /// </summary>
        public void GetPRI_SEC_MOD_STATUSStatus(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }

            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (var item in PRI_SEC_MOD_STATUS)
                {
                    var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                    if ((bitValue & decValue) == bitValue)
                    {
                        item.Status = "True";
                    }
                    else
                    {
                        item.Status = "False";
                    }

                }
            });
        }
        /// <summary>
        /// Same steps, applied to MOD_FLT_REGS. Value 0x48 marks MOD1_SEC_FAULT and
        /// EXTERNAL_SWITCH_OFF 'True'.
        /// </summary>
        public void GetMOD_FLT_REGSStatus(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }

            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (var item in MOD_FLT_REGS)
                {
                    var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                    if ((bitValue & decValue) == bitValue)
                    {
                        item.Status = "True";
                    }
                    else
                    {
                        item.Status = "False";
                    }

                }
            });
        }

        /// <summary>
        /// Rebuilds System_Status as copies of the four register tables in order: 15 control-signal
        /// rows, 6 module-good rows, 12 PRI_SEC rows and 8 fault-register rows, 41 in all. Copies
        /// omit HexValue and take Status as it stands, so this must run again after the register
        /// parsers for System_Status to show their results.
        /// </summary>
        public void GetSystem_StatusItems()
        {
            System_Status.Clear();
            foreach (var item in CNTLSIG_REGS)
            {
                System_Status.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
            foreach (var item in MOD_GOOD_STATUS)
            {
                System_Status.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
            foreach (var item in PRI_SEC_MOD_STATUS)
            {
                System_Status.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
            foreach (var item in MOD_FLT_REGS)
            {
                System_Status.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
        }
        /// <summary>
        /// Fifteen rows in the order of the comma-separated values that GetSystem_Data expects, so
        /// reordering them changes which value lands in which row. Data starts empty.
        /// </summary>
        public void AddSystem_DataItems()
        {
            System_Data.Clear();
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Vo", Data = "", Unit = "V" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Io", Data = "", Unit = "A" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Po", Data = "", Unit = "kW" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Iref final", Data = "", Unit = "A" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Vo_local", Data = "", Unit = "V" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Vo_remote", Data = "", Unit = "V" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Y_out", Data = "", Unit = "" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "fanspeed1", Data = "", Unit = "RPM" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "fanspeed2", Data = "", Unit = "RPM" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "fanspeed3", Data = "", Unit = "RPM" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "fanFault", Data = "", Unit = "RPM" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Vo_iso_fil", Data = "", Unit = "V" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Vdc_output_mod1", Data = "", Unit = "V" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Vdc_output_mod2", Data = "", Unit = "V" });
            System_Data.Add(new ModuleDebugDataItem { FaultName = "Interface Log Data", Explanation = "Vdc_output_mod3", Data = "", Unit = "V" });

        }
        /// <summary>
        /// Bit map for a module's primary status reply. The mask set has gaps, for example no row
        /// for 0x100 or 0x800, so those bits are ignored.
        /// </summary>
        public void AddPrimaryDebug_Status()
        {
            DebugPrimary_Status.Clear();
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000001", FaultName = "Primary Status", Explanation = "AC_RMS_GOOD", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000002", FaultName = "Primary Status", Explanation = "PFC_INPUT_GOOD", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000004", FaultName = "Primary Status", Explanation = "PFC_READY", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000008", FaultName = "Primary Status", Explanation = "AC_INPUT_LOWLINE", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000010", FaultName = "Primary Status", Explanation = "AC_INPUT_HIGHLINE", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000020", FaultName = "Primary Status", Explanation = "MODULE_ADDRESS_COMPLETE", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000040", FaultName = "Primary Status", Explanation = "PFC_STARTUP_SEQ_COMPLETE", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000080", FaultName = "Primary Status", Explanation = "RMS_COMPUTE_READY", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000200", FaultName = "Primary Status", Explanation = "PFC_OFFSET_COMPUTE_READY", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000400", FaultName = "Primary Status", Explanation = "PRI_CONTROLLER_INIT_COMPLETE", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00001000", FaultName = "Primary Status", Explanation = "DAB_READY", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00002000", FaultName = "Primary Status", Explanation = "DAB_STARTUP_SEQ_COMPLETE", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00008000", FaultName = "Primary Status", Explanation = "DAB_OFFSET_COMPUTE_READY", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x10000000", FaultName = "Primary Status", Explanation = "PRI_FLT_IN_RECEIVED", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x20000000", FaultName = "Primary Status", Explanation = "SEC_FLT_RECEIVED", Status = "" });
            DebugPrimary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x40000000", FaultName = "Primary Status", Explanation = "PRI_SHUTDOWN_RECEIVED", Status = "" });
        }
        /// <summary>
        /// Bit map for a module's secondary status reply: four low bits and three bits in the top
        /// nibble.
        /// </summary>
        public void AddSecondaryDebug_Status()
        {
            DebugSecondary_Status.Clear();
            DebugSecondary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000001", FaultName = "Secondary Status", Explanation = "BUCK_NORMAL", Status = "" });
            DebugSecondary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000002", FaultName = "Secondary Status", Explanation = "MODULE_ADDRESS_COMPLETE", Status = "" });
            DebugSecondary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000004", FaultName = "Secondary Status", Explanation = "BUCK_OFFSET_COMPUTE_READY", Status = "" });
            DebugSecondary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x00000008", FaultName = "Secondary Status", Explanation = "SEC_CONTROLLER_INIT_COMPLETE", Status = "" });
            DebugSecondary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x10000000", FaultName = "Secondary Status", Explanation = "PRI_FLT_RECEIVED", Status = "" });
            DebugSecondary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x20000000", FaultName = "Secondary Status", Explanation = "SEC_FLT_IN_RECEIVED", Status = "" });
            DebugSecondary_Status.Add(new ModuleDebugStatusItem { HexValue = "0x40000000", FaultName = "Secondary Status", Explanation = "SEC_SHUTDOWN_RECEIVED", Status = "" });
        }

        /// <summary>
        /// Source rows for PFC faults. DataName names the module log row whose value is shown when
        /// the fault is active; 'NA' means no measured value and a '-' limit. A row's FaultName and
        /// Explanation must match the CSV's FaultType and FaultName for a limit to be found.
        /// </summary>
        public void AddPFC_Fault()
        {
            PFC_Faults.Clear();
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000001", FaultName = "PFC Fault", Explanation = "AC line Vry instantaneous over voltage fault", Status = "", DataName = "ac_volt_VRY_adc", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000002", FaultName = "PFC Fault", Explanation = "AC line Vyb instantaneous over voltage fault", Status = "", DataName = "ac_volt_VYB_adc", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000004", FaultName = "PFC Fault", Explanation = "AC line Vbr instantaneous over voltage fault", Status = "", DataName = "ac_volt_VBR_adc", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000008", FaultName = "PFC Fault", Explanation = "AC line Vry RMS under voltage fault", Status = "", DataName = "ac_VRY_rms", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000010", FaultName = "PFC Fault", Explanation = "AC line Vyb RMS under voltage fault", Status = "", DataName = "ac_VYB_rms", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000020", FaultName = "PFC Fault", Explanation = "AC line Vbr RMS under voltage fault", Status = "", DataName = "ac_VBR_rms", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000040", FaultName = "PFC Fault", Explanation = "AC line Vry RMS over voltage fault", Status = "", DataName = "ac_VRY_rms", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000080", FaultName = "PFC Fault", Explanation = "AC line Vyb RMS over voltage fault", Status = "", DataName = "ac_VYB_rms", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000100", FaultName = "PFC Fault", Explanation = "AC line Vbr RMS over voltage fault", Status = "", DataName = "ac_VBR_rms", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000200", FaultName = "PFC Fault", Explanation = "AC input low frequency fault", Status = "", DataName = "AC_Line_freq_fil", Unit = "Hz" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000400", FaultName = "PFC Fault", Explanation = "AC input high frequency fault", Status = "", DataName = "AC_Line_freq_fil", Unit = "Hz" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000800", FaultName = "PFC Fault", Explanation = "One or more phase voltage is zero or not connected", Status = "", DataName = "NA", Unit = "-" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00001000", FaultName = "PFC Fault", Explanation = "Ir over current fault", Status = "", DataName = "i_R_sensed", Unit = "A" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00002000", FaultName = "PFC Fault", Explanation = "Iy over current fault", Status = "", DataName = "i_Y_sensed", Unit = "A" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00004000", FaultName = "PFC Fault", Explanation = "Ib over current fault", Status = "", DataName = "i_B_sensed", Unit = "A" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00008000", FaultName = "PFC Fault", Explanation = "PFC DC bus under voltage fault", Status = "", DataName = "Vdc_PFC", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00010000", FaultName = "PFC Fault", Explanation = "PFC DC bus over voltage fault", Status = "", DataName = "Vdc_PFC", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00080000", FaultName = "PFC Fault", Explanation = "AC line instantaneous under voltage fault", Status = "", DataName = "Vgrid_q_sense", Unit = "V" });
            PFC_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x80000000", FaultName = "PFC Fault", Explanation = "PFC startup sequence not complete ( Pre charge not complete within specific time)", Status = "", DataName = "Startup_ramp", Unit = "Sec" });
        }
        /// <summary>
        /// DAB fault rows, following the same DataName and limit rules as the PFC rows.
        /// </summary>
        public void AddDAB_Faults()
        {
            DAB_Faults.Clear();
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000001", FaultName = "DAB Fault", Explanation = "DAB DC bus under voltage fault", Status = "", DataName = "dab_vdc", Unit = "V" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000002", FaultName = "DAB Fault", Explanation = "DAB DC bus over voltage fault", Status = "", DataName = "dab_vdc", Unit = "V" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000004", FaultName = "DAB Fault", Explanation = "DAB primary over current fault", Status = "", DataName = "dab_Isns_pri_b", Unit = "A" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000008", FaultName = "DAB Fault", Explanation = "Auxillary 15V fault", Status = "", DataName = "NA", Unit = "-" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000010", FaultName = "DAB Fault", Explanation = "Auxillary 5V fault", Status = "", DataName = "NA", Unit = "-" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x01000000", FaultName = "DAB Fault", Explanation = "PFC side heatsink over temperature fault", Status = "", DataName = "pfc_temp_fil", Unit = "deg" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x02000000", FaultName = "DAB Fault", Explanation = "DAB primary side heatsink over temperature fault", Status = "", DataName = "dab_pri_temp_fil", Unit = "deg" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x04000000", FaultName = "DAB Fault", Explanation = "DAB transformer winding over temperature fault", Status = "", DataName = "xfrmr_wng_temp_fil", Unit = "deg" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x08000000", FaultName = "DAB Fault", Explanation = "DAB transformer core over temperature fault", Status = "", DataName = "xfrmr_cre_temp_fil", Unit = "deg" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x10000000", FaultName = "DAB Fault", Explanation = "DAB leakage inductor winding over temperature fault", Status = "", DataName = "lk_ind_wng_temp_fil", Unit = "deg" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x20000000", FaultName = "DAB Fault", Explanation = "DAB leakage inductor core over temperature fault", Status = "", DataName = "lk_ind_cre_temp_fil", Unit = "deg" });
            DAB_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x80000000", FaultName = "DAB Fault", Explanation = "Dab Startup sequence not complete (Pre charge not complete withon specific time)", Status = "", DataName = "cmp_ramp", Unit = "Sec" });
        }
        /// <summary>
        /// Buck fault rows. A DataName may join several log names with '#'. getDebug_ModNFaultData
        /// shows a two-part name as an ISNS_A/ISNS_B pair and a four-part name as Inductor_1 to
        /// Inductor_4.
        /// </summary>
        public void AddBUCK_Fault()
        {
            BUCK_Faults.Clear();
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000001", FaultName = "Buck Fault", Explanation = "Buck interleaved inductor-1 overcurrent fault", Status = "", DataName = "inductor_current1_adc", Unit = "A" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000002", FaultName = "Buck Fault", Explanation = "Buck interleaved inductor-2 overcurrent fault", Status = "", DataName = "inductor_current2_adc", Unit = "A" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000004", FaultName = "Buck Fault", Explanation = "Buck interleaved inductor-3 overcurrent fault", Status = "", DataName = "inductor_current3_adc", Unit = "A" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000008", FaultName = "Buck Fault", Explanation = "Buck interleaved inductor-4 overcurrent fault", Status = "", DataName = "inductor_current4_adc", Unit = "A" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000010", FaultName = "Buck Fault", Explanation = "DAB DC BUS UNDER VOLTAGE FAULT", Status = "", DataName = "vdc2_adc", Unit = "V" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000020", FaultName = "Buck Fault", Explanation = "DAB DC BUS OVER VOLTAGE FAULT", Status = "", DataName = "vdc2_adc", Unit = "V" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000040", FaultName = "Buck Fault", Explanation = "DAB SECONDARY OVER CURRENT FAULT", Status = "", DataName = "DAB_ISNS_SEC_A#DAB_ISNS_SEC_B", Unit = "A" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000080", FaultName = "Buck Fault", Explanation = "Buck DC bus under voltage fault", Status = "", DataName = "output_voltage", Unit = "V" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000100", FaultName = "Buck Fault", Explanation = "Buck DC bus over voltage fault", Status = "", DataName = "output_voltage", Unit = "V" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000200", FaultName = "Buck Fault", Explanation = "One or more current in inductor-1 inductor-2 inductor-3  and inductor-4 is not balanced", Status = "", DataName = "inductor_current1_adc#inductor_current2_adc#inductor_current3_adc#inductor_current4_adc", Unit = "A" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000400", FaultName = "Buck Fault", Explanation = "Auxillary 15V fault", Status = "", DataName = "NA", Unit = " -" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x00000800", FaultName = "Buck Fault", Explanation = "Auxillary 5V fault", Status = "", DataName = "NA", Unit = " -" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x01000000", FaultName = "Buck Fault", Explanation = "DAB secondary side heatsink over temperature fault", Status = "", DataName = "dab_sec_temp_fil", Unit = "deg" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x02000000", FaultName = "Buck Fault", Explanation = "Buck side heatsink over temperature fault", Status = "", DataName = "buck_temp_fil", Unit = "deg" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x04000000", FaultName = "Buck Fault", Explanation = "Buck inductor-1 winding over temperature fault", Status = "", DataName = "ind1_wind_temp_fil", Unit = "deg" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x08000000", FaultName = "Buck Fault", Explanation = "Buck inductor-2 winding over temperature fault", Status = "", DataName = "ind2_wind_temp_fil", Unit = "deg" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x10000000", FaultName = "Buck Fault", Explanation = "Buck inductor-3 winding over temperature fault", Status = "", DataName = "ind3_wind_temp_fil", Unit = "deg" });
            BUCK_Faults.Add(new ModuleDebugFaultItem { HexValue = "0x20000000", FaultName = "Buck Fault", Explanation = "Buck inductor-4 winding over temperature fault", Status = "", DataName = "ind4_wind_temp_fil", Unit = "deg" });
        }


        /// <summary>
        /// Nineteen rows in the exact order of the comma-separated values that GetPrimaryLog_Data
        /// writes by position. The Explanation text is also the key that fault DataName values look
        /// up, compared in lower case.
        /// </summary>
        public void AddPrimaryLog_Data()
        {
            PrimaryLog_Data_Mod1.Clear();
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "Vdc_PFC", Data = "", Unit = "V" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "i_R_sensed", Data = "", Unit = "A" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "i_Y_sensed", Data = "", Unit = "A" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "i_B_sensed", Data = "", Unit = "A" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "wrong_PFC_sense_count", Data = "", Unit = "" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "Eq", Data = "", Unit = "" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "Iq_Integral", Data = "", Unit = "" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "Startup_ramp", Data = "", Unit = "S" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "Flag_is_vdc1_charged", Data = "", Unit = "" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "ac_volt_VRY_adc", Data = "", Unit = "V" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "ac_volt_VYB_adc", Data = "", Unit = "V" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "ac_volt_VBR_adc", Data = "", Unit = "V" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "ac_VRY_rms", Data = "", Unit = "V" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "ac_VYB_rms", Data = "", Unit = "V" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "ac_VBR_rms", Data = "", Unit = "V" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "AC_Line_freq_fil", Data = "", Unit = "Hz" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "PLL_theta", Data = "", Unit = "" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "Vgrid_q_sense", Data = "", Unit = "V" });
            PrimaryLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Log", Explanation = "p_out* 0.001", Data = "", Unit = "kW" });
        }
        /// <summary>
        /// Five DAB log rows, filled by position by GetPrimaryDABLog_Data. DAB fault rows look up
        /// dab_Isns_pri_b and dab_vdc here.
        /// </summary>
        public void AddPrimaryDABLog_Data()
        {
            PrimaryDABLog_Data_Mod1.Clear();
            PrimaryDABLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary DAB Log", Explanation = "Isns_pri_a", Data = "", Unit = "A" });
            PrimaryDABLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary DAB Log", Explanation = "dab_Isns_pri_b", Data = "", Unit = "A" });
            PrimaryDABLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary DAB Log", Explanation = "dab_vdc", Data = "", Unit = "V" });
            PrimaryDABLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary DAB Log", Explanation = "cmp_ramp", Data = "", Unit = "S" });
            PrimaryDABLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary DAB Log", Explanation = "P_out", Data = "", Unit = "kW" });

        }
        /// <summary>
        /// Nine buck log rows, filled by position. DAB_ISNS_SEC_A/B and inductor_current1-4_adc
        /// serve the '#'-joined DataName lookups.
        /// </summary>
        public void AddSecondaryBUCKLog_Data()
        {
            SecondaryBUCKLog_Data_Mod1.Clear();
            SecondaryBUCKLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary BUCK Log", Explanation = "inductor_current1_adc", Data = "", Unit = "A" });
            SecondaryBUCKLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary BUCK Log", Explanation = "inductor_current2_adc", Data = "", Unit = "A" });
            SecondaryBUCKLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary BUCK Log", Explanation = "inductor_current3_adc", Data = "", Unit = "A" });
            SecondaryBUCKLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary BUCK Log", Explanation = "inductor_current4_adc", Data = "", Unit = "A" });
            SecondaryBUCKLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary BUCK Log", Explanation = "vdc2_adc", Data = "", Unit = "V" });
            SecondaryBUCKLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary BUCK Log", Explanation = "output_voltage", Data = "", Unit = "V" });
            SecondaryBUCKLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary BUCK Log", Explanation = "DAB_ISNS_SEC_A", Data = "", Unit = "A" });
            SecondaryBUCKLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary BUCK Log", Explanation = "DAB_ISNS_SEC_B", Data = "", Unit = "A" });
            SecondaryBUCKLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary BUCK Log", Explanation = "Iref_final", Data = "", Unit = "A" });

        }
        /// <summary>
        /// Six primary temperature rows, filled by position by GetPrimaryTempLog_Data.
        /// </summary>
        public void AddPrimaryTempLog_Data()
        {
            PrimaryTemperatureLog_Data_Mod1.Clear();
            PrimaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Temperature Log", Explanation = "pfc_temp_fil", Data = "", Unit = "°C" });
            PrimaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Temperature Log", Explanation = "dab_pri_temp_fil", Data = "", Unit = "°C" });
            PrimaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Temperature Log", Explanation = "xfrmr_wng_temp_fil", Data = "", Unit = "°C" });
            PrimaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Temperature Log", Explanation = "xfrmr_cre_temp_fil", Data = "", Unit = "°C" });
            PrimaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Temperature Log", Explanation = "lk_ind_wng_temp_fil", Data = "", Unit = "°C" });
            PrimaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Primary Temperature Log", Explanation = "lk_ind_cre_temp_fil", Data = "", Unit = "°C" });
        }
        /// <summary>
        /// Six secondary temperature rows, filled by position by GetSecondaryTempLog_Data.
        /// </summary>
        public void AddSecondaryTempLog_Data()
        {
            SecondaryTemperatureLog_Data_Mod1.Clear();
            SecondaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary Temperature Log", Explanation = "dab_sec_temp_fil", Data = "", Unit = "°C" });
            SecondaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary Temperature Log", Explanation = "buck_temp_fil", Data = "", Unit = "°C" });
            SecondaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary Temperature Log", Explanation = "ind1_wind_temp_fil", Data = "", Unit = "°C" });
            SecondaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary Temperature Log", Explanation = "ind2_wind_temp_fil", Data = "", Unit = "°C" });
            SecondaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary Temperature Log", Explanation = "ind3_wind_temp_fil", Data = "", Unit = "°C" });
            SecondaryTemperatureLog_Data_Mod1.Add(new ModuleDebugDataItem { FaultName = "Secondary Temperature Log", Explanation = "ind4_wind_temp_fil", Data = "", Unit = "°C" });

        }

        /// <summary>
        /// Rebuilds DebugData_Mod1 as copies of the five log tables in order: primary, primary DAB,
        /// secondary buck, primary temperature and secondary temperature, 45 rows in all. Data is
        /// copied as it stands, so the log parsers must run first. getDebug_Mod1FaultData then
        /// looks values up here by Explanation.
        /// </summary>
        public void GetDebugLogData_Mod1()
        {
            DebugData_Mod1.Clear();
            foreach (var item in PrimaryLog_Data_Mod1)
            {
                DebugData_Mod1.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });

            }
            foreach (var item in PrimaryDABLog_Data_Mod1)
            {
                DebugData_Mod1.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });

            }
            foreach (var item in SecondaryBUCKLog_Data_Mod1)
            {
                DebugData_Mod1.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });
            }
            foreach (var item in PrimaryTemperatureLog_Data_Mod1)
            {
                DebugData_Mod1.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });
            }
            foreach (var item in SecondaryTemperatureLog_Data_Mod1)
            {
                DebugData_Mod1.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });
            }
        }
        /// <summary>
        /// Same copy into DebugData_Mod2, from the same five log tables used for module 1, so they
        /// must hold module 2's parsed logs when this runs.
        /// </summary>
        public void GetDebugLogData_Mod2()
        {
            DebugData_Mod2.Clear();
            foreach (var item in PrimaryLog_Data_Mod1)
            {
                DebugData_Mod2.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });

            }
            foreach (var item in PrimaryDABLog_Data_Mod1)
            {
                DebugData_Mod2.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });

            }
            foreach (var item in SecondaryBUCKLog_Data_Mod1)
            {
                DebugData_Mod2.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });
            }
            foreach (var item in PrimaryTemperatureLog_Data_Mod1)
            {
                DebugData_Mod2.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });
            }
            foreach (var item in SecondaryTemperatureLog_Data_Mod1)
            {
                DebugData_Mod2.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });
            }
        }
        /// <summary>
        /// Same copy into DebugData_Mod3, from the same shared log tables, which must hold module
        /// 3's parsed logs when this runs.
        /// </summary>
        public void GetDebugLogData_Mod3()
        {
            DebugData_Mod3.Clear();
            foreach (var item in PrimaryLog_Data_Mod1)
            {
                DebugData_Mod3.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });

            }
            foreach (var item in PrimaryDABLog_Data_Mod1)
            {
                DebugData_Mod3.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });

            }
            foreach (var item in SecondaryBUCKLog_Data_Mod1)
            {
                DebugData_Mod3.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });
            }
            foreach (var item in PrimaryTemperatureLog_Data_Mod1)
            {
                DebugData_Mod3.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });
            }
            foreach (var item in SecondaryTemperatureLog_Data_Mod1)
            {
                DebugData_Mod3.Add(new ModuleDebugDataItem { FaultName = item.FaultName, Explanation = item.Explanation, Data = item.Data, Unit = item.Unit });
            }
        }

        /// <summary>
        /// Rebuilds DebugModule1_Fault from the PFC, DAB and buck rows and attaches a limit to
        /// each. Copies omit HexValue and take Status as it stands in the shared source tables. The
        /// source parsers must therefore have run with module 1's replies before this call for the
        /// Status values to belong to module 1.
        /// </summary>
        public void getDebugFault_Mod1()
        {
            DebugModule1_Fault.Clear();
            foreach (var item in PFC_Faults)
            {
                DebugModule1_Fault.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, DataName = item.DataName, Unit = item.Unit });
            }
            foreach (var item in DAB_Faults)
            {
                DebugModule1_Fault.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, DataName = item.DataName, Unit = item.Unit });
            }
            foreach (var item in BUCK_Faults)
            {
                DebugModule1_Fault.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, DataName = item.DataName, Unit = item.Unit });
            }
            foreach (var item in DebugModule1_Fault)
            {
                // "NA" rows get "-" as their limit. Every other row should have a CSV row with the
                // same FaultType (matching FaultName) and FaultName (matching Explanation),
                // compared without regard to case. Otherwise FirstOrDefault returns null and the
                // limit is left empty.
                if (item.DataName.ToLower() != "NA".ToLower())
                {
                    // The high-line limit is used when ACInputLineStatus is 'High Line' or
                    // 'HighLine' in any case. Every other value, including empty text, takes the
                    // low-line limit, and a null status throws NullReferenceException.
                    if (selectedDevice.Module.ACInputLineStatus.ToLower() == "High Line".ToLower() || selectedDevice.Module.ACInputLineStatus.ToLower() == "HighLine".ToLower())
                    {
                        item.Limit = FaultDataLimitList.Where(y => y.FaultType.ToLower() == item.FaultName.ToLower() && y.FaultName.Trim().ToLowerInvariant() == item.Explanation.Trim().ToLowerInvariant()).FirstOrDefault()?.HighLineLimit;

                    }
                    else
                    {
                        item.Limit = FaultDataLimitList.Where(y => y.FaultType.ToLower() == item.FaultName.ToLower() && y.FaultName.Trim().ToLowerInvariant() == item.Explanation.Trim().ToLowerInvariant()).FirstOrDefault()?.LowLineLimit;
                    }

                }
                else
                {
                    item.Limit = "-";
                }

            }
        }
        /// <summary>
        /// Builds DebugModule1_FaultShow from the active rows of DebugModule1_Fault, pairing each
        /// with its measured value from DebugData_Mod1 and its limit. Run it after
        /// getDebugFault_Mod1 and GetDebugLogData_Mod1 so that both status and data are current.
        /// </summary>
        public void getDebug_Mod1FaultData()
        {
            DebugModule1_FaultShow.Clear();

            // The enumerator is walked by hand, which behaves like a foreach. The source
            // collection must not change during the loop, or the enumerator throws.
            using (var enumerator = DebugModule1_Fault.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    // Only rows whose Status is 'True', in any case, are shown. Rows still holding
                    // the empty initial Status never appear.
                    if (item.Status.ToLower() == "True".ToLower())
                    {
                        if (item.DataName.ToLower() != "NA".ToLower())
                        {
                            // A '#'-joined DataName gathers several values into one text.
                            if (item.DataName.Contains("#"))
                            {
                                var data = item.DataName.Split("#");
                                var dataa = new StringBuilder();


                                for (int i = 0; i < data.Length; i++)
                                {
                                    // A two-part name produces 'ISNS_A : a, ISNS_B :b': the first
                                    // label when the builder is empty, the second after it. Each
                                    // part must exist as an Explanation in DebugData_Mod1;
                                    // otherwise FirstOrDefault returns null and reading Data
                                    // throws NullReferenceException.
                                    if (data.Length == 2)
                                    {
                                        string result = DebugData_Mod1.Where(y => y.Explanation.ToLower() == data[i].ToLower()).FirstOrDefault().Data;
                                        if (dataa.Length >= 1)
                                        {
                                            dataa.Append(", ISNS_B :" + result);
                                        }
                                        else
                                        {
                                            dataa.Append("ISNS_A : " + result);
                                        }

                                    }
                                    // A four-part name numbers each value by position: 'Inductor_1
                                    // : a, Inductor_2 : b, Inductor_3 : c, Inductor_4 : d'. A name
                                    // with any other part count matches neither branch and yields
                                    // empty Data.
                                    if (data.Length == 4)
                                    {
                                        string result = DebugData_Mod1.Where(y => y.Explanation.ToLower() == data[i].ToLower()).FirstOrDefault().Data;
                                        if (dataa.Length >= 1)
                                        {
                                            dataa.Append(", Inductor_" + Convert.ToInt32(i + 1) + " : " + result);
                                        }
                                        else
                                        {
                                            dataa.Append("Inductor_" + Convert.ToInt32(i + 1) + " : " + result);
                                        }
                                    }
                                }
                                DebugModule1_FaultShow.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, Data = dataa.ToString(), Limit = item.Limit, Unit = item.Unit });

                            }
                            else
                            {
                                // Looks up a single name by lower-case match on Explanation. The
                                // value already carries its unit from the log parsers, for example
                                // '12.3 V'. A name with no matching row throws
                                // NullReferenceException.
                                DebugModule1_FaultShow.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, Data = DebugData_Mod1.Where(y => y.Explanation.ToLower() == item.DataName.ToLower()).FirstOrDefault().Data, Limit = item.Limit, Unit = item.Unit });
                            }

                        }
                        else
                        {
                            // 'NA' rows are shown with '-' as their data.
                            DebugModule1_FaultShow.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, Data = "-", Limit = item.Limit, Unit = item.Unit });
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Same filter and formatting as getDebug_Mod1FaultData, reading DebugModule2_Fault and
        /// DebugData_Mod2.
        /// </summary>
        public void getDebug_Mod2FaultData()
        {
            DebugModule2_FaultShow.Clear();

            using (var enumerator = DebugModule2_Fault.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    if (item.Status.ToLower() == "True".ToLower())
                    {
                        if (item.DataName.ToLower() != "NA".ToLower())
                        {
                            if (item.DataName.Contains("#"))
                            {
                                var data = item.DataName.Split("#");
                                var dataa = new StringBuilder();


                                for (int i = 0; i < data.Length; i++)
                                {
                                    if (data.Length == 2)
                                    {
                                        string result = DebugData_Mod2.Where(y => y.Explanation.ToLower() == data[i].ToLower()).FirstOrDefault().Data;
                                        if (dataa.Length >= 1)
                                        {
                                            dataa.Append(", ISNS_B :" + result);
                                        }
                                        else
                                        {
                                            dataa.Append("ISNS_A : " + result);
                                        }

                                    }
                                    if (data.Length == 4)
                                    {
                                        string result = DebugData_Mod2.Where(y => y.Explanation.ToLower() == data[i].ToLower()).FirstOrDefault().Data;
                                        if (dataa.Length >= 1)
                                        {
                                            dataa.Append(", Inductor_" + Convert.ToInt32(i + 1) + " : " + result);
                                        }
                                        else
                                        {
                                            dataa.Append("Inductor_" + Convert.ToInt32(i + 1) + " : " + result);
                                        }
                                    }
                                }


                                DebugModule2_FaultShow.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, Data = dataa.ToString(), Limit = item.Limit, Unit = item.Unit });

                            }
                            else
                            {
                                DebugModule2_FaultShow.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, Data = DebugData_Mod2.Where(y => y.Explanation.ToLower() == item.DataName.ToLower()).FirstOrDefault().Data, Limit = item.Limit, Unit = item.Unit });
                            }

                        }
                        else
                        {
                            DebugModule2_FaultShow.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, Data = "-", Limit = item.Limit, Unit = item.Unit });
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Same filter and formatting as getDebug_Mod1FaultData, reading DebugModule3_Fault and
        /// DebugData_Mod3.
        /// </summary>
        public void getDebug_Mod3FaultData()
        {
            DebugModule3_FaultShow.Clear();
            using (var enumerator = DebugModule3_Fault.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    if (item.Status.ToLower() == "True".ToLower())
                    {
                        if (item.DataName.ToLower() != "NA".ToLower())
                        {
                            if (item.DataName.Contains("#"))
                            {
                                var data = item.DataName.Split("#");
                                var dataa = new StringBuilder();


                                for (int i = 0; i < data.Length; i++)
                                {
                                    if (data.Length == 2)
                                    {
                                        string result = DebugData_Mod3.Where(y => y.Explanation.ToLower() == data[i].ToLower()).FirstOrDefault().Data;
                                        if (dataa.Length >= 1)
                                        {
                                            dataa.Append(", ISNS_B :" + result);
                                        }
                                        else
                                        {
                                            dataa.Append("ISNS_A : " + result);
                                        }

                                    }
                                    if (data.Length == 4)
                                    {
                                        string result = DebugData_Mod3.Where(y => y.Explanation.ToLower() == data[i].ToLower()).FirstOrDefault().Data;
                                        if (dataa.Length >= 1)
                                        {
                                            dataa.Append(", Inductor_" + Convert.ToInt32(i + 1) + " : " + result);
                                        }
                                        else
                                        {
                                            dataa.Append("Inductor_" + Convert.ToInt32(i + 1) + " : " + result);
                                        }
                                    }
                                }
                                DebugModule3_FaultShow.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, Data = dataa.ToString(), Limit = item.Limit, Unit = item.Unit });

                            }
                            else
                            {
                                DebugModule3_FaultShow.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, Data = DebugData_Mod3.Where(y => y.Explanation.ToLower() == item.DataName.ToLower()).FirstOrDefault().Data, Limit = item.Limit, Unit = item.Unit });

                            }

                        }
                        else
                        {
                            DebugModule3_FaultShow.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, Data = "-", Limit = item.Limit, Unit = item.Unit });
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Same rebuild and limit lookup as getDebugFault_Mod1, into DebugModule2_Fault. Status is
        /// copied from the shared PFC, DAB and buck tables, so they must hold module 2's replies
        /// when this runs.
        /// </summary>
        public void getDebugFault_Mod2()
        {
            DebugModule2_Fault.Clear();
            foreach (var item in PFC_Faults)
            {
                DebugModule2_Fault.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, DataName = item.DataName, Unit = item.Unit });
            }
            foreach (var item in DAB_Faults)
            {
                DebugModule2_Fault.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, DataName = item.DataName, Unit = item.Unit });
            }
            foreach (var item in BUCK_Faults)
            {
                DebugModule2_Fault.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, DataName = item.DataName, Unit = item.Unit });
            }
            foreach (var item in DebugModule2_Fault)
            {
                if (item.DataName.ToLower() != "NA".ToLower())
                {

                    if (selectedDevice.Module.ACInputLineStatus.ToLower() == "High Line".ToLower() || selectedDevice.Module.ACInputLineStatus.ToLower() == "HighLine".ToLower())
                    {
                        item.Limit = FaultDataLimitList.Where(y => y.FaultType.ToLower() == item.FaultName.ToLower() && y.FaultName.Trim().ToLowerInvariant() == item.Explanation.Trim().ToLowerInvariant()).FirstOrDefault()?.HighLineLimit;

                    }
                    else
                    {
                        item.Limit = FaultDataLimitList.Where(y => y.FaultType.ToLower() == item.FaultName.ToLower() && y.FaultName.Trim().ToLowerInvariant() == item.Explanation.Trim().ToLowerInvariant()).FirstOrDefault()?.LowLineLimit;
                    }

                }
                else
                {
                    item.Limit = "-";
                }

            }
        }
        /// <summary>
        /// Same rebuild and limit lookup as getDebugFault_Mod1, into DebugModule3_Fault. The shared
        /// source tables must hold module 3's replies when this runs.
        /// </summary>
        public void getDebugFault_Mod3()
        {
            DebugModule3_Fault.Clear();
            foreach (var item in PFC_Faults)
            {
                DebugModule3_Fault.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, DataName = item.DataName, Unit = item.Unit });
            }
            foreach (var item in DAB_Faults)
            {
                DebugModule3_Fault.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, DataName = item.DataName, Unit = item.Unit });
            }
            foreach (var item in BUCK_Faults)
            {
                DebugModule3_Fault.Add(new ModuleDebugFaultItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status, DataName = item.DataName, Unit = item.Unit });
            }
            foreach (var item in DebugModule3_Fault)
            {
                if (item.DataName.ToLower() != "NA".ToLower())
                {
                    if (selectedDevice.Module.ACInputLineStatus.ToLower() == "High Line".ToLower() || selectedDevice.Module.ACInputLineStatus.ToLower() == "HighLine".ToLower())
                    {
                        item.Limit = FaultDataLimitList.Where(y => y.FaultType.ToLower() == item.FaultName.ToLower() && y.FaultName.Trim().ToLowerInvariant() == item.Explanation.Trim().ToLowerInvariant()).FirstOrDefault()?.HighLineLimit;

                    }
                    else
                    {
                        item.Limit = FaultDataLimitList.Where(y => y.FaultType.ToLower() == item.FaultName.ToLower() && y.FaultName.Trim().ToLowerInvariant() == item.Explanation.Trim().ToLowerInvariant()).FirstOrDefault()?.LowLineLimit;
                    }

                }
                else
                {
                    item.Limit = "-";
                }

            }
        }
        /// <summary>
        /// Rebuilds Debug_Status_Mod1 as copies of the primary rows and then the secondary rows, 16
        /// plus 7. Copies take Status as it stands and omit HexValue, so run this after
        /// GetDebugPrimaryStatus and GetDebugSecondaryStatus have parsed module 1's replies.
        /// </summary>
        public void getDebugStatus_Mod1()
        {
            Debug_Status_Mod1.Clear();
            foreach (var item in DebugPrimary_Status)
            {
                Debug_Status_Mod1.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
            foreach (var item in DebugSecondary_Status)
            {
                Debug_Status_Mod1.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
        }
        /// <summary>
        /// Same copy into Debug_Status_Mod2 from the same shared status tables, which must hold
        /// module 2's results.
        /// </summary>
        public void getDebugStatus_Mod2()
        {
            Debug_Status_Mod2.Clear();
            foreach (var item in DebugPrimary_Status)
            {
                Debug_Status_Mod2.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
            foreach (var item in DebugSecondary_Status)
            {
                Debug_Status_Mod2.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
        }
        /// <summary>
        /// Same copy into Debug_Status_Mod3 from the same shared status tables, which must hold
        /// module 3's results.
        /// </summary>
        public void getDebugStatus_Mod3()
        {
            Debug_Status_Mod3.Clear();
            foreach (var item in DebugPrimary_Status)
            {
                Debug_Status_Mod3.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
            foreach (var item in DebugSecondary_Status)
            {
                Debug_Status_Mod3.Add(new ModuleDebugStatusItem { FaultName = item.FaultName, Explanation = item.Explanation, Status = item.Status });
            }
        }

        /// <summary>
        /// Writes 'True' or 'False' to every shared DebugPrimary_Status row on the UI thread. A
        /// failed parse leaves the value 0 and sets every row to 'False'. Value 0x20000005 marks
        /// AC_RMS_GOOD, PFC_READY and SEC_FLT_RECEIVED 'True'.
        /// </summary>
        public void GetDebugPrimaryStatus(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }

            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (var item in DebugPrimary_Status)
                {
                    var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                    if ((bitValue & decValue) == bitValue)
                    {
                        item.Status = "True";
                    }
                    else
                    {
                        item.Status = "False";
                    }

                }
            });
        }
        /// <summary>
        /// Same steps for DebugSecondary_Status. Value 0x9 marks BUCK_NORMAL and
        /// SEC_CONTROLLER_INIT_COMPLETE 'True'.
        /// </summary>
        public void GetDebugSecondaryStatus(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }

            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (var item in DebugSecondary_Status)
                {
                    var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                    if ((bitValue & decValue) == bitValue)
                    {
                        item.Status = "True";
                    }
                    else
                    {
                        item.Status = "False";
                    }

                }
            });
        }

        /// <summary>
        /// Writes 'True' or 'False' into the shared PFC_Faults rows. The per-module lists see the
        /// result only after getDebugFault_ModN copies them again. A failed parse sets every row to
        /// 'False'. Value 0x00001400 marks 'AC input high frequency fault' and 'Ir over current
        /// fault'.
        /// </summary>
        public void GetPFCFaults(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }

            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (var item in PFC_Faults)
                {
                    var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                    if ((bitValue & decValue) == bitValue)
                    {
                        item.Status = "True";
                    }
                    else
                    {
                        item.Status = "False";
                    }

                }
            });
        }
        /// <summary>
        /// Same steps for DAB_Faults. Value 0x80000002 marks the DC bus over-voltage row and the
        /// startup-sequence row.
        /// </summary>
        public void GetDABFaults(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }

            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (var item in DAB_Faults)
                {
                    var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                    if ((bitValue & decValue) == bitValue)
                    {
                        item.Status = "True";
                    }
                    else
                    {
                        item.Status = "False";
                    }

                }
            });
        }
        /// <summary>
        /// Same steps for BUCK_Faults. Value 0x00000240 marks the DAB secondary over-current row
        /// and the inductor-balance row, both of which have a '#'-joined DataName.
        /// </summary>
        public void GetBUCKFaults(string response)
        {
            ulong decValue;
            string hexResponse = "";
            if (response.Contains("#H"))
            {
                hexResponse = response.Substring((response.IndexOf("H") + 1));
            }
            else if (response.Contains("0x"))
            {
                hexResponse = response.Replace("0x", "");
            }
            else
            {
                hexResponse = response;
            }

            bool parseSuccess = ulong.TryParse(hexResponse, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out decValue);
            Application.Current.Dispatcher.Invoke(delegate
            {
                foreach (var item in BUCK_Faults)
                {
                    var bitValue = ulong.Parse(item.HexValue.Replace("0x", ""), NumberStyles.HexNumber);
                    if ((bitValue & decValue) == bitValue)
                    {
                        item.Status = "True";
                    }
                    else
                    {
                        item.Status = "False";
                    }

                }
            });
        }
        /// <summary>
        /// Writes each comma-separated value into the System_Data row at the same position,
        /// followed by a space and that row's unit. Fewer values leave the later rows as they were,
        /// and more than 15 throws ArgumentOutOfRangeException. Values are not trimmed.
        /// </summary>
        public void GetSystem_Data(string resonse)
        {
            var data = resonse.Split(",");
            for (int i = 0; i < data.Length; i++)
            {

                // Example: '48.2,10.5' sets Vo to '48.2 V' and Io to '10.5 A'. A row with no unit,
                // such as Y_out, keeps a trailing space.
                System_Data[i].Data = data[i] + " " + System_Data[i].Unit;
            }
        }

        /// <summary>
        /// Same positional write into the 19 PrimaryLog_Data_Mod1 rows, which feed all three
        /// DebugData lists. More than 19 values throws ArgumentOutOfRangeException.
        /// </summary>
        public void GetPrimaryLog_Data(string response)
        {
            var data = response.Split(",");
            for (int i = 0; i < data.Length; i++)
            {

                PrimaryLog_Data_Mod1[i].Data = data[i] + " " + PrimaryLog_Data_Mod1[i].Unit;
            }
        }

        /// <summary>
        /// Same positional write into the five DAB log rows. A sixth value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void GetPrimaryDABLog_Data(string response)
        {
            var data = response.Split(",");
            for (int i = 0; i < data.Length; i++)
            {

                PrimaryDABLog_Data_Mod1[i].Data = data[i] + " " + PrimaryDABLog_Data_Mod1[i].Unit;
            }
        }

        /// <summary>
        /// Same positional write into the nine buck log rows, including the sense and inductor
        /// currents used by the '#'-joined lookups.
        /// </summary>
        public void GetSecondaryBUCKLog_Data(string response)
        {
            var data = response.Split(",");
            for (int i = 0; i < data.Length; i++)
            {

                SecondaryBUCKLog_Data_Mod1[i].Data = data[i] + " " + SecondaryBUCKLog_Data_Mod1[i].Unit;
            }

        }
        /// <summary>
        /// Same positional write into the six primary temperature rows.
        /// </summary>
        public void GetPrimaryTempLog_Data(string response)
        {
            var data = response.Split(",");
            for (int i = 0; i < data.Length; i++)
            {

                PrimaryTemperatureLog_Data_Mod1[i].Data = data[i] + " " + PrimaryTemperatureLog_Data_Mod1[i].Unit;
            }

        }
        /// <summary>
        /// Same positional write into the six secondary temperature rows.
        /// </summary>
        public void GetSecondaryTempLog_Data(string response)
        {
            var data = response.Split(",");
            for (int i = 0; i < data.Length; i++)
            {

                SecondaryTemperatureLog_Data_Mod1[i].Data = data[i] + " " + SecondaryTemperatureLog_Data_Mod1[i].Unit;
            }

        }
        public void getDataLimits()
        {
        }

        public void getSystemState_CPU1(int value)
        {

        }

        /// <summary>
        /// Replaces SystemState with two rows from a 'name:number,name:number' reply, working on
        /// the calling thread without the dispatcher. Each number is cast to its CPU's state enum
        /// and shown by name. 'CPU1:2,CPU2:0' gives Values 'Interface CPU1' and 'Interface CPU2'. A
        /// non-numeric number throws FormatException after SystemState has already been cleared.
        /// </summary>
        public void GetSystemState(string response)
        {
            SystemState.Clear();
            var res = response.Split(",");
            int CPU1 = (int)Convert.ToInt32(res[0].Split(":")[1]);
            int CPU2 = (int)Convert.ToInt32(res[1].Split(":")[1]);
            // Casting an int to an enum never fails. A number with no enum member shows as its
            // digits when converted with ToString.
            var CPU1d = (SystemInterfaceStatusCPU_1StateEnum)CPU1;
            SystemState.Add(new StateItem { Value = "Interface " + res[0].Split(":")[0].ToString().ToString(), Name = CPU1d.ToString() });
            var CPU2d = (SystemInterfaceStatusCPU_2StateEnum)CPU2;
            SystemState.Add(new StateItem { Value = "Interface " + res[1].Split(":")[0].ToString().ToString(), Name = CPU2d.ToString() });
        }
        /// <summary>
        /// Same parsing for the primary controller reply, using the primary state enums and a
        /// 'Primary ' prefix. PrimaryState is shared by all three modules.
        /// </summary>
        public void GetPrimaryState(string response)
        {
            PrimaryState.Clear();
            var res = response.Split(",");
            int CPU1 = (int)Convert.ToInt32(res[0].Split(":")[1]);
            int CPU2 = (int)Convert.ToInt32(res[1].Split(":")[1]);
            var CPU1d = (PrimaryStatusCPU_1StateEnum)CPU1;
            PrimaryState.Add(new StateItem { Value = "Primary " + res[0].Split(":")[0].ToString().ToString(), Name = CPU1d.ToString() });
            var CPU2d = (PrimaryStatusCPU_2StateEnum)CPU2;
            PrimaryState.Add(new StateItem { Value = "Primary " + res[1].Split(":")[0].ToString().ToString(), Name = CPU2d.ToString() });
        }

        /// <summary>
        /// Same parsing for the secondary controller reply, using the secondary state enums and a
        /// 'Secondary ' prefix. SecondaryState is shared by all three modules.
        /// </summary>
        public void GetSecondaryState(string response)
        {
            SecondaryState.Clear();
            var res = response.Split(",");
            int CPU1 = (int)Convert.ToInt32(res[0].Split(":")[1]);
            int CPU2 = (int)Convert.ToInt32(res[1].Split(":")[1]);
            var CPU1d = (SecondaryStatusCPU_1StateEnum)CPU1;
            SecondaryState.Add(new StateItem { Value = "Secondary " + res[0].Split(":")[0].ToString().ToString(), Name = CPU1d.ToString() });
            var CPU2d = (SecondaryStatusCPU_2StateEnum)CPU2;
            SecondaryState.Add(new StateItem { Value = "Secondary " + res[1].Split(":")[0].ToString().ToString(), Name = CPU2d.ToString() });

        }

        /// <summary>
        /// Rebuilds Module1State as copies of PrimaryState followed by SecondaryState, so
        /// GetPrimaryState and GetSecondaryState must have parsed module 1's replies first.
        /// </summary>
        public void GetModule_1State()
        {
            Module1State.Clear();
            foreach (var item in PrimaryState)
            {
                Module1State.Add(new StateItem { Value = item.Value, Name = item.Name });
            }
            foreach (var item in SecondaryState)
            {
                Module1State.Add(new StateItem { Value = item.Value, Name = item.Name });
            }
        }

        /// <summary>
        /// Same copy into Module2State, which needs module 2's replies in the shared state lists
        /// first.
        /// </summary>
        public void GetModule_2State()
        {
            Module2State.Clear();
            foreach (var item in PrimaryState)
            {
                Module2State.Add(new StateItem { Value = item.Value, Name = item.Name });
            }
            foreach (var item in SecondaryState)
            {
                Module2State.Add(new StateItem { Value = item.Value, Name = item.Name });
            }
        }

        /// <summary>
        /// Same copy into Module3State, which needs module 3's replies in the shared state lists
        /// first.
        /// </summary>
        public void GetModule_3State()
        {
            Module3State.Clear();
            foreach (var item in PrimaryState)
            {
                Module3State.Add(new StateItem { Value = item.Value, Name = item.Name });
            }
            foreach (var item in SecondaryState)
            {
                Module3State.Add(new StateItem { Value = item.Value, Name = item.Name });
            }
        }
        #endregion

    }

}
