/*
 * Wraps a RestSharp client for the SOLRITRA v2 REST API, exchanging XML for trollers, bookings,
 * events, resource profiles, server settings and emails. Initialize reads the URL, user, encrypted
 * password and troller name (from the INI file or from arguments), decrypts the password and
 * builds one shared RestClient with a SOLRITRADigestAuthentication authenticator. Each public call
 * builds a request through newRequest, fills URL segments, query parameters or an XML body, and
 * executes it synchronously on that client. It then calls clearRequest and reduces the response to
 * data, a bool, a count or a status code. Initialize must succeed before any call, and cleanup
 * leaves the client null until Initialize runs again.
 */
using log4net;
using System;
using System.Net;
using solritra.legacy.troller.common.configuration;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Deserializers;
using solritra.legacy.troller.common.misc;


namespace solritra.legacy.troller.common.rest
{
    // Not using the ISO 8601 format or any time zone information with dates as the SOLRITRA API used to use Transact level 2.0 REST API
    // This was not setup to deal with ISO 8601 format or send time zone with date information so we match that.
    public class SOLRITRARestClient
    {
        /// <summary>
        /// One static logger named "RestClient" is shared by every instance; most calls log
        /// response content or status only at Debug level.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger("RestClient");

        /// <summary>
        /// Base path constants for the v2 API; the server path and the email path are used directly
        /// as request resources, while most methods write their own templates with {name}, {id} or
        /// {extId} tokens.
        /// </summary>
        private const string V2_TROLLER_URI = "/api/v2/trollers/";
        private const string V2_BOOKINGS_URI = "/api/v2/bookings/";
        private const string V2_EVENTS_URI = "/api/v2/events/";
        private const string V2_RESOURCE_PROFILES_URI = "/api/v2/resources/";
        private const string V2_SERVER_URI = "/api/v2/server/";
        private const string V2_EMAIL_URI = "/api/v2/emails/";

        /// <summary>
        /// Connection settings filled by Initialize; password holds the decrypted value, not the
        /// encrypted text read from configuration.
        /// </summary>
        private string solritraUrl;
        private string username;
        private string password;
        /// <summary>
        /// Troller name from configuration that fills the {name} segment of every /trollers/ call
        /// except saveTroller given an explicit name.
        /// </summary>
        private string trollerName;
        private string maxDeleteSegment;

        /// <summary>
        /// Static, so the count is shared by all instances and grows once per newRequest call,
        /// whether or not the request is later executed or succeeds.
        /// </summary>
        static private long _callCounter = 0;

        /// <summary>
        /// The field initializer gives a client with no base URL; Initialize replaces it with one
        /// bound to the configured SOLRITRA URL.
        /// </summary>
        private RestClient client = new RestClient();

        public SOLRITRARestClient()
        {
        }

        public String SOLRITRAUrl
        { 
            get { return solritraUrl; }
        }

