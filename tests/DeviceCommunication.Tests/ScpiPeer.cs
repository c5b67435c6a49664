/*
 * Plays a SCPI unit over TCP on the loopback address: AcceptLoop hands each connection to Serve on
 * its own task, and Serve answers line by line. A write of the form header value is stored under
 * header?, so a later query returns that value. QueueError feeds both *ESR? and SYST:ERR?. Dispose
 * stops the listener, which ends AcceptLoop, and then closes every client, which ends each Serve.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DeviceCommunication.Tests;

/// <summary>
/// A unit on 127.0.0.1 that answers SCPI lines: queries from a table, writes stored under their
/// header so that the matching query reads them back. Every line it got is kept.
/// </summary>
public sealed class ScpiPeer : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port, and Port reads back the one that was bound.
    /// </summary>
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    /// <summary>
    /// Keys ignore case, so SOUR1:VOLT? and sour1:volt? reach the same entry.
    /// </summary>
    private readonly Dictionary<string, string> answers = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<TcpClient> clients = new();
    private readonly Queue<string> errors = new();

    public ScpiPeer(string idn)
    {
        answers["disp:led?"] = "0x1000";
        answers["*idn?"] = idn;
        listener.Start();
        Task.Run(AcceptLoop);
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public List<string> Received { get; } = new();

    public void Answer(string query, string reply) => answers[query] = reply;

    /// <summary>Puts an error in the queue that *ESR? reports and SYST:ERR? reads out.</summary>
    public void QueueError(string error) => errors.Enqueue(error);

    /// <summary>Drops every open connection, as a unit does when its cable is pulled.</summary>
    public void DropConnections()
    {
        lock (clients)
        {
            clients.ForEach(c => c.Close());
            clients.Clear();
        }
    }

    private async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                // Accepting throws once the listener is stopped, which ends the loop.
                return;
            }

            lock (clients)
            {
                clients.Add(client);
            }

            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        try
        {
            using var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            var stream = client.GetStream();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                lock (Received)
                {
                    Received.Add(line);
                }

                // One line may hold several commands separated by semicolons, each possibly with a
                // leading colon; for example, :SOUR1:VOLT 5;:SOUR1:VOLT? stores 5 and then returns
                // it.
                foreach (string command in line.Split(';'))
                {
                    string text = command.Trim().TrimStart(':');
                    if (text.Contains('?'))
                    {
                        // An unknown query still gets an empty line, so each query gets exactly
                        // one reply line.
                        string reply = answers.TryGetValue(text, out var value) ? value : "";
                        if (text.Equals("*esr?", StringComparison.OrdinalIgnoreCase))
                        {
                            // *ESR? only reports whether an error is queued and does not dequeue
                            // it, so a following SYST:ERR? still reads the error.
                            reply = errors.Count > 0 ? "4" : "0";
                        }
                        else if (text.StartsWith("syst:err", StringComparison.OrdinalIgnoreCase))
                        {
                            reply = errors.Count > 0 ? errors.Dequeue() : "0,\"No error\"";
                        }

                        stream.Write(Encoding.ASCII.GetBytes(reply + "\n"));
                    }
                    else if (text.Contains(' '))
                    {
                        int space = text.IndexOf(' ');
                        // For example, sour1:volt 12.5 stores 12.5 under sour1:volt?; a command
                        // with neither a question mark nor a space is only logged.
                        answers[text.Substring(0, space) + "?"] = text.Substring(space + 1);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public void Dispose()
    {
        listener.Stop();
        DropConnections();
    }
}
