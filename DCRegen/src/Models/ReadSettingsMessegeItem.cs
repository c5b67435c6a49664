/*
 * Holds one integer deviceNo, which remains zero unless assigned after construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class ReadSettingsMessegeItem : ObservableObject
    {
        public int deviceNo { get; set; }

        public ReadSettingsMessegeItem()
        {
        }
    }
}
