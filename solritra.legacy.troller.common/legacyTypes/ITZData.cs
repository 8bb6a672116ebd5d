/*
 * COM-visible dual interface over one timezone. It exposes the zone's biases, its standard and
 * daylight names, its transition dates as strings, and conversions to UTC, from UTC and to another
 * zone. COM clients bind to the Guid and DispId values, so changing any of them breaks callers
 * built against the old values.
 */
using System;
using System.Runtime.InteropServices;

namespace solritra.legacy.troller.common.legacyTypes
{
    [Guid("9D0252EF-0BE3-4B38-A4EC-DA94EEE0B8ED")]
    [ComVisible(true)]
    [TypeLibType(
        TypeLibTypeFlags.FOleAutomation |
        TypeLibTypeFlags.FDual)]
    public interface ITZData
    {
        [DispId(10)]
        int Bias { get; }

        [DispId(9)]
        int DaylightBias { get; }

        [DispId(7)]
        string DaylightDate { get; }

        [DispId(13)]
        string DaylightName { get; }

        [DispId(5)]
        string DisplayName { get; }

        /// <summary>
        /// The only settable member; SupportsDLS beside it is read-only.
        /// </summary>
        [DispId(14)]
        bool DLSEnabled { get; set; }

        [DispId(4)]
        int ID { get; }

        [DispId(8)]
        int StandardBias { get; }

        [DispId(6)]
        string StandardDate { get; }

        [DispId(12)]
        string StandardName { get; }

        [DispId(11)]
        bool SupportsDLS { get; }

        [DispId(3)]
        DateTime LocalTimeToSpecificTime(TZData Zone, DateTime Date);

        [DispId(2)]
        DateTime LocalTimeToUTC(DateTime Date);

        [DispId(1)]
        DateTime UTCToLocalTime(DateTime Date);
    }
}
