/*
 * Bundles a Name, a RemoteInhibitStateEnum ModeEnum and three flags; IsEnabled and IsApplicable
 * raise PropertyChanged when set, while Name, ModeEnum and IsJustRead do not.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class RemoteInhibitStateData : ObservableObject
    {
        public RemoteInhibitStateData()
        {
        }
        public string Name { get; set; }
        public RemoteInhibitStateEnum ModeEnum { get; set; }

        bool isApplicable;

        /// <summary>
        /// Backing store for IsEnabled, read and written only through that public property.
        /// </summary>
        bool _isEnabled { get; set; }
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public bool IsApplicable
        {
            get { return isApplicable; }
            set { isApplicable = value; OnPropertyChanged("IsApplicable"); }
        }
        public bool IsJustRead { get; set; }
        /// <summary>
        /// Copies all five values, so unlike ExtRefSource.Clone the flags keep this instance's
        /// state.
        /// </summary>
        public RemoteInhibitStateData Clone()
        {
            RemoteInhibitStateData RemoteInhibitState = new RemoteInhibitStateData()
            {
                ModeEnum = this.ModeEnum,
                IsJustRead = this.IsJustRead,
                IsEnabled = this.IsEnabled,
                IsApplicable = this.IsApplicable,
                Name = this.Name
            };
            return RemoteInhibitState;
        }
    }
}
