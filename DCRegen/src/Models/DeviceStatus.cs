/*
 * Plain data holders for a device's front-panel flags, fault rows and name/value state pairs. Most
 * properties here are auto-properties that raise no change notice, even though the classes derive
 * from ObservableObject; only FaultItem.Explanation notifies.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class DeviceStatus : ObservableObject
    {
        /// <summary>
        /// These eight flags share their names with the first eight keys of LEDBitValues, bits 0x01
        /// through 0x80, so each can be matched to its mask by name.
        /// </summary>
        public bool LED_OUTP_STAT { get; set; }
        public bool LED_REM_STAT { get; set; }
        public bool LED_FLT_STAT { get; set; }
        public bool LED_CP_STAT { get; set; }
        public bool LED_CC_STAT { get; set; }
        public bool LED_CV_STAT { get; set; }
        public bool LED_LXI_STAT { get; set; }
        public bool LED_MST_EN { get; set; }
        // led status bits end here

        public bool LED_SERIES_CH { get; set; }
        public bool LED_PARALLEL_CH { get; set; }
        public bool LED_MULTI_CH { get; set; }
        public bool SYST_REMOTE_LOCAL { get; set; }
        public bool SYST_OUTP_SENSE { get; set; }
       

        public bool Firmware_Update_Mode { get; set; }
    }

    public class FaultItem : ObservableObject
    {
        private string _explanation;
        public string Name { get; set; }
        public string Explanation
        {
            get { return _explanation; }
            set { _explanation = value; OnPropertyChanged("Explanation"); }
        }
        public string Actions{ get; set; }
        public string HexValue { get; set; }
    }

    /// <summary>
    /// Holds one fault text for each of three modules side by side under a single hex value,
    /// whereas ModuleFaultNewItem gives each module its own row.
    /// </summary>
    public class ModuleFaultItem : ObservableObject
    {
        public string Module_1_Fault { get; set; }
        public string Module_2_Fault { get; set; }
        public string Module_3_Fault { get; set; }
        public string HexValue { get; set; }
    }

    public class ModuleFaultNewItem : ObservableObject
    {
        public string Name { get; set; }
        public string Explanation { get; set; }
        public string Actions { get; set; }
        public string HexValue { get; set; }
        public string Module { get; set; }
    }

    public class StateItem : ObservableObject
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
