/*
 * Holds one profile's settings as bindable properties. Each setter stores the new value, then
 * raises a change notification naming that property, so bound views refresh. Tabular rows are kept
 * as a collection of ProfileTableData in IVParams.
 */
using DCRegen.Utility;
using DCRegen.Controls;

namespace DCRegen.Models
{
    public class ProfileData : Telerik.Windows.Core.PropertyChangedBase
    {
        /// <summary>
        /// StopVolt and BatteryCurrent are stored as strings exactly as assigned, with no parsing
        /// or range check, while Voltage, Capacity, Time and TermCurrent are doubles.
        /// </summary>
        string _profileType;
        string _profileName;
        string _chargeType;
        string _stopVolt;
        string _batteryCurrent;
        ObservableCollectionEx<ProfileTableData> _IVParams;
        double _voltage;
        double _capacity;
        double _time;
        double _termCurrent;
        public string ProfileType
        {
            get { return _profileType; }
            // There is no equality check, so assigning an unchanged value still raises a
            // notification. The literal must match the property name, or bindings stop updating.
            set { _profileType = value; OnPropertyChanged("ProfileType"); }
        }
        public string ProfileName
        {
            get { return _profileName; }
            set { _profileName =value; OnPropertyChanged("ProfileName"); }
        }
        public string ChargeType
        {
            get { return _chargeType; }
            set { _chargeType = value; OnPropertyChanged("ChargeType"); }
        }
        public string StopVolt
        {
            get { return _stopVolt; }
            set { _stopVolt = value; OnPropertyChanged("StopVolt"); }
        }
        public string BatteryCurrent
        {
            get { return _batteryCurrent; }
            set { _batteryCurrent = value; OnPropertyChanged("BatteryCurrent"); }
        }
        public ObservableCollectionEx<ProfileTableData> IVParams
        { 
            get { return _IVParams; } 
            // Only replacing the whole collection notifies from here. Adding or removing rows
            // raises nothing through this setter.
            set { _IVParams = value; OnPropertyChanged("IVParams"); } 
        }
        public double Voltage
        {
            get { return _voltage; }
            set { _voltage = value; OnPropertyChanged("Voltage"); }
        }
        public double Capacity
        {
            get { return _capacity; }
            set { _capacity = value; OnPropertyChanged("Capacity"); }
        }
        public double Time
        {
            get { return _time; }
            set { _time = value; OnPropertyChanged("Time"); }
        }
        public double TermCurrent
        {
            get { return _termCurrent; }
            set { _termCurrent = value; OnPropertyChanged("TermCurrent"); }
        }
    }
}
