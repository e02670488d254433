/*
 * Runs one TCP connection for the dog-fight protocol. After Connect the caller must call Update
 * again and again. Each call reads the waiting bytes and passes them to a DogFightDataStream,
 * which raises DogFightDataReceived for every complete fragment. When the connection is lost,
 * Update raises Disconnected and closes the socket. Sends are asynchronous, Command and GetData
 * wrap text in the stream's command framing, and every instance logs through one static callback.
 */
using System;
using System.Net.Sockets;
using System.Xml.Serialization;
using Pixel.Server.Utils;

namespace Pixel.Server.Clients.DogFight
{
    public delegate void DogFightLogEventHandler(object sender, DogFightLogEventArgs e);

    public class DogFightClient : IDisposable
    {
        /// <summary>
        /// Shared by every client; Log does nothing while it is null.
        /// </summary>
        public static DogFightLogEventHandler DogFightLogCallback;
        internal TcpClient tcpCl;
        private DogFightDataStream dataStr;
        private DogFightDataEventHandler dataHandler;
        private NetworkStream netStr;
        private bool isConnected = false;
        private bool isInit = false;
        bool pSendingData = false;

        public static void Log(string msg)
        {
            Log(null, msg);
        }
        public static void Log(object sender, string msg)
        {
            if (DogFightLogCallback != null)
            {
                DogFightLogCallback(sender, new DogFightLogEventArgs(msg));                
            }
        }

        public DogFightClient(TcpClient tcpClient)
        {
            // The handler must exist before the stream, because the stream reports parsed
            // fragments back through OnData; Start only marks the client ready for Update.
            dataHandler = OnData;
            dataStr = new DogFightDataStream(dataHandler);

            tcpCl = tcpClient;
            Start();
        }

        public virtual void Dispose()
        {
            if (tcpCl != null) { tcpCl.Close(); }
        }

        /// <summary>
        /// Reads all bytes available now in one go, and a fragment split across reads waits in the
        /// stream until its end marker arrives. When the check fails, Disconnected is raised before
        /// the socket is closed.
        /// </summary>
        public void Update()
        {
            if (!isInit) { return; }
            isConnected = IsTcpClientConnected(tcpCl);
            if (isConnected)
            {
                if (tcpCl.Available > 0)
                {
                    byte[] res = new byte[tcpCl.Available];
                    // The network stream is fetched on the first read and then reused.
                    if (netStr == null) { netStr = tcpCl.GetStream(); }
                    netStr.Read(res, 0, res.Length);
                    OnDataReceived(res);
                }

                isConnected = IsTcpClientConnected(tcpCl);
                return;
            }
            RaiseDisconnected();
            Dispose();
        }

        public static DogFightClient Connect(string host, int port)
        {
            return Connect(host, port, 4);
        }

        /// <summary>
        /// Waits up to waitSeconds. On timeout the socket is closed and a TimeoutException is
        /// thrown; a refused or failed connection is rethrown from EndConnect after closing.
        /// </summary>
        public static DogFightClient Connect(string host, int port, int waitSeconds)
        {
            TcpClient tcpClient = new TcpClient();
            IAsyncResult ar = tcpClient.BeginConnect(host, port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(waitSeconds), false))
            {
                tcpClient.Close();
                throw new TimeoutException();
            }

            try { tcpClient.EndConnect(ar); }
            catch (Exception) { tcpClient.Close(); throw; }
            return new DogFightClient(tcpClient);
        }

        private void DataSent(IAsyncResult iar)
        {
            TcpClient client = (TcpClient)iar.AsyncState;
            client.Client.EndSend(iar);
            pSendingData = false;
        }
        /// <summary>
        /// Starts an asynchronous send and returns at once; SendingData stays true until DataSent
        /// ends the send. Data passed in while the connection check fails is dropped without error.
        /// </summary>
        public void Send(byte[] data)
        {
            if (IsTcpClientConnected(tcpCl))
            {
                pSendingData = true;
                tcpCl.Client.BeginSend(data, 0, data.Length, SocketFlags.None, new AsyncCallback(DataSent), this.tcpCl);
            }
        }

