// STAND-IN: the SOLRITRA server's REST API, in memory, on a loopback port. It answers the calls
// that SOLRITRARestClient makes, with the project's own DTOs as XML bodies. Its licence flags
// always answer unlicensed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.misc;
using solritra.legacy.troller.common.rest;

namespace solritra.stubs
{
    public class SolritraServer
    {
        public string user = "admin";
        public string password = "admin";
        public string timeZoneId = "UTC";
        public bool smtpEnabled;
        public Dictionary<string, string> settings = new Dictionary<string, string>
        {
            { "reporting.cleanup.aging.days", "90" },
            { "application.title", "SOLRITRA" }
        };

        // The data, each list under the lock of this object.
        public List<string> trollers = new List<string>();
        public List<KeyValuePair<string, TrollerMessageDto>> messages = new List<KeyValuePair<string, TrollerMessageDto>>();
        public List<KeyValuePair<string, resourceProfile>> profiles = new List<KeyValuePair<string, resourceProfile>>();
        public Dictionary<string, KeyValuePair<long, BookingDto>> bookings = new Dictionary<string, KeyValuePair<long, BookingDto>>();
        public List<BookingResponseDto> responses = new List<BookingResponseDto>();
        public List<EmailMessageDto> emails = new List<EmailMessageDto>();
        public List<string> reports = new List<string>();
        public List<string> calls = new List<string>();
        private long nextId = 1;

        private TcpListener listener;
        private const string REALM = "SOLRITRA";

        public void start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(o => serve(client));
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void stop()
        {
            listener.Stop();
        }

