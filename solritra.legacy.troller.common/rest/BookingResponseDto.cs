/*
 * Holds a booking result that is read from or written to XML under the root "bookingResponse". It
 * pairs a success flag and error text with booking fields that mirror the request DTO. Each
 * property only passes its value through to a backing field.
 */
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.rest
{
    [XmlRoot("bookingResponse")]
    public class BookingResponseDto : BaseDto
    {
        /// <summary>
        /// Because this starts as false, a deserialized response with no success element reads as a
        /// failure.
        /// </summary>
        private bool _success = false;
        /// <summary>
        /// This starts empty rather than null, so callers can read it without a null check even
        /// when no error text was sent.
        /// </summary>
        private string _errorMessage = "";
        /// <summary>
        /// This carries the same element name as the request's clientGatewayUid, which lets a
        /// caller match a response to the request it answers.
        /// </summary>
        private string _clientGatewayUid = "";
        
        private string _subject = "";
        private long _startDateTimeMillis = 0;
        private long _endDateTimeMillis = 0;
        private long _type = 0;

        private string _externalBookingId = "";

        public BookingResponseDto() : base() { }

        public bool success
        {
            get
            {
                return _success;
            }
            set
            {
                _success = value;
            }
        }

        public string errorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
            }
        }

        public string clientGatewayUid
        {
            get
            {
                return _clientGatewayUid;
            }
            set
            {
                _clientGatewayUid = value;
            }
        }

        public string subject
        {
            get
            {
                return _subject;
            }
            set
            {
                _subject = value;
            }
        }

        /// <summary>
        /// As in the request DTO, the start and end times use the element names "startDateTime" and
        /// "endDateTime" rather than their property names.
        /// </summary>
        [XmlElement("startDateTime")]
        public long startDateTimeMillis
        {
            get
            {
                return _startDateTimeMillis;
            }
            set
            {
                _startDateTimeMillis = value;
            }
        }

        [XmlElement("endDateTime")]
        public long endDateTimeMillis
        {
            get
            {
                return _endDateTimeMillis;
            }
            set
            {
                _endDateTimeMillis = value;
            }
        }

        public long type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public string externalBookingId
        {
            get
            {
                return _externalBookingId;
            }
            set
            {
                _externalBookingId = value;
            }
        }
    }
}
