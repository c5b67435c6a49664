namespace DeviceCommunication.TFTP
{
    using System;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Net;
    using System.Linq;
    using Tftp.Net;
    using System.Net.Sockets;
    using SimpleTCP;
    using System.IO;

    /// <summary>
    /// To get and send the informations through drivers and instruments
    /// </summary>
    public class TFTPTransfer : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private SimpleTcpClient tcpClient;
        private TcpClient client;
        private NetworkStream stream;
        private TftpServer server;
        public static string ServerDirectory;
        private FileStream firmwareFile;
        private ObservableCollection<string> ipList;

        public ObservableCollection<string> IPList
        {
            get { return ipList; }
            set { ipList = value; }
        }

        /// <summary>
        /// initalize class variables
        /// </summary>
        public TFTPTransfer()
        {
            server = new TftpServer();

            Type InsFWCtrlType = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            server.OnReadRequest += new TftpServerEventHandler(server_OnReadRequest);
            server.OnWriteRequest += new TftpServerEventHandler(server_OnWriteRequest);
            DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Information, "Progress :{0}%");
            ServerDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// on the TFTP request write the transfer along the client address
        /// </summary>
        /// <param name="transfer">transfer class</param>
        /// <param name="client">Client IP EndPoint</param>
        public void server_OnWriteRequest(ITftpTransfer transfer, EndPoint client)
        {
            string file = System.IO.Path.Combine(ServerDirectory, transfer.Filename);

            if (!System.IO.Path.GetFullPath(file).StartsWith(ServerDirectory, StringComparison.InvariantCultureIgnoreCase))
            {
                CancelTransfer(transfer, TftpErrorPacket.AccessViolation);
                return;
            }

            if (System.IO.File.Exists(file))
            {
                CancelTransfer(transfer, TftpErrorPacket.FileAlreadyExists);
                return;
            }
            OutputTransferStatus(transfer, "Accepting write request from " + client);
            StartTransfer(transfer, new System.IO.FileStream(file, System.IO.FileMode.CreateNew));
        }

        #region EventHandler

        /// <summary>
        /// on the TFTP request read the transfer along the client address
        /// </summary>
        /// <param name="transfer">transfer class</param>
        /// <param name="client">Client IP EndPoint</param>
        public void server_OnReadRequest(ITftpTransfer transfer, EndPoint client)
        {
            FileInfo file = new FileInfo(System.IO.Path.Combine(ServerDirectory, transfer.Filename));

            if (!file.FullName.StartsWith(ServerDirectory, StringComparison.InvariantCultureIgnoreCase))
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
            this.firmwareFile = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            StartTransfer(transfer, firmwareFile);
        }

        /// <summary>
        /// to start the transfer 
        /// </summary>
        /// <param name="transfer">transfer class</param>
        /// <param name="stream">File stream</param>
        private void StartTransfer(ITftpTransfer transfer, System.IO.Stream stream)
        {
            transfer.OnProgress += new TftpProgressHandler(transfer_OnProgress);
            transfer.OnError += new TftpErrorHandler(transfer_OnError);
            transfer.OnFinished += new TftpEventHandler(transfer_OnFinished);
            transfer.OnFinished += t => stream.Dispose();
            transfer.OnError += (t, e) => stream.Dispose();
            transfer.Start(stream);
        }

        /// <summary>
        /// to Cancel the transfer 
        /// </summary>
        /// <param name="transfer">transfer class</param>
        /// <param name="reason">Reason for canceling</param>
        private void CancelTransfer(ITftpTransfer transfer, TftpErrorPacket reason)
        {
            OutputTransferStatus(transfer, "Cancelling transfer: " + reason.ErrorMessage);
            transfer.Cancel(reason);
        }

        /// <summary>
        /// to handel error 
        /// </summary>
        /// <param name="transfer">transfer class</param>
        /// <param name="error">error Reason</param>
        public void transfer_OnError(ITftpTransfer transfer, TftpTransferError error)
        {
            OutputTransferStatus(transfer, "Error: " + error);
            if (this.firmwareFile != null)
            {
                this.firmwareFile.Close();
            }
        }

        /// <summary>
        /// finish the transfer 
        /// </summary>
        /// <param name="transfer">transfer class</param>
        public void transfer_OnFinished(ITftpTransfer transfer)
        {
        }

        /// <summary>
        /// transfer the progress of the TFTP transfer
        /// </summary>
        /// <param name="transfer">transfer class</param>
        /// <param name="progress">transfer progress</param>
        public void transfer_OnProgress(ITftpTransfer transfer, TftpTransferProgress progress)
        {
        }

        #endregion
        #region private Method 

        /// <summary>
        /// to hendle the TFTP output status
        /// </summary>
        /// <param name="transfer">transfer class</param>
        /// <param name="message">status message</param>
        private static void OutputTransferStatus(ITftpTransfer transfer, string message)
        {
        }

        public bool IsValidIp(string addr)
        {
            //boolean variable to hold the status
            bool valid = false;
            //check to make sure an ip address was provided
            if (string.IsNullOrEmpty(addr))
            {
                //no address provided so return false
                valid = false;
            }
            else
            {
                IPAddress ip;
                valid = IPAddress.TryParse(addr, out ip);
            }
            //return the results
            return valid;
        }

        #endregion

        public void TransferFileThroughTFTP()
        {
            try
            {

                server.Start();
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(ex, ex.Message);
            }
        }
    }
}
