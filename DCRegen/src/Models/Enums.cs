/*
 * Option objects that pair a display name with an enum value for each device setting, together
 * with an IsJustRead flag and, in some classes, an IsApplicable or IsEnabled flag. Each Clone
 * builds a fresh object from strings and value-type members, so the copy shares no mutable state
 * with its source. Not every Clone carries every member, and where one is left out the copy takes
 * the constructor's default. Only properties with backing fields raise PropertyChanged; ModeEnum
 * and IsJustRead never do.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class OperatingModeData : ObservableObject
    {
        public OperatingModeData() { }
        public string Name { get; set; }
        public OperatingModeEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        public bool IsApplicable { get; set; }
        /// <summary>
        /// Copies all four members, so the copy matches the source field for field.
        /// </summary>
        public OperatingModeData Clone()
        {
            return new OperatingModeData() { ModeEnum = ModeEnum, Name = Name, IsJustRead = IsJustRead, IsApplicable = IsApplicable };
        }
    }

    public class PolarityData : ObservableObject
    {
        public PolarityData() { }
        public string Name { get; set; }
        public PolarityEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        public PolarityData Clone()
        {
            return new PolarityData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name };
        }
    }

    public class IsolationRelayData : ObservableObject
    {
        public IsolationRelayData() { }
        public string Name { get; set; }
        public IsolationRelayEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        public IsolationRelayData Clone()
        {
            return new IsolationRelayData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name };
        }
    }

    public class ParallelOperatingModeData : ObservableObject
    {
        private string name;
        private int number;
        private bool isApplicable;

        /// <summary>
        /// IsApplicable starts false, so a new parallel mode counts as not applicable until a
        /// caller sets it.
        /// </summary>
        public ParallelOperatingModeData() { isApplicable = false; }
        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public int Number
        {
            get { return number; }
            set { number = value; OnPropertyChanged("Number"); }
        }
        public ParallelOperatingModeEnum ModeEnum { get; set; }
        public bool IsApplicable
        {
            get { return isApplicable; }
            set { isApplicable = value; OnPropertyChanged("IsApplicable"); }
        }
        public bool IsJustRead { get; set; }
        /// <summary>
        /// Number and IsApplicable are not copied, so the copy has Number 0 and IsApplicable false
        /// from the constructor, whatever the source held.
        /// </summary>
        public ParallelOperatingModeData Clone()
        {
            return new ParallelOperatingModeData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name };
        }
    }

    public class ChassisTypeData : ObservableObject
    {
        private string name;
        private bool isApplicable;

        public ChassisTypeData() { isApplicable = false; }
        public string Name 
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }
        public ChassisTypeEnum ModeEnum { get; set; }
        public bool IsApplicable
        {
            get { return isApplicable; }
            set { isApplicable = value; OnPropertyChanged("IsApplicable"); }
        }
        public bool IsJustRead { get; set; }
        public ChassisTypeData Clone()
        {
            // IsApplicable is not carried over, so the copy starts with it false from the
            // constructor.
            return new ChassisTypeData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name };
        }
    }

    public class SeriesModeData : ObservableObject
    {
        private string name;
        private bool isApplicable;

        public SeriesModeData() { isApplicable = false; }
        public string Name { 
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); } 
        }
        public SeriesModeEnum ModeEnum { get; set; }
        public bool IsApplicable
        {
            get { return isApplicable; }
            set { isApplicable = value;  OnPropertyChanged("IsApplicable"); }
        }
        public bool IsJustRead { get; set; }
        public SeriesModeData Clone()
        {
            // As with ChassisTypeData, IsApplicable is not copied and comes back false on the
            // clone.
            return new SeriesModeData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name };
        }
    }
    public class RegulationModeData : ObservableObject
    {
        private string name;
        private int number;
        private bool isDelayApplicable;
        private bool isApplicable; 
        /// <summary>
        /// Unlike the other option classes, IsApplicable starts true here, so a regulation mode
        /// counts as applicable until it is set otherwise.
        /// </summary>
        public RegulationModeData() { isApplicable = true; }
        public string Name { 
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }
        public int Number 
        { 
            get { return number; }
            set { number = value; OnPropertyChanged("Number"); }
        }
        public RegulationModeEnum ModeEnum { get; set; }
        public bool IsDelayApplicable 
        {
            get { return isDelayApplicable; }
            set { isDelayApplicable = value; OnPropertyChanged("IsDelayApplicable"); }
        }
        public bool IsApplicable 
        {
            get { return isApplicable; }
            set { isApplicable = value; OnPropertyChanged("IsApplicable"); }
        }
        public bool IsJustRead { get; set; }
        public RegulationModeData Clone()
        {
            // The initializer writes the private isDelayApplicable field directly, which skips its
            // change notice. Number is not copied and stays 0, and IsApplicable is not copied and
            // stays true from the constructor.
            return new RegulationModeData() { isDelayApplicable = isDelayApplicable, ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name};
        }
    }
    public class ProgrammingTypeData : ObservableObject
    {
        private string name;
        private bool isApplicable;

        /// <summary>
        /// There is no constructor default, so IsApplicable starts false from the field's default
        /// value. Clone copies it, so the copy keeps the source's flag.
        /// </summary>
        public ProgrammingTypeData() { }
        public string Name 
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }
        public ProgrammingTypeEnum ModeEnum { get; set; }
        public bool IsApplicable 
        {
            get { return isApplicable; }
            set { isApplicable = value; OnPropertyChanged("IsApplicable"); }
        }
        public bool IsJustRead { get; set; }
        public ProgrammingTypeData Clone()
        {
            return new ProgrammingTypeData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name, IsApplicable = IsApplicable };
        }
    }

    public class OutputSenseData : ObservableObject
    {
        public OutputSenseData() { }
        public string Name { get; set; }
        public OutputSenseEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        public OutputSenseData Clone()
        {
            return new OutputSenseData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name };
        }
    }
    public class ACInputData : ObservableObject
    {
        public ACInputData() { }
        public string Name { get; set; }
        public ACInputEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        public ACInputData Clone()
        {
            return new ACInputData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name };
        }
    }

    public class RemoteInhibitModeData : ObservableObject
    {
        public RemoteInhibitModeData() { }
        public string Name { get; set; }
        public RemoteInhibitModeEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        public RemoteInhibitModeData Clone()
        {
            return new RemoteInhibitModeData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, Name = Name };
        }
    }

    public class RemoteInhibitTypeData : ObservableObject
    {
        public RemoteInhibitTypeData() { }
        public string Name { get; set; }
        public RemoteInhibitTypeEnum ModeEnum { get; set; }
        /// <summary>
        /// A private auto-property used as the backing store for IsEnabled. Its own accessors raise
        /// nothing, so a change must go through IsEnabled for a view to be told.
        /// </summary>
        private bool _isEnabled { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public bool IsJustRead { get; set; }
        public RemoteInhibitTypeData Clone()
        {
            // Copies IsEnabled through its public setter, which raises a change notice on the new
            // object before anything can be bound to it.
            return new RemoteInhibitTypeData() { ModeEnum = ModeEnum, IsJustRead = IsJustRead, IsEnabled = IsEnabled, Name = Name };
        }
    }
}
