/*
 * Converts a booking between its REST form, serialized as a booking XML element with nested event
 * and auxiliary parts, and the legacy SOLRITRAAppointment record. toSOLRITRAAppointment maps
 * outward, rebuilding the scheduling id and a separator-joined attendee string. The three-argument
 * constructor maps inward, building composite and hashed ids, splitting attendees and removing
 * characters XML cannot hold. CompareTo detects whether two bookings differ, delegating to
 * EventDto.CompareTo and the auxiliary part's own CompareTo. Attendees survive a round trip only
 * if both directions use the same attendeeSeparator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using log4net;
using solritra.legacy.troller.common.legacyTypes;
using solritra.legacy.troller.common.misc;
using System.Xml;

namespace solritra.legacy.troller.common.rest
{
    [XmlRoot("booking")]
    public class BookingDto : BaseDto, IComparable<BookingDto>
    {
        /// <summary>
        /// Logger named after the short type name; CompareTo writes to it at debug level to record
        /// which field differed.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(typeof(BookingDto).Name);
        /// <summary>
        /// The string fields start as empty strings, so a default-constructed booking gives ""
        /// rather than null from its getters.
        /// </summary>
        private string _externalBookingId = "";
        private string _hashedExternalBookingId = "";
        private long _locationId;
        private string _locationName = "";

        public BookingDto()
        {
        }


        /// <summary>
        /// Not serialized; joins attendee names in toSOLRITRAAppointment and splits them in the
        /// constructor, so both sides must agree on it.
        /// </summary>
        [XmlIgnore]
        public char attendeeSeparator { get; set; } = ',';

        public string externalBookingId
        {
            get { return _externalBookingId; }
            set { _externalBookingId = value; }
        }

        public string hashedExternalBookingId
        {
            get { return _hashedExternalBookingId; }
            set { _hashedExternalBookingId = value; }
        }

        /// <summary>
        /// Kept out of the XML; the constructor fills it from idRoomID and toSOLRITRAAppointment
        /// narrows it back to an int room id.
        /// </summary>
        [XmlIgnore]
        public long locationId
        {
            get { return _locationId; }
            set { _locationId = value; }
        }

        [XmlIgnore]
        public string locationName
        {
            get { return _locationName; }
            set { _locationName = value; }
        }

        /// <summary>
        /// Both bounds are millisecond values produced and read by TimeConversions, compared
        /// directly in CompareTo.
        /// </summary>
        public long startDateTimeMillis { get; set; }

        public long endDateTimeMillis { get; set; }

        /// <summary>
        /// Holds the inverse of the appointment's bRecurring flag in both conversions.
        /// </summary>
        public bool singleEvent { get; set; }

        [XmlIgnore]
        public bool isLastOccurrence { get; set; }

        [XmlIgnore]
        public PluginToSOLRITRAOperation operation { get; set; }

        /// <summary>
        /// Created up front so both conversions can read and write event and auxiliary fields
        /// without null checks.
        /// </summary>
        [XmlElement("event")]
        public EventDto eventDto { get; set; } = new EventDto();

        [XmlElement("bookingAuxiliary")]
        public BookingAuxiliaryDto bookingAuxiliary { get; set; } = new BookingAuxiliaryDto();

        public SOLRITRAAppointment toSOLRITRAAppointment()
        {
            var appt = new SOLRITRAAppointment();
            appt.idAppointmentID = Convert.ToInt32(id);
            // Takes everything after the first dash, undoing the room-dash-id form the constructor
            // builds: "12-ABC" gives "ABC" and "12-A-B" gives "A-B". With no dash IndexOf is -1,
            // so Substring(0) keeps the whole string.
            var position = _externalBookingId.IndexOf('-');
            string externalId = _externalBookingId.Substring(position + 1);
            appt.idSCHAppointmentID = externalId;
            // Convert.ToInt32 throws OverflowException when the long location id lies outside the
            // int range.
            appt.idRoomID = Convert.ToInt32(_locationId);
            appt.utcStartTime = TimeConversions.ConvertJavaMillisToDateTime(startDateTimeMillis);
            appt.utcEndTime = TimeConversions.ConvertJavaMillisToDateTime(endDateTimeMillis);
            // The cast truncates toward zero, so a 90.5-minute span is stored as 90.
            appt.nDuration = (int)(appt.utcEndTime - appt.utcStartTime).TotalMinutes;
            appt.bAllDay = eventDto.allDayEvent;
            // With no organizer the two organizer fields on the appointment stay at their
            // defaults.
            if (eventDto.organizer != null)
            {
                appt.txtOrganizerName = eventDto.organizer.friendlyName;
                appt.txtOrganizerAddress = eventDto.organizer.externalId;
            }

            appt.txtSubject = eventDto.subject;
            appt.memDetails = eventDto.details;
            string attendeeString = "";
            // The string starts with one separator and each name adds a trailing one; with ',' and
            // attendees A and B it grows to ",A,B," and the Substring below leaves "A,B,".
            attendeeString += attendeeSeparator;
            if (eventDto.attendees != null)
            {
                foreach (var attendee in eventDto.attendees)
                {
                    attendeeString += attendee.friendlyName + attendeeSeparator;
                }
            }

            // With no attendees the string is just the lone separator, length 1, and is stored as
            // it stands.
            if (attendeeString.Length > 1)
            {
                attendeeString = attendeeString.Substring(1);
            }

            appt.memAttending = attendeeString;
            appt.txtSCHAuxillary1 = bookingAuxiliary.auxText1;
            appt.txtSCHAuxillary2 = bookingAuxiliary.auxText2;
            appt.txtSCHAuxillary3 = bookingAuxiliary.auxText3;
            appt.txtSCHAuxillary4 = bookingAuxiliary.auxText4;
            appt.txtSCHAuxillary5 = bookingAuxiliary.auxText5;
            appt.nSCHAuxillary1 = bookingAuxiliary.auxInt1;
            appt.nSCHAuxillary2 = bookingAuxiliary.auxInt2;
            appt.nSCHAuxillary3 = bookingAuxiliary.auxInt3;
            appt.nSCHAuxillary4 = bookingAuxiliary.auxInt4;
            appt.nSCHAuxillary5 = bookingAuxiliary.auxInt5;
            appt.memSCHAuxillary1 = bookingAuxiliary.auxMemo1;
            appt.memSCHAuxillary2 = bookingAuxiliary.auxMemo2;
            appt.memSCHAuxillary3 = bookingAuxiliary.auxMemo3;
            appt.bRecurring = !singleEvent;
            // Local start and end come from the auxiliary part, while the UTC times above come
            // from the booking's own millisecond fields.
            appt.dtStartTime = TimeConversions.ConvertJavaMillisToDateTime(bookingAuxiliary.localStartDateTimeMillis);
            appt.dtEndTime = TimeConversions.ConvertJavaMillisToDateTime(bookingAuxiliary.localEndDateTimeMillis);
            appt.utcLastTroll = TimeConversions.ConvertJavaMillisToDateTime(bookingAuxiliary.lastTrollMillis);
            appt.utcModified = TimeConversions.ConvertJavaMillisToDateTime(bookingAuxiliary.lastModifiedMillis);
            return appt;
        }

        public BookingDto(SOLRITRAAppointment appt, char separator, string pluginName)
        {
            // The composite id is room id, a dash, then the scheduling id, e.g. room 12 and "ABC"
            // give "12-ABC"; the local shadows the field until it is copied into it below.
            string _externalBookingId = appt.idRoomID + "-" + appt.idSCHAppointmentID;
            attendeeSeparator = separator;
            id = appt.idAppointmentID;
            this._externalBookingId = _externalBookingId;
            // The hash is taken over the composite id, not over the scheduling id alone.
            _hashedExternalBookingId = Hash.GetHash(_externalBookingId, Hash.HashType.SHA256);
            _locationId = appt.idRoomID;
            startDateTimeMillis = TimeConversions.ConvertDateTimeToJavaMillis(appt.utcStartTime);
            endDateTimeMillis = TimeConversions.ConvertDateTimeToJavaMillis(appt.utcEndTime);
            eventDto.allDayEvent = appt.bAllDay;
            AttendeeDto ado = new AttendeeDto();
            ado.friendlyName = appt.txtOrganizerName;
            ado.externalId = appt.txtOrganizerAddress;
            eventDto.organizer = ado;

            // A recurring series spans from utcCreated to dtRecurringEndTime; a single booking
            // reuses its own start and end.
            if (appt.bRecurring)
            {
                eventDto.startDate = TimeConversions.ConvertDateTimeToJavaMillis(appt.utcCreated);
                eventDto.endDate = TimeConversions.ConvertDateTimeToJavaMillis(appt.dtRecurringEndTime);
                singleEvent = false;
            }
            else
            {
                eventDto.startDate = startDateTimeMillis;
                eventDto.endDate = endDateTimeMillis;
                singleEvent = true;
            }

            isLastOccurrence = appt.bOutdoorActivity;

            // Subject and details are trimmed and cleaned for XML, and a null becomes "" so later
            // comparisons see a string.
            if (appt.txtSubject != null)
            {
                eventDto.subject = removeInvalidXmlChars(appt.txtSubject.Trim());
            }
            else
            {
                eventDto.subject = "";
            }

            if (appt.memDetails != null)
            {
                eventDto.details = removeInvalidXmlChars(appt.memDetails.Trim());
            }
            else
            {
                eventDto.details = "";
            }

            eventDto.onBehalfOf = null;
            char[] toTrim = { attendeeSeparator };
            if (appt.memAttending != null)
            {
                // Empty entries are dropped, so the trailing and doubled separators written by
                // toSOLRITRAAppointment give no blank attendees.
                var tempItems = new List<string>(appt.memAttending.Split(toTrim, StringSplitOptions.RemoveEmptyEntries));
                // When nothing remains after splitting, attendees stays null, and
                // EventDto.CompareTo then skips its attendee check.
                if (tempItems.Count > 0)
                {
                    var attendees = new List<AttendeeDto>();
                    foreach (var tempItem in tempItems)
                    {
                        var item = new AttendeeDto();
                        // Names are trimmed here, matching the trimmed lookups in
                        // EventDto.CompareTo.
                        item.friendlyName = tempItem.Trim();
                        attendees.Add(item);
                    }

                    eventDto.attendees = attendees;
                }
            }

            eventDto.externalEventId = appt.idSCHAppointmentID;
            eventDto.hashedExternalEventId = Hash.GetHash(appt.idSCHAppointmentID, Hash.HashType.SHA256);
            // The plugin name picks which field becomes the event id: Exchange plugins use
            // txtSCHAuxillary1 and Lotus Notes uses txtSCHAuxillary3, each only when not blank,
            // Planon and RMSR25 use nSCHAuxillary1 as text, and any other plugin keeps
            // idSCHAppointmentID.
            if (pluginName == "SOLRITRAExchange2010Plugin" || pluginName == "SOLRITRAExchangeEWSPlugin")
            {
                if (appt.txtSCHAuxillary1.Trim() != "")
                {
                    eventDto.externalEventId = appt.txtSCHAuxillary1.Trim();
                    eventDto.hashedExternalEventId = Hash.GetHash(appt.txtSCHAuxillary1.Trim(), Hash.HashType.SHA256);
                }
            }
            else if (pluginName == "SOLRITRAPlanonEnterprisePlugin" || pluginName == "RMSR25Plugin")
            {
                // Only the id is replaced in this branch; the hash set from idSCHAppointmentID
                // above is kept.
                eventDto.externalEventId = appt.nSCHAuxillary1.ToString();
            }
            else if (pluginName == "SOLRITRALotusNotesPlugin")
            {
                if (appt.txtSCHAuxillary3.Trim() != "")
                {
                    eventDto.externalEventId = appt.txtSCHAuxillary3.Trim();
                    eventDto.hashedExternalEventId = Hash.GetHash(appt.txtSCHAuxillary3.Trim(),
                        Hash.HashType.SHA256);
                }
            }

            bookingAuxiliary.auxText1 = appt.txtSCHAuxillary1;
            bookingAuxiliary.auxText2 = appt.txtSCHAuxillary2;
            bookingAuxiliary.auxText3 = appt.txtSCHAuxillary3;
            // Of the text fields copied here, only auxText4 and auxMemo1 pass through
            // removeInvalidXmlChars; the rest are copied unchanged.
            bookingAuxiliary.auxText4 = removeInvalidXmlChars(appt.txtSCHAuxillary4);
            bookingAuxiliary.auxText5 = appt.txtSCHAuxillary5;
            bookingAuxiliary.auxInt1 = appt.nSCHAuxillary1;
            bookingAuxiliary.auxInt2 = appt.nSCHAuxillary2;
            bookingAuxiliary.auxInt3 = appt.nSCHAuxillary3;
            bookingAuxiliary.auxInt4 = appt.nSCHAuxillary4;
            bookingAuxiliary.auxInt5 = appt.nSCHAuxillary5;
            bookingAuxiliary.auxMemo1 = removeInvalidXmlChars(appt.memSCHAuxillary1);
            bookingAuxiliary.auxMemo2 = appt.memSCHAuxillary2;
            bookingAuxiliary.auxMemo3 = appt.memSCHAuxillary3;
            bookingAuxiliary.lastTrollMillis = TimeConversions.ConvertDateTimeToJavaMillis(appt.utcLastTroll);
            bookingAuxiliary.lastModifiedMillis = TimeConversions.ConvertDateTimeToJavaMillis(appt.utcModified);
            bookingAuxiliary.localStartDateTimeMillis = TimeConversions.ConvertDateTimeToJavaMillis(appt.dtStartTime);
            bookingAuxiliary.localEndDateTimeMillis = TimeConversions.ConvertDateTimeToJavaMillis(appt.dtEndTime);
            singleEvent = !appt.bRecurring;
        }

        /// <summary>
        /// Returns 1 at the first difference found, checking event, start, end and then auxiliary
        /// data, and 0 when none differ; it never returns a negative value, so it signals change
        /// rather than order.
        /// </summary>
        public int CompareTo(BookingDto other)
        {
            if (eventDto.CompareTo(other.eventDto) != 0)
            {
                return 1;
            }

            if (startDateTimeMillis != other.startDateTimeMillis)
            {
                log.Debug("StartDateTime changed");
                return 1;
            }

            if (endDateTimeMillis != other.endDateTimeMillis)
            {
                log.Debug("EndDateTime changed");
                return 1;
            }

            if (bookingAuxiliary.CompareTo(other.bookingAuxiliary) != 0)
            {
                return 1;
            }

            return 0;
        }

        //this function is used to remove characters that are not valid in XML
        public static string removeInvalidXmlChars(string text)
        {
            string ret = text;
            if (!string.IsNullOrEmpty(ret))
            {
                // A character outside the basic plane is a pair of surrogates, kept together.
                ret = new string(text.Where((ch, i) => XmlConvert.IsXmlChar(ch)
                    || (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], ch))
                    || (i > 0 && XmlConvert.IsXmlSurrogatePair(ch, text[i - 1]))).ToArray());
            }

            return ret;
        }
    }
}
