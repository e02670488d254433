using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Pixel.Server;
using Pixel.Server.Clients;
using Pixel.Server.Clients.DogFight;
using Pixel.Server.Utils;
using Xunit;

namespace Tests
{
    // One PixelServer on a free loopback port, accepting as the server program does, shared by the "Server"
    // collection. The collection runs alone: PixelServerDogFightClient.dataSet is static and
    // DogFight_Data.xml sits beside the entry assembly (the testhost).
    [CollectionDefinition("Server", DisableParallelization = true)]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    public class ServerFixture
    {
        public readonly PixelServer Server = new PixelServer();
        public readonly int Port;
        /// <summary>
        /// The data file sits next to the entry assembly, which is the test host and not this
        /// assembly.
        /// </summary>
        public static readonly string DataFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "DogFight_Data.xml");

        public ServerFixture()
        {
            // Port 0 lets the OS pick a free port. The assigned port can be read only after Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // A background thread, so the blocking Listen doesn't keep the test process alive.
            new Thread(() => Server.Listen(listener)) { IsBackground = true }.Start();
        }

        // No server data and no data file.
        public void Reset() { File.Delete(DataFile); PixelServerDogFightClient.dataSet = null; }

        // Waits until the server has dropped every client.
        public void WaitDropped()
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (Server.clients.Count > 0 && DateTime.Now < end) Thread.Sleep(5);
            // Asserting here turns a 5-second timeout into a test failure.
            Assert.Empty(Server.clients);
        }
    }

    // Each test starts with no server data and no data file; at the end its clients are closed and the
    // server has dropped them.
    public abstract class ServerTestBase : IDisposable
    {
        protected readonly ServerFixture Fx;
        readonly List<TestClient> opened = new List<TestClient>();

        /// <summary>
        /// The reset runs in the constructor, so player and game ids restart at 1 in every test.
        /// </summary>
        protected ServerTestBase(ServerFixture fx) { Fx = fx; Fx.Reset(); }

        protected TestClient Connect()
        {
            TestClient c = new TestClient(Fx.Port);
            opened.Add(c);
            // A connection is usable only once its player_id arrives, so Id is always set on
            // return.
            c.Id = Convert.ToInt32(c.Wait("player_id"));
            return c;
        }

        protected void CloseAll()
        {
            foreach (TestClient c in opened) c.Close();
            opened.Clear();
            // Waiting for the drops keeps one test's clients out of the next test's server state.
            Fx.WaitDropped();
        }

        public void Dispose() { CloseAll(); Fx.Reset(); }
    }

    // A DogFightClient that collects what it receives; Wait/Until pump Update() with a deadline.
    public class TestClient : DogFightClient
    {
        public int Id;
        readonly List<DogFightDataStream.Data_Command> cmds = new List<DogFightDataStream.Data_Command>();
        readonly List<object[]> lists = new List<object[]>();

        public TestClient(int port) : base(new TcpClient("127.0.0.1", port))
        {
            DogFightDataReceived += e =>
            {
                // Everything that isn't a command is taken to be a list.
                if (e.pDataObj is DogFightDataStream.Data_Command c) cmds.Add(c); else lists.Add((object[])e.pDataObj);
            };
        }

        public T Until<T>(string what, Func<T> probe) where T : class
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            for (;;)
            {
                Update();
                // The probe runs after each Update, so data that has just been pumped is seen
                // before the deadline check.
                T r = probe();
                if (r != null) return r;
                if (DateTime.Now > end) Assert.Fail("client " + Id + " got no " + what);
                Thread.Sleep(2);
            }
        }

        // Args of the first received command of that name (taken off the list).
        public string Wait(string name)
        {
            return Until(name, () =>
            {
                // Only the first command with this name is taken. Other names stay queued, so
                // tests need not consume commands in arrival order.
                int i = cmds.FindIndex(c => c.Name == name);
                if (i < 0) return null;
                string args = cmds[i].Args;
                cmds.RemoveAt(i);
                return args;
            });
        }

        public object[] WaitList()
        {
            return Until("list", () =>
            {
                if (lists.Count == 0) return null;
                object[] l = lists[0];
                lists.RemoveAt(0);
                return l;
            });
        }
    }
}
