/*
 * Represents one editable row pairing a current with a stop voltage, kept as strings, with the
 * same notify-on-set pattern.
 */
namespace DCRegen.Models
{
    public class ProfileTableData : Telerik.Windows.Core.PropertyChangedBase
    {
        string _batteryCurrent;
        string _stopVoltage;
        public string BatteryCurrent
        {
            get { return _batteryCurrent; }
            set { _batteryCurrent = value; OnPropertyChanged("BatteryCurrent"); }
        }
        public string StopVoltage
        {
            get { return _stopVoltage; }
            // Setting StopVoltage raises a change event even when the value is unchanged.
            set { _stopVoltage = value; OnPropertyChanged("StopVoltage"); }
        }
    }
}
