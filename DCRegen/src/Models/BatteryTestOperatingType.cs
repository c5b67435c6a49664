/*
 * A named BatteryTestOperatingTypeEnum choice carrying an IsJustRead flag and copied by Clone; the
 * auto-properties notify no bindings when changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class BatteryTestOperatingType : ObservableObject
    {
        public string Name { get; set; }

        public BatteryTestOperatingTypeEnum ModeEnum { get; set; }

        public BatteryTestOperatingType() { }

        public bool IsJustRead { get; set; }

        /// <summary>
        /// Same complete copy as the two mode classes, covering all three properties, only assigned
        /// in a different order.
        /// </summary>
        public BatteryTestOperatingType Clone()
        {
            var clonedItem = new BatteryTestOperatingType()
            {
                ModeEnum = this.ModeEnum,
                IsJustRead = this.IsJustRead,
                Name = this.Name
            };
            return clonedItem;
        }
    }
}
