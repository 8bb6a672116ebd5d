/*
 * COM-visible collection of TZData timezones with a count, an indexer, lookup by ID, the current
 * timezone, and the DLL's name and version.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace solritra.legacy.troller.common.legacyTypes
{
    [Guid("C447BD8E-5B23-4DB4-AFDA-CD463A53E07F")]
    [ComVisible(true)]
    [TypeLibType(
        TypeLibTypeFlags.FOleAutomation |
        TypeLibTypeFlags.FDual |
        TypeLibTypeFlags.FDispatchable)]
    public interface ITZList : IEnumerable
    {
        [DispId(1)]
        int Count { get; }

        [DispId(6)]
        TZData CurrentTimezone { get; }

        [DispId(4)]
        string DLLName { get; }

        [DispId(2)]
        string DLLVersion { get; }

        [DispId(3)]
        DateTime DLLVersionDate { get; }

        /// <summary>
        /// DispId 0 marks the indexer as the default member, so automation callers can write
        /// list(i).
        /// </summary>
        [DispId(0)]
        TZData this[int Index] { get; }

        /// <summary>
        /// DispId -4 is the COM enumeration id that lets automation clients iterate with For Each;
        /// new hides IEnumerable.GetEnumerator so the attribute can be attached.
        /// </summary>
        [DispId(-4)]
        new IEnumerator GetEnumerator();

        [DispId(5)]
        TZData ItemFromID(int ID);
    }
}
