/*
 * Holds a single IsApplyModelEnable flag; as an auto-property, setting it raises no
 * PropertyChanged notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class ApplySelectedDeviceEnableMessageItem : ObservableObject
    {
        public bool IsApplyModelEnable { get; set; }
        public ApplySelectedDeviceEnableMessageItem()
        {
        }
    }
}
