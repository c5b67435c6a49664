/*
 * Acts as an RFC 1350 client over UDP against the TFTP server that TFTPTransfer starts. A download
 * is acknowledged block by block, an upload is sent block by block, and a name outside
 * ServerDirectory must get an error back. The static constructor starts the server once for the
 * whole class, and the requests go to port 69 on the loopback address.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DeviceCommunication.TFTP;
using Xunit;

namespace DeviceCommunication.Tests;

/// <summary>
/// The TFTP server that a unit fetches curve and firmware files from, driven by a client on
/// 127.0.0.1 that speaks RFC 1350 itself.
/// </summary>
public class TftpTransferTests
{
    private static readonly TFTPTransfer transfer;

    static TftpTransferTests()
    {
        transfer = new TFTPTransfer();
        transfer.TransferFileThroughTFTP();
    }

    private static byte[] Request(ushort opcode, string file)
    {
        // The packet is a two-byte opcode, then the name, a zero byte, the octet mode and another
        // zero byte; the high opcode byte is always 0.
        var packet = new List<byte> { 0, (byte)opcode };
        packet.AddRange(Encoding.ASCII.GetBytes(file + "\0octet\0"));
        return packet.ToArray();
    }

    private static UdpClient Client()
    {
        var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // The five-second timeout makes a missing reply fail the test instead of blocking it.
        client.Client.ReceiveTimeout = 5000;
        return client;
    }

    [Fact]
    public void AFileOfTheServerDirectoryIsServedInBlocks()
    {
        byte[] content = Enumerable.Range(0, 1300).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(Path.Combine(TFTPTransfer.ServerDirectory, "curve.crv"), content);
        using var client = Client();
        client.Send(Request(1, "curve.crv"), new IPEndPoint(IPAddress.Loopback, 69));

        var received = new List<byte>();
        IPEndPoint from = null;
        for (ushort block = 1; ; block++)
        {
            byte[] data = client.Receive(ref from);
            Assert.Equal(new byte[] { 0, 3, (byte)(block >> 8), (byte)block }, data.Take(4));
            received.AddRange(data.Skip(4));
            // Each ACK goes to from, the endpoint the DATA came from, and echoes that packet's
            // block bytes.
            client.Send(new byte[] { 0, 4, data[2], data[3] }, from);
            // A full DATA packet is 516 bytes (a 4-byte header plus 512). The 1300 bytes arrive as
            // 512, 512 and 276, so the third packet, 280 bytes long, ends the loop.
            if (data.Length < 516)
            {
                break;
            }
        }

        Assert.Equal(content, received);
    }

    [Fact]
    public void AnUploadIsWrittenIntoTheServerDirectory()
    {
        string name = "upload" + Guid.NewGuid().ToString("N") + ".txt";
        byte[] content = Encoding.ASCII.GetBytes(new string('x', 600));
        using var client = Client();
        client.Send(Request(2, name), new IPEndPoint(IPAddress.Loopback, 69));
        IPEndPoint from = null;
        Assert.Equal(new byte[] { 0, 4, 0, 0 }, client.Receive(ref from));

        // The 600 bytes go as block 1 with 512 bytes and block 2 with 88; the short block ends the
        // upload.
        for (int block = 1; block <= 2; block++)
        {
            var packet = new List<byte> { 0, 3, 0, (byte)block };
            packet.AddRange(content.Skip((block - 1) * 512).Take(512));
            client.Send(packet.ToArray(), from);
            Assert.Equal(new byte[] { 0, 4, 0, (byte)block }, client.Receive(ref from));
        }

        string path = Path.Combine(TFTPTransfer.ServerDirectory, name);
        // The file may still be incomplete when the last ACK arrives, so it is polled for up to 50
        // times 20 ms.
        for (int i = 0; i < 50 && (!File.Exists(path) || new FileInfo(path).Length < 600); i++)
        {
            Thread.Sleep(20);
        }

        Assert.Equal(content, File.ReadAllBytes(path));
    }

    [Fact]
    public void ANameOutsideTheServerDirectoryIsRefused()
    {
        using var client = Client();
        client.Send(Request(1, "../outside.txt"), new IPEndPoint(IPAddress.Loopback, 69));

        IPEndPoint from = null;
        byte[] reply = client.Receive(ref from);

        Assert.Equal(new byte[] { 0, 5, 0, 2 }, reply.Take(4));
    }
}
