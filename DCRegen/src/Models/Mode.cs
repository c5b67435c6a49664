/*
 * Declares the enumerations used across the models: device settings such as operating, regulation,
 * battery, slew and PV-simulation modes, run states for ramps, transients and PV simulation, and
 * the numbered state-machine stages for each controller CPU. A member without an explicit value
 * takes the previous member's value plus one, starting at 0. Reordering or inserting members
 * therefore changes every integer that code converts to or from these types. A field of any of
 * these types that is never assigned holds 0, which is its first implicit member unless the enum
 * sets values itself.
 */
using System;

namespace DCRegen.Models
{
    /// <summary>
    /// A real device takes the integer: HIGHLINE 0, LOWLINE 1.
    /// </summary>
    public enum ACInputEnum
    {
        HIGHLINE,
        LOWLINE
    };

    public enum BatteryCfgEnum
    {
        Battery,
        BatteryPack
    };

    /// <summary>
    /// A real device takes the integer: BatteryTwoPoint 0, BatteryTable 1; the models that follow
    /// are named by code written for other device versions.
    /// </summary>
    public enum BatteryModelEnum
    {
        BatteryTwoPoint,
        BatteryTable,
        AhTruncLinear,
        ThevenineModel,
        BatteryMeasurement
    };

    public enum BatterySOCStatusEnum
    {
        IDLE,
        CHARGING,
        DISCHARGING
    };

    /// <summary>
    /// A real device takes and reports the integer: CC 0, CCCV 1.
    /// </summary>
    public enum BatteryTestChargeTypeEnum
    {
        CC,
        CCCV
    };

    /// <summary>
    /// A real device takes and reports the integer: Charge 0, Discharge 1.
    /// </summary>
    public enum BatteryTestOperatingModeEnum
    {
        Charge,
        Discharge
    };

    /// <summary>
    /// A real device reports Standard as 0 and a sequence as 1.
    /// </summary>
    public enum BatteryTestOperatingTypeEnum
    {
        Standard,
        Sequence
    };

    public enum BusMonitorItemType
    {
        Request,
        Response
    };

    /// <summary>
    /// A real device takes and reports the integer: PARALLEL 0, SERIES 1, SERIESSPLITPHASE 2.
    /// </summary>
    public enum ChassisTypeEnum
    {
        PARALLEL,
        SERIES,
        SERIESSPLITPHASE,
        /// <summary>
        /// ST and STs_80kW follow at 3 and 4, after the three values covered by the device integers
        /// above.
        /// </summary>
        ST,
        STs_80kW
    };

    public enum ConnectType
    {
        Connected,
        DisConnected
    }

    public enum ConnectionStatusEnum
    {
        DEMODEVICE,
        LIVE,
        DISCONNECTED
    };

    /// <summary>
    /// Done is value 0, so a field of this type that is never assigned reads as Done rather than
    /// RUNNING or ABORTED.
    /// </summary>
    public enum ExecutionStatusEnum
    {
        Done,
        RUNNING,
        ABORTED
    };

    public enum ExtRefModeEnum
    {
        Int,
        Ext,
        IntExt
    };

    public enum ExtRefSourceEnum
    {
        Volt,
        Curr
    };

    public enum IsolationRelayEnum
    {
        DISABLE,
        ENABLE
    };

    public enum MessageType
    {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// Values run from bi_DIR 0 to PVSIM 5, then POWER_SUPPLY 6 through Undefined 13. A field left
    /// at its default holds bi_DIR, not None or Undefined.
    /// </summary>
    public enum OperatingModeEnum
    {
        bi_DIR,
        SOURCE,
        ELOAD,
        BATSIM,
        BATTEST,
        PVSIM,
        // Modes named by code written for other device versions; added last so the values
        // above keep their numbers.
        POWER_SUPPLY,
        None,
        AUTOMATIC,
        PROGRAMMING,
        OFF,
        REMOTE_CURRENT,
        SLAVE,
        Undefined
    };

    public enum OutputSenseEnum
    {
        LOCAL,
        REMOTE
    };

    public enum PolarityEnum
    {
        NORMAL,
        INVERT
    };

    public enum PrimaryStatusCPU_1StateEnum
    {
        _msm_init,
        _msm_update_module_address,
        _msm_check_pfc_input,
        _msm_check_main_relay_on,
        _msm_check_pfc_enable,
        _msm_check_dab_enable,
        _msm_normal,
        _msm_error,
        _msm_check_controller_good,
        /// <summary>
        /// Stages count up from _msm_init 0 to _msm_check_controller_good 8. The explicit 15 leaves
        /// 9 through 14 unnamed, so casting such an integer gives a value that Enum.IsDefined
        /// rejects rather than throwing.
        /// </summary>
        _msm_firmware_update_mode = 15
    };

    public enum PrimaryStatusCPU_2StateEnum
    {
        _msm_init,
        _msm_update_module_address,
        _msm_check_pfc_input,
        _msm_check_pfc_enable,
        _msm_check_dab_enable,
        _msm_normal,
        _msm_pfc_critical_fault,
        _msm_dab_critical_fault,
        _msm_error,
        _msm_check_controller_good,
        /// <summary>
        /// The two critical-fault stages push _msm_check_controller_good to 9 here. The unnamed gap
        /// before 15 is therefore 10 through 14, unlike the CPU_1 enum.
        /// </summary>
        _msm_firmware_update_mode = 15
    };

    public enum ProgrammingTypeEnum
    {
        VOLTAGE,
        CURRENT
    };

    public enum PvSimCurveTypeEnum
    {
        SNL,
        EN50530,
        Userdefined
    };

