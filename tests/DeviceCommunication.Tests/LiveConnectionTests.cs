/*
 * Connects a DeviceCommunicationService to a ScpiPeer on the loopback address and checks
 * identification, reads, writes, error checking, and each way a connect or a live link ends in the
 * demo device. Service stores the peer in a field so that Dispose can stop it, and it collects
 * OnCommunicationLost messages in lost. The constructor sets MIB1500 as the current model before
 * each test because that model is static state the service changes, and a refused unit is expected
 * to leave MIB1500 in the simulator.
 */
using System.Net;
using DeviceCommunication.DeviceConfigurationService;
using DeviceCommunication.Entities;
using DeviceCommunication.Exceptions;
using Xunit;

namespace DeviceCommunication.Tests;

/// <summary>
/// A live unit over TCP/IP, reached through NiVisaCommunication as the program's connect does.
/// </summary>
public class LiveConnectionTests : IDisposable
{
    private readonly List<string> lost = new();
    private ScpiPeer peer;

    public LiveConnectionTests()
    {
        DeviceDescriptionController.Initialize("MIB");
        DeviceDescriptionController.SetDeviceModelByModelId("MIB1500");
    }

    private DeviceCommunicationService Service(string idn, out TcpIpConnectionSettings settings)
    {
        // The system picks the peer's port, so the settings must be built from peer.Port.
        peer = new ScpiPeer(idn);
        settings = new TcpIpConnectionSettings { Address = IPAddress.Loopback, PortNo = peer.Port };
        var service = new DeviceCommunicationService(false, settings);
        service.OnResonseFromDevice += (type, command, data) => { };
        service.OnCommunicationLost += message => lost.Add(message);
        return service;
    }

    [Fact]
    public void AKnownUnitIsIdentifiedQueriedAndWritten()
    {
        var service = Service("Cyrivik,MIB-1000-60-30,SN4711,5.080,4.120,0", out var settings);

        var info = service.Connect(settings, 1);

        // The IDN fields are expected to map as follows: Model is the second field, SerialNo the
        // third, CommunicationController the fourth (5.080) and FirmWareRevision the fifth
        // (4.120), while ModelID MIB1000 is derived from MIB-1000-60-30.
        Assert.Equal("MIB-1000-60-30", info.Model);
        Assert.Equal("MIB1000", info.ModelID);
        Assert.Equal("MIB", info.ProductRangeID);
        Assert.Equal("SN4711", info.SerialNo);
        Assert.Equal("4.120", info.FirmWareRevision);
        Assert.Equal("5.080", info.CommunicationController);
        Assert.False(service.IsSimulationMode);
        Assert.Equal("MIB1000", DeviceDescriptionController.GetCurrentDeviceModel().ID);
        Assert.Equal("MIB1000", service.communication.GetSimParameters().Model);

        Assert.True(service.Write("sour1:volt 12.5").IsOperationSuccessful);
        Assert.Equal("12.5", service.Read("sour1:volt?").DeviceValue);
        Assert.Contains("sour1:volt 12.5", peer.Received);
        // The peer logs lines in arrival order, so its first two entries show that Connect asks
        // disp:led? before *IDN?.
        Assert.Equal(new[] { "disp:led?", "*IDN?" }, peer.Received.Take(2));
        service.Disconnect();
    }

    [Fact]
    public void WithErrorCheckADeviceErrorFailsTheReadOrWriteThatCausedIt()
    {
        var service = Service("Cyrivik,MIB-1500-40-30,SN1,5.080,4.120,0", out var settings);
        service.Connect(settings, 1);
        service.ErrorCheck = true;
        string reported = null;
        service.OnExceptionOccurred += message => reported = message;

        Assert.True(service.Write("sour1:volt 5").IsOperationSuccessful);
        Assert.Equal("5", service.Read("sour1:volt?").DeviceValue);

        // While an error is queued, the peer answers *ESR? with a nonzero value and SYST:ERR? with
        // this text, which the write is expected to carry in ErrorMessage.
        peer.QueueError("-222,\"Data out of range\"");
        var write = service.Write("sour1:volt 5000");
        Assert.False(write.IsOperationSuccessful);
        Assert.Contains("-222", write.ErrorMessage);

        peer.QueueError("-113,\"Undefined header\"");
        var read = service.Read("sour1:bogus?");
        Assert.False(read.IsOperationSuccessful);
        Assert.Contains("-113", read.ErrorMessage);
        Assert.Equal(read.ErrorMessage, reported);
        Assert.False(service.IsSimulationMode);
        service.Disconnect();
    }

    [Fact]
    public void AUnitOfAnUnknownModelIsRefusedAndTheDemoDeviceTakesOver()
    {
        var service = Service("Cyrivik,XYZ-900-1-1,SN1,5.080,4.120,0", out var settings);

        var ex = Assert.Throws<DeviceModelNotSupportedException>(() => service.Connect(settings, 1));

        Assert.Equal("XYZ-900-1-1 is not supported", ex.Message);
        Assert.True(service.IsSimulationMode);
        Assert.Equal("MIB1500", service.communication.GetSimParameters().Model);
        Assert.Equal(new[] { ex.Message }, lost);
    }

    [Fact]
    public void AUnitAtAnotherChassisAddressIsRefused()
    {
        var service = Service("Cyrivik,MIB-1500-40-30,SN1,5.080,4.120,0", out var settings);

        var ex = Assert.Throws<DeviceModelNotSupportedException>(() => service.Connect(settings, 2));

        // Connect compares the peer's fixed disp:led? reply with the entered address, and the
        // message shows that reply read as 1 against the entered 2.
        Assert.Equal("Entered Chassis Address :2 is not matching with Device response :1", ex.Message);
        Assert.True(service.IsSimulationMode);
    }

    [Fact]
    public void AUnitThatNeverAnswersFailsToConnect()
    {
        var settings = new TcpIpConnectionSettings { Address = IPAddress.Loopback, PortNo = 1 };
        var service = new DeviceCommunicationService(false, settings);

        Assert.Throws<DeviceConnectionException>(() => service.Connect(settings, 1));
        Assert.True(service.IsSimulationMode);
    }

    [Fact]
    public void ALostLinkFallsBackToTheDemoDevice()
    {
        var service = Service("Cyrivik,MIB-1500-40-30,SN1,5.080,4.120,0", out var settings);
        service.Connect(settings, 1);

        // Disposing stops the listener and closes the open connection, so the next read should
        // raise one lost message and switch to simulation, after which the demo device answers 0.
        peer.Dispose();
        service.Read("sour1:volt?");

        Assert.Single(lost);
        Assert.True(service.IsSimulationMode);
        Assert.Equal("0", service.Read("sour1:volt?").DeviceValue);
    }

    public void Dispose()
    {
        peer?.Dispose();
    }
}
