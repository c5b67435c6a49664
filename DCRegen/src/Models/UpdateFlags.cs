namespace DCRegen.Models
{
    // Flags a view model raises after writing a setting to the device, so its next refresh pass
    // reads that setting back and clears the flag. Update starts false. Where a caller also keeps
    // the value it just sent, UpdateState holds it (default: the enum's first value). These sit
    // beside UpdateBatteryChargeType and UpdateBatteryDischargeType in BatteryChargeParameters.cs.

    public class UpdateACInput { public ACInputEnum UpdateState; public bool Update; }
    public class UpdateBatteryTestMode { public BatteryTestOperatingModeEnum UpdateState; public bool Update; }
    public class UpdateChassisType { public bool Update; }
    public class UpdateCurrExtRefMode { public bool Update; }
    public class UpdateCurrExtRefSource { public bool Update; }
    public class UpdateIsolationPolRelay { public bool Update; }
    public class UpdateIsolationRelayState { public bool Update; }
    public class UpdateOVPExtRefMode { public bool Update; }
    public class UpdateOutputSense { public OutputSenseEnum UpdateState; public bool Update; }
    public class UpdateParallelOperatingMode { public bool Update; }
    public class UpdatePolarityState { public bool Update; }
    public class UpdateProgType { public bool Update; }
    public class UpdateProgrammingTypeListbox { public bool Update; }
    public class UpdateRegMode { public bool Update; }
    public class UpdateRegulationModeListbox { public bool Update; }
    public class UpdateRemoteInhibitMode { public bool Update; }
    public class UpdateRemoteInhibitState { public bool Update; }
    public class UpdateRemoteInhibitType { public bool Update; }
    public class UpdateSeriesMode { public bool Update; }
    public class UpdateSlewMode { public bool Update; }
    public class UpdateSlewType { public bool Update; }
    public class UpdateVoltExtRefMode { public bool Update; }
    public class UpdateVoltExtRefSource { public bool Update; }
}