        public void Send(char data)
        {
            byte[] sData = new byte[1];
            sData[0] = (byte)data;
            Send(sData);
        }

        public void Send(byte data)
        {
            byte[] sData = new byte[1];
            sData[0] = data;
            Send(sData);
        }
        
        public void Send(string data)
        {
            Send(Conv.StringToByteArray(data));
        }

        /// <summary>
        /// Determines if the tcpClients connection is up.
        /// </summary>
        /// <param name="tcpClient">TcpClient ref to check</param>
        /// <returns>bool ->
        ///     If false, connection is down and further calls will fail. 
        ///     You can reconnect.</returns>
        public static bool IsTcpClientConnected(TcpClient tcpClient)
        {
            bool retVal = true;
            try
            {
                // A zero-timeout Poll reports readable both when data is waiting and when the peer
                // has closed. Peeking tells the two apart: a zero-byte receive means an orderly
                // close. Any exception, including one from a null or closed client, counts as
                // disconnected.
                if (tcpClient.Client.Poll(0, SelectMode.SelectRead))
                {
                    if (!tcpClient.Connected) { retVal = false; }
                    else
                    {
                        byte[] buff = new byte[1];
                        try
                        {
                            if (tcpClient.Client.Receive(buff, SocketFlags.Peek) == 0)
                            {
                                retVal = false;
                            }
                        }
                        catch { retVal = false; }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return retVal;
        }

        public void Start()
        {
            isInit = true;
        }

        public void Close()
        {
            tcpCl.Close();
        }

        public event EventHandler Disconnected;
        private void RaiseDisconnected()
        {
            if (Disconnected != null) { Disconnected(this, EventArgs.Empty); }
        }

        #region DataReceived
            //post processed data reciving:
            private void OnData(DogFightDataEventArgs e)
            {
                RaiseDogFightData(e);
            }

            /// <summary>
            /// Bytes go through the stream rather than straight to listeners, so subscribers only
            /// ever see whole parsed fragments.
            /// </summary>
            protected internal virtual void OnDataReceived(byte[] data)
            {
                dataStr.Append(data);
            }

            public event DogFightDataEventHandler DogFightDataReceived;
            private void RaiseDogFightData(DogFightDataEventArgs e)
            {
                if (DogFightDataReceived != null) { DogFightDataReceived(e); }
            }
        #endregion

        public void Command(string name, string args)
        {
            Send(dataStr.GetCommand(name, args));
        }

        /// <summary>
        /// Asks the peer for a named data set by sending a get_data command with dataName as its
        /// argument.
        /// </summary>
        public void GetData(string dataName)
        {
            Send(dataStr.GetCommand("get_data", dataName));
        }

        public bool SendingData { get { return pSendingData; } }
        public bool Connected { get { return isConnected; } }
    }

    #region Events
    public class DogFightRawDataEventArgs
    {
        private DogFightClient pClient;
        private byte[] pData;
        public DogFightRawDataEventArgs(DogFightClient client, byte[] data)
        {
            pClient = client;
            pData = data;
        }
        public DogFightClient Client
        {
            get { return pClient; }
        }
        public byte[] Data
        {
            get { return pData; }
        }
    }
    public class DogFightDataEventArgs
    {
        public DogFightDataStream.DataFragmentType pFragType;
        public object pDataObj;
        public object pClient;
        public Type pDataType;

        /// <summary>
        /// The type is read from data itself, so data must not be null here. The second constructor
        /// takes the type explicitly, and XmlList fragments use it to name the element type of an
        /// object array.
        /// </summary>
        public DogFightDataEventArgs(DogFightDataStream.DataFragmentType fragType, object client, object data)
        {
            pFragType = fragType;
            pDataObj = data;
            pDataType = data.GetType();
            pClient = client;
        }
        public DogFightDataEventArgs(DogFightDataStream.DataFragmentType fragType, object client, object data, Type dataType)
        {
            pFragType = fragType;
            pDataObj = data;
            pDataType = dataType;
            pClient = client;
        }
    }
    public class DogFightLogEventArgs
    {
        internal string pMsg;
        public DogFightLogEventArgs(string msg)
        {
            pMsg = msg;
        }

        public string Message { get { return pMsg; } }
    }
    #endregion
}
