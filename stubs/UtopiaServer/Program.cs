// Command line of the stand-in Utopia / legacy SecureDrawer server written for this project
// (see StandIn.cs). Usage: UtopiaServer.exe [seed.json] [--port N] [--legacy-port N]
using System;
using System.IO;
using System.Threading;

namespace UtopiaServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            int port = 54297, legacyPort = 54298;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--legacy-port") legacyPort = int.Parse(args[++i]);
                else seed = args[i];
            }
            using (var server = new UtopiaStandIn(File.ReadAllText(seed), port, legacyPort))
            {
                server.Start();
                Console.WriteLine("Utopia API stand-in:           " + server.UtopiaBaseUrl);
                Console.WriteLine("Legacy SecureDrawer stand-in:  " + server.LegacyBaseUrl);
                Console.WriteLine("Seed: " + Path.GetFullPath(seed) + ". Ctrl+C stops.");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
