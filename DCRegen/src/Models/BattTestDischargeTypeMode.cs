/*
 * Holds a named charge-type mode with a read flag. Clone copies all three properties into a new
 * instance, and the plain setters raise no change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class BattTestDischargeTypeMode : ObservableObject
    {
        public BattTestDischargeTypeMode()
        {

        }

        // the properties

        public string? Name { get; set; }
        public BatteryTestChargeTypeEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }

        public BattTestDischargeTypeMode Clone()
        {
            return new BattTestDischargeTypeMode()
            {
                ModeEnum = ModeEnum,
                IsJustRead = IsJustRead,
                Name = Name
            };
        }
    }
}
