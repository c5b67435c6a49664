/*
 * Holds a single integer deviceNo that stays zero until assigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class DataLoggingMessegeItem : ObservableObject
    {
        public int deviceNo { get; set; }

        public DataLoggingMessegeItem()
        {
        }
    }
}
