/*
 * Tests for the troller's shared library, run under xUnit. Each test builds its inputs in place,
 * runs them through one library type, and checks the outcome through the same public calls the
 * troller uses. The file-based tests get a fresh scratch folder from tempFile, so what they read
 * back can only come from what they wrote. The appointment helper supplies one fixed booking, and
 * the booking tests change it one field at a time. The REST test does not start a server; it
 * checks the raw request text that Fixture.exchange returns.
 */
using System;
using System.IO;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.legacyTypes;
using solritra.legacy.troller.common.misc;
using solritra.legacy.troller.common.rest;
using Xunit;

namespace solritra.legacy.troller.tests
{
    public class CommonTests
    {
        /// <summary>
        /// Deletes the shared scratch folder and creates it again, then returns a path inside it. A
        /// second call in the same test would wipe the file from the first call. xUnit runs tests
        /// of one class one after another, so two tests of this class never share the folder at the
        /// same time.
        /// </summary>
        private static string tempFile(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "legacytroller-common");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        [Fact]
        public void IniFileKeepsValuesDefaultsAndDeletes()
        {
            string path = tempFile("settings.ini");
            // Each write goes through its own INIFile instance, so these asserts only pass if
            // every SetValue reaches the file and a later instance reads back all three values
            // together.
            new INIFile(path).SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL, "http://a");
            new INIFile(path).SetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Name", "P");
            new INIFile(path).SetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_USER, "u");

