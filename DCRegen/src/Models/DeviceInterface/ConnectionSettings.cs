/*
 * Maps what the connection pane edits onto the DeviceCommunication library's connection entities
 * and back. The pane types keep their fields with change notification for binding, and
 * CovertToDomainEntity builds a fresh library object from them. The COM-port types share Fill and
 * Read, so serial and USB copy the same four fields. ChassisNumber stays on the pane side and is
 * never copied into a library object.
 */
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using DeviceCommunication.DeviceDescription.Entities;
using DeviceCommunication.Entities;
using Domain = DeviceCommunication.Entities;

namespace DCRegen.Models.DeviceInterface
{
    /// <summary>
    /// The fields of a link over a COM port, which the serial and the USB settings share. The two
    /// are separate types because the panes tell them apart with "is".
    /// </summary>
    public abstract class ComPortConnectionSettings : ObservableObject
    {
        private int baudRate;
        private string comPortNo;
        /// <summary>
        /// Defaults to chassis 1 until the pane sets another.
        /// </summary>
        private int chassisNumber = 1;

        public int BaudRate { get { return baudRate; } set { baudRate = value; OnPropertyChanged("BaudRate"); } }

        public string ComPortNo { get { return comPortNo; } set { comPortNo = value; OnPropertyChanged("ComPortNo"); } }

        /// <summary>
        /// Parity and StopBit raise no change notification, so bindings do not see changes made to
        /// them in code.
        /// </summary>
        public Parity Parity { get; set; }

        public int StopBit { get; set; }

        public int ChassisNumber { get { return chassisNumber; } set { chassisNumber = value; OnPropertyChanged("ChassisNumber"); } }

        /// <summary>
        /// Copies the four link fields into the object given and returns that same object, so each
        /// subclass can pass in the library type it needs, plain serial or USB.
        /// </summary>
        protected Domain.SerialConnectionSettings Fill(Domain.SerialConnectionSettings settings)
        {
            settings.BaudRate = BaudRate;
            settings.ComPortNo = ComPortNo;
            settings.Parity = Parity;
            settings.StopBit = StopBit;
            return settings;
        }

        /// <summary>
        /// Fills target only when settings is a library serial entity; any other type, or null,
        /// leaves target at its defaults, for example BaudRate 0 and ChassisNumber 1. Being
        /// generic, it hands each subclass its own type back without a cast.
        /// </summary>
        protected static T Read<T>(T target, DeviceCommunication.ConnectionSettings settings) where T : ComPortConnectionSettings
        {
            if (settings is Domain.SerialConnectionSettings serial)
            {
                target.BaudRate = serial.BaudRate;
                target.ComPortNo = serial.ComPortNo;
                target.Parity = serial.Parity;
                target.StopBit = serial.StopBit;
            }

            return target;
        }
    }

    /// <summary>
    /// What the connection pane edits for a serial link; CovertToDomainEntity hands it to the
    /// library.
    /// </summary>
    public class SerialConnectionSettings : ComPortConnectionSettings
    {
        public Domain.SerialConnectionSettings CovertToDomainEntity()
        {
            return Fill(new Domain.SerialConnectionSettings());
        }

        public static SerialConnectionSettings CovertFromDomainEntity(DeviceCommunication.ConnectionSettings settings)
        {
            return Read(new SerialConnectionSettings(), settings);
        }
    }

    /// <summary>
    /// A USB unit is reached through its virtual COM port.
    /// </summary>
    public class USBSerialConnectionSettings : ComPortConnectionSettings
    {
        public Domain.SerialConnectionSettings CovertToDomainEntity()
        {
            // The USB entity goes through the shared serial Fill, so the library receives a
            // UsbConnectionSettings typed as serial settings.
            return Fill(new UsbConnectionSettings());
        }

        public static USBSerialConnectionSettings CovertFromDomainEntity(DeviceCommunication.ConnectionSettings settings)
        {
            return Read(new USBSerialConnectionSettings(), settings);
        }
    }

    public class IEEE488ConnectionSettings : ObservableObject
    {
        private int boardID;
        private string primaryAddress;
        private int chassisNumber = 1;

        public int BoardID { get { return boardID; } set { boardID = value; OnPropertyChanged("BoardID"); } }

