/*
 * Holds one IsConnectionLoading flag, false by default; setting it raises no change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class ConnectionLoadingMessageItem : ObservableObject
    {
        public bool IsConnectionLoading { get; set; }
        public ConnectionLoadingMessageItem()
        {
        }
    }
}
