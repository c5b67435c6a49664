/*
 * Runs a TFTP server from the Tftp.Net library that serves and accepts files inside one folder
 * held in the static ServerDirectory. The constructor creates the server and subscribes the read
 * and write request handlers. TransferFileThroughTFTP sets the folder and starts the server, so
 * requests are handled only after that call. Each handler resolves the requested name against
 * ServerDirectory and refuses paths that land outside it. It then hands a file stream to
 * StartTransfer, which attaches progress, error and finish handlers and disposes the stream when
 * the transfer ends either way.
 */
using DeviceCommunication.Logging;
using SimpleTCP;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Tftp.Net;

namespace DeviceCommunication.TFTP
{
    public class TFTPTransfer : INotifyPropertyChanged
    {
        private SimpleTcpClient tcpClient;
        private TcpClient client;
        private NetworkStream stream;
        private TftpServer server;
        /// <summary>
        /// Static, so every instance and the static path check share one folder;
        /// TransferFileThroughTFTP overwrites it, and the request handlers fall back to the
        /// application base directory when it no longer exists.
        /// </summary>
        public static string ServerDirectory;
        private FileStream firmwareFile;
        private int port = 9221;

        private ObservableCollection<string> ipList;
        public ObservableCollection<string> IPList
        {
            get 
            {
                return ipList;
            }
            set
            {
                ipList = value;
            }
        }

        private string txtFWFileName = "";

        public TFTPTransfer()
        {
            try {
                server = new TftpServer();
                Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
                server.OnReadRequest += server_OnReadRequest;
                server.OnWriteRequest += server_OnWriteRequest;
                Logger.Log(Logger.LogSeverity.Info, "Progress :{0}%");
                ServerDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
            catch (Exception ex)
            {
                // Only an exception with exactly this message text is rethrown; any other is
                // swallowed and construction still completes.
                if(ex.Message == "Only one usage of each socket address (protocol/network address/port) is normally permitted.")
                {
                    throw;
                }
            }
            
            
        }
        private void OnConfirmationTFTPDialogResult(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            bool? result = e.DialogResult;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Write requests may only create new files: an existing target is refused with
        /// FileAlreadyExists, and a path outside ServerDirectory with AccessViolation.
        /// </summary>
        public void server_OnWriteRequest(ITftpTransfer transfer, EndPoint client)
        {
            if (!Directory.Exists(ServerDirectory))
            {
                ServerDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }

            // GetFullPath collapses segments such as "..", so the containment check below sees the
            // real target rather than the raw requested name.
            string file = Path.GetFullPath(Path.Combine(ServerDirectory, transfer.Filename));

            //Make sure the file will not be resolved outside the serverDirectory
            if (!IsInsideServerDirectory(file))
            {
                CancelTransfer(transfer, TftpErrorPacket.AccessViolation);
                return;
            }

            if (File.Exists(file))
            {
                CancelTransfer(transfer, TftpErrorPacket.FileAlreadyExists);
                return;
            }

            OutputTransferStatus(transfer, "Accepting write request from " + client);
            // CreateNew never overwrites; if the file appears between the Exists check and this
            // call, the FileStream constructor throws IOException instead.
            StartTransfer(transfer, new FileStream(file, FileMode.CreateNew));
        }
        public void server_OnReadRequest(ITftpTransfer transfer, EndPoint client)
        {
            if (!Directory.Exists(ServerDirectory))
            {
                ServerDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }

            var file = new FileInfo(Path.Combine(ServerDirectory, transfer.Filename));

            //Make sure the file will not be resolved outside the serverDirectory
            if (!IsInsideServerDirectory(file.FullName))
            {
                CancelTransfer(transfer, TftpErrorPacket.AccessViolation);
                return;
            }
            if (!file.Exists)
            {
                CancelTransfer(transfer, TftpErrorPacket.FileNotFound);
                return;
            }

            OutputTransferStatus(transfer, "Accepting request from " + client);
            // FileShare.Read lets other readers, including another download of the same file, open
            // it while this transfer runs.
            StartTransfer(transfer, new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        /// <summary>
        /// Compares against the root with a trailing separator so a sibling folder sharing the
        /// prefix is not accepted: with root C:\srv, C:\srv\a.bin passes but C:\srv2\a.bin fails
        /// because it does not start with C:\srv\. The comparison ignores case.
        /// </summary>
        private static bool IsInsideServerDirectory(string fullPath)
        {
            string root = Path.GetFullPath(ServerDirectory);
            if (!Path.EndsInDirectorySeparator(root))
            {
                root += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void StartTransfer(ITftpTransfer transfer, Stream stream)
        {
            transfer.OnProgress += transfer_OnProgress;
            transfer.OnError += transfer_OnError;
            transfer.OnFinished += transfer_OnFinished;
            // The transfer owns the stream from here on: it is disposed on finish or on error,
            // which releases the file handle either way.
            transfer.OnFinished += t => stream.Dispose();
            transfer.OnError += (t, e) => stream.Dispose();
            transfer.Start(stream);
        }

        private void CancelTransfer(ITftpTransfer transfer, TftpErrorPacket reason)
        {
            OutputTransferStatus(transfer, "Cancelling transfer: " + reason.ErrorMessage);
            // Cancel sends the given TFTP error packet to the client and ends the transfer.
            transfer.Cancel(reason);
        }

        public void transfer_OnError(ITftpTransfer transfer, TftpTransferError error)
        {
            OutputTransferStatus(transfer, "Error: " + error);
            if (firmwareFile != null)
            {
                firmwareFile.Close();
            }
        }

        public void transfer_OnFinished(ITftpTransfer transfer)
        {
        }

        public void transfer_OnProgress(ITftpTransfer transfer, TftpTransferProgress progress)
        {
        }

        private static void OutputTransferStatus(ITftpTransfer transfer, string message)
        {
        }

        public bool IsValidIp(string addr)
        {
            IPAddress ip;
            bool valid;
            // Null or empty input returns false before parsing; TryParse accepts IPv4 and IPv6
            // text and also short forms, so "1" counts as valid, parsed as 0.0.0.1.
            valid = !string.IsNullOrEmpty(addr) && IPAddress.TryParse(addr, out ip);
            return valid;
        }

        public void TransferFileThroughTFTP(string directory)
        {
            try
            {
                ServerDirectory = directory;
                server.Start();
                server.Start();
                System.Threading.Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, ex.Message);
            }
        }
    }
}