        /// <summary>
        /// Both addresses are passed to the library as text, exactly as entered; SecondaryAddress
        /// raises no change notification.
        /// </summary>
        public string PrimaryAddress { get { return primaryAddress; } set { primaryAddress = value; OnPropertyChanged("PrimaryAddress"); } }

        public string SecondaryAddress { get; set; }

        public int ChassisNumber { get { return chassisNumber; } set { chassisNumber = value; OnPropertyChanged("ChassisNumber"); } }

        public Domain.IEEE488ConnectionSettings CovertToDomainEntity()
        {
            return new Domain.IEEE488ConnectionSettings { BoardID = BoardID, PrimaryAddress = PrimaryAddress, SecondaryAddress = SecondaryAddress };
        }

        /// <summary>
        /// The scan gives the library's GPIB settings, which the pane copies field by field.
        /// </summary>
        public static Domain.IEEE488ConnectionSettings CovertFromDomainEntity(DeviceCommunication.ConnectionSettings settings)
        {
            // Returns the scanned object itself when it is a GPIB entity and a new empty one
            // otherwise, so the caller never gets null. Changing the result also changes the
            // scan's object.
            return settings as Domain.IEEE488ConnectionSettings ?? new Domain.IEEE488ConnectionSettings();
        }
    }

    public class TcpIpConnectionSettings : ObservableObject
    {
        /// <summary>
        /// The choice reaches the library only as IsVISA, which is true for VISA.
        /// </summary>
        public enum _TCPIPConnType
        {
            SOCKET,
            VISA
        }

        private string ipAddress;
        private int portNo;
        private int chassisNumber = 1;
        private _TCPIPConnType tcpipConnType;

        public string IpAddress { get { return ipAddress; } set { ipAddress = value; OnPropertyChanged("IpAddress"); } }

        /// <summary>
        /// A parsed address used only when IpAddress does not parse.
        /// </summary>
        public IPAddress Address { get; set; }

        public int PortNo { get { return portNo; } set { portNo = value; OnPropertyChanged("PortNo"); } }

        public int ChassisNumber { get { return chassisNumber; } set { chassisNumber = value; OnPropertyChanged("ChassisNumber"); } }

        public _TCPIPConnType TCPIPConnType { get { return tcpipConnType; } set { tcpipConnType = value; OnPropertyChanged("TCPIPConnType"); } }

        /// <summary>
        /// The address typed in the pane wins over one kept from discovery.
        /// </summary>
        public Domain.TcpIpConnectionSettings CovertToDomainEntity()
        {
            // A text that parses is sent even when Address holds another value. An empty or
            // malformed IpAddress falls back to Address, which may be null.
            IPAddress address;
            return new Domain.TcpIpConnectionSettings
            {
                Address = IPAddress.TryParse(IpAddress, out address) ? address : Address,
                PortNo = PortNo,
                IsVISA = TCPIPConnType == _TCPIPConnType.VISA
            };
        }
    }

    public class SimulationConnectionSettings : ObservableObject
    {
        private DeviceCommunication.DeviceDescription.Entities.DeviceModel selectedDeviceModel;

        /// <summary>
        /// ChassisNumber starts at 1 and DeviceList starts empty, for the caller to fill with the
        /// models on offer.
        /// </summary>
        public SimulationConnectionSettings(int deviceNo)
        {
            DeviceNo = deviceNo;
            ChassisNumber = 1;
            DeviceList = new System.Collections.ObjectModel.ObservableCollection<DeviceCommunication.DeviceDescription.Entities.DeviceModel>();
        }

        public int DeviceNo { get; set; }

        public int ChassisNumber { get; set; }

        /// <summary>
        /// The models a demo device can simulate.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DeviceCommunication.DeviceDescription.Entities.DeviceModel> DeviceList { get; set; }

        public DeviceCommunication.DeviceDescription.Entities.DeviceModel SelectedDeviceModel { get { return selectedDeviceModel; } set { selectedDeviceModel = value; OnPropertyChanged("SelectedDeviceModel"); } }

        public Domain.SimulationConnectionSettings CovertToDomainEntity()
        {
            // Returns an empty library object; DeviceNo, ChassisNumber and SelectedDeviceModel are
            // not passed on.
            return new Domain.SimulationConnectionSettings();
        }
    }
}
