/*
 * Holds two flags, IsLoading and CanDemoDeviceLoad, both false until set; neither raises
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class IsLoadingMessageItem : ObservableObject
    {
        public bool IsLoading { get; set; }
        public bool CanDemoDeviceLoad { get; set; }
        public IsLoadingMessageItem()
        {
        }
    }
}
