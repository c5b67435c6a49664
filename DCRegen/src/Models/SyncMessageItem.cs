/*
 * Holds two independent flags, IsSyncVisible and IsSyncEnabled, both false until set, with no
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class SyncMessageItem : ObservableObject
    {
        public bool IsSyncVisible { get; set; }
        public bool IsSyncEnabled { get; set; }
        public SyncMessageItem()
        {
        }
    }
}
