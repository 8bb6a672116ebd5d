/*
 * Exercises the host side of the plugin interface, SOLRITRASchedulingPlugin bound to
 * SOLRITRAStubPlugin: plugin and per-room settings, appointment calls that reach the server, the
 * appointment manager, debug logging, encryption and registration calls. Every test starts a
 * Fixture so the INI and the server are fresh, and tests that need the host bind it through bind.
 * seed places bookings directly into the server's dictionary under its lock, and ids reads them
 * back sorted, so a test can see what the host's calls changed. Tests that check log output attach
 * a log4net MemoryAppender and reset the configuration at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net.Appender;
using log4net.Core;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.legacyTypes;
using solritra.legacy.troller.common.misc;
using solritra.legacy.troller.common.plugin;
using solritra.legacy.troller.common.rest;
using solritra.legacy.troller.common.trolling;
using solritra.stubs;
using Xunit;

namespace solritra.legacy.troller.tests
{
    /// <summary>
    /// What a plugin calls on its host, through SOLRITRASchedulingPlugin with the stand-in plugin
    /// bound, as the troller joins them.
    /// </summary>
    public class HostApiTests
    {
        /// <summary>
        /// Binds the host to SOLRITRAStubPlugin by name and hands it the given profiles directly
        /// instead of a profiles file; with no arguments the list is empty.
        /// </summary>
        private static SOLRITRASchedulingPlugin bind(params resourceProfile[] profiles)
        {
            SOLRITRASchedulingPlugin host = new SOLRITRASchedulingPlugin();
            Assert.True(host.initialize("SOLRITRAStubPlugin"));
            resourceProfiles list = new resourceProfiles();
            list.AddRange(profiles);
            host.profiles = list;
            return host;
        }

        /// <summary>
        /// A booking the server holds for profile 1, an hour long, with attendees Bob and Cy.
        /// </summary>
        private static void seed(SolritraServer server, string id, string eventId, DateTime start, int auxInt1, DateTime lastTroll)
        {
            SOLRITRAAppointment appt = new SOLRITRAAppointment { idRoomID = 1, idSCHAppointmentID = id, utcStartTime = start, utcEndTime = start.AddHours(1),
                txtSubject = "Subject " + id, memAttending = "Bob,Cy", nSCHAuxillary1 = auxInt1, utcLastTroll = lastTroll };
            // The booking is built with ',' as the attendee separator; the event id is hashed with
            // SHA-256, so bookings seeded with the same eventId share one hashed event id, which
            // the deletion test treats as one series.
            BookingDto booking = new BookingDto(appt, ',', "SOLRITRAStubPlugin");
            booking.eventDto.hashedExternalEventId = Hash.GetHash(eventId, Hash.HashType.SHA256);
            lock (server)
            {
                // Keyed by the booking's hashed external id and paired with 1, the room id of the
                // appointment, so a second seed with the same key replaces the first.
                server.bookings[booking.hashedExternalBookingId] = new KeyValuePair<long, BookingDto>(1, booking);
            }
        }

        private static List<string> ids(SolritraServer server)
        {
            lock (server)
            {
                // Sorted, so the assertions do not depend on the dictionary's order; the deletion
                // test expects each id as the room id, a dash and the appointment id, such as 1-a.
                return server.bookings.Values.Select(b => b.Value.externalBookingId).OrderBy(x => x).ToList();
            }
        }

        [Fact]
        public void PluginSettingsAreSavedLoadedAndCleared()
        {
            using (new Fixture())
            {
                SOLRITRASchedulingPlugin host = bind();
                // Saved with surrounding spaces and read back without them, so setting keys are
                // trimmed.
                Assert.True(host.SaveSetting(" Mailbox ", "rooms"));
                Assert.Equal("rooms", host.LoadSetting("Mailbox", null));
                Assert.True(host.SaveSetting("Secret", "pa55", true));
                // With the encrypt flag the INI holds cipher text, and LoadSetting with the same
                // flag decrypts it.
                Assert.NotEqual("pa55", new INIFile(INIFile.configFile).GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Secret"));
                Assert.Equal("pa55", host.LoadSetting("Secret", null, true));
                Assert.True(host.ClearSetting("Mailbox"));
                // After ClearSetting the value reads back as empty, not as the given default.
                Assert.Equal("", host.LoadSetting("Mailbox", "default"));
                host.releasePlugin();
            }
        }

        [Fact]
        public void RoomSettingsFollowTheProfiles()
        {
            using (new Fixture())
            {
                resourceProfile room = Fixture.profile(1, "Room 1", false);
                SOLRITRASchedulingPlugin host = bind(room);
                Assert.True(host.SaveRoomSetting(1, "CalendarRoom", "Blue"));
                Assert.Equal("Blue", host.LoadRoomSetting(1, "CalendarRoom", "x"));
                Assert.Equal("x", host.LoadRoomSetting(1, "Other", "x"));
                Assert.True(host.SaveRoomSetting(1, "Password", "pa55", true));
                // Room settings are stored on the resourceProfile object itself, encrypted when
                // asked.
                Assert.NotEqual("pa55", room.getLocationSetting("Password"));
                Assert.Equal("pa55", host.LoadRoomSetting(1, "Password", null, true));

                // Saving Configured also sets the profile's mapped flag, and reading it back with
                // a differently cased key gives True, the boolean's string form.
                Assert.True(host.SaveRoomSetting(1, "Configured", "true"));
                Assert.True(room.mapped);
                Assert.Equal("True", host.LoadRoomSetting(1, "configured", null));

                // Room 9 has no profile, so saving fails and loading returns empty instead of the
                // default.
                Assert.False(host.SaveRoomSetting(9, "CalendarRoom", "Blue"));
                Assert.Equal("", host.LoadRoomSetting(9, "CalendarRoom", "x"));
                host.releasePlugin();
            }
        }

        [Fact]
        public void AppointmentCallsReachTheServer()
        {
            using (Fixture f = new Fixture())
            {
                f.useCalendar();
                resourceProfile room = Fixture.profile(1, "Room 1", true);
                SOLRITRASchedulingPlugin host = bind(room);
                SchedulerProcessor processor = new SchedulerProcessor(new Scheduler());
                processor.initialize(host, new resourceProfiles { room }, DateTime.UtcNow.AddDays(-90), false);
                // The host's profile updates now reach the processor's booking handler.
                host.profileUpdateEvent += processor.updateBookingsEvent;
                Assert.True(host.beginTrollingProcess());

                DateTime now = DateTime.UtcNow;
                DateTime tomorrow = now.Date.AddDays(1).AddHours(9);
                // a and b share the series event id; a has auxiliary -1 and was trolled ten
                // minutes ago, while b and c were trolled two minutes ago.
                seed(f.server, "a", "series", tomorrow, -1, now.AddMinutes(-10));
                seed(f.server, "b", "series", tomorrow.AddDays(1), 5, now.AddMinutes(-2));
                seed(f.server, "c", "other", tomorrow, 5, now.AddMinutes(-2));

                // All three bookings count from now; the filter on nSCHAuxillary1 drops a, leaving
                // b and c.
                Assert.Equal(3, host.AppointmentCount(1, now));
                Assert.Equal(2, host.AppointmentCount(1, now, "nSCHAuxillary1 <> -1"));

                // The deleted-occurrence id names the series and an occurrence's start ticks, so
                // only b, the occurrence a day later, is removed.
                Assert.True(host.DeleteAppointment("DELETED-OCCURRENCE,series," + tomorrow.AddDays(1).Ticks, 1));
                Assert.Equal(new[] { "1-a", "1-c" }, ids(f.server));

                // An unknown appointment id updates nothing and returns 0.
                Assert.Equal(0, host.UpdateAppointmentTrollTime(1, "unknown", now));
                // The cutoff moves five minutes earlier: c, touched at now - 5, stays, and a goes.
                Assert.Equal(1, host.UpdateAppointmentTrollTime(1, "c", now.AddMinutes(-5)));
                Assert.Equal(1, host.RemoveOldAppointments(1, now.AddMinutes(-3)));
                Assert.Equal(new[] { "1-c" }, ids(f.server));

                SOLRITRARoom solritraRoom = new SOLRITRARoom(1, "Room 1", true);
                Assert.True(host.UpdateRoomTrollTime(solritraRoom, now));
                // The room update writes its time into the profile's lastTroll; room 9 has no
                // profile, so its update fails.
                Assert.Equal(now, room.lastTroll);
                Assert.False(host.UpdateRoomTrollTime(new SOLRITRARoom(9, "Room 9", true), now));

                // The email is handed to the server, which keeps the message text.
                Assert.True(host.SendEmail("desk@example.com", "", "Confirmed", "Room 1 is booked"));
                lock (f.server)
                {
                    Assert.Equal("Room 1 is booked", f.server.emails.Single().textMessage);
                }
                f.server.stop();
                // With the server stopped, AppointmentCount reports -1.
                Assert.Equal(-1, host.AppointmentCount(1, now));
                host.endTrollingProcess();
                // cleanup releases the plugin; the processor then runs again with another.
                processor.cleanup();
                processor.initialize(bind(room), new resourceProfiles { room }, DateTime.UtcNow.AddDays(-90), false);
                processor.cleanup();
            }
        }

        [Fact]
        public void AppointmentManagerReadsTheServersBookings()
        {
            using (Fixture f = new Fixture())
            {
                // The profile goes into the data file before the manager is built.
                Fixture.writeProfiles(Fixture.profile(1, "Room 1", true));
                DateTime tomorrow = DateTime.UtcNow.Date.AddDays(1).AddHours(9);
                seed(f.server, "a", "a", tomorrow, -1, DateTime.UtcNow);
                seed(f.server, "b", "b", tomorrow.AddDays(3), -1, DateTime.UtcNow);

                SOLRITRAAppointmentManager manager = new SOLRITRAAppointmentManager();
                // Only a starts in the window from 08:00 tomorrow to 09:00 the next day; b starts
                // three days after a.
                Assert.Equal(1, manager.GetAppointments(tomorrow.AddHours(-1), tomorrow.AddDays(1), 1));
                SOLRITRAAppointment appt = manager.Item(1);
                Assert.Equal("a", appt.idSCHAppointmentID);
                Assert.Equal("Subject a", appt.txtSubject);
                Assert.Equal(tomorrow, appt.utcStartTime);
                // Attendees come back as semicolon-separated names ending in a semicolon, although
                // seed stored them comma-separated.
                Assert.Equal("Bob;Cy;", appt.memAttending);
                // The same window again still gives 1, so a repeated call does not add to the
                // earlier result.
                Assert.Equal(1, manager.GetAppointments(tomorrow.AddHours(-1), tomorrow.AddDays(1), 1));
                // With both extra flags set, this window, which holds only b by start time, yields
                // 2.
                Assert.Equal(2, manager.GetAppointments(tomorrow.AddDays(2), tomorrow.AddDays(4), 1, true, true));
            }
        }

        [Fact]
        public void DebugPostLogsAtItsLevel()
        {
            MemoryAppender log = new MemoryAppender();
            // BasicConfigurator sends the log events of this test to the in-memory appender.
            log4net.Config.BasicConfigurator.Configure(log);
            using (new Fixture())
            {
                SOLRITRASchedulingPlugin host = bind();
                // Each SOLRITRADebugMessageType value is posted once with its name in the text, so
                // the map below is keyed by type name.
                foreach (SOLRITRADebugMessageType type in Enum.GetValues(typeof(SOLRITRADebugMessageType)))
                {
                    Assert.True(host.DebugPost((short)type, "post " + type, 0));
                }
                // ToDictionary throws on a repeated message, so each post must be logged exactly
                // once.
                Dictionary<string, Level> levels = log.GetEvents().Where(e => e.RenderedMessage.StartsWith("post ")).ToDictionary(e => e.RenderedMessage, e => e.Level);
                Assert.Equal(Level.Debug, levels["post Message"]);
                Assert.Equal(Level.Warn, levels["post Warning"]);
                Assert.Equal(Level.Error, levels["post Error"]);
                Assert.Equal(Level.Debug, levels["post Function"]);
                Assert.Equal(Level.Info, levels["post Attention"]);
                host.releasePlugin();
            }
            // Resetting detaches the appender, so it gathers no events from later tests.
            log4net.LogManager.ResetConfiguration();
        }

        [Fact]
        public void EncryptedTextRoundTrips()
        {
            using (new Fixture())
            {
                SOLRITRASchedulingPlugin host = bind();
                string cypher = host.EncryptString("pa55 word");
                Assert.NotEqual("pa55 word", cypher);
                Assert.Equal("pa55 word", host.DecryptString(cypher));
                // Text that is not valid Base64 comes back unchanged.
                Assert.Equal("not base64!", host.DecryptString("not base64!"));
                host.releasePlugin();
            }
        }

        [Fact]
        public void RegistrationCallsReachThePlugin()
        {
            MemoryAppender log = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            using (new Fixture())
            {
                SOLRITRASchedulingPlugin host = bind();
                Assert.True(host.unregister());
                Assert.True(host.displayGlobalConfig());
                host.about();
                // Only Info events are gathered; the plugin's displayGlobalConfig and about
                // messages are expected at that level.
                List<string> messages = log.GetEvents().Where(e => e.Level == Level.Info).Select(e => e.RenderedMessage).ToList();
                Assert.Contains("SOLRITRA calendar file stand-in plugin has no global configuration.", messages);
                Assert.Contains(messages, m => m.StartsWith("SOLRITRA calendar file stand-in plugin 1.0 (2026-12-19)"));
                host.releasePlugin();
            }
            log4net.LogManager.ResetConfiguration();
        }
    }
}