        /// <summary>
        /// One HTTP/1.1 exchange a connection: request line, headers, optional body; the answer
        /// closes the connection.
        /// </summary>
        private void serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string[] requestLine = readLine(stream).Split(' ');
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = readLine(stream); line.Length > 0; line = readLine(stream))
                    {
                        int colon = line.IndexOf(':');
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    string body = "";
                    string length;
                    if (headers.TryGetValue("Content-Length", out length) && int.Parse(length) > 0)
                    {
                        string expect;
                        if (headers.TryGetValue("Expect", out expect) && expect.ToLower() == "100-continue")
                        {
                            byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                            stream.Write(go, 0, go.Length);
                        }
                        byte[] data = new byte[int.Parse(length)];
                        for (int read = 0; read < data.Length;)
                        {
                            int n = stream.Read(data, read, data.Length - read);
                            if (n <= 0) break;
                            read += n;
                        }
                        body = Encoding.UTF8.GetString(data);
                    }

                    string method = requestLine[0];
                    string target = requestLine[1];
                    int status;
                    object answer = null;
                    string extraHeader = "";
                    string authorization;
                    headers.TryGetValue("Authorization", out authorization);
                    if (!authorized(method, authorization))
                    {
                        status = 401;
                        extraHeader = "WWW-Authenticate: Digest realm=\"" + REALM + "\", nonce=\"" + Guid.NewGuid().ToString("N") + "\", qop=\"auth\", algorithm=MD5\r\n";
                    }
                    else
                    {
                        lock (this)
                        {
                            status = handle(method, target, body, out answer);
                        }
                    }
                    string text = answer == null ? "" : toXml(answer);
                    Console.WriteLine("{0} {1} -> {2}", method, target, status);
                    lock (this)
                    {
                        calls.Add(method + " " + target + " " + status);
                    }
                    byte[] content = Encoding.UTF8.GetBytes(text);
                    string head = "HTTP/1.1 " + status + " " + ((HttpStatusCode)status) + "\r\n" + extraHeader
                        + (content.Length > 0 ? "Content-Type: application/xml; charset=utf-8\r\n" : "")
                        + "Content-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(content, 0, content.Length);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Request failed: " + e.Message);
                }
            }
        }

        public static string readLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
            {
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        /// <summary>
        /// HTTP Digest (RFC 2617, MD5, qop auth) against the user and password of the command line.
        /// </summary>
        private bool authorized(string method, string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Digest "))
            {
                return false;
            }
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(authorization.Substring(7), "(\\w+)=(?:\"([^\"]*)\"|([^,\\s]*))"))
            {
                fields[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            }
            string name, response, nonce, uri;
            if (!fields.TryGetValue("username", out name) || name != user
                || !fields.TryGetValue("response", out response) || !fields.TryGetValue("nonce", out nonce)
                || !fields.TryGetValue("uri", out uri))
            {
                return false;
            }
            string ha1 = md5(user + ":" + REALM + ":" + password);
            string ha2 = md5(method + ":" + uri);
            string qop;
            string expected = fields.TryGetValue("qop", out qop)
                ? md5(ha1 + ":" + nonce + ":" + fields["nc"] + ":" + fields["cnonce"] + ":" + qop + ":" + ha2)
                : md5(ha1 + ":" + nonce + ":" + ha2);
            return expected == response.ToLower();
        }

        private static string md5(string text)
        {
            using (MD5 hash = MD5.Create())
            {
                return string.Concat(hash.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        private static string toXml(object value)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            using (StringWriter writer = new Utf8Writer())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value, ns);
                return writer.ToString();
            }
        }

        private class Utf8Writer : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }

        private static T fromXml<T>(string xml, string root = null)
        {
            XmlSerializer serializer = root == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), new XmlRootAttribute(root));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Routes one call. Returns the status code and sets the body to answer, if any.
        /// </summary>
        private int handle(string method, string target, string body, out object answer)
        {
            answer = null;
            string[] parts = target.Split(new[] { '?' }, 2);
            string path = "/" + parts[0].Trim('/');
            Dictionary<string, string> query = new Dictionary<string, string>();
            if (parts.Length > 1)
            {
                foreach (string pair in parts[1].Split('&'))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
            }
            string[] seg = path.Substring(1).Split('/').Select(Uri.UnescapeDataString).ToArray();
            string route = method + " " + Regex.Replace(string.Join("/", seg.Skip(2)), "[^/]+", m => isName(m.Value) ? m.Value : "*");
            // seg: api, v2, then the resource path.
            switch (route)
            {
                case "GET server":
                    answer = serverInfo();
                    return 200;
                case "GET server/setting/*":
                    string value;
                    if (!settings.TryGetValue(seg[4], out value)) return 404;
                    answer = new ApplicationSettingDto { name = seg[4], value = value };
                    return 200;
                case "GET trollers/*":
                case "PUT trollers/*":
                    if (!trollers.Contains(seg[3])) trollers.Add(seg[3]);
                    answer = new TrollerDto(seg[3], null) { id = trollers.IndexOf(seg[3]) + 1 };
                    return 200;
                case "GET trollers/*/messages":
                    TrollerMessagesDto list = new TrollerMessagesDto();
                    messages.Where(m => m.Key == seg[3]).ToList().ForEach(m => list.Add(m.Value));
                    answer = list;
                    return 200;
                case "POST trollers/*/messages":
                    TrollerMessageDto message = fromXml<TrollerMessageDto>(body, "trollerMessage");
                    message.id = nextId++;
                    messages.Add(new KeyValuePair<string, TrollerMessageDto>(seg[3], message));
                    answer = message;
                    return 201;
                case "DELETE trollers/*/messages/*":
                    List<string> ids = seg[5].Split(',').ToList();
                    messages.RemoveAll(m => m.Key == seg[3] && ids.Contains(m.Value.id.ToString()));
                    return 204;
                case "PUT trollers/*/error":
                    reports.Add("error " + seg[3]);
                    return 200;
                case "POST trollers/*/resources":
                    resourceProfiles saved = fromXml<resourceProfiles>(body);
                    foreach (resourceProfile profile in saved)
                    {
                        KeyValuePair<string, resourceProfile> known = profiles.FirstOrDefault(p => p.Key == seg[3] && p.Value.externalId == profile.externalId);
                        profile.id = known.Value != null ? known.Value.id : nextId++;
                        profiles.Remove(known);
                        profiles.Add(new KeyValuePair<string, resourceProfile>(seg[3], profile));
                    }
                    answer = saved;
                    return 201;
                case "GET trollers/*/resources":
                    resourceProfiles mine = new resourceProfiles();
                    mine.AddRange(profiles.Where(p => p.Key == seg[3]).Select(p => p.Value));
                    answer = mine;
                    return 200;
                case "DELETE trollers/*/resources/all":
                    return profiles.RemoveAll(p => p.Key == seg[3]) > 0 ? 204 : 404;
                case "DELETE trollers/*/resources/ext/*":
                    List<string> externalIds = seg[6].Split(',').ToList();
                    return profiles.RemoveAll(p => p.Key == seg[3] && externalIds.Contains(p.Value.externalId)) > 0 ? 204 : 404;
                case "GET resources/*":
                    answer = profiles.Select(p => p.Value).FirstOrDefault(p => p.id.ToString() == seg[3]);
                    return answer == null ? 404 : 200;
                case "GET resources/*/tz":
                    answer = timeZone();
                    return 200;
                case "PUT resources/*/synchronized":
                    reports.Add("synchronized " + seg[3] + " today=" + query["today"]);
                    return 200;
                case "PUT resources/*/failure":
                    reports.Add("failure " + seg[3]);
                    return 200;
                case "PUT resources/*/bookings/ext/*":
                    BookingDto booking = fromXml<BookingDto>(body);
                    saveBooking(long.Parse(seg[3]), seg[6], booking);
                    answer = booking;
                    return 200;
                case "POST resources/*/bookings":
                    BookingsDto series = fromXml<BookingsDto>(body);
                    series.items.ForEach(b => saveBooking(long.Parse(seg[3]), b.hashedExternalBookingId, b));
                    answer = series;
                    return 200;
                case "POST resources/*/bookings/response":
                    responses.Add(fromXml<BookingResponseDto>(body));
                    return 200;
                case "GET resources/*/bookings":
                    long start = long.Parse(query["startDateTime"]), end = long.Parse(query["endDateTime"]);
                    BookingsDto found = new BookingsDto();
                    profileBookings(seg[3]).Where(b => b.endDateTimeMillis > start && b.startDateTimeMillis < end).ToList().ForEach(found.Add);
                    answer = found;
                    return 200;
                case "GET resources/*/bookings/count":
                    long after = long.Parse(query["date"]);
                    bool checkAuxInt1 = query["checkAuxInt1"] == "True";
                    answer = new BookingCountDto { count = profileBookings(seg[3]).Count(b => b.endDateTimeMillis > after && (!checkAuxInt1 || b.bookingAuxiliary.auxInt1 != -1)) };
                    return 200;
                case "DELETE resources/*/bookings/*":
                    long before = long.Parse(seg[5]);
                    answer = new BookingCountDto { count = removeBookings((profileId, b) => profileId.ToString() == seg[3] && b.bookingAuxiliary.lastTrollMillis < before) };
                    return 200;
                case "GET bookings/ext/*":
                    KeyValuePair<long, BookingDto> stored;
                    if (!bookings.TryGetValue(seg[4], out stored)) return 404;
                    answer = stored.Value;
                    return 200;
                case "PUT bookings/ext/*":
                    KeyValuePair<long, BookingDto> touched;
                    if (!bookings.TryGetValue(seg[4], out touched)) return 404;
                    touched.Value.bookingAuxiliary.lastTrollMillis = long.Parse(query["lastTrollTime"]);
                    answer = touched.Value;
                    return 200;
                case "DELETE bookings/ext/*":
                    return bookings.Remove(seg[4]) ? 204 : 404;
                case "DELETE events/ext/*":
                    return removeBookings((profileId, b) => b.eventDto.hashedExternalEventId == seg[4]) > 0 ? 204 : 404;
                case "DELETE events/ext/*/bookings/*":
                    return removeBookings((profileId, b) => b.eventDto.hashedExternalEventId == seg[4] && b.startDateTimeMillis.ToString() == seg[6]) > 0 ? 204 : 404;
                case "POST emails":
                    EmailMessageDto email = fromXml<EmailMessageDto>(body);
                    emails.Add(email);
                    Console.WriteLine("Email to {0} (cc {1}): {2}\n{3}", email.to, email.cc, email.subject, email.textMessage);
                    return 200;
            }
            return 404;
        }

        /// <summary>
        /// Path words stay in the route; ids, names and numbers become "*".
        /// </summary>
        private static bool isName(string segment)
        {
            return new[] { "server", "setting", "trollers", "messages", "error", "resources", "all", "ext", "tz",
                "synchronized", "failure", "bookings", "response", "count", "events", "emails" }.Contains(segment);
        }

        private void saveBooking(long profileId, string hashedId, BookingDto booking)
        {
            KeyValuePair<long, BookingDto> known;
            booking.id = bookings.TryGetValue(hashedId, out known) ? known.Value.id : nextId++;
            bookings[hashedId] = new KeyValuePair<long, BookingDto>(profileId, booking);
        }

        private IEnumerable<BookingDto> profileBookings(string profileId)
        {
            return bookings.Values.Where(b => b.Key.ToString() == profileId).Select(b => b.Value);
        }

        /// <summary>
        /// Removes the bookings that match (profile id, booking) and gives their count.
        /// </summary>
        private int removeBookings(Func<long, BookingDto, bool> match)
        {
            List<string> keys = bookings.Where(b => match(b.Value.Key, b.Value.Value)).Select(b => b.Key).ToList();
            keys.ForEach(key => bookings.Remove(key));
            return keys.Count;
        }

        private ServerInfo serverInfo()
        {
            ServerInfo info = new ServerInfo();
            info.applicationVersion = "stand-in 1.0";
            info.databaseVersion = "in memory";
            info.smtpEnabled = smtpEnabled;
            info.applicationTimeZone = timeZoneId;
            info.offset = timeZone().offset;
            // Licence flags always answer unlicensed.
            info.trial = false;
            info.serverLicensed = false;
            info.assetLicensed = false;
            info.schedulingLicensed = false;
            return info;
        }

        private SolritraTimeZone timeZone()
        {
            TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            DateTime now = DateTime.UtcNow;
            SolritraTimeZone tz = new SolritraTimeZone();
            tz.id = zone.Id;
            tz.displayName = zone.DisplayName;
            tz.shortName = zone.StandardName;
            tz.longName = zone.StandardName;
            tz.dstShortName = zone.DaylightName;
            tz.dstLongName = zone.DaylightName;
            tz.utcName = "UTC";
            tz.rawOffset = (long)zone.BaseUtcOffset.TotalMilliseconds;
            tz.offset = (long)zone.GetUtcOffset(now).TotalMilliseconds;
            tz.inDST = zone.IsDaylightSavingTime(now);
            tz.usesDST = zone.SupportsDaylightSavingTime;
            return tz;
        }
    }
}
