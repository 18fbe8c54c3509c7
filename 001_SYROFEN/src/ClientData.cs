using System;
using System.Collections;
using System.Net.Sockets;
using System.ComponentModel;
using System.IO;

namespace SYROFEN
{
    /// <summary>
    /// Class <c>ClientData</c> represents a client connected to the server
    /// </summary>
    public class ClientData : INotifyPropertyChanged
    {

        protected string clientName;
        /// <summary>
        /// -1 means the 4-byte length prefix of the next packet is still being read; any other
        /// value is the payload length of the packet in progress.
        /// </summary>
        protected int dataSizeToReceive = -1;
        /// <summary>
        /// Holds the partial length prefix while dataSizeToReceive is -1, and otherwise the payload
        /// bytes received so far.
        /// </summary>
        protected MemoryStream receiveBuffer;


        /// <summary>
        /// Delegate used for propagating data received through network
        /// </summary>
        /// <param name="sender">The client who received the data</param> 
        /// <param name="data">The data packet received from the network</param> 
        public delegate void DataReceivedHandler(ClientData sender, byte[] data);

        /// <summary>
        /// Signalizes that some data was received from clientt
        /// </summary>
        public event DataReceivedHandler DataReceived = null;


        /// <summary>
        /// Delegate used for signalizing the disconnection of a particular client
        /// </summary>
        /// <param name="sender">The client who was disconnected</param> 
        public delegate void ClientDisconnectedHandler(ClientData sender);

        /// <summary>
        /// Signalizes that a client was disconnected
        /// </summary>
        public event ClientDisconnectedHandler ClientDisconnected = null;


        /// <summary>
        /// Constructor for <c>ClientData</c> class initializes clientName, LockedObjects and TCPSocket to default values
        /// </summary>
        public ClientData()
        {
            this.Name = "";
            this.LockedObjects = new ArrayList();
            this.TCPSocket = null;
            this.receiveBuffer = new MemoryStream();
        }


        /// <summary>
        /// Receives data asynchronously from the client
        /// </summary>
        public void ReceiveData()
        {
            // Prepare the socket to receive at most 128 bytes 
            byte[] dataBuffer = new byte[128];

            SocketAsyncEventArgs socketArgs = new SocketAsyncEventArgs();

            // Setting these to receive from correct client
            socketArgs.UserToken = this.TCPSocket;
            // Packets longer than 128 bytes span several reads. For example, a 300-byte packet
            // needs 304 bytes in all: 128 (4 length bytes and 124 payload), then 128, then 48.
            socketArgs.SetBuffer(dataBuffer, 0, 128);

            socketArgs.Completed += new EventHandler<SocketAsyncEventArgs>(OnDataReceived);

            // A receive that completes at once is processed on a pool thread, so that
            // ProcessData and ReceiveData don't recurse on one stack.
            if (!this.TCPSocket.ReceiveAsync(socketArgs))
            {
                System.Threading.ThreadPool.QueueUserWorkItem(state => OnDataReceived(this, socketArgs));
            }
        }

        public void ProcessData(SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                // A successful read of zero bytes means the peer closed its side, so the client is
                // dropped and no further receive is started.
                if (e.BytesTransferred == 0)
                {
                    Disconnect();
                    return;
                }


                // A read may hold several packets, or part of one or of its 4-byte length; each
                // packet is delivered alone once all its bytes are in.
                int dataIndex = 0;
                while (dataIndex < e.BytesTransferred)
                {
                    if (this.dataSizeToReceive == -1)
                    {
                        // The length is gathered in receiveBuffer until its 4 bytes are in.
                        int sizeBytes = Math.Min(4 - (int)this.receiveBuffer.Length, e.BytesTransferred - dataIndex);
                        this.receiveBuffer.Write(e.Buffer, dataIndex, sizeBytes);
                        dataIndex += sizeBytes;
                        if (this.receiveBuffer.Length < 4)
                            break;
                        // The length is read in this machine's byte order, which matches
                        // BitConverter.GetBytes in SendData.
                        this.dataSizeToReceive = BitConverter.ToInt32(this.receiveBuffer.ToArray(), 0);
                        // The buffer is emptied so that its length counts payload bytes only from
                        // here on.
                        this.receiveBuffer = new MemoryStream();
                    }

                    // Get the number of bytes of this packet in the read and write them
                    int dataBytes = Math.Min(this.dataSizeToReceive - (int)this.receiveBuffer.Length, e.BytesTransferred - dataIndex);
                    this.receiveBuffer.Write(e.Buffer, dataIndex, dataBytes);
                    dataIndex += dataBytes;

                    // Checking against the total dataSizeToReceive, not the buffer length
                    if (this.receiveBuffer.Length >= this.dataSizeToReceive)
                    {
                        // ToArray copies the bytes, so handlers may keep the array after the
                        // buffer is replaced.
                        if (this.DataReceived != null)
                            this.DataReceived(this, this.receiveBuffer.ToArray());

                        this.dataSizeToReceive = -1;
                        this.receiveBuffer = new MemoryStream();
                    }
                }

                // The next receive is started only after every byte of this read has been
                // consumed, so only one receive is pending at a time.
                ReceiveData();
            }
            else
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Event function called when data is received
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Arguments passed to the event</param>
        protected void OnDataReceived(object sender, SocketAsyncEventArgs e)
        {
            ProcessData(e);
            // Each ReceiveData call creates its own args, so these are never reused once
            // processed.
            e.Dispose();
        }


