/*
 * Holds one flag, isSyncText, false until set, without change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class SyncText : ObservableObject
    {
        public bool isSyncText { get; set; }
        public SyncText()
        {
        }
    }
}
