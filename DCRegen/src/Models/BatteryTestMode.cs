/*
 * A named BatteryTestOperatingModeEnum option with an IsJustRead flag; setting its auto-properties
 * raises no change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class BatteryTestMode : ObservableObject
    {
        public string Name { get; set; }

        public BatteryTestOperatingModeEnum ModeEnum { get; set; }

        public BatteryTestMode() { }

        public bool IsJustRead { get; set; }

        /// <summary>
        /// Returns an independent copy: every property is a value or an immutable string, so
        /// nothing is shared mutably.
        /// </summary>
        public BatteryTestMode Clone()
        {
            var clonedMode = new BatteryTestMode()
            {
                ModeEnum = this.ModeEnum,
                Name = this.Name,
                IsJustRead = this.IsJustRead,
            };
            return clonedMode;
        }
    }
}
