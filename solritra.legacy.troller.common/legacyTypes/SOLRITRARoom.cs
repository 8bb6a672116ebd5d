/*
 * Stores one room's settings in private fields and hands them out to COM callers through the
 * properties of IRMSRoom. Construction fixes the identity values, while the timezone,
 * schedule-update time, troll time, expiry date and trolled flag can be changed later by whoever
 * holds the instance. ToString reads a subset of these values back for logging, so its output
 * reflects the latest setter calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.Xml.Serialization;
using System.Text;

namespace solritra.legacy.troller.common.legacyTypes
{
    /// <summary>
    /// COM clients create rooms by this ProgId; the fields below are the values returned until
    /// changed.
    /// </summary>
    [ComVisibleAttribute(true)]
    [ProgId("SOLRITRATroller.SOLRITRARoom")]
    public class SOLRITRARoom : IRMSRoom
    {
        /// <summary>
        /// Only roomID, roomName and roomIsSchedulable can be set by a constructor; the timezone,
        /// troll times, expiry date and trolled flag have setters, and every other field keeps its
        /// initial value.
        /// </summary>
        private short roomID = 0;
        /// <summary>
        /// Starts as String.Empty, so RoomName returns an empty string rather than null for a room
        /// made with the parameterless constructor.
        /// </summary>
        private string roomName = String.Empty;
        private string netLinxID = String.Empty;
        private short groupID = 0;
        private bool roomIsSchedulable = false;
        private bool roomIsUserSchedulable = false;
        /// <summary>
        /// Zero matches the default tzId that SOLRITRATimeManager's conversion methods use when
        /// none is passed.
        /// </summary>
        private short timezoneID = 0;
        private short roomPrestigeID = 0;
        private string schedulingPlugin = String.Empty;
        /// <summary>
        /// Daylight saving defaults to on, unlike the other flags, which default to off.
        /// </summary>
        private bool useDaylightSaving = true;
        private short numberOfSeats = 0;
        private string mapURL = String.Empty;
        /// <summary>
        /// new DateTime(0) is DateTime.MinValue, meaning "never" for the schedule and troll times
        /// and the expiry date.
        /// </summary>
        private DateTime scheduleLastUpdated = new DateTime(0);
        private bool sendConfirmationEmailToOrginator = false;
        private string equipmentList = String.Empty;
        private bool roomTrolled = false;
        private DateTime expiryDate = new DateTime(0);
        /// <summary>
        /// No member shown assigns this flag or trollFailure, so bTrollFailure returns false and
        /// txtTrollFailure returns an empty string for every instance.
        /// </summary>
        private bool isTrollFailure = false;
        private string trollFailure = String.Empty;
        /// <summary>
        /// Both template ids stay 0, since no constructor or setter touches them.
        /// </summary>
        private short newApptTemplateID = 0;
        private short modApptTemplateID = 0;
        private string phone = String.Empty;
        private DateTime currentTroll = new DateTime(0);
        private string strPrestige = string.Empty;

        #region Public Methods 
        public SOLRITRARoom()
        {
        }

        /// <summary>
        /// No argument is checked: a null name is stored as given, and a zero or negative id is
        /// accepted unchanged.
        /// </summary>
        public SOLRITRARoom(short roomid, string name, bool roomSchedulable)
        {
            roomID = roomid;
            roomName = name;
            roomIsSchedulable = roomSchedulable;
        }
        #endregion //Public Methods

        #region Public Properties

        public string RoomName
        {
            get
            {
                return roomName;
            }
        }

        
        public string idNetLinxID
        {
            get
            {
                return netLinxID;
            }
        }

        public short idRoomID
        {
            get
            {
                return roomID;
            }
        }


        public short idGroupID
        {
            get
            {
                return groupID;
            }
        }


        public bool bRoomIsSchedulable
        {
            get
            {
                return roomIsSchedulable;
            }
        }

        public bool bRoomIsUserSchedulable
        {
            get
            {
                return roomIsUserSchedulable;
            }
        }

        public string txtSchedulingPlugin
        {
            get
            {
                return schedulingPlugin;
            }
        }

        public short idTimezoneID
        {
            get
            {
                return timezoneID;
            }
            // Any short is accepted here without checking that it names a known zone.
            set
            {
                timezoneID = value;
            }
        }
       
        public bool bUseDaylightSaving
        {
            get
            {
                return useDaylightSaving;
            }
        }

        public short idRoomPrestigeID
        {
            get
            {
                // Converting a short to Int16 returns the same value, so this getter cannot
                // overflow or throw.
                return Convert.ToInt16(roomPrestigeID);
            }
        }

        public short nNumberOfSeats
        {
            get
            {
                return numberOfSeats;
            }
        }

        public string txtMapURL
        {
            get
            {
                return mapURL;
            }
        }
    
        public DateTime utcScheduleLastUpdated
        {
            get
            {
                return scheduleLastUpdated;
            }
            // The value is stored as given; its DateTimeKind is not changed to UTC, whatever the
            // property name suggests.
            set
            {
                scheduleLastUpdated = value;
            }
        }

        /// <summary>
        /// Always returns an empty string; no field backs this value.
        /// </summary>
        public string txtSendConfirmationEmailTo
        {
            get
            {
                return "";
            }
        }

        public bool bSendConfirmationEmailToOrginator
        {
            get
            {
                return sendConfirmationEmailToOrginator;
            }
        }

        public string txtEquipmentList
        {
            get
            {
                return equipmentList;
            }
        }

        public bool bTrolled
        {
            get
            {
                return roomTrolled;
            }
            // Setting this does not touch utcCurrentTroll or the schedule time; callers that mark
            // a room trolled must update those separately.
            set
            {
                roomTrolled = value;
            }
        }

        public bool bTrollFailure
        {
            get
            {
                return isTrollFailure;
            }
        }

        public string txtTrollFailure
        {
            get
            {
                return trollFailure;
            }
        }

        public short idNewApptTemplateID
        {
            get
            {
                return newApptTemplateID;
            }
        }

        public short idModApptTemplateID
        {
            get
            {
                return modApptTemplateID;
            }
        }

        public DateTime utcCurrentTroll
        {
            get
            {
                return currentTroll;
            }
            // Like the other DateTime setters, this stores the value unchanged, so a local time
            // passed in is kept as local.
            set
            {
                currentTroll = value;
            }
        }

        public DateTime dtExpiryDate
        {
            get
            {
                return expiryDate;
            }
            // Assigning DateTime.MinValue (new DateTime(0)) here sets the expiry back to its
            // "never" default.
            set
            {
                expiryDate = value;
            }
        }

        /// <summary>
        /// Returns this same instance as a plain object, so COM callers can get the underlying
        /// object through the interface.
        /// </summary>
        public object GetObject()
        {
            return this;
        }


        /// <summary>
        /// Gives a multi-line summary for logging, one "name = value" line per field, with times in
        /// the current culture's format.
        /// </summary>
        public override string ToString()
        {
            // Only six values are written out; seat count, group, equipment and the other fields
            // are left out of the log text.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SOLRITRARoom");
            sb.AppendLine(string.Format("{0} = {1}", "roomName", this.roomName));
            sb.AppendLine(string.Format("{0} = {1}", "netlinxID", this.netLinxID));
            sb.AppendLine(string.Format("{0} = {1}", "roomId", this.roomID));
            // The three times are read through their properties, so a value never set prints as
            // midnight on the first day of year 1 in the current culture's format.
            sb.AppendLine(string.Format("{0} = {1}", "currentTroll", this.utcCurrentTroll.ToString()));
            sb.AppendLine(string.Format("{0} = {1}", "lastUpdate", this.utcScheduleLastUpdated.ToString()));
            sb.AppendLine(string.Format("{0} = {1}", "dtExpiryDate", this.dtExpiryDate.ToString()));


            // AppendLine ends every line with Environment.NewLine, so the returned text also ends
            // with a line break.
            return sb.ToString();
        }
        #endregion //Public Properties
    }
}
