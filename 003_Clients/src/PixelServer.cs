/*
 * Accepts TCP connections and wraps each one in a PixelServerDogFightClient kept in the clients
 * list. Hosts learn of received data, disconnections and log lines through events, and each raise
 * method does nothing when no handler is attached.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using Pixel.Server.Clients.DogFight;

namespace Pixel.Server
{
    public class PixelServer
    {
        public List<PixelServerClient> clients = new List<PixelServerClient>();
        public object owner;
        
        public event PixelServerDataEventHandler DataReceived;

        protected internal void RaiseDataReceived(PixelServerClient serverClient, byte[] data)
        {
            if (DataReceived != null)
            {
                DataReceived(new PixelServerDataEventArgs(serverClient, data));
            }
        }

        public event PixelServerClientEventHandler ClientDisconnected;

        internal void RaiseClientDisconnected(PixelServerClient serverClient)
        {
            if (ClientDisconnected != null)
            {
                ClientDisconnected(new PixelServerClientEventArgs(serverClient));
            }

            // The client is disposed only after handlers have run, so they see it before its
            // player is detached from its game.
            serverClient.Dispose();
        }

        public event DogFightLogEventHandler OnLogMessage;
        internal void RaiseLog(string msg)
        {
            if (OnLogMessage != null)
            {
                OnLogMessage(this, new DogFightLogEventArgs(msg));
            }
        }

        public void Log(string msg)
        {
            RaiseLog(msg);
        }        

        /// <summary>
        /// Blocks the calling thread forever, accepting one connection per iteration; each client
        /// is added to the list under lock(this).
        /// </summary>
        public void Listen(TcpListener listener)
        {
            while (true)
            {
                TcpClient tcpClient = listener.AcceptTcpClient();
                lock (this) { clients.Add(new Clients.PixelServerDogFightClient(this, tcpClient)); }
            }
        }
    }

    public delegate void PixelServerClientEventHandler(PixelServerClientEventArgs e);    
    public delegate void PixelServerDataEventHandler(PixelServerDataEventArgs e);
}
