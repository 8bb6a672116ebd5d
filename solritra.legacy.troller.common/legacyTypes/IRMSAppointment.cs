/*
 * Describes one appointment as read/write properties: a numeric id and a scheduler-side string id,
 * room and macro ids, organizer, local and UTC times, status flags, welcome text, auxiliary
 * scheduler fields and a full recurrence description. The recurrence properties are typed by the
 * enums here and in SOLRITRAAdminUtils, so each choice is limited to named values. IRMSPluginHost
 * creates, adds, fetches and modifies instances through this interface. ErrorDescription and
 * GetObject let an implementation report an error text and hand back an underlying object.
 */
using System;

namespace solritra.legacy.troller.common.legacyTypes
{
    public interface IRMSAppointment
    {
        int idAppointmentID { get; set; }

        /// <summary>
        /// A string, unlike idAppointmentID; IRMSPluginHost.GetAppointment and DeleteAppointment
        /// look appointments up by this value together with a room id.
        /// </summary>
        string idSCHAppointmentID { get; set; }

        int idParentAppointmentID { get; set; }

        int idRoomID { get; set; }

        int idMacroID { get; set; }

        string txtOrganizerUsername { get; set; }

        int idUserID { get; set; }

        SOLRITRAApptType idApptType { get; set; }

        bool bDisabled { get; set; }

        /// <summary>
        /// Local and UTC start and end are separate properties, and nothing in this interface keeps
        /// them in step; IRMSTimeManager converts between the two forms for a timezone id.
        /// </summary>
        DateTime dtStartTime { get; set; }

        DateTime dtEndTime { get; set; }

        DateTime utcStartTime { get; set; }

        DateTime utcEndTime { get; set; }

        DateTime utcCreated { get; set; }

        DateTime utcModified { get; set; }

        DateTime utcLastTroll { get; set; }

        int nDuration { get; set; }

        bool bAllDay { get; set; }

        bool bManuallyEntered { get; set; }

        bool bOutdoorActivity { get; set; }

        bool bExtendedAppoinment { get; set; }

        string txtPassword { get; set; }

        string txtG3WelcomeImage { get; set; }

        string txtOrganizerName { get; set; }

        string txtOrganizerAddress { get; set; }

        string txtLocation { get; set; }

        string txtSubject { get; set; }

        string memDetails { get; set; }

        string memAttending { get; set; }

        bool bExecutePresetManually { get; set; }

        string memConnectLinxPreset { get; set; }

        string txtWelcomeImage { get; set; }
        string txtWelcomeMessage1 { get; set; }
        string txtWelcomeMessage2 { get; set; }
        string txtWelcomeMessage3 { get; set; }
        string txtWelcomeMessage4 { get; set; }
        string txtWelcomeMessage5 { get; set; }

        string txtSCHAuxillary1 { get; set; }

        string txtSCHAuxillary2 { get; set; }

        string txtSCHAuxillary3 { get; set; }

        string txtSCHAuxillary4 { get; set; }

        string txtSCHAuxillary5 { get; set; }

        int nSCHAuxillary1 { get; set; }

        int nSCHAuxillary2 { get; set; }

        int nSCHAuxillary3 { get; set; }

        int nSCHAuxillary4 { get; set; }

        int nSCHAuxillary5 { get; set; }

        string memSCHAuxillary1 { get; set; }

        string memSCHAuxillary2 { get; set; }

        string memSCHAuxillary3 { get; set; }

        //Recurrence Info
        bool bRecurring { get; set; }

        /// <summary>
        /// None is the enum's 0 value, so an unset backing field of this type reads as None.
        /// </summary>
        SOLRITRAApptRecurrenceType idRecurringType { get; set; }

        /// <summary>
        /// Values are EndsOnEndDate, EndsAfterXOccurances and NoEndDate.
        /// </summary>
        SOLRITRARecurrenceEnd idRecurringEnd { get; set; }

        int nRecurringOccurances { get; set; }

        DateTime dtRecurringEndTime { get; set; }

        SOLRITRARecurrenceMode idRecurringMode { get; set; }

        int nRecDayFrequency { get; set; }

        SOLRITRADaySelection idRecDaySelection { get; set; }

        int nRecWeekFrequency { get; set; }

        int nRecDaysIncluded { get; set; }

        int nRecMonthFrequency { get; set; }

        int nRecDayValue { get; set; }

        /// <summary>
        /// SOLRITRADayIndex starts at First = 1, so the default 0 is none of its named values.
        /// </summary>
        SOLRITRADayIndex idRecDayIndex { get; set; }

        SOLRITRAInclusiveDay idRecDayInclusive { get; set; }

        /// <summary>
        /// SOLRITRAMonthValue numbers January as 1 through December as 12, the same numbering as
        /// DateTime.Month.
        /// </summary>
        SOLRITRAMonthValue nRecMonthValue { get; set; }

        bool RecSunday { get; set; }

        bool RecMonday { get; set; }

        bool RecTuesday { get; set; }

        bool RecWednesday { get; set; }

        bool RecThursday { get; set; }

        bool RecFriday { get; set; }

        bool RecSaturday { get; set; }

        /// <summary>
        /// Get-only: implementations produce this text themselves, and callers cannot set it.
        /// </summary>
        string txtRecurringPattern { get; }

        string ErrorDescription();
        object GetObject();
    }

    /// <summary>
    /// Meeting is 0 and is therefore the default.
    /// </summary>
    public enum SOLRITRAApptType
    {
        Meeting,
        MacroEvent
    }

    public enum SOLRITRAApptRecurrenceType
    {
        None,
        Daily,
        Weekly,
        Monthly,
        Yearly,
    }
}