        /// <summary>
        /// Reads the connection values from the CONFIGURATION_SECTION of the configured INI file
        /// and hands them to the overload that does the work; "1500" is passed as the fallback for
        /// the max delete segment setting.
        /// </summary>
        public bool Initialize()
        {
            INIFile configFile = new INIFile(INIFile.configFile);
            string url = configFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL);
            string username = configFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_USER);
            string password = configFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_PASSWORD);
            string trollerName = configFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_TROLLER_ID);
            string maxDeleteSegment = configFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_MAX_DELETE_SEGMENT, "1500");
            configFile = null;

            // The password read from the file is still encrypted here; the overload decrypts it.
            return Initialize(url, username, password, trollerName, maxDeleteSegment); 
        }

        /// <summary>
        /// Stores the settings and decrypts the password before checking the URL, so the fields are
        /// updated even when false is returned.
        /// </summary>
        public bool Initialize(string solritraUrl, string username, string encryptedPassword, string trollerName, string maxDeleteSegment) 
        {
            this.solritraUrl = solritraUrl;
            this.username = username;
            this.password = Encryption.Decrypt(encryptedPassword);
            this.trollerName = trollerName;
            this.maxDeleteSegment = maxDeleteSegment;

            // An empty URL returns false before cleanup, so the previous client is left in place
            // and no new client is built.
            if (solritraUrl.Length == 0)
            {
                log.Warn("SOLRITRA Server URL is not configured");
                return false;
            }

            // Tears down the old client's handlers and authenticator before a new one replaces it,
            // so calling Initialize again switches server or credentials cleanly.
            if (client != null)
            {
                cleanup();
            }

            client = new RestClient(solritraUrl);
            client.Authenticator = new SOLRITRADigestAuthentication(username, password, false);
            // Responses with content type application/xml are deserialized by the .NET XML
            // deserializer, which is what the typed Execute<T> calls below rely on to fill Data.
            client.AddHandler("application/xml", new DotNetXmlDeserializer());
            // RestSharp takes the timeout in milliseconds, so each call waits at most 60 seconds.
            client.Timeout = 60000;
            return true;
        }

        /// <summary>
        /// After this the client field is null, so every request method would fail on
        /// client.Execute until Initialize is called again.
        /// </summary>
        public void cleanup()
        {
            if (client != null)
            {
                client.ClearHandlers();
                client.Authenticator = null;
            }
            client = null;
        }

        /// <summary>
        /// Every request goes through here: it sets XML Accept and Content-Type headers, picks XML
        /// body format and the .NET XML serializer for AddBody, and bumps the shared call counter.
        /// </summary>
        private RestRequest newRequest(string uri, Method method)
        {
            RestRequest request = new RestRequest(uri, method);
            request.AddHeader("Accept", "application/xml");
            request.AddHeader("Content-Type", "application/xml");
            request.RequestFormat = DataFormat.Xml; // needed for XML serializer to work, as XML serializer will not do proper name conversions itself

            request.XmlSerializer = new RestSharp.Serializers.DotNetXmlSerializer();

            _callCounter++;    // count number of calls to update SOLRITRA
            return request;
        }

        /// <summary>
        /// Detaches the serializer from a finished request; a null request is ignored.
        /// </summary>
        private void clearRequest(RestRequest request)
        {
            if (request == null)
            {
                return;
            }

            request.XmlSerializer = null;
            request = null;
        }

        /// <summary>
        /// Succeeds only when a ServerInfo is deserialized and it reports schedulingLicensed; an
        /// unreachable server, a non-XML reply or an unlicensed server all give false.
        /// </summary>
        public bool testSOLRITRAConnection()
        {
            string uri = V2_SERVER_URI;
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for testSOLRITRAConnection");
                return false;
            }

            // Data is null whenever nothing could be deserialized, such as on a timeout or an
            // error page, which the check below treats as failure.
            RestResponse<ServerInfo> response = (RestResponse<ServerInfo>)client.Execute<ServerInfo>(request);
            if (response.Data != null && response.Data.schedulingLicensed) // check we get a valid ServerInfo back and a licensed server
            {
                return true;
            }
            
            clearRequest(request);
            return false;
        }

        /// <summary>
        /// Tests credentials supplied by the caller on a throwaway client, leaving the stored
        /// client and settings untouched; the password is used as given, not decrypted as in
        /// Initialize.
        /// </summary>
        public ServerInfo testSOLRITRAConnection(string solritraUrl, string solritraUsername, string solritraPassword)
        {
            string uri = "/api/v2/server/setting/{name}";
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getApplicationSetting");
                return null;
            }

            // A separate client bound to the candidate URL, so a failed test does not disturb the
            // configured connection.
            RestClient authClient = new RestClient(solritraUrl);
            authClient.Authenticator = new SOLRITRADigestAuthentication(solritraUsername, solritraPassword, true);
            authClient.AddHandler("application/xml", new DotNetXmlDeserializer());

            // Reads the application.title setting first purely as a login probe; its value is
            // never used.
            request.AddUrlSegment("name", "application.title"); // valid only if user can be authenticated

            RestResponse<ApplicationSettingDto> responsetest = (RestResponse<ApplicationSettingDto>)authClient.Execute<ApplicationSettingDto>(request);
            // Only a 401 counts as a failed login here; any other status, including a connection
            // failure, falls through to the server info request.
            if (responsetest.StatusCode == HttpStatusCode.Unauthorized)
            {
                clearRequest(request);
                return null;
            }

            // A second request is built, so this method raises the call counter by two when the
            // login probe passes.
            uri = V2_SERVER_URI;
            request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for testSOLRITRAConnection url=" + solritraUrl + " username="+solritraUsername);
                return null;
            }

            RestResponse<ServerInfo> response = (RestResponse<ServerInfo>)authClient.Execute<ServerInfo>(request);

            if (response.Data != null)
            {
                log.Debug("getServerInfo response: " + response.Content);
            }

            clearRequest(request);
            // The caller gets whatever ServerInfo was deserialized, or null, with no status check,
            // unlike getServerInfo.
            return response.Data;
        }

        /// <summary>
        /// Returns null when the status is not 200, even if a body was deserialized, so callers see
        /// data only from a clean reply.
        /// </summary>
        public ServerInfo getServerInfo() 
        {
            string uri = V2_SERVER_URI;
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getServerInfo");
                return null;
            }

            RestResponse<ServerInfo> response = (RestResponse<ServerInfo>)client.Execute<ServerInfo>(request);

            if (response.Data != null)
            {
                log.Debug("getServerInfo response: " + response.Content);
            }

            clearRequest(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            return response.Data;
        }        

        /// <summary>
        /// Reads one named server setting; an empty string comes back when nothing is deserialized,
        /// and the setting's own value may still be null.
        /// </summary>
        public string getApplicationSetting(string setting)
        {
            string uri = "/api/v2/server/setting/{name}";
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getApplicationSetting");
                return "";
            }

            // The caller's setting name replaces the {name} token in the path.
            request.AddUrlSegment("name", setting);

            RestResponse<ApplicationSettingDto> response = (RestResponse<ApplicationSettingDto>)client.Execute<ApplicationSettingDto>(request);

            clearRequest(request);

            if (response.Data == null)
            {
                return "";
            }

            return response.Data.value;
        }

        /// <summary>
        /// Dns.GetHostName gives the local machine's host name; it is sent as the host in the
        /// TrollerDto built by getTroller and saveTroller.
        /// </summary>
        private string getHostName()
        {
            return System.Net.Dns.GetHostName(); // computer name string is all that is wanted, not the FQDN
        }

        /// <summary>
        /// Converts an external id into the form the server keys external records by; the same text
        /// always yields the same hash, so lookups, touches and deletes line up.
        /// </summary>
        private string hash(string text)
        {
            return Hash.GetHash(text, Hash.HashType.SHA256);
        }

        // API to check a trollerName exists and have an online status for the troller if it does.
        // If not then create one and update the online status to be online straight away.
        // Note: The SOLRITRA server is configured to take the IP address from the HTTP request if the client doesn't send an IP address.
        public TrollerDto getTroller() 
        {
            string uri = "/api/v2/trollers/{name}";

            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getTroller name=" + trollerName);
                return null;
            }

            // The troller body carries the configured name and this machine's host name.
            TrollerDto troller = new TrollerDto(trollerName, getHostName());

            request.AddUrlSegment("name", trollerName);
            // The body is attached even though this is a GET, matching the server's
            // look-up-or-create behaviour described above.
            request.AddBody(troller);

            RestResponse<TrollerDto> response = (RestResponse<TrollerDto>)client.Execute<TrollerDto>(request);

            if (response.Data != null)
            {
                 log.Debug("getTroller response: " + response.Data.toXmlString());
            }  

            clearRequest(request);
            return response.Data;
        }

        /// <summary>
        /// Registers or updates a troller with a PUT; with no argument or an empty string it uses
        /// the configured troller name, otherwise the given name is used both in the path and in
        /// the body.
        /// </summary>
        public TrollerDto saveTroller(string theTrollerName = "") 
        {
            string uri = "/api/v2/trollers/{name}";
            RestRequest request = newRequest(uri, Method.PUT);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for saveTroller name=" + theTrollerName);
                return null;
            }

            TrollerDto troller;

            if (string.IsNullOrEmpty(theTrollerName))
            {
                troller = new TrollerDto(trollerName, getHostName());
                request.AddUrlSegment("name", trollerName);
            }
            else
            {
                troller = new TrollerDto(theTrollerName, getHostName());
                request.AddUrlSegment("name", theTrollerName);
            };

            request.AddBody(troller);

            RestResponse<TrollerDto> response = (RestResponse<TrollerDto>)client.Execute<TrollerDto>(request);

            if (response.Data != null)
            {
                log.Debug("saveTroller response: " + response.Data.toXmlString());
            }
            clearRequest(request);
            return response.Data;
        }

        /// <summary>
        /// Asks the server to send an email; the message is passed as plain text in textMessage,
        /// with to and cc passed through as given.
        /// </summary>
        public bool sendEmail(string MessageTo, string MessageCC, string Subject, string Message)
        {
            string uri = V2_EMAIL_URI;
            RestRequest request = newRequest(uri, Method.POST);

            if (request == null)
            {
                log.Error("Failed to create RestRequest for sendEmail to: " + MessageTo);
                return false;
            }

            EmailMessageDto emailMessage = new EmailMessageDto();
            emailMessage.to = MessageTo;
            emailMessage.cc = MessageCC;
            emailMessage.subject = Subject;
            emailMessage.textMessage = Message;

            request.AddBody(emailMessage);

            IRestResponse response = client.Execute(request);

            log.Debug("sendEmail Response: " + response.Content);

            clearRequest(request);

            // Only a 503 is reported as failure; any other status, including 500 or a failed
            // connection, returns true, so callers treat the message as handled.
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                return false; // this response means don't attempt to re-send
            }

            return true;
        }

        // retrieve a list of messages for a given trollerName id
        // return: success/fail
        // parameter: data contents of the response message as a list object
        public bool getTrollerMessages(out TrollerMessagesDto trollerMessages)
        {
            // The out value must be assigned on every path, including the early return when no
            // request is built.
            trollerMessages = null;

            string uri = "/api/v2/trollers/{name}/messages";
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getTrollerMessages name=" + trollerName);
                return false;
            }

            request.AddUrlSegment("name", trollerName);

            RestResponse<TrollerMessagesDto> response = (RestResponse<TrollerMessagesDto>)client.Execute<TrollerMessagesDto>(request);

            clearRequest(request);

            // Data is handed back even when the status is not 200, so callers should check the
            // returned bool before relying on it.
            trollerMessages = response.Data;
            
            return response.StatusCode == HttpStatusCode.OK;
        }

        // delete  a list of messages for a given trollerName id
        // return: success/fail
        // parameter: messageIds is a comma separated list of messages to delete
        public bool deleteTrollerMessages(string messageIdCsv)
        {
            string uri = "/api/v2/trollers/{name}/messages/{messageIds}";
            RestRequest request = newRequest(uri, Method.DELETE);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for deleteTrollerMessages name=" + trollerName);
                return false;
            }

            request.AddUrlSegment("name", trollerName);
            // The whole comma separated list goes into one path segment, so the server receives
            // all ids in a single DELETE, for example .../messages/12,15,19.
            request.AddUrlSegment("messageIds", messageIdCsv);

            IRestResponse response = client.Execute(request);

            log.Debug("deleteTrollerMessages response: " + response.Content);

            clearRequest(request);

            // Same rule as sendEmail: only a 503 returns false.
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flags the configured troller as being in error on the server; the response is not
        /// inspected, so failures are silent apart from RestSharp's own behaviour.
        /// </summary>
        public void notifyTrollerError()
        {
            string uri = "/api/v2/trollers/{name}/error";
            RestRequest request = newRequest(uri, Method.PUT);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for notifyTrollerError name=" + trollerName);
                return;
            }

            request.AddUrlSegment("name", trollerName);

            client.Execute(request);

            clearRequest(request);            
        }

        // same as previous but we need to create the request specifying the Update of a resource profile instead
        // We use the hashed external booking id here to avoid a GET first to lookup the bookingId from the external Id as that is what the API needs.
        public BookingDto saveBookingForResourceProfile(BookingDto booking)
        {
            // The {extId} segment takes the booking's hashedExternalBookingId as is, unlike the
            // methods below that hash a raw id themselves.
            string uri = "/api/v2/resources/{id}/bookings/ext/{extId}";
            RestRequest request = newRequest(uri, Method.PUT);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for saveBookingForResourceProfile id=" + booking.locationId.ToString());
                return null;
            }

            request.AddUrlSegment("id", booking.locationId.ToString());
            request.AddUrlSegment("extId", booking.hashedExternalBookingId); // already hashed
            request.AddBody(booking);

            RestResponse<BookingDto> response = (RestResponse<BookingDto>)client.Execute<BookingDto>(request);

            log.DebugFormat("saveBookingForResourceProfile returned:  {0}", response.StatusCode);

            if (response.Data != null)
            {
                // The server's copy of the booking has its attendeeSeparator replaced by the
                // caller's value before it is returned.
                response.Data.attendeeSeparator = booking.attendeeSeparator; // ensure same value as the original request data
            }
            clearRequest(request);
            return response.Data;
        }

        /// <summary>
        /// Posts a whole BookingsDto batch for one resource profile and returns the server's reply,
        /// or null when nothing is deserialized.
        /// </summary>
        public BookingsDto saveBookingsForResourceProfile(long profileId, BookingsDto bookings)
        {
            string uri = "/api/v2/resources/{id}/bookings";
            RestRequest request = newRequest(uri, Method.POST);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for saveBookingsForResourceProfile id=" + profileId.ToString());
                return null;
            }

            request.AddUrlSegment("id", profileId.ToString());
            request.AddBody(bookings); 

            RestResponse<BookingsDto> response = (RestResponse<BookingsDto>)client.Execute<BookingsDto>(request);

            clearRequest(request);
            return response.Data;
        }

        /// <summary>
        /// Sends a booking response for a resource profile; true only when the server answers 200.
        /// </summary>
        public bool submitAdhocResponse(long profileId, BookingResponseDto bookingResponse)
        {
            string uri = "/api/v2/resources/{id}/bookings/response";
            RestRequest request = newRequest(uri, Method.POST);

            if (request == null)
            {
                log.Error("Failed to create RestRequest for submitAdhocResponse profileId=" + profileId.ToString());
                return false;
            }

            request.AddUrlSegment("id", profileId.ToString());
            request.AddBody(bookingResponse);

            IRestResponse response = client.Execute(request);

            log.Debug("submitAdhocResponse returned: " + response.StatusCode);

            clearRequest(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fetches the bookings of one resource profile between two times and returns null when
        /// nothing is deserialized.
        /// </summary>
        public BookingsDto getBookingsForResourceProfile(long resourceProfileId, DateTime startDateTime, DateTime endDateTime)
        {
            string uri = "/api/v2/resources/{id}/bookings";
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getBookingsForResourceProfile resourceProfileId=" + resourceProfileId);
                return null;
            }

            request.AddUrlSegment("id", resourceProfileId.ToString()); 

            // Both times are converted to milliseconds and sent as decimal strings; on a GET these
            // parameters travel in the query string, for example
            // ?startDateTime=...&endDateTime=....
            request.AddParameter("startDateTime", TimeConversions.ConvertDateTimeToJavaMillis(startDateTime).ToString());
            request.AddParameter("endDateTime", TimeConversions.ConvertDateTimeToJavaMillis(endDateTime).ToString());  

            RestResponse<BookingsDto> response = (RestResponse<BookingsDto>)client.Execute<BookingsDto>(request);

            clearRequest(request);
            return response.Data;
        }

        /// <summary>
        /// Returns the raw HTTP status and puts the deserialized booking, or null, in the out
        /// value; BadRequest is returned locally when no request was built.
        /// </summary>
        public HttpStatusCode getBookingByExternalId(string externalBookingId, out BookingDto booking)
        {
            string uri = "/api/v2/bookings/ext/{extId}";
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getBookingByExternalId externalId=" + externalBookingId);
                booking = null;
                return HttpStatusCode.BadRequest;
            }

            // The caller passes the unhashed external id; it is hashed here to match the key the
            // server stores.
            request.AddUrlSegment("extId", hash(externalBookingId)); // need to make this a  hash of the Id currently

            RestResponse<BookingDto> response = (RestResponse<BookingDto>)client.Execute<BookingDto>(request);

            booking = response.Data;
            clearRequest(request);
            return response.StatusCode;
        }



        /// <summary>
        /// Deletes a single occurrence of an external event, identified by its hashed id and its
        /// start time in milliseconds; true only for 204 No Content.
        /// </summary>
        public bool deleteOccurrence(string externalEventId, long startDateTimeMillis)
        {
            bool bResult = false;
            string uri = "/api/v2/events/ext/{extId}/bookings/{startMillis}";
            RestRequest request = newRequest(uri, Method.DELETE);
            if (request == null)
            {
                log.ErrorFormat("Failed to create RestRequest for deleteEvent externalEventId={0}, startDateTimeMillis={1}", externalEventId, startDateTimeMillis);
            }
            else
            {
                request.AddUrlSegment("extId", hash(externalEventId));
                request.AddUrlSegment("startMillis", startDateTimeMillis.ToString());

                IRestResponse response = client.Execute(request);

                bResult = (response.StatusCode == HttpStatusCode.NoContent);
                log.DebugFormat("deleteOccurrence returned:  {0}", bResult);
                clearRequest(request);
            }
            return bResult;
        }

        /// <summary>
        /// Deletes an external event by hashed id; true only when the server answers 204 No
        /// Content, so a 200 or 404 both give false.
        /// </summary>
        public bool deleteEvent(string externalEventId)
        {
            bool bResult = false;
            string uri = "/api/v2/events/ext/{extId}";
            RestRequest request = newRequest(uri, Method.DELETE);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for deleteEvent externalEventId=" + externalEventId);
            }
            else
            {
                request.AddUrlSegment("extId", hash(externalEventId));

                IRestResponse response = client.Execute(request);

                bResult = (response.StatusCode == HttpStatusCode.NoContent);
                log.Debug("deleteEvent returned: " + bResult);

                clearRequest(request);
            }

            return bResult;
        }



        /// <summary>
        /// Deletes one booking by hashed external id; as with events, only 204 No Content counts as
        /// success.
        /// </summary>
        public bool deleteBooking(string externalBookingId)
        {
            bool bResult = false;

            string uri = "/api/v2/bookings/ext/{extId}";
            RestRequest request = newRequest(uri, Method.DELETE);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for deleteBooking externalBookingId=" + externalBookingId);
            }
            else
            {
                request.AddUrlSegment("extId", hash(externalBookingId));

                IRestResponse response = client.Execute(request);

                bResult = (response.StatusCode == HttpStatusCode.NoContent);
                log.Debug("deleteBooking returned: "+ bResult);

                clearRequest(request);
            }

            return bResult;
        }

        // update count of number of bookings deleted.
        // return 0 if there has been an error
        public long deleteBookingsForResourceProfileAndDate(long resourceProfileId, DateTime date)
        {
            // The date goes into the path as a millisecond value, so one DELETE covers the
            // bookings of that profile for that date.
            string uri = "/api/v2/resources/{id}/bookings/{dateMillis}";
            RestRequest request = newRequest(uri, Method.DELETE);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for deleteBookingsForResourceProfileAndDate resourceProfileId=" + resourceProfileId.ToString() + " - date=" + date);
                return 0;
            }

            request.AddUrlSegment("id", resourceProfileId.ToString());
            request.AddUrlSegment("dateMillis", TimeConversions.ConvertDateTimeToJavaMillis(date).ToString());

            RestResponse<BookingCountDto> response = (RestResponse<BookingCountDto>)client.Execute<BookingCountDto>(request);

            clearRequest(request);

            if (response.Data != null)
            {
                log.Debug("deleteBookingsForResourceProfileAndDate response: " + response.Data.toXmlString());
            }
            else
            {
                // Zero is returned both when nothing was deserialized and when the server reports
                // zero deletions.
                return 0;
            }

            return response.Data.count;
        }

        // get number of bookings whose end time is after the supplied date.
        // return -ve if error
        public long getBookingCountForResourceProfile(long resourceProfileId, DateTime ExpiryDate, bool checkAuxInt1)
        {
            string uri = "/api/v2/resources/{id}/bookings/count";
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getBookingCountForResourceProfile resourceProfileId=" + resourceProfileId.ToString());
                // -1 is returned when the request cannot be built or no count comes back.
                return -1;
            }

            request.AddUrlSegment("id", resourceProfileId.ToString());

            // The expiry date becomes a millisecond string sent as the date query parameter,
            // alongside the checkAuxInt1 flag.
            string dateMillis = TimeConversions.ConvertDateTimeToJavaMillis(ExpiryDate).ToString();

            request.AddParameter("date", dateMillis);

            request.AddParameter("checkAuxInt1", checkAuxInt1);

            RestResponse<BookingCountDto> response = (RestResponse<BookingCountDto>)client.Execute<BookingCountDto>(request);

            clearRequest(request);

            if (response.Data == null)
            {
                return -1;
            }

            return response.Data.count;
        }

        // set the last troll time for this booking on the server as this object is still valid.
        // Pass in the time stamp used through out the sync process
        public bool touchBooking(string externalBookingId, DateTime timeStamp)
        {
            // The lastTrollTime query value is baked into the resource string before the request
            // is built; the {extId} token in it is still replaced below by AddUrlSegment.
            string uri = "/api/v2/bookings/ext/{extId}?lastTrollTime=" + TimeConversions.ConvertDateTimeToJavaMillis(timeStamp);
            RestRequest request = newRequest(uri, Method.PUT);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for touchBooking externalBookingId=" + externalBookingId);
                return false;
            }

            request.AddUrlSegment("extId", hash(externalBookingId)); // need to make this a  hash of the Id currently

            RestResponse<BookingDto> response = (RestResponse<BookingDto>)client.Execute<BookingDto>(request);

            clearRequest(request);

            // Only a 200 marks the booking as touched; callers pass the same timeStamp for every
            // booking in one sync pass, as the comment above says.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Posts the troller's resource profiles and, on 201 Created with a body, replaces the
        /// caller's reference with the server's copy; any other status leaves profiles unchanged
        /// and is logged as a warning.
        /// </summary>
        public HttpStatusCode saveResourceProfiles(ref resourceProfiles profiles)
        {
            string uri = "/api/v2/trollers/{name}/resources";
            RestRequest request = newRequest(uri, Method.POST);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for saveResourceProfiles name=" + trollerName);
                return HttpStatusCode.BadRequest;
            }

            request.AddUrlSegment("name", trollerName);
            request.AddBody(profiles);

            RestResponse<resourceProfiles> response = (RestResponse<resourceProfiles>)client.Execute<resourceProfiles>(request);

            if (response.StatusCode == HttpStatusCode.Created)
            {
                if (response.Data != null)
                {
                    log.Debug("saveResourceProfiles response: " + response.Data.Count + " profiles");
                    // The caller's original collection is emptied before the reference is swapped,
                    // so any other reference to that same collection object sees it empty
                    // afterwards.
                    profiles.Clear();
                    profiles = response.Data;
                }
            }
            else
            {
                log.Warn("saveResourceProfiles responseCode: " + response.StatusCode + " " + response.StatusDescription);
            }

            clearRequest(request);
            return response.StatusCode;
        }

        /// <summary>
        /// Deletes the listed external resource profiles of the configured troller in one request,
        /// with the whole string in the {extIds} segment; only 204 No Content returns true.
        /// </summary>
        public bool deleteResourceProfiles(string deleteProfilesString)
        {
            string uri = "/api/v2/trollers/{name}/resources/ext/{extIds}";
            RestRequest request = newRequest(uri, Method.DELETE);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for deleteResourceProfiles profileIds=" + deleteProfilesString);
                return false;
            }

            request.AddUrlSegment("name", trollerName);
            request.AddUrlSegment("extIds", deleteProfilesString);

            IRestResponse response = client.Execute(request);

            clearRequest(request);

            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                return true;
            }

            log.Debug("deleteResourceProfiles response error: " + response.StatusCode.ToString());
            return false;
        }

        /// <summary>
        /// Removes every resource profile of the configured troller through the /resources/all
        /// path; success only on 204 No Content.
        /// </summary>
        public bool deleteAllResourceProfiles()
        {
            string uri = "/api/v2/trollers/{name}/resources/all";
            RestRequest request = newRequest(uri, Method.DELETE);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for deleteAllResourceProfiles");
                return false;
            }

            request.AddUrlSegment("name", trollerName);

            IRestResponse response = client.Execute(request);

            clearRequest(request);

            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the troller's resource profiles, or null when nothing is deserialized; a null
        /// result is logged only at Debug level.
        /// </summary>
        public resourceProfiles getAllResourceProfilesForTroller() 
        {
            string uri = "/api/v2/trollers/{name}/resources";
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for get all resource profiles trollerName=" + trollerName);
                return null;
            }

            request.AddUrlSegment("name", trollerName);

            RestResponse<resourceProfiles> response = (RestResponse<resourceProfiles>)client.Execute<resourceProfiles>(request);

            if (response.Data != null)
            {
                log.Debug("getAllResourceProfilesForTroller response: " + response.Data.Count + " profiles");
            }
            else
            {
                log.Debug("failed to get all resource profiles.");
            }

            clearRequest(request);
            return response.Data;
        }

        /// <summary>
        /// Returns the HTTP status and the deserialized profile, or null, through the out value;
        /// BadRequest stands for a request that could not be built.
        /// </summary>
        public HttpStatusCode getResourceProfile(long resourceProfileId, out resourceProfile profile)
        {
            string uri = "/api/v2/resources/{id}";
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getResourceProfile resourceProfileId=" + resourceProfileId);
                profile = null;
                return HttpStatusCode.BadRequest;
            }

            request.AddUrlSegment("id", resourceProfileId.ToString());

            RestResponse<resourceProfile> response = (RestResponse<resourceProfile>)client.Execute<resourceProfile>(request);

            if (response.Data != null)
            {
                log.Debug("getResourceProfile response: " + response.Content);
            }

            profile = response.Data;
            clearRequest(request);
            return response.StatusCode;
        }

        /// <summary>
        /// Works like getResourceProfile but for the profile's time zone; the response body is
        /// logged only when the status is not 200.
        /// </summary>
        public HttpStatusCode getResourceProfileTimezone(long resourceProfileId, out SolritraTimeZone tz)
        {
            string uri = "/api/v2/resources/{id}/tz";
            RestRequest request = newRequest(uri, Method.GET);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for getResourceProfileTimezone resourceProfileId=" + resourceProfileId);
                tz = null;
                return HttpStatusCode.BadRequest;
            }

            request.AddUrlSegment("id", resourceProfileId.ToString());

            RestResponse<SolritraTimeZone> response = (RestResponse<SolritraTimeZone>)client.Execute<SolritraTimeZone>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                log.Debug("getResourceProfileTimezone response: " + response.Content);
            }

            tz = response.Data;
            clearRequest(request);
            return response.StatusCode;
        }
        

        // SOLRITRA API to notify a download of profiles is complete.
        public void completeSync(long resourceProfileId, bool todayUpdated)
        {
            // The bool is concatenated into the query string in its .NET text form, so true gives
            // ?today=True.
            string uri = "/api/v2/resources/{id}/synchronized?today=" + todayUpdated;
            RestRequest request = newRequest(uri, Method.PUT);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for completeSync resourceProfileId=" + resourceProfileId);
                return;
            }

            request.AddUrlSegment("id", resourceProfileId.ToString());

            // The result is only logged; callers get no indication whether the server accepted the
            // completion.
            IRestResponse response = client.Execute(request);

            log.Debug("completeSync returned: " + (response.StatusCode == HttpStatusCode.OK));

            clearRequest(request);
        }

        // SOLRITRA API to notify a download of profiles failed to complete.
        public void failSync(long resourceProfileId)
        {
            // Reports a failed download for one profile; as with completeSync, the status is only
            // logged and not returned.
            string uri = "/api/v2/resources/{id}/failure";
            RestRequest request = newRequest(uri, Method.PUT);
            if (request == null)
            {
                log.Error("Failed to create RestRequest for failSync resourceProfileId=" + resourceProfileId);
                return;
            }

            request.AddUrlSegment("id", resourceProfileId.ToString());

            IRestResponse response = client.Execute(request);

            log.Debug("failSync returned: " + (response.StatusCode == HttpStatusCode.OK));

            clearRequest(request);
        }

        /// <summary>
        /// Exposes the static counter for all instances; the setter lets a caller reset it, for
        /// example to 0 before a sync pass, and then read how many requests that pass built.
        /// </summary>
        public long callCounter
        {
            get { return _callCounter; }
            set { _callCounter = value; }
        }
    }
}
