using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.misc;
using solritra.stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace solritra.legacy.troller.tests
{
    /// <summary>
    /// A fresh settings folder and a server stand-in on a free loopback port, with the INI
    /// connection settings pointing at it.
    /// </summary>
    public class Fixture : IDisposable
    {
        public SolritraServer server = new SolritraServer();
        public string url;

        public Fixture()
        {
            string folder = Path.GetDirectoryName(INIFile.configFile);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.user = "troller";
            server.password = "secret";
            server.start(port);
            url = "http://127.0.0.1:" + port;
            INIFile ini = new INIFile(INIFile.configFile);
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL, url);
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_USER, "troller");
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_PASSWORD, Encryption.Encrypt("secret"));
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_TROLLER_ID, "T1");
        }

        public void Dispose()
        {
            server.stop();
        }
    }
}
