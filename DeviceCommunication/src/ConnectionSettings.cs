namespace DeviceCommunication
{
    /// <summary>
    /// Base of the connection settings that IDeviceCommunication.Connect takes; each kind in
    /// DeviceCommunication.Entities sets its own protocol.
    /// </summary>
    public abstract class ConnectionSettings
    {
        public CommunicationProtocol CommunicationProtocol { get; protected set; }
    }
}
