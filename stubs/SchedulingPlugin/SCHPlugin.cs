// STAND-IN: a scheduling plugin for trying and testing the troller. The real plugins, for the
// outside scheduling systems named in PluginConstants, can't be had here. Its "outside scheduling
// system" is a calendar file that a user edits (plugin setting CalendarFile), for example:
//   <calendar>
//     <booking room="Room 1" id="b1" subject="Review" start="2026-12-21T09:00:00Z"
//              end="2026-12-21T10:00:00Z" organizer="Ann" attendees="Bob,Cy" />
//   </calendar>
// Times are UTC. "room" names the calendar room, which is the profile's name unless the room
// setting CalendarRoom says otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using solritra.legacy.troller.common.legacyTypes;
using solritra.legacy.troller.common.plugin;

namespace SOLRITRAStubPlugin
{
    [XmlRoot("calendar")]
    public class Calendar
    {
        [XmlElement("booking")]
        public List<CalendarBooking> bookings = new List<CalendarBooking>();
    }

    public class CalendarBooking
    {
        [XmlAttribute] public string room;
        [XmlAttribute] public string id;
        [XmlAttribute] public string subject = "";
        [XmlAttribute] public string start;
        [XmlAttribute] public string end;
        [XmlAttribute] public string organizer = "";
        [XmlAttribute] public string attendees = "";
        /// <summary>
        /// When SOLRITRA posted the booking (UTC), for the confirmation emails; empty otherwise.
        /// </summary>
        [XmlAttribute] public string posted = "";

        public static DateTime utc(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public static string text(DateTime time)
        {
            return time.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }
    }

    [ComVisible(true), ProgId("SOLRITRAStubPlugin.SCHPlugin")]
    public class SCHPlugin
    {
        private const short MESSAGE = 0;
        private const short ATTENTION = 4;
        private IRMSPluginHost host;
        private string calendarFile = "";
        private Calendar calendar;

        public string Name { get { return "SOLRITRAStubPlugin"; } }
        public string DisplayName { get { return "SOLRITRA calendar file stand-in plugin"; } }
        public string Version { get { return "1.0"; } }
        public string VersionDate { get { return "2026-12-19"; } }
        public string Path { get { return System.IO.Path.GetDirectoryName(GetType().Assembly.Location); } }
        public string CompanyName { get { return "Legacy Troller developers"; } }
        public string Comments { get { return "Stand-in: reads its bookings from a calendar file."; } }
        public string Description { get { return "Stand-in scheduling plugin backed by a calendar file"; } }
        public string DLLName { get { return "SOLRITRAStubPlugin"; } }
        public string LegalTrademarks { get { return ""; } }
        public string LegalCopyright { get { return ""; } }
        public bool GlobalConfigSupported { get { return false; } }
        public bool GlobalConfigRequired { get { return false; } }
        public string ErrorDescription { get; private set; } = "";

        public bool Initialize(IRMSPluginHost host)
        {
            this.host = host;
            calendarFile = host.LoadSetting("CalendarFile", "");
            return true;
        }

        public void Terminate()
        {
            host = null;
        }

        public bool Register()
        {
            return true;
        }

        public bool Unregister()
        {
            return true;
        }

        /// <summary>
        /// There is no global configuration to show.
        /// </summary>
        public bool DisplayGlobalConfig()
        {
            host.DebugPost(ATTENTION, DisplayName + " has no global configuration.");
            return true;
        }

        public void About()
        {
            host.DebugPost(ATTENTION, DisplayName + " " + Version + " (" + VersionDate + "): " + Description);
        }

        public bool BeginTrollingProcess()
        {
            calendar = read();
            return calendar != null;
        }

        public bool EndTrollingProcess()
        {
            calendar = null;
            return true;
        }

