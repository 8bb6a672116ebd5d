/*
 * A plain data carrier for a booking request that is serialized to and from XML under the root
 * element "bookingRequest". Each property only reads or writes its backing field, with no
 * validation or conversion. The string fields start as empty strings and the numeric fields as
 * zero until a caller sets them. Three properties are written under element names that differ from
 * their property names.
 */
using System.Xml.Serialization;
using RestSharp;

namespace solritra.legacy.troller.common.rest
{
    [XmlRoot("bookingRequest")]
    public class BookingRequestDto : BaseDto
    {
        /// <summary>
        /// These initial values are what a serialized request carries for any property the caller
        /// never set.
        /// </summary>
        private long _resourceProfileId = 0;
        private string _subject = "";
        private string _details = "";
        private long _startDateTimeMillis = 0;
        private long _endDateTimeMillis = 0;
        private string _clientGatewayUid = "";
        private string _externalBookingId = "";
        private long _type = 0;
        private long _location = 0;

        /// <summary>
        /// The public parameterless constructor lets XmlSerializer create an instance before it
        /// fills the properties.
        /// </summary>
        public BookingRequestDto() : base() { }

        /// <summary>
        /// On the wire this value is the element "resourceProfile", so renaming the property leaves
        /// the XML unchanged, but editing the attribute changes it.
        /// </summary>
        [XmlElement("resourceProfile")]
        public long resourceProfileId
        {
            get
            {
                return _resourceProfileId;
            }
            set
            {
                _resourceProfileId = value;
            }
        }

        /// <summary>
        /// With no XmlElement attribute, XmlSerializer uses the property name itself as the element
        /// name, so renaming this property changes the XML.
        /// </summary>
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

        public string details
        {
            get
            {
                return _details;
            }
            set
            {
                _details = value;
            }
        }

        /// <summary>
        /// The property name ends in Millis but the element drops it, and the same holds for the
        /// end time below.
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

        public long location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
            }
        }
    }
}