            INIFile ini = new INIFile(path);
            Assert.Equal("http://a", ini.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL));
            Assert.Equal("u", ini.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_USER));
            Assert.Equal("P", ini.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Name"));
            // A key that is set in one section but read from another gives an empty string, not
            // null.
            Assert.Equal("", ini.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, INIFile.SOLRITRA_URL));
            // When a default is passed and the key is absent, GetValue returns the default: "1500"
            // in this case, and null on the next line.
            Assert.Equal("1500", ini.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_MAX_DELETE_SEGMENT, "1500"));
            Assert.Null(ini.GetValue(INIFile.CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes", null));

            // Only the URL key is deleted. The fresh instances below show that the delete persists
            // to the file and that the user key in the same section survives it.
            ini.deleteKeyValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL);
            Assert.Null(new INIFile(path).GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL, null));
            Assert.Equal("u", new INIFile(path).GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_USER));
        }

        [Fact]
        public void ProfileFileRoundTripsWithFinders()
        {
            string path = tempFile("profiles.xml");
            resourceProfiles profiles = new resourceProfiles();
            resourceProfile room = new resourceProfile { id = 7, externalId = "R7", friendlyName = "Room 7", mapped = true, lastTroll = new DateTime(2026, 1, 2, 3, 4, 5), locationTimezoneOffset = 3600000 };
            room.setLocationSetting("CalendarRoom", "Blue");
            profiles.Add(room);
            profiles.Add(new resourceProfile { id = 8, externalId = "R8", friendlyName = "Room 8" });
            XMLFileSerializer.SerializeToXML(profiles, path);

            resourceProfiles read = XMLFileSerializer.DeserializeFromXML<resourceProfiles>(path);
            Assert.Equal(2, read.Count);
            // Only the first profile sets mapped to true, so a count of 1 shows the flag survives
            // the XML round trip and the second profile does not count as mapped.
            Assert.Equal(1, read.mappedCount);
            resourceProfile found = read.findProfileByExternalId("R7");
            // Both finders must return the same object, not two equal copies.
            Assert.Same(found, read.findProfileByProfileId(7));
            Assert.Equal(room.lastTroll, found.lastTroll);
            // 3600000 ms is one hour, and it must come back unchanged as a number.
            Assert.Equal(3600000, found.locationTimezoneOffset);
            Assert.Equal("Blue", found.getLocationSetting("CalendarRoom"));
            Assert.Null(found.getLocationSetting("Other"));
            Assert.Null(read.findProfileByProfileId(9));
        }

        private static SOLRITRAAppointment appointment()
        {
            SOLRITRAAppointment appt = new SOLRITRAAppointment();
            appt.idAppointmentID = 42;
            appt.idRoomID = 7;
            appt.idSCHAppointmentID = "abc";
            appt.utcStartTime = new DateTime(2026, 3, 1, 9, 0, 0);
            appt.utcEndTime = new DateTime(2026, 3, 1, 10, 30, 0);
            appt.dtStartTime = new DateTime(2026, 3, 1, 10, 0, 0);
            appt.dtEndTime = new DateTime(2026, 3, 1, 11, 30, 0);
            appt.txtSubject = "Weekly review";
            appt.memDetails = "Agenda";
            appt.txtOrganizerName = "Ann";
            appt.txtOrganizerAddress = "ann@example.com";
            appt.memAttending = "Bob,Cy,";
            appt.txtSCHAuxillary2 = "aux two";
            appt.nSCHAuxillary3 = 3;
            appt.memSCHAuxillary2 = "memo";
            return appt;
        }

        [Fact]
        public void BookingCompareIgnoresSpacingOnly()
        {
            // Every BookingDto in this file is built with the same separator and plugin name
            // arguments, so only the appointment fields differ between the objects compared.
            BookingDto original = new BookingDto(appointment(), ',', "SOLRITRAStubPlugin");
            SOLRITRAAppointment spaced = appointment();
            spaced.txtSubject = "Weekly  review ";
            spaced.txtSCHAuxillary2 = " aux  two";
            // The double space inside the subject and the leading and trailing spaces in the
            // auxiliary text must still compare as equal (0).
            Assert.Equal(0, new BookingDto(spaced, ',', "SOLRITRAStubPlugin").CompareTo(original));

            SOLRITRAAppointment renamed = appointment();
            renamed.txtSubject = "Monthly review";
            // A real change in the text, in the subject or in the auxiliary field, must compare as
            // different, with the result 1.
            Assert.Equal(1, new BookingDto(renamed, ',', "SOLRITRAStubPlugin").CompareTo(original));
            SOLRITRAAppointment auxChanged = appointment();
            auxChanged.txtSCHAuxillary2 = "aux three";
            Assert.Equal(1, new BookingDto(auxChanged, ',', "SOLRITRAStubPlugin").CompareTo(original));
        }

        [Fact]
        public void BookingConvertsBackToTheSameAppointment()
        {
            BookingDto booking = new BookingDto(appointment(), ',', "SOLRITRAStubPlugin");
            SOLRITRAAppointment back = booking.toSOLRITRAAppointment();
            Assert.Equal(42, back.idAppointmentID);
            Assert.Equal(7, back.idRoomID);
            Assert.Equal("abc", back.idSCHAppointmentID);
            Assert.Equal(new DateTime(2026, 3, 1, 9, 0, 0), back.utcStartTime);
            Assert.Equal(new DateTime(2026, 3, 1, 10, 30, 0), back.utcEndTime);
            Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), back.dtStartTime);
            Assert.Equal(new DateTime(2026, 3, 1, 11, 30, 0), back.dtEndTime);
            // Both time pairs of the helper span 90 minutes (UTC 9:00 to 10:30 and local 10:00 to
            // 11:30), so the converted duration must be 90.
            Assert.Equal(90, back.nDuration);
            Assert.Equal("Weekly review", back.txtSubject);
            Assert.Equal("Ann", back.txtOrganizerName);
            Assert.Equal("ann@example.com", back.txtOrganizerAddress);
            Assert.Equal("Bob,Cy,", back.memAttending);
            Assert.Equal("aux two", back.txtSCHAuxillary2);
            Assert.Equal(3, back.nSCHAuxillary3);
            Assert.Equal("memo", back.memSCHAuxillary2);
        }

        [Fact]
        public void AppointmentCopiesKeepEveryField()
        {
            SOLRITRAAppointment appt = appointment();
            appt.bDisabled = true;
            // These fields are set only here, not in the helper, so the loop also checks fields
            // that appointment() leaves at their defaults.
            appt.idApptType = SOLRITRAApptType.MacroEvent;
            appt.idUserID = 5;
            appt.idMacroID = 6;
            appt.txtOrganizerUsername = "ann";
            SOLRITRAAppointment copied = new SOLRITRAAppointment();
            copied.CopyDataFrom(appt);
            // The same asserts run on the Clone result and on the CopyDataFrom target, so both
            // copy paths must carry every one of these fields.
            foreach (SOLRITRAAppointment copy in new[] { appt.Clone(), copied })
            {
                Assert.Equal("Weekly review", copy.txtSubject);
                Assert.True(copy.bDisabled);
                Assert.Equal(SOLRITRAApptType.MacroEvent, copy.idApptType);
                Assert.Equal(5, copy.idUserID);
                Assert.Equal(6, copy.idMacroID);
                Assert.Equal("ann", copy.txtOrganizerUsername);
            }
        }

        [Fact]
        public void RestRequestsNameTheServersHost()
        {
            string url = null;
            // The lambda records the base URL it is given and makes one getServerInfo call through
            // the client. The assert then looks for a Host header equal to that URL's authority,
            // which is the host plus any non-default port.
            string request = Fixture.exchange(u => { url = u; SOLRITRARestClient client = new SOLRITRARestClient(); client.Initialize(u, "troller", "", "T1", "1500"); client.getServerInfo(); }, "");
            Assert.Contains("Host: " + new Uri(url).Authority + "\r\n", request);
        }

        public class Counter
        {
            /// <summary>
            /// Adds one to the value passed by reference and always returns true. This gives the
            /// late-binding test a change it can observe.
            /// </summary>
            public bool Next(ref int value)
            {
                value++;
                return true;
            }
        }

        [Fact]
        public void LateBindingReturnsTheReferenceArgument()
        {
            object value = 1;
            // The value starts as a boxed 1. After the call it must read 2, so
            // GetBooleanMethodByReference has to write the incremented by-reference argument back
            // into the caller's object variable.
            Assert.True(new CLateBinding(new Counter()).GetBooleanMethodByReference("Next", ref value));
            Assert.Equal(2, value);
        }

        [Fact]
        public void BookingRequestMessageBodyIsRead()
        {
            string body = "<bookingRequest><resourceProfile>7</resourceProfile><subject>Stand-up</subject>"
                + "<startDateTime>1772355600000</startDateTime><endDateTime>1772357400000</endDateTime>"
                + "<clientGatewayUid>panel-1</clientGatewayUid><externalBookingId>7-abc</externalBookingId></bookingRequest>";
            BookingRequestDto request = XMLFileSerializer.XmlDeserializeFromString<BookingRequestDto>(body);
            Assert.Equal(7, request.resourceProfileId);
            Assert.Equal("Stand-up", request.subject);
            // The start millis must convert to the same instant the appointment helper uses as its
            // UTC start.
            Assert.Equal(new DateTime(2026, 3, 1, 9, 0, 0), TimeConversions.ConvertJavaMillisToDateTime(request.startDateTimeMillis));
            // The end is 1800000 ms, or 30 minutes, after the start, and it stays in raw millis.
            Assert.Equal(1772357400000, request.endDateTimeMillis);
            Assert.Equal("panel-1", request.clientGatewayUid);
            Assert.Equal("7-abc", request.externalBookingId);
        }
    }
}
