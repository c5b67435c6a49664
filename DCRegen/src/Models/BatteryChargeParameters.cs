
/*
 * Two holders each pair a BatteryTestChargeTypeEnum state with an Update flag, one for charging
 * and one for discharging, and each constructor starts at CCCV with the flag false.
 */
namespace DCRegen.Models
{
    public class UpdateBatteryChargeType
    {
        public BatteryTestChargeTypeEnum UpdateState;
        public bool Update;

        public UpdateBatteryChargeType()
        {
            UpdateState = BatteryTestChargeTypeEnum.CCCV;
            Update = false;
        }
    }

    public class UpdateBatteryDischargeType
    {
        public BatteryTestChargeTypeEnum UpdateState;
        public bool Update;

        public UpdateBatteryDischargeType()
        {
            UpdateState = BatteryTestChargeTypeEnum.CCCV;
            Update = false;
        }
    }
}
