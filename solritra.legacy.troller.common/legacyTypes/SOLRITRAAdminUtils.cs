using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace solritra.legacy.troller.common.legacyTypes
{
    /// <summary>
    /// Success is positive and every failure value is negative, so a check of "less than zero"
    /// covers all errors.
    /// </summary>
    public enum SOLRITRAMethodReturn
    {
        Success = 1,
        Error = -1,
        ErrorDB = -2,
        ErrorConflict = -3
    }

    public enum SchedulerOperation
    {
        Add,
        Extend,
        End,
        AdhocTroll,
        MainTroll
    }

    public enum PluginToSOLRITRAOperation
    {
        Add,
        Update,
        Delete
    }

    public enum SOLRITRARecurrenceEnd
    {
        EndsOnEndDate,
        EndsAfterXOccurances,
        NoEndDate
    }

    public enum SOLRITRARecurrenceMode
    {
        ExplictDay, // i.e. '1' of every 3 months
        ReferenceDay // 'Wednesday' of every 3 months
    }

    public enum SOLRITRADaySelection
    {
        EveryDay,
        EveryWeekday,
        EveryWeekendDay
    }

    /// <summary>
    /// This starts at 1, so First = 1 and Last = 5. A zero value is not a defined member.
    /// </summary>
    public enum SOLRITRADayIndex
    {
        First = 1,
        Second,
        Third,
        Fourth,
        Last
    }

    /// <summary>
    /// The values from Sunday to Saturday run 1 to 7, which keeps them distinct from Day (0) and
    /// from Weekday and WeekendDay (8 and 9).
    /// </summary>
    public enum SOLRITRAInclusiveDay
    {
        Day,      // occurs on the day-of-the-month 
        Sunday,   // To differentiate between SOLRITRADayIndex
        Monday, // To differentiate between SOLRITRADayIndex
        Tuesday, // To differentiate between SOLRITRADayIndex
        Wednesday, // To differentiate between SOLRITRADayIndex
        Thursday, // To differentiate between SOLRITRADayIndex
        Friday, // To differentiate between SOLRITRADayIndex
        Saturday, // To differentiate between SOLRITRADayIndex
        Weekday,
        WeekendDay
    }

    public enum SOLRITRAMonthValue
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }

    /// <summary>
    /// The numeric values are explicit, so the short passed to IRMSPluginHost.DebugPost can be cast
    /// from this enum.
    /// </summary>
    public enum SOLRITRADebugMessageType
    {
        Message = 0,
        Warning = 1,
        Error = 2,
        Function = 3,
        Attention = 4
    }
}
