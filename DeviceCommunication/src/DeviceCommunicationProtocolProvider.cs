/*
 * Declares the transport protocols a device link can use and the contract every device link
 * exposes. A caller connects with settings and gets identification back, or scans a serial port or
 * GPIB address, then exchanges text with the device through write, read and query calls. The same
 * contract covers timeout, remote or local control, hardware limits and the power model in use.
 */
using DeviceCommunication;

using DeviceCommunication.Exceptions;

using System.Collections.Generic;

namespace DeviceCommunication
{
    public enum CommunicationProtocol
    {
        /// <summary>
        /// Zero, so a default or unassigned CommunicationProtocol value reads as None.
        /// </summary>
        None = 0,
        Serial,
        USB,
        IEEE488,
        TcpIp,
        AgilentGPIB
    }


    public interface IDeviceCommunication
    {
        DeviceIdentificationInfo Connect(ConnectionSettings connectionSettings);
        void DisConnect();
        List<DeviceIdentificationInfo> GetConnectedDevices();

        SerialConnectionDeviceInfo ScanDeviceConnectedSerially(string comPort, int baudRate);
        GPIBConnectionDeviceInfo ScanDeviceConnectedThroughGPIB(string address, int boardID);
        DeviceIdentificationInfo GetDeviceInfoOfConnectedDevice();

        /// <summary>
        /// The second overload adds a count to read; both default errorCheck to false.
        /// </summary>
        string QueryString(string dataToWrite, bool errorCheck = false);
        string QueryString(string dataToWrite, int countToRead, bool errorCheck = false);


        string ReadString();
        string ReadString(int countToRead);

        /// <summary>
        /// Optional-parameter defaults declared here apply to calls made through the interface
        /// type, whatever defaults an implementing class declares.
        /// </summary>
        void WriteString(string data, bool errorCheck = false);

        void WriteStringCommand(string data, bool errorCheck = false);
        string QueryStringCommand(string data);

        string GetHardWareInterfaceName();

        CommunicationProtocol GetCommunicationProtocol();

        bool EnableLocalRemote(bool IsRemote);

        DeviceConnectionStatus ConnectionStatus { get; }
        double MaxCurrentDeratingPercentage { get; }
        void SetPowerModel(DeviceIdentificationInfo modelInfo);

        List<string> GetSerialResources();
        List<string> GetGPIBResources();
        void SetConnectionTimeout(int timeout);
        int GetConnectionTimeout();

        ProductSimulationParameters GetSimParameters();

        void UpdateDeviceParams(DeviceIdentificationInfo modelInfo);
    }
}
