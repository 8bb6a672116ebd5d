/*
 * Gives each test a clean settings folder and a running SolritraServer, and writes the INI
 * connection settings so the code under test reaches that server. The constructor deletes and
 * recreates the folder holding INIFile.configFile, picks a free loopback port, starts the server
 * with fixed credentials and keeps its URL; Dispose stops the server. Helpers write calendar and
 * resource profile files into the same folder, post messages, poll the server under its lock, and
 * capture one raw HTTP request. Tests run one at a time across the assembly because every fixture
 * resets that one shared folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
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
        /// <summary>
        /// Tests read and change its collections under lock (server), as waitFor does.
        /// </summary>
        public SolritraServer server = new SolritraServer();
        public string url;

        public Fixture()
        {
            // Deleting the whole folder clears INI values and profile and calendar files left by
            // an earlier test.
            string folder = Path.GetDirectoryName(INIFile.configFile);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            // Port 0 makes the system pick a free port; the probe is stopped at once so the server
            // can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // These credentials match the INI values written below and the ones postMessage and
            // the tests use.
            server.user = "troller";
            server.password = "secret";
            server.start(port);
            url = "http://127.0.0.1:" + port;
            INIFile ini = new INIFile(INIFile.configFile);
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL, url);
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_USER, "troller");
            // The INI holds the password in encrypted form, the form the tool's Save also stores.
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_PASSWORD, Encryption.Encrypt("secret"));
            // T1 is the troller id the tests expect in status text and message paths.
            ini.SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_TROLLER_ID, "T1");
        }

        /// <summary>
        /// Registers the stand-in plugin with a calendar file that holds these bookings.
        /// </summary>
        public void useCalendar(params string[] bookings)
        {
            writeCalendar(bookings);
            INIFile ini = new INIFile(INIFile.configFile);
            // Name selects SOLRITRAStubPlugin, and CalendarFile points at the file just written.
            ini.SetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Name", "SOLRITRAStubPlugin");
            ini.SetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "CalendarFile", calendarFile);
        }

        /// <summary>
        /// Lives in the settings folder, so each new Fixture deletes it with the folder.
        /// </summary>
        private static string calendarFile
        {
            get { return Path.Combine(Path.GetDirectoryName(INIFile.configFile), "calendar.xml"); }
        }

        public void writeCalendar(params string[] bookings)
        {
            // Overwrites the file with the booking elements inside one calendar root; with no
            // bookings the root is empty.
            File.WriteAllText(calendarFile, "<calendar>" + string.Concat(bookings) + "</calendar>");
        }

        /// <summary>
        /// A calendar booking tomorrow (UTC), from the start hour for the given minutes.
        /// </summary>
        public static string booking(string room, string id, string subject, double startHour, int minutes)
        {
            DateTime start = DateTime.UtcNow.Date.AddDays(1).AddHours(startHour);
            // For example, startHour 9.5 and 30 minutes give tomorrow 09:30:00Z to 10:00:00Z; the
            // times come from UtcNow.Date, so the literal Z is right, and the invariant culture
            // fixes the separators.
            return string.Format(CultureInfo.InvariantCulture, "<booking room=\"{0}\" id=\"{1}\" subject=\"{2}\" start=\"{3:yyyy-MM-ddTHH:mm:ssZ}\" end=\"{4:yyyy-MM-ddTHH:mm:ssZ}\" organizer=\"Ann\" attendees=\"Bob,Cy\" />",
                room, id, subject, start, start.AddMinutes(minutes));
        }

        public static resourceProfile profile(long id, string name, bool mapped)
        {
            // externalId is R followed by the id, so id 1 gives R1, the value the config tool
            // tests type into the grid.
            return new resourceProfile { id = id, externalId = "R" + id, friendlyName = name, mapped = mapped };
        }

        public static void writeProfiles(params resourceProfile[] list)
        {
            resourceProfiles profiles = new resourceProfiles();
            profiles.AddRange(list);
            // Replaces the profiles data file with exactly these entries.
            XMLFileSerializer.SerializeToXML(profiles, resourceProfiles.resourceProfileDataFile);
        }

        public static resourceProfiles readProfiles()
        {
            return XMLFileSerializer.DeserializeFromXML<resourceProfiles>(resourceProfiles.resourceProfileDataFile);
        }

        /// <summary>
        /// Puts a troller message on the server, as its UI or a panel would.
        /// </summary>
        public void postMessage(string command, string message)
        {
            WebClient client = new WebClient();
            client.Credentials = new NetworkCredential("troller", "secret");
            client.Headers[HttpRequestHeader.ContentType] = "application/xml";
            // SecurityElement.Escape turns characters such as < and & into entities, so the
            // message stays inside its element.
            client.UploadString(url + "/api/v2/trollers/T1/messages", "<trollerMessage><command>" + command + "</command><message>" + SecurityElement.Escape(message) + "</message></trollerMessage>");
        }

        /// <summary>
        /// Polls the condition, under the server's lock, for at most 30 seconds.
        /// </summary>
        public bool waitFor(Func<SolritraServer, bool> condition)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < end; Thread.Sleep(100))
            {
                lock (server)
                {
                    try
                    {
                        // A condition that throws, such as Single on a still empty collection,
                        // counts as not yet met and is tried again after 100 ms.
                        if (condition(server)) return true;
                    }
                    catch (Exception) { }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs send with the URL of a loopback listener that answers one request with 200 and
        /// the answer, and gives back that request's head and body as text.
        /// </summary>
        public static string exchange(Action<string> send, string answer)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // send runs on a background thread so this thread can accept and answer the request;
            // as a background thread it cannot keep the test process alive.
            new Thread(() => send("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port)) { IsBackground = true }.Start();
            StringBuilder request = new StringBuilder();
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                int length = 0;
                // Head lines are read up to the empty line that ends the head; that empty line is
                // not kept.
                for (string line = SolritraServer.readLine(stream); line != ""; line = SolritraServer.readLine(stream))
                {
                    request.Append(line + "\r\n");
                    // 16 is the length of "Content-Length: " with its space; without that header
                    // the body length stays 0.
                    if (line.StartsWith("Content-Length: ")) length = int.Parse(line.Substring(16));
                }
                byte[] body = new byte[length];
                // Read may return fewer bytes than asked, so it loops until length bytes are in or
                // Read returns 0 at the end of the stream.
                for (int read = 0, n = 1; read < length && n > 0; read += n) n = stream.Read(body, read, length - read);
                request.Append(Encoding.UTF8.GetString(body));
                // The reply's Content-Length counts the answer's UTF-8 bytes, and Connection:
                // close tells the client not to reuse the socket.
                byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + Encoding.UTF8.GetByteCount(answer) + "\r\nConnection: close\r\n\r\n" + answer);
                stream.Write(reply, 0, reply.Length);
            }
            listener.Stop();
            return request.ToString();
        }

        public void Dispose()
        {
            // Only the server stops; the settings folder stays until the next Fixture deletes it.
            server.stop();
        }
    }
}
