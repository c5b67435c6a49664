using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    /// <summary>
    /// A message for the user's message log, sent with WeakReferenceMessenger.
    /// </summary>
    public class MessageItem : ObservableObject
    {
        public MessageType MessageType { get; set; }
        public string Data { get; set; }
    }
}
