/*
 * Dual COM interface through which a plugin reaches its host. It exposes the host's descriptive
 * text, an Abort flag, and product and time managers. Its services cover global and per-room
 * settings with optional encryption, string encryption, and SQL value encoding. It also counts,
 * creates, looks up, modifies and deletes appointments keyed by a scheduler appointment id and a
 * room id, posts debug messages, sends email, and records troll times for rooms and appointments.
 * Several methods come in pairs, one with optional parameters and one without.
 */
using System.Runtime.InteropServices;
using solritra.legacy.troller.common.legacyTypes;

namespace solritra.legacy.troller.common.plugin
{
    [Guid("1FAA246F-96ED-43A7-95A9-829E6CB0DB56")]
    [ComVisible(true)]
    [InterfaceType(
            ComInterfaceType.InterfaceIsDual)]
    public interface IRMSPluginHost
    {
        bool Abort { get; }

        string Owner { get; }

        bool SMTPEnabled { get; }

        string DisplayName { get; }

        string Version { get; }

        string VersionDate { get; }

        string Path { get; }

        string CompanyName { get; }

        string Comments { get; }

        string Description { get; }

        string DLLName { get; }

        string HelpFile { get; }

        string LegalTrademarks { get; }

        string LegalCopyright { get; }

        string ErrorDescription { get; }

        IRMSProductManager ProductManager { get; }
        IRMSTimeManager TimeMgr { get; }

        void AddAppointment(IRMSAppointment iAppt);

        /// <summary>
        /// When both overloads fit a two-argument call, C# picks the one without optional
        /// parameters, so AppointmentCount(room, date) binds to the next overload rather than to
        /// this one with SQLConditional null.
        /// </summary>
        int AppointmentCount(int RoomID, System.DateTime ExpiryDate, string SQLConditional = null);

        int AppointmentCount(int RoomID, System.DateTime ExpiryDate);

        bool ClearSetting(string KeyName);

        /// <summary>
        /// Returns an IRMSAppointment, the type that AddAppointment and ModifyAppointment take.
        /// </summary>
        IRMSAppointment CreateAppointment();

        string DecryptString(string Cypher);

        /// <summary>
        /// The room id is long here but int in AppointmentCount and the settings methods;
        /// IRMSRoom.idRoomID is a short.
        /// </summary>
        bool DeleteAppointment(string SCHAppointmentID, long RoomID);

        /// <summary>
        /// MessageType is a short that is meant to carry an SOLRITRADebugMessageType value.
        /// </summary>
        bool DebugPost(short MessageType, string Message, int Extended = 0);

        bool DebugPost(short MessageType, string Message);

        /// <summary>
        /// These return strings for building SQL text, such as the SQLConditional argument of
        /// AppointmentCount.
        /// </summary>
        string EncodeSQLBool(bool bState);

        string EncodeSQLDate(System.DateTime dtDate);

        string EncodeSQLString(string sValue);

        string EncryptString(string Text);

        /// <summary>
        /// A three-argument call binds to the next overload, because C# prefers the candidate that
        /// needs no default filled in.
        /// </summary>
        string LoadRoomSetting(int RoomID, string KeyName, string DefaultValue = null, bool Encrypt = false);

        string LoadRoomSetting(int RoomID, string KeyName, string DefaultValue);

        /// <summary>
        /// DefaultValue is typed object, but the result type is string.
        /// </summary>
        string LoadSetting(string KeyName, object DefaultValue = null, bool Encrypt = false);

        string LoadSetting(string KeyName, object DefaultValue);

        IRMSAppointment GetAppointment(string SCHAppointmentID, long RoomID);
        object Interface();
        object GetObject();

        void ModifyAppointment(IRMSAppointment iAppt);

        int RemoveOldAppointments(int RoomID, System.DateTime TimeStamp);

        bool SaveRoomSetting(int RoomID, string KeyName, string Value, bool Encrypt = false);

        bool SaveRoomSetting(int RoomID, string KeyName, string Value);

        bool SaveSetting(string KeyName, object Value, bool Encrypt = false);

        bool SaveSetting(string KeyName, object Value);

        bool SendEmail(string MessageTo, string MessageCC, string Subject, string Message);

        int UpdateAppointmentTrollTime(int RoomID, string SCHAppointmentID, System.DateTime TimeStamp);

        bool UpdateRoomTrollTime(IRMSRoom iRoom, System.DateTime Timestamp);
    }
}
