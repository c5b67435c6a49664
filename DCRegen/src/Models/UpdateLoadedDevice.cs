/*
 * Wraps an ObservableCollection of DCRegenDevice, which stays null until assigned because the
 * constructor creates none.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;


namespace DCRegen.Models
{
    public class UpdateLoadedDevice : ObservableObject
    {
        public ObservableCollection<DCRegenDevice> Device { get; set; }

        public UpdateLoadedDevice()
        {
        }
    }
}
