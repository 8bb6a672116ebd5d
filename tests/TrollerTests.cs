/*
 * Runs the troller's Scheduler end to end against a Fixture that supplies a server and a calendar
 * file. Each test writes resource profiles and calendar bookings, starts the scheduler through
 * start, then polls the server's recorded reports, bookings, calls, messages and responses with
 * waitFor. Messages posted through the fixture drive mapping, ad hoc booking and abort. Every
 * started scheduler is shut down in a finally block, so its timers don't outlive the test. The
 * last test runs the built program as a separate process and stops it with SIGINT.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using log4net.Appender;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.misc;
using solritra.legacy.troller.common.rest;
using solritra.legacy.troller.common.trolling;
using Xunit;

namespace solritra.legacy.troller.tests
{
    /// <summary>
    /// The troller's jobs, through Scheduler as its start joins it, against the server and
    /// plugin stand-ins.
    /// </summary>
    public class TrollerTests
    {
        /// <summary>
        /// Reads the plugin name from the plugin section of the config INI file. initialize must
        /// succeed before the main cycle is started, and the caller owns the returned scheduler and
        /// must shut it down.
        /// </summary>
        private static Scheduler start()
        {
            Scheduler scheduler = new Scheduler();
            Assert.True(scheduler.initialize(new INIFile(INIFile.configFile).GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "Name")));
            scheduler.startMainProcessingCycle();
            return scheduler;
        }

        /// <summary>
        /// Counts completed cycles for one profile from the server's reports. The trailing space
        /// keeps profile 1 from also matching "synchronized 12 ...".
        /// </summary>
        private static int synchronizedCount(solritra.stubs.SolritraServer server, long profileId)
        {
            return server.reports.Count(r => r.StartsWith("synchronized " + profileId + " "));
        }

        [Fact]
        public void StartRunsTheFirstCycle()
        {
            using (Fixture f = new Fixture())
            {
                Fixture.writeProfiles(Fixture.profile(1, "Room 1", true));
                f.useCalendar(Fixture.booking("Room 1", "b1", "Review", 9, 60), Fixture.booking("Room 1", "b2", "Planning", 11, 30));
                // Taken before the start, so a lastTroll written by the first cycle must be at or
                // after this instant.
                DateTime before = DateTime.UtcNow;
                Scheduler scheduler = start();
                try
                {
                    // Each waitFor result is asserted, so a condition that is never reached fails
                    // the test instead of passing silently.
                    Assert.True(f.waitFor(s => synchronizedCount(s, 1) == 1));
                    Assert.True(f.waitFor(s => Fixture.readProfiles()[0].lastTroll >= before));
                    // Reads the server's bookings under a lock on the server object, so the read
                    // doesn't interleave with other code that holds the same lock.
                    lock (f.server)
                    {
                        // Both calendar bookings reach the server. Subjects are sorted because the
                        // dictionary's order isn't fixed.
                        Assert.Equal(new[] { "Planning", "Review" }, f.server.bookings.Values.Select(b => b.Value.eventDto.subject).OrderBy(x => x));
                    }
                    // The cycle also leaves a time zone file that contains a UTC zone.
                    Assert.NotNull(SolritraTimeZones.readTimeZones().findTimeZoneById("UTC"));
                }
                finally
                {
                    scheduler.shutDown();
                }
            }
        }

        [Fact]
        public void NextCycleSendsChangesAndDeletes()
        {
            using (Fixture f = new Fixture())
            {
                Fixture.writeProfiles(Fixture.profile(1, "Room 1", true));
                f.useCalendar(Fixture.booking("Room 1", "b1", "Review", 9, 60), Fixture.booking("Room 1", "b2", "Planning", 11, 30));
                Scheduler scheduler = start();
                try
                {
                    Assert.True(f.waitFor(s => synchronizedCount(s, 1) == 1));
                    // Replaces the calendar: b1 moves to hour 10 with a new subject, and b2 is
                    // gone.
                    f.writeCalendar(Fixture.booking("Room 1", "b1", "Review moved", 10, 60));
                    // Forces a cycle now instead of waiting for the timer, so the second report
                    // comes quickly.
                    scheduler.PerformProcessingCycle();
                    Assert.True(f.waitFor(s => synchronizedCount(s, 1) == 2));
                    lock (f.server)
                    {
                        // Server bookings are keyed by the SHA256 hash of "profile-booking", here
                        // "1-b1".
                        BookingDto moved = f.server.bookings[Hash.GetHash("1-b1", Hash.HashType.SHA256)].Value;
                        Assert.Equal("Review moved", moved.eventDto.subject);
                        // The moved booking is expected at 10:00 UTC tomorrow, given in Java epoch
                        // milliseconds.
                        Assert.Equal(TimeConversions.ConvertDateTimeToJavaMillis(DateTime.UtcNow.Date.AddDays(1).AddHours(10)), moved.startDateTimeMillis);
                        Assert.Single(f.server.bookings);
                        // The dropped b2 is removed by a DELETE on its hashed external id, and the
                        // server answers 204.
                        Assert.Contains("DELETE /api/v2/bookings/ext/" + Hash.GetHash("1-b2", Hash.HashType.SHA256) + " 204", f.server.calls);
                    }
                }
                finally
                {
                    scheduler.shutDown();
                }
            }
        }

        [Fact]
        public void MappingMessagesUpdateTheProfiles()
        {
            using (Fixture f = new Fixture())
            {
                resourceProfile first = Fixture.profile(1, "Room 1", true);
                first.setLocationSetting("CalendarRoom", "Room 1");
                // Profile 1 starts mapped to Room 1 with a CalendarRoom setting. Profile 2 starts
                // unmapped and owns the only booking.
                Fixture.writeProfiles(first, Fixture.profile(2, "Room 2", false));
                f.useCalendar(Fixture.booking("Room 2", "b1", "Review", 9, 60));
                Scheduler scheduler = start();
                try
                {
                    Assert.True(f.waitFor(s => synchronizedCount(s, 1) == 1));
                    // "R2" maps profile 2 and "R1" unmaps profile 1, as the profile assertions
                    // below show.
                    f.postMessage(Scheduler.RESOURCE_MAPPED, "R2");
                    f.postMessage(Scheduler.RESOURCE_UNMAPPED, "R1");

                    // Profile 2's first cycle brings its single Room 2 booking to the server.
                    Assert.True(f.waitFor(s => synchronizedCount(s, 2) == 1 && s.bookings.Count == 1));
                    // An empty message list means the scheduler consumed both mapping messages.
                    Assert.True(f.waitFor(s => s.messages.Count == 0));
                    resourceProfiles profiles = Fixture.readProfiles();
                    Assert.True(profiles.findProfileByProfileId(2).mapped);
                    resourceProfile unmapped = profiles.findProfileByProfileId(1);
                    Assert.False(unmapped.mapped);
                    // Unmapping clears the CalendarRoom setting and resets lastTroll to tick 0, so
                    // a later remap starts from scratch.
                    Assert.Null(unmapped.getLocationSetting("CalendarRoom"));
                    Assert.Equal(new DateTime(0), unmapped.lastTroll);
                }
                finally
                {
                    scheduler.shutDown();
                }
            }
        }

        /// <summary>
        /// Builds a request body for profile 1 that starts tomorrow at startHour UTC and lasts the
        /// given minutes, both in Java milliseconds. For example, 9.5 and 30 give 09:30 to 10:00.
        /// </summary>
        private static string bookingRequest(double startHour, int minutes, string subject)
        {
            DateTime start = DateTime.UtcNow.Date.AddDays(1).AddHours(startHour);
            return "<bookingRequest><resourceProfile>1</resourceProfile><subject>" + subject + "</subject>"
                + "<startDateTime>" + TimeConversions.ConvertDateTimeToJavaMillis(start) + "</startDateTime>"
                + "<endDateTime>" + TimeConversions.ConvertDateTimeToJavaMillis(start.AddMinutes(minutes)) + "</endDateTime>"
                + "<clientGatewayUid>panel-1</clientGatewayUid><type>0</type></bookingRequest>";
        }

        [Fact]
        public void AdhocBookingIsBookedAndAnswered()
        {
            using (Fixture f = new Fixture())
            {
                Fixture.writeProfiles(Fixture.profile(1, "Room 1", true));
                f.useCalendar(Fixture.booking("Room 1", "b1", "Review", 9, 60));
                Scheduler scheduler = start();
                try
                {
                    Assert.True(f.waitFor(s => synchronizedCount(s, 1) == 1));
                    // 12:00 to 12:30 doesn't touch the Review booking, so the request is expected
                    // to succeed.
                    f.postMessage(Scheduler.BOOKING_REQUEST, bookingRequest(12, 30, "Stand-up"));
                    Assert.True(f.waitFor(s => s.responses.Count == 1));
                    Assert.True(f.server.responses[0].success);
                    // A successful booking is written into the calendar file named in the plugin
                    // section, and the next cycle carries it to the server.
                    Assert.Contains("Stand-up", File.ReadAllText(new INIFile(INIFile.configFile).GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "CalendarFile")));
                    Assert.True(f.waitFor(s => s.bookings.Values.Any(b => b.Value.eventDto.subject == "Stand-up")));

                    // 09:30 to 10:00 falls inside Review, so the request is expected to be refused
                    // with "already booked".
                    f.postMessage(Scheduler.BOOKING_REQUEST, bookingRequest(9.5, 30, "Overlap"));
                    Assert.True(f.waitFor(s => s.responses.Count == 2));
                    Assert.False(f.server.responses[1].success);
                    Assert.Contains("already booked", f.server.responses[1].errorMessage);
                }
                finally
                {
                    scheduler.shutDown();
                }
            }
        }

        [Fact]
        public void AbortStopsTheRunningCycle()
        {
            using (Fixture f = new Fixture())
            {
                Fixture.writeProfiles(Fixture.profile(1, "Room 1", true));
                f.useCalendar();
                // A calendar that is a FIFO holds the cycle in BeginTrollingProcess until it is
                // written, like an outside system that hangs.
                string calendar = new INIFile(INIFile.configFile).GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "CalendarFile");
                // Deleting the file first lets mkfifo create a named pipe at the same path.
                File.Delete(calendar);
                Process.Start("mkfifo", calendar).WaitForExit();
                Scheduler scheduler = start();
                try
                {
                    // Every message other than a mapping one carries a bookingRequest body.
                    f.postMessage("abort", "<bookingRequest />");
                    // Waiting until the message is consumed makes sure the abort ran before the
                    // pipe is released.
                    Assert.True(f.waitFor(s => s.messages.Count == 0));
                    // The writer unblocks the held read. Being a background thread, it can't keep
                    // the test process alive, and Join is bounded to 3 seconds.
                    Thread writer = new Thread(() => File.WriteAllText(calendar, "<calendar>" + Fixture.booking("Room 1", "b1", "Review", 9, 60) + "</calendar>")) { IsBackground = true };
                    writer.Start();
                    writer.Join(3000);
                    // Gives a late cycle time to report. After the abort, nothing from the pipe
                    // may reach the server.
                    Thread.Sleep(2000);
                    lock (f.server)
                    {
                        Assert.Empty(f.server.bookings);
                        Assert.Equal(0, synchronizedCount(f.server, 1));
                    }
                }
                finally
                {
                    scheduler.shutDown();
                }
            }
        }

        [Fact]
        public void HeartbeatReconnectsWhenTheServerIsBack()
        {
            MemoryAppender log = new MemoryAppender();
            // The MemoryAppender captures log4net events for the assertions. ResetConfiguration at
            // the end removes it, so later tests log as before.
            log4net.Config.BasicConfigurator.Configure(log);
            using (Fixture f = new Fixture())
            {
                Fixture.writeProfiles(Fixture.profile(1, "Room 1", false));
                f.useCalendar(Fixture.booking("Room 1", "b1", "Review", 9, 60));
                // The port is kept before stopping, so the server can come back at the same URL
                // the troller uses.
                int port = new Uri(f.url).Port;
                f.server.stop();
                Scheduler scheduler = start();
                try
                {
                    // A forced cycle that can't start leaves the cycle timer in the scheduler's hands.
                    scheduler.PerformProcessingCycle();
                    // stopMainTimer logs its own name, and the assertion checks that this log
                    // event exists.
                    scheduler.stopMainTimer();
                    Assert.Contains(log.GetEvents(), e => e.RenderedMessage == "stopMainTimer");
                    Thread.Sleep(6000);
                    // Restarts the server on the same port after six seconds down.
                    f.server.start(port);
                    // Profile 1 was written unmapped, so its first sync after reconnecting follows
                    // this mapping message.
                    f.postMessage(Scheduler.RESOURCE_MAPPED, "R1");
                    Assert.True(f.waitFor(s => s.messages.Count == 0 && synchronizedCount(s, 1) == 1));
                }
                finally
                {
                    scheduler.shutDown();
                }
            }
            log4net.LogManager.ResetConfiguration();
        }

        [Fact]
        public void ShutDownStopsTimersAndReleasesThePlugin()
        {
            MemoryAppender log = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            using (Fixture f = new Fixture())
            {
                Fixture.writeProfiles(Fixture.profile(1, "Room 1", true));
                f.useCalendar();
                Scheduler scheduler = start();
                Assert.True(f.waitFor(s => synchronizedCount(s, 1) == 1));
                scheduler.shutDown();
                // shutDown logs the release with the plugin's name.
                Assert.Contains(log.GetEvents(), e => e.RenderedMessage == "Releasing plugin: SOLRITRAStubPlugin");

                // After shutDown, the posted message must still be on the server after seven
                // seconds, so nothing is still polling.
                f.postMessage("abort", "<bookingRequest />");
                Thread.Sleep(7000);
                lock (f.server)
                {
                    Assert.Single(f.server.messages);
                }
            }
            log4net.LogManager.ResetConfiguration();
        }

        [Fact]
        public void TheProgramRunsUntilCtrlC()
        {
            using (Fixture f = new Fixture())
            {
                Fixture.writeProfiles(Fixture.profile(1, "Room 1", true));
                f.useCalendar(Fixture.booking("Room 1", "b1", "Review", 9, 60));
                // The built troller and its libraries, with a config that points at this test's settings.
                string folder = Path.Combine(Path.GetDirectoryName(INIFile.configFile), "troller");
                Directory.CreateDirectory(folder);
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                // Copies every library and the executable, so the process loads the same build as
                // the test.
                foreach (string file in Directory.GetFiles(bin, "*.dll").Concat(new[] { Path.Combine(bin, "solritra.legacy.troller.exe") }))
                {
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                }
                // The test's own configuration becomes the executable's config, so the process
                // reads the same INI and settings.
                File.WriteAllText(Path.Combine(folder, "solritra.legacy.troller.exe.config"), File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
                Process troller = Process.Start(new ProcessStartInfo("mono", Path.Combine(folder, "solritra.legacy.troller.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
                string output = null;
                // Drains standard output on its own thread, so the process can't block on a full
                // pipe, and keeps the text for the final check.
                Thread reader = new Thread(() => output = troller.StandardOutput.ReadToEnd());
                reader.Start();
                Assert.True(f.waitFor(s => synchronizedCount(s, 1) == 1));
                // SIGINT is what Ctrl+C sends. The process must then exit within 30 seconds with
                // code 0 and print "Plugin released".
                Process.Start("kill", "-INT " + troller.Id).WaitForExit();
                Assert.True(troller.WaitForExit(30000));
                reader.Join();
                Assert.Equal(0, troller.ExitCode);
                Assert.Contains("Plugin released", output);
            }
        }
    }
}
