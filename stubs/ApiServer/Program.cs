// Stand-in of the practice's web API: command-line entry (dotnet run --project stubs/ApiServer -- --port N --data FILE).
using System;
using System.IO;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5091;
            string data = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else { Console.Error.WriteLine("usage: ApiServer [--port N] [--data FILE]"); return 2; }
            }

            var server = new StandInServer(data) { Log = Console.WriteLine };
            port = server.Start(port);
            Console.WriteLine($"Stand-in API listening on http://127.0.0.1:{port}/ (data: {Path.GetFullPath(data)}); Ctrl+C stops it.");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