        public bool ProcessAppointments(IRMSRoom room)
        {
            string calendarRoom = host.LoadRoomSetting(room.idRoomID, "CalendarRoom", room.RoomName);
            List<CalendarBooking> bookings = calendar.bookings.Where(b => b.room == calendarRoom).ToList();
            foreach (CalendarBooking booking in bookings)
            {
                IRMSAppointment appt = host.GetAppointment(booking.id, room.idRoomID);
                if (appt == null)
                {
                    appt = host.CreateAppointment();
                    fill(appt, booking, room);
                    host.AddAppointment(appt);
                }
                else if (appt.txtSubject != booking.subject || appt.utcStartTime != CalendarBooking.utc(booking.start)
                    || appt.utcEndTime != CalendarBooking.utc(booking.end) || appt.txtOrganizerName != booking.organizer
                    || appt.memAttending.Trim(',') != booking.attendees.Trim(','))
                {
                    fill(appt, booking, room);
                    host.ModifyAppointment(appt);
                }
                else
                {
                    host.UpdateAppointmentTrollTime(room.idRoomID, booking.id, room.utcCurrentTroll);
                }
            }

            SOLRITRAAppointmentManager onServer = new SOLRITRAAppointmentManager();
            onServer.GetAppointments(room.dtExpiryDate, DateTime.MaxValue, room.idRoomID);
            for (int index = 1; index <= onServer.Count(); index++)
            {
                string id = onServer.Item(index).idSCHAppointmentID;
                if (!bookings.Any(b => b.id == id))
                {
                    host.DeleteAppointment(id, room.idRoomID);
                }
            }

            host.DebugPost(MESSAGE, room.RoomName + ": " + host.AppointmentCount(room.idRoomID, room.dtExpiryDate) + " bookings on the server");

            if (host.SMTPEnabled)
            {
                string notifyEmail = host.LoadSetting("NotifyEmail", "");
                foreach (CalendarBooking booking in bookings.Where(b => b.posted != "" && CalendarBooking.utc(b.posted) > room.utcScheduleLastUpdated))
                {
                    host.SendEmail(notifyEmail, "", "Booking confirmed: " + booking.subject,
                        booking.room + ", " + booking.start + " to " + booking.end + " (" + booking.id + ")");
                }
            }
            return true;
        }

        /// <summary>
        /// Books a room for SOLRITRA. An overlap with another booking of the room is refused unless
        /// bBypassConflictCheck is set.
        /// </summary>
        public bool AddPostedAppointment(IRMSRoom room, IRMSAppointment appt, bool bBypassConflictCheck)
        {
            Calendar posted = read();
            if (posted == null)
            {
                return false;
            }
            string calendarRoom = host.LoadRoomSetting(room.idRoomID, "CalendarRoom", room.RoomName);
            CalendarBooking conflict = posted.bookings.FirstOrDefault(b => b.room == calendarRoom
                && CalendarBooking.utc(b.start) < appt.utcEndTime && CalendarBooking.utc(b.end) > appt.utcStartTime);
            if (conflict != null && !bBypassConflictCheck)
            {
                ErrorDescription = calendarRoom + " is already booked from " + conflict.start + " to " + conflict.end;
                return false;
            }
            appt.idSCHAppointmentID = Guid.NewGuid().ToString("N");
            posted.bookings.Add(new CalendarBooking
            {
                room = calendarRoom,
                id = appt.idSCHAppointmentID,
                subject = appt.txtSubject ?? "",
                start = CalendarBooking.text(appt.utcStartTime),
                end = CalendarBooking.text(appt.utcEndTime),
                organizer = appt.txtOrganizerName ?? "",
                posted = CalendarBooking.text(DateTime.UtcNow)
            });
            return write(posted);
        }

        /// <summary>
        /// Sets the booking's end, which serves both extend and end.
        /// </summary>
        public bool ModifyAppointment(IRMSRoom room, IRMSAppointment appt, bool bSendResponse)
        {
            Calendar current = read();
            if (current == null)
            {
                return false;
            }
            CalendarBooking booking = current.bookings.FirstOrDefault(b => b.id == appt.idSCHAppointmentID);
            if (booking == null)
            {
                ErrorDescription = "No booking " + appt.idSCHAppointmentID + " in the calendar";
                return false;
            }
            booking.end = CalendarBooking.text(appt.utcEndTime);
            return write(current);
        }

        private void fill(IRMSAppointment appt, CalendarBooking booking, IRMSRoom room)
        {
            appt.idSCHAppointmentID = booking.id;
            appt.idRoomID = room.idRoomID;
            appt.txtSubject = booking.subject;
            appt.utcStartTime = CalendarBooking.utc(booking.start);
            appt.utcEndTime = CalendarBooking.utc(booking.end);
            appt.dtStartTime = host.TimeMgr.ConvertUTCtoLocal(appt.utcStartTime, room.idTimezoneID, true);
            appt.dtEndTime = host.TimeMgr.ConvertUTCtoLocal(appt.utcEndTime, room.idTimezoneID, true);
            appt.nDuration = (int)(appt.utcEndTime - appt.utcStartTime).TotalMinutes;
            appt.txtOrganizerName = booking.organizer;
            appt.memAttending = booking.attendees;
            appt.utcLastTroll = room.utcCurrentTroll;
            appt.utcModified = DateTime.UtcNow;
        }

        private Calendar read()
        {
            try
            {
                using (StreamReader reader = new StreamReader(calendarFile))
                {
                    return (Calendar)new XmlSerializer(typeof(Calendar)).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                ErrorDescription = "Unable to read the calendar file '" + calendarFile + "': " + e.Message;
                return null;
            }
        }

        private bool write(Calendar changed)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(calendarFile))
                {
                    new XmlSerializer(typeof(Calendar)).Serialize(writer, changed);
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorDescription = "Unable to write the calendar file '" + calendarFile + "': " + e.Message;
                return false;
            }
        }
    }
}
