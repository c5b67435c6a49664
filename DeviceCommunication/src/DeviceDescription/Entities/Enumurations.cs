/*
 * Names the identifiers that link device settings, device options and menu groups to their entries
 * in configuration, one enum per kind.
 */
namespace DeviceCommunication.DeviceDescription.Entities
{


    public enum DeviceSettingIDInConfigFile
    {
        /// <summary>
        /// Members take implicit values from zero in declaration order, so inserting or reordering
        /// one shifts the number of every member after it wherever these values are stored as
        /// integers.
        /// </summary>
        OutPutMode_ID, PhaseMode_ID, ProtectionMode_ID, AlcMode_ID, CurrentAlcMode_ID, SenseMode_ID, VoltageReferenceMode_ID, CurrentReferenceMode_ID, OmniMode_ID, CurrentProtectionDelay_ID, OutputRelayStatus_ID,
        Frequency_ID, FrequencyHardwareLimit_ID, Voltage_ID, AcVoltageRange_ID, DcVoltageRange_ID, AcDcVoltageRange_ID, CurrentLimit_ID, CurrentHardwareLimit_ID, PowerRating_ID, ClockSource_ID,
        PositiveDCOffset_ID, NegativeDCOffset_ID, PhaseAngleHardwareLimit_ID, PhaseAngle_ID, DCOffset_ID, RemoteInhibitStateMode_ID, RemoteInhibitStateLevel_ID, XLoadStatus_ID, THDCalculationMode_ID,
        FrequencyMode_ID, DCRippleLimit_ID, VoltageHardwareLimit_ID, MaxCurrentAtVoltagePercentage_ID, HVVoltageRange_ID, EHVVoltageRange_ID, ImpedanceResistanceMin_ID, ImpedanceResistanceMax_ID, TransientMode_ID, OutputTriggerMode_ID, RelayHoldOffTime_ID, ActivePower_ID, ReactivePower_ID, PhaseShift_ID, Resistance_ID, Inductance_ID, Capacitance_ID, OperatingMode_ID,
        ELoadMode_ID, CurrentRange_ID, VoltageProtection_ID, UnderVoltageProtection_ID, RegenFreq_ID, RegenDelayTime_ID,
        SyncVoltage_ID, SyncFrequency_ID, SyncPhase_ID, RegenOVP_ID, RegenUVP_ID, RegenCurrent_ID, RegenOutput_ID
    }




    public enum DeviceOptionConfigID
    {
        /// <summary>
        /// Also numbered implicitly from zero, with the same ordering rule.
        /// </summary>
        ScpiID, LanguageID, ModeID, Do160ID, Mil704ID
    }

    public enum MenuGroupNameIds
    {
        SourceSetting
    }


}
