/*
 * Checks time-zone conversion, time-zone lookup and comparison, and the recurrence text of
 * appointments. The time tests first rewrite a one-zone time zone file, so SOLRITRATimeManager,
 * TZList and readTimeZones all read that single zone with local id 1. The recurrence test builds
 * appointments in memory and needs no file.
 */
using System;
using System.IO;
using solritra.legacy.troller.common.legacyTypes;
using solritra.legacy.troller.common.rest;
using Xunit;

namespace solritra.legacy.troller.tests
{
    public class SlipTests
    {
        /// <summary>
        /// Writes a time zone file with one zone, local id 1, one hour east of UTC.
        /// </summary>
        private static void writeTimeZoneFile()
        {
            // Creates the folder of the time zone data file, so the write below has somewhere to
            // go on a fresh machine.
            Directory.CreateDirectory(Path.GetDirectoryName(SolritraTimeZones.SolritraTimeZoneDataFile));
            SolritraTimeZones zones = new SolritraTimeZones();
            // The offsets are in milliseconds: 3600000 ms is the one hour east of UTC that the
            // time tests expect.
            zones.Add(new SolritraTimeZone { localId = 1, id = "Europe/Berlin", longName = "Central European Standard Time", dstLongName = "Central European Summer Time", rawOffset = 3600000, offset = 3600000, usesDST = true });
            // writeTimeZones reports success as a bool, so a failed write stops the test here
            // rather than later in a lookup.
            Assert.True(zones.writeTimeZones());
        }

        [Fact]
        public void TimeConversionsRoundTrip()
        {
            writeTimeZoneFile();
            SOLRITRATimeManager timeManager = new SOLRITRATimeManager();
            DateTime local = new DateTime(2026, 12, 21, 10, 0, 0);
            // Zone 1 is one hour east, so 10:00 local gives the expected 09:00 UTC, with no extra
            // daylight hour at this winter date.
            DateTime utc = timeManager.GetUTC(local, 1, true);
            Assert.Equal(new DateTime(2026, 12, 21, 9, 0, 0), utc);
            // Converting the UTC result back must return the starting local time, so the two calls
            // are inverses for zone 1.
            Assert.Equal(local, timeManager.ConvertUTCtoLocal(utc, 1, true));
        }

        [Fact]
        public void TimeZoneItemGivesStandardAndDaylightNames()
        {
            writeTimeZoneFile();
            // ItemFromID matches the localId 1 written above, not the zone's text id.
            TZData zone = new TZList().ItemFromID(1);
            Assert.Equal("Central European Standard Time", zone.StandardName);
            Assert.Equal("Central European Summer Time", zone.DaylightName);
            Assert.True(zone.SupportsDLS);
            // With one zone in the file, a fresh TZList's current zone is expected to be that same
            // zone.
            Assert.Equal("Central European Standard Time", new TZList().CurrentTimezone.StandardName);

            SolritraTimeZone berlin = SolritraTimeZones.readTimeZones()[0];
            SolritraTimeZone utc = new SolritraTimeZone { id = "UTC" };
            // Comparing in reverse must flip the sign, and the Berlin zone must not compare equal
            // to a bare UTC zone.
            Assert.Equal(-Math.Sign(berlin.CompareTo(utc)), Math.Sign(utc.CompareTo(berlin)));
            Assert.NotEqual(0, berlin.CompareTo(utc));
        }

        [Fact]
        public void RecurringPatternText()
        {
            SOLRITRAAppointment weekly = new SOLRITRAAppointment();
            weekly.bRecurring = true;
            weekly.idRecurringType = SOLRITRAApptRecurrenceType.Weekly;
            weekly.nRecWeekFrequency = 1;
            weekly.RecMonday = true;
            weekly.RecFriday = true;
            // Days are joined with ", and ", so Monday and Friday read "Monday, and Friday".
            Assert.Equal("every 1 week(s) on Monday, and Friday", weekly.txtRecurringPattern);

            SOLRITRAAppointment monthly = new SOLRITRAAppointment();
            monthly.bRecurring = true;
            monthly.idRecurringType = SOLRITRAApptRecurrenceType.Monthly;
            monthly.idRecurringMode = SOLRITRARecurrenceMode.ReferenceDay;
            monthly.idRecDayInclusive = SOLRITRAInclusiveDay.Tuesday;
            monthly.nRecMonthFrequency = 1;
            // No ordinal week is set on this appointment, and the expected text has "unknown" in
            // that place.
            Assert.Equal("the unknown Tuesday of every 1 month(s)", monthly.txtRecurringPattern);
        }
    }
}
