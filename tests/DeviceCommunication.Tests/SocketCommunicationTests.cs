/*
 * Drives SocketCommunication directly against a ScpiPeer that reports MIB-1500-40-30. The tests
 * check identification, query replies with and without the trailing newline, and that error
 * checking after a write turns a queued device error into DeviceWriteException. Each test instance
 * gets its own peer, which Dispose stops.
 */
using System.Net;
using DeviceCommunication.Entities;
using DeviceCommunication.Exceptions;
using Xunit;

namespace DeviceCommunication.Tests;

public class SocketCommunicationTests : IDisposable
{
    private readonly ScpiPeer peer = new ScpiPeer("Cyrivik,MIB-1500-40-30,SN9,5.080,4.120,0");

    private SocketCommunication Connected(out DeviceIdentificationInfo info)
    {
        var socket = new SocketCommunication();
        info = socket.Connect(new TcpIpConnectionSettings { Address = IPAddress.Loopback, PortNo = peer.Port });
        return socket;
    }

    [Fact]
    public void ASocketUnitIsIdentifiedQueriedAndWrittenWithErrorCheck()
    {
        var socket = Connected(out var info);

        // Here ModelID keeps every part of MIB-1500-40-30, with only the dashes removed.
        Assert.Equal("MIB15004030", info.ModelID);
        Assert.Equal("MIB", info.ProductRangeID);
        Assert.Equal(Exceptions.DeviceConnectionStatus.Connected, socket.ConnectionStatus);

        socket.WriteString("sour1:volt 7", true);
        Assert.Equal("7\n", socket.QueryString("sour1:volt?"));
        Assert.Equal("7", socket.QueryString("sour1:volt?", 1));
        socket.DisConnect();
    }

    [Fact]
    public void AnErrorReportedAfterAWriteFailsTheWrite()
    {
        var socket = Connected(out _);
        peer.QueueError("-113,\"Undefined header\"");

        var ex = Assert.Throws<DeviceWriteException>(() => socket.WriteString("sour1:bogus 1", true));

        Assert.Equal("-113,\"Undefined header\"", ex.Message);
        // The write's error check already read the queued error, so the queue is empty afterwards.
        Assert.Equal("0,\"No error\"\n", socket.QueryString("syst:err?"));
        socket.DisConnect();
    }

    public void Dispose() => peer.Dispose();
}