        /// <summary>
        /// Function that sends asynchornously some data to the client
        /// </summary>
        /// <param name="dataBuffer">The data to send</param>
        /// <param name="length">The length of the data buffer</param>
        public void SendData(byte[] dataBuffer, int length)
        {
            // Data sent while the socket is not connected is dropped without any notice.
            if (!this.TCPSocket.Connected) return;

            // The frame is a 4-byte length followed by the payload. For example, length 10 gives a
            // 14-byte frame.
            byte[] dataSizeBuffer = new byte[4 + length];

            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, dataSizeBuffer, 0, 4);
            Buffer.BlockCopy(dataBuffer, 0, dataSizeBuffer, 4, length);
            
            SocketAsyncEventArgs socketArgs = new SocketAsyncEventArgs();

            // Setting these to send to this client
            socketArgs.UserToken = this.TCPSocket;
            socketArgs.SetBuffer(dataSizeBuffer, 0, dataSizeBuffer.Length);

            socketArgs.Completed += new EventHandler<SocketAsyncEventArgs>(this.DataSent);

            // A send that completes at once raises no Completed event, so its result is checked here.
            if (!this.TCPSocket.SendAsync(socketArgs))
                DataSent(this, socketArgs);
        }

        /// <summary>
        /// Event function called when data is sent
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Arguments passed to the event</param>
        protected void DataSent(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
            {
                Disconnect();
            }
            e.Dispose();
        }

        /// <summary>
        /// Shuts down e client connection which was disconnected
        /// </summary>
        public void Disconnect()
        {
            // Shutdown is called only on a connected socket, because it throws otherwise. Close
            // always runs.
            if (this.TCPSocket.Connected)
            {
                this.TCPSocket.Shutdown(SocketShutdown.Both);
            }

            this.TCPSocket.Close();

            // This is raised on every call, including one made after the socket has already been
            // closed.
            if (this.ClientDisconnected != null)
                this.ClientDisconnected(this);
        }

        /// <summary>
        /// Calls the DataReceived delegates that have registered for this event
        /// </summary>
        /// <param name="data">Data received from the client</param>
        protected void RaiseDataReceivedEvent(byte[] data)
        {
            if (this.DataReceived != null) this.DataReceived(this, data);
        }

        public event PropertyChangedEventHandler PropertyChanged = null;

        /// <summary>
        /// Raised from the Name setter so that bound views pick up the new name.
        /// </summary>
        public void OnPropertyChanged(string propertyName) 
        {
            if (this.PropertyChanged != null) 
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        // Encapsulate name
        #region Client Name

        /// <summary>
        /// Name of the client, used only for display purposes
        /// </summary>        
        public string Name
        {
            get
            {
                return this.clientName;
            }
            set
            {
                this.clientName = value;
                OnPropertyChanged("Name");
            }
        }

        #endregion


        #region Locked Objects

        /// <value>
        /// Property <c>LockedObjects</c> represents the Global Unique ID's (GUID) for all the objects that this client managed to lock
        /// </value>
        public ArrayList LockedObjects { get; set; }

        #endregion


        #region Client Socket

        /// <value>
        /// Property <c>TCPSocket</c> represents the TCP socket oon which this client is connected with the server
        /// </value>
        public Socket TCPSocket { get; set; }

        #endregion
    }
}
