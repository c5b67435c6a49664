/*
 * Bundles a Name, an ExtRefModeEnum value and an IsJustRead flag, with Clone to copy them.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class ExtRefMode : ObservableObject
    {
        public ExtRefMode()
        {
        }
        public string Name { get; set; }
        public ExtRefModeEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        /// <summary>
        /// Copies all three values into a new, independent instance; Name shares the same string.
        /// </summary>
        public ExtRefMode Clone()
        {
            ExtRefMode ExtRefMode = new ExtRefMode()
            {
                ModeEnum = this.ModeEnum,
                IsJustRead = this.IsJustRead,
                Name = this.Name
            };
            return ExtRefMode;
        }
    }
}
