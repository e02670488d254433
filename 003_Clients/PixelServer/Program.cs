/*
 * Starts the DogFight server. The port is the first argument, or 20222 without one. A TcpListener
 * on that port is started and handed to PixelServer.Listen, and every log message the server
 * raises is printed.
 */
using System;
using System.Net.Sockets;
using Pixel.Server;
using Pixel.Server.Clients.DogFight;

class Program
{
    static void Main(string[] args)
    {
        int port = 20222;
        if (args.Length > 0) { port = Convert.ToInt32(args[0]); }

        PixelServer server = new PixelServer();
        server.OnLogMessage += new DogFightLogEventHandler(OnLog);

        TcpListener listener = TcpListener.Create(port);
        listener.Start();
        Console.WriteLine("DogFight server listening on port " + port.ToString());
        server.Listen(listener);
    }

    static void OnLog(object sender, DogFightLogEventArgs e)
    {
        Console.WriteLine(e.Message);
    }
}
