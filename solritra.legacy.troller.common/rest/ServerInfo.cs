/*
 * Describes the server's versions, enabled features, polling limits, time zone and licence flags,
 * and is serialized under the XML root "serverInfo". Every property is a plain get and set over
 * its own field. Unlike the booking DTOs, these fields have no initializers, so strings start as
 * null and numbers and flags start as zero or false.
 */
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.rest
{
    [XmlRoot("serverInfo")]
    public class ServerInfo : BaseDto
    {
        /// <summary>
        /// This starts as null rather than empty. When XmlSerializer writes an instance whose
        /// string is still null, it omits that element.
        /// </summary>
        private string _applicationVersion;
        private string _databaseVersion;
        /// <summary>
        /// Each of these three flags stays false unless the incoming XML carries the element with a
        /// true value.
        /// </summary>
        private bool _rfidEnabled;
        private bool _smtpEnabled;
        private bool _timesyncEnabled;
        /// <summary>
        /// The minimum and maximum poll times are stored separately. Neither setter compares them,
        /// so the minimum can end up larger than the maximum.
        /// </summary>
        private int _minPollTime;
        private int _maxPollTime;
        /// <summary>
        /// This is stored as plain text. Nothing here parses it or checks it against a known zone.
        /// </summary>
        private string _applicationTimeZone;
        /// <summary>
        /// Its element name is "offset", and the value passes through unchanged.
        /// </summary>
        private long _offset;
        /// <summary>
        /// A missing element for any of these licence flags leaves it false after deserialization.
        /// </summary>
        private bool _trial;
        private bool _serverLicensed;
        private bool _assetLicensed;
        /// <summary>
        /// Setting this count does not depend on assetLicensed, so the two can disagree.
        /// </summary>
        private long _assetUnits;
        private bool _schedulingLicensed;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build the object before it assigns
        /// the properties.
        /// </summary>
        public ServerInfo() : base() { }


        public string applicationVersion
        {
            get
            {
                return _applicationVersion;
            }
            set
            {
                _applicationVersion = value;
            }
        }

        public string databaseVersion
        {
            get
            {
                return _databaseVersion;
            }
            set
            {
                _databaseVersion = value;
            }
        }

        public bool rfidEnabled
        {
            get
            {
                return _rfidEnabled;
            }
            set
            {
                _rfidEnabled = value;
            }
        }

        public bool smtpEnabled
        {
            get
            {
                return _smtpEnabled;
            }
            set
            {
                _smtpEnabled = value;
            }
        }

        public bool timesyncEnabled
        {
            get
            {
                return _timesyncEnabled;
            }
            set
            {
                _timesyncEnabled = value;
            }
        }

        public int minPollTime
        {
            get
            {
                return _minPollTime;
            }
            set
            {
                _minPollTime = value;
            }
        }

        public int maxPollTime
        {
            get
            {
                return _maxPollTime;
            }
            set
            {
                _maxPollTime = value;
            }
        }

        public string applicationTimeZone
        {
            get
            {
                return _applicationTimeZone;
            }
            set
            {
                _applicationTimeZone = value;
            }
        }

        public long offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        public bool trial
        {
            get
            {
                return _trial;
            }
            set
            {
                _trial = value;
            }
        }

        public bool serverLicensed
        {
            get
            {
                return _serverLicensed;
            }
            set
            {
                _serverLicensed = value;
            }
        }

        public bool assetLicensed
        {
            get
            {
                return _assetLicensed;
            }
            set
            {
                _assetLicensed = value;
            }
        }

        public long assetUnits
        {
            get
            {
                return _assetUnits;
            }
            set
            {
                _assetUnits = value;
            }
        }

        public bool schedulingLicensed
        {
            get
            {
                return _schedulingLicensed;
            }
            set
            {
                _schedulingLicensed = value;
            }
        }
    }
}
