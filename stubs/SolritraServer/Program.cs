// STAND-IN: a small in-memory replacement for the SOLRITRA server's REST API, for trying and
// testing the troller and the config tool on this machine. It is not the real server.
using System;
using System.Threading;

namespace solritra.stubs
{
    public static class Program
    {
        /// <summary>
        /// SolritraServer.exe [--port N] [--user U] [--password P] [--timezone ID] [--smtp]
        /// [--aging-days N] [--title T]. Runs until Ctrl+C.
        /// </summary>
        public static void Main(string[] args)
        {
            SolritraServer server = new SolritraServer();
            int port = 8090;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--user": server.user = args[++i]; break;
                    case "--password": server.password = args[++i]; break;
                    case "--timezone": server.timeZoneId = args[++i]; break;
                    case "--smtp": server.smtpEnabled = true; break;
                    case "--aging-days": server.settings["reporting.cleanup.aging.days"] = args[++i]; break;
                    case "--title": server.settings["application.title"] = args[++i]; break;
                }
            }
            server.start(port);
            Console.WriteLine("SOLRITRA server stand-in on http://127.0.0.1:" + port + "/ (Ctrl+C stops it)");
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.stop();
        }
    }
}
