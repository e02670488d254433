/*
 * Wraps one accepted TCP connection on the server. The constructor starts a background thread that
 * polls the socket about every millisecond and reads any waiting bytes. It raises this client's
 * DataReceived event and then the server's while holding a lock on the server object, so these
 * handlers never overlap across clients. When the connection drops, the thread reports it to the
 * server under the same lock and ends. Dispose removes the client from the server's list before
 * closing the socket.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using Pixel.Server.Utils;
using System.Threading;

namespace Pixel.Server
{
    public class PixelServerClient : IDisposable
    {

        internal PixelServer server;
        internal TcpClient tcpCl;
        private Thread clientThread;
        /// <summary>
        /// Set when a send starts and cleared in DataSent, even when the send failed.
        /// </summary>
        internal bool pSendingData = false;

        public PixelServerClient(PixelServer pixelServer, TcpClient tcpClient)
        {
            server = pixelServer;
            tcpCl = tcpClient;
            Start();
        }

        public virtual void Dispose()
        {
            if (server.clients.Contains(this)) { server.clients.Remove(this); }
            if (tcpCl != null) { tcpCl.Close(); }
        }

        private void ClientThreadProc()
        {
            bool connected = IsTcpClientConnected(tcpCl);
            while (connected)
            {
                if (tcpCl.Available > 0)
                {
                    byte[] data = new byte[tcpCl.Available];
                    EndPoint remote = tcpCl.Client.RemoteEndPoint;
                    // Reads exactly the number of bytes reported as available, so one chunk may
                    // hold part of a message or several messages; no framing is done here.
                    tcpCl.Client.ReceiveFrom(data, 0, data.Length, SocketFlags.None, ref remote);
                    lock (server) { OnDataReceived(data); }
                }
                // The short sleep keeps the idle loop from spinning at full speed.
                Thread.Sleep(1);
                connected = IsTcpClientConnected(tcpCl);
            }
            lock (server) { server.RaiseClientDisconnected(this); }
        }

        private void DataSent(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            try
            {
                // Exceptions from EndSend, such as a reset connection, are swallowed so the
                // sending flag is always cleared.
                client.EndSend(iar);
            }
            catch (Exception) { }
            pSendingData = false;
        }

        public void Send(byte[] data)
        {
            if (IsTcpClientConnected(tcpCl))
            {
                pSendingData = true;
                // DontRoute sends without gateway routing, and the raw Socket is passed as the
                // state that DataSent ends the send on.
                tcpCl.Client.BeginSend(data, 0, data.Length, SocketFlags.DontRoute, new AsyncCallback(DataSent), this.tcpCl.Client);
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
                if (tcpClient.Client.Poll(0, SelectMode.SelectRead))
                {
                    if (!tcpClient.Connected) {retVal = false;}
                    else
                    {
                        byte[] buff = new byte [1];
                        try
                        {
                            if (tcpClient.Client.Receive(buff,System.Net.Sockets.SocketFlags.Peek)==0)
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
            // If a thread is already running, the socket is closed so its loop ends. The thread
            // gets two seconds to finish and is aborted otherwise, and then a fresh thread is
            // started.
            if (clientThread != null)
            {
                tcpCl.Close();
                if (!clientThread.Join(2000)) { clientThread.Abort(); }
                clientThread = null;
            }
            clientThread = new Thread(ClientThreadProc);
            clientThread.Start();
        }

        public void Close()
        {
            tcpCl.Close();
        }

        /// <summary>
        /// This client's listeners are raised before the server's; on the reader thread this runs
        /// inside lock(server).
        /// </summary>
        protected internal virtual void OnDataReceived(byte[] data)
        {
            if (DataReceived != null) { DataReceived(new PixelServerDataEventArgs(this, data)); }
            if (server != null) { server.RaiseDataReceived(this, data); }
        }

        public virtual event PixelServerDataEventHandler DataReceived;

        public bool ClientIsDisposed
        {
            get
            {
                return (tcpCl.Client==null);
            }
        }

        /// <summary>
        /// Returns the remote endpoint text up to its last colon, so "host:port" becomes "host". It
        /// is empty when there is no socket or the socket is not connected.
        /// </summary>
        public string ClientIP
        {
            get
            {
                if (tcpCl == null) { return ""; }
                if (tcpCl.Client == null) { return ""; }
                if (tcpCl.Client.Connected)
                {
                    string ipAdr = tcpCl.Client.RemoteEndPoint.ToString();
                    int sepIndex = ipAdr.LastIndexOf(":");
                    if (sepIndex > 0) { ipAdr = ipAdr.Substring(0, sepIndex); }
                    return ipAdr;
                }
                else { return ""; }
            }
        }

    }
    public class PixelServerDataEventArgs
    {
        private PixelServerClient pClient;
        private byte[] pData;
        public PixelServerDataEventArgs(PixelServerClient client, byte[] data)
        {
            pClient = client;
            pData = data;
        }
        public PixelServerClient Client
        {
            get { return pClient; }
        }
        public byte[] Data
        {
            get { return pData; }
        }
    }
    public class PixelServerClientEventArgs
    {
        PixelServerClient pClient;

        public PixelServerClientEventArgs(PixelServerClient serverClient)
        {
            pClient = serverClient;
        }

        public PixelServerClient Client { get { return pClient; } }
    }
}
