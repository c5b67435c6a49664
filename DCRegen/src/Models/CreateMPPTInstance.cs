/*
 * Holds one Device property of type DeviceModel; the empty constructor leaves it at its default.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class CreateMPPTInstance : ObservableObject
    {
        public  DeviceModel Device { get;set; }
      
        public CreateMPPTInstance() { }
    }
}
