// Stand-in for the game's server: serves one player's state and the game-data files on 127.0.0.1.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        /// <summary>Usage: GameServer [port]; the port defaults to 8080.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            Server server = new Server(port);
            server.Start();
            Console.WriteLine("Game server stand-in listening on " + server.Url);
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            server.Stop();
        }
    }
}