    public enum PvSimOperatingModesEnum
    {
        Standard,
        Array
    };

    public enum PvSimOperatingTypesEnum
    {
        SteadyState,
        Profiles
    };

    public enum PvSimStateEnum
    {
        IDLE,
        RUNNING,
        PAUSE
    }

    public enum PvSimTechnologyTypeEnum
    {
        cSi,
        ThinFilm
    };

    public enum PvSimTestTypeEnum
    {
        STATIC,
        DYNAMIC
    };

    public enum RampInitialSlewType
    {
        UserDefined,
        Max
    };


    /// <summary>
    /// RampState and TransientState list the same six states in the same order, IDLE 0 to ABORTED
    /// 5. An integer cast from one type to the other therefore keeps the state name.
    /// </summary>
    public enum RampState
    {
        IDLE,
        INITIALIZING,
        WAITING_FOR_TRIGGER,
        RUNNING,
        COMPLETE,
        ABORTED
    };

    public enum RampTriggerType
    {
        Software,
        Hardware
    };

    public enum RampType
    {
        Volt,
        Current
    };

    /// <summary>
    /// Members are numbered in declaration order from CV 0 to CRCC 12. Combined names are distinct
    /// values, for example CVCC 5 and CCCV 7, so the order of letters in a name selects a different
    /// integer.
    /// </summary>
    public enum RegulationModeEnum
    {
        CV,
        CC,
        CP,
        CR,
        CVSerResistance,
        CVCC,
        CVCP,
        CCCV,
        CCCP,
        CPCC,
        CPCV,
        CRCV,
        CRCC
    };

    public enum RemoteInhibitModeEnum
    {
        /// <summary>
        /// The values are explicit, so the declaration order does not affect them: OFF is 0, LIVE 1
        /// and LATCHING 2. A default field reads OFF.
        /// </summary>
        LATCHING = 2,
        LIVE = 1,
        OFF = 0
    };

    /// <summary>
    /// LOW 0 and HIGH 1 share this type with OPEN 2 and CLOSE 3, and a default field reads LOW.
    /// </summary>
    public enum RemoteInhibitStateEnum
    {
        HIGH = 1,
        LOW = 0,
        OPEN = 2,
        CLOSE = 3
    };

    public enum RemoteInhibitTypeEnum
    {
        /// <summary>
        /// CONTACTCLOSURE is 0, so it is the value of a field left at its default.
        /// </summary>
        ACTIVESOURCE = 1,
        CONTACTCLOSURE = 0
    };

    /// <summary>
    /// No member has an explicit value, so _msm_firmware_update_mode is 6 here, not the 15 used by
    /// the primary and system-interface stage enums. The same numbering holds for
    /// SecondaryStatusCPU_2StateEnum.
    /// </summary>
    public enum SecondaryStatusCPU_1StateEnum
    {
        _msm_init,
        _msm_update_module_address,
        _msm_check_buck_enable,
        _msm_normal,
        _msm_error,
        _msm_check_controller_good,
        _msm_firmware_update_mode
    };

    public enum SecondaryStatusCPU_2StateEnum
    {
        _msm_init,
        _msm_update_module_address,
        _msm_check_buck_enable,
        _msm_normal,
        _msm_error,
        _msm_check_controller_good,
        _msm_firmware_update_mode
    };

    public enum SeriesModeEnum
    {
        NONGROUNDED,
        GROUNDED
    };

    public enum SlewModeEnum
    {
        NORMAL,
        FAST
    };

    public enum SlewTypeEnum
    {
        SLEWRATE,
        SLEWTIME,
    };

    public enum PageEnum
    {
        RAMP,
        TRANSIENTLISTEDITOR
    };

    public enum SystemInterfaceStatusCPU_1StateEnum
    {
        _msm_init,
        _msm_check_pfc_input_good,
        _msm_check_pfc_ready,
        _msm_check_dab_ready,
        _msm_normal_off,
        _msm_normal_on,
        _msm_error,
        _msm_update,
        _msm_update_par_chassis,
        _msm_check_fw_update_good,
        _msm_check_controller_good,
        _msm_turn_main_relay_on,
        _msm_precharge_output,
        /// <summary>
        /// _msm_precharge_output is 12, which leaves 13 and 14 unnamed before the firmware update
        /// stage.
        /// </summary>
        _msm_firmware_update_mode = 15
    }

    public enum SystemInterfaceStatusCPU_2StateEnum
    {
        _msm_init,
        _msm_reset,
        _msm_error,
        _msm_update,
        _msm_normal,
        _msm_update_par_chassis,
        _msm_chassis_reenum,
        _msm_module_enumeration_check,
        _msm_check_controller_good,
        _msm_model_identification,
        _msm_update_par_share_data,
        _msm_firmware_version_Check,
        _msm_model_calibration,
        _msm_par_chassis_compatiblity_check,
        _msm_par_chassis_ready_check,
        /// <summary>
        /// The implicit members already run from 0 to 14, so the explicit 15 continues the sequence
        /// without a gap.
        /// </summary>
        _msm_firmware_update_mode = 15
    };

    public enum DataMode
    {
        Absolute,
        Relative
    };

    public enum TransientState
    {
        IDLE,
        INITIALIZING,
        WAITING_FOR_TRIGGER,
        RUNNING,
        COMPLETE,
        ABORTED,
    };

    public enum ExecutionMode
    {
        RunNumOfTimes,
        Continuous
    };

    /// <summary>
    /// MaxPower is value 0 and is the default for a field of this type.
    /// </summary>
    public enum ParallelOperatingModeEnum
    {
        MaxPower,
        MaxCurrent
    };
};
