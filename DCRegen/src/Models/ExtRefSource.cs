/*
 * Holds a Name, an ExtRefSourceEnum ModeEnum and two flags; only IsApplicable raises
 * PropertyChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class ExtRefSource : ObservableObject
    {
        public ExtRefSource()
        {
        }
        public string Name { get; set; }
        public ExtRefSourceEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }

        ExtRefSourceEnum _modeEnum;

        bool isApplicable;
        public bool IsApplicable
        {
            get { return isApplicable; }
            // Notifies on every set, even when the value is unchanged.
            set { isApplicable = value; OnPropertyChanged("IsApplicable"); }
        }
        /// <summary>
        /// Copies only Name and ModeEnum; the copy always gets IsJustRead false and IsApplicable
        /// true.
        /// </summary>
        public ExtRefSource Clone()
        {
            ExtRefSource ExtRefSource = new ExtRefSource()
            {
                ModeEnum = this.ModeEnum,
                IsJustRead = false,
                Name = this.Name,
                IsApplicable = true
            };
            return ExtRefSource;
        }
    }
}
