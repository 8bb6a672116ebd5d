/*
 * Models the event part of a booking, including subject, details, organizer, attendees and ids,
 * serialized as XML. Its CompareTo works as change detection for BookingDto.CompareTo: it returns
 * 1 at the first of subject, details or attendees that differs and 0 otherwise, logging which one
 * changed. Start and end dates are kept out of the XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using log4net;

namespace solritra.legacy.troller.common.rest
{
    public class EventDto : BaseDto, IComparable<EventDto>
    {
        protected static readonly ILog log = LogManager.GetLogger(typeof(EventDto).Name);
        /// <summary>
        /// _attendees has no initializer and stays null until set; the other strings start empty.
        /// </summary>
        private List<AttendeeDto> _attendees;
        private bool _privateEvent;
        private string _details = "";
        private string _externalEventId = "";
        private string _hashedExternalEventId = "";
        private string _subject = "";

        public AttendeeDto organizer { get; set; }

        public AttendeeDto onBehalfOf { get; set; }

        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public string details
        {
            get { return _details; }
            set { _details = value; }
        }

        public string externalEventId
        {
            get { return _externalEventId; }
            set { _externalEventId = value; }
        }

        public string hashedExternalEventId
        {
            get { return _hashedExternalEventId; }
            set { _hashedExternalEventId = value; }
        }

        [XmlIgnore]
        public long startDate { get; set; }

        [XmlIgnore]
        public long endDate { get; set; }

        public bool allDayEvent { get; set; }

        public bool privateEvent
        {
            get { return _privateEvent; }
            set { _privateEvent = value; }
        }

        /// <summary>
        /// Serialized as an attendees element holding one attendee element per entry.
        /// </summary>
        [XmlArray("attendees")]
        [XmlArrayItem("attendee")]
        public List<AttendeeDto> attendees
        {
            get { return _attendees; }
            set { _attendees = value; }
        }

        public int CompareTo(EventDto other)
        {
            // Subjects are compared after stripWhiteSpace, so spacing alone does not count as a
            // change.
            string thisString = stripWhiteSpace(subject);
            string otherString = stripWhiteSpace(other.subject);
            if (thisString.CompareTo(otherString) != 0)
            {
                log.Debug("Subject changed");
                return 1;
            }

            // Details are checked only when both sides have them; a null on either side skips this
            // check.
            if (details != null && other.details != null)
            {
                thisString = stripWhiteSpace(details);
                otherString = stripWhiteSpace(other.details);
                if (thisString.CompareTo(otherString) != 0)
                {
                    log.Debug("Details changed\n\t[" + thisString + "]\n\t[" + otherString + "]");
                    return 1;
                }
            }

            // Attendees are checked only when this side has a list; a null list on the other side
            // counts as empty.
            if (attendees != null)
            {
                bool foundNotFound = false;
                var otherAttendeeList = other.attendees ?? new List<AttendeeDto>();
                var otherAttendees = new HashSet<string>();
                foreach (var otherAttendee in otherAttendeeList)
                {
                    otherAttendees.Add(otherAttendee.friendlyName.Trim());
                }

                // Each trimmed name must appear among the other side's names, so order is ignored:
                // [A,B] against [B,A] gives 0.
                foreach (var attendee in attendees)
                {
                    foundNotFound |= !otherAttendees.Contains(attendee.friendlyName.Trim());
                    if (foundNotFound)
                    {
                        log.Debug("someone not found");
                        break;
                    }
                }

                // When every name was found, the list sizes must still match: [A] against [A,B]
                // finds A but the counts differ, giving 1.
                if (!foundNotFound && attendees.Count != otherAttendeeList.Count)
                {
                    foundNotFound = true;
                }

                if (foundNotFound)
                {
                    log.Debug("Attendees changed");
                    return 1;
                }
            }

            return 0;
        }
    }
}
