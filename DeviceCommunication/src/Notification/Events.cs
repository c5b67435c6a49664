/*
 * Callback signatures for errors, lost links, outgoing requests and device responses, the last
 * tagged as read or write.
 */
namespace DeviceCommunication.Notification
{
    public delegate void OnExceptionOccurred(string errorMessage);
    public delegate void OnCommunicationLost(string errorMessage);

    public delegate void OnRequestToDevice(string requestData);
    public delegate void OnResonseFromDevice(CommandType type, string command, string responseData);

}
