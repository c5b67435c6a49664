/*
 * Holds a single integer DeviceNo, zero until assigned after construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class MPPTSelectedTestItem : ObservableObject
    {
        public int DeviceNo { get; set; }

        public MPPTSelectedTestItem()
        {
        }
    }
}
