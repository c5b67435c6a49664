/*
 * A named BatteryTestChargeTypeEnum option with an IsJustRead flag; its auto-properties raise no
 * PropertyChanged despite the ObservableObject base.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class BattTestChargeTypeMode : ObservableObject
    {
        public string Name { get; set; }

        public BatteryTestChargeTypeEnum ModeEnum { get; set; }

        public BattTestChargeTypeMode() { }

        public bool IsJustRead { get; set; }

        /// <summary>
        /// Copies all three properties into a fresh instance, so changes to the copy never reach
        /// this one.
        /// </summary>
        public BattTestChargeTypeMode Clone()
        {
            var clonedMode = new BattTestChargeTypeMode()
            {
                ModeEnum = this.ModeEnum,
                Name = this.Name,
                IsJustRead = this.IsJustRead,
            };
            return clonedMode;
        }
    }
}
