/*
 * Supplies legacy room and time zone objects whose behaviour is mostly fixed or logged.
 * SOLRITRARoomManager keeps a 1-based list of rooms and a profile set, calls Initialize on its
 * REST client during construction, and answers the old load and settings calls with log entries
 * only. TZList reads the time zones once when it is constructed and serves them as TZData items,
 * by 0-based index or by enumeration. getSolritraTimeZone and ItemFromID deserialize the time zone
 * data file again on every call. TZData and TZList are COM-visible with no class interface, so COM
 * clients reach them through ITZData and ITZList.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using solritra.legacy.troller.common.configuration;

namespace solritra.legacy.troller.common.legacyTypes
{
    #region SOLRITRARoomManager Class
    public class SOLRITRARoomManager
    {
        public SOLRITRARoomManager()
        {
            // Field initializers run before this body, so restClient already exists here; an
            // exception from Initialize escapes the constructor.
            restClient.Initialize();
        }

        #region Properties and variables
        /// <summary>
        /// The constructor leaves this null, so ResetTrollSettings throws NullReferenceException
        /// until a caller assigns profiles.
        /// </summary>
        private resourceProfiles _profiles;
        private DateTime _expiryDate;
        /// <summary>
        /// Backing list for the 1-based accessors below; it starts empty, and within this class
        /// only AddRoomByID, Remove and ClearRooms change it.
        /// </summary>
        private List<SOLRITRARoom> solritraRoomCollection = new List<SOLRITRARoom>();
        /// <summary>
        /// One logger named RoomMgr, shared by every instance; the deprecated methods report
        /// through it at Error level.
        /// </summary>
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger("RoomMgr");

        private rest.SOLRITRARestClient restClient = new rest.SOLRITRARestClient();

        public resourceProfiles profiles
        {
            get { return _profiles; }
            set { this._profiles = value; }
        }
        
        public DateTime expiryDate
        {
            get { return _expiryDate; }
            set { this._expiryDate = value; }
        }

        #endregion

		#region Method (Properties) Methods
        public int Count
        {
            get { return solritraRoomCollection.Count; }
        }
        #endregion
        #region Method Methods

        public void Remove(int Index)
        {
            // Callers pass 1-based positions: Remove(1) deletes the first room, while Remove(0) or
            // Remove(Count + 1) throws ArgumentOutOfRangeException.
            solritraRoomCollection.RemoveAt(Index - 1);
        }

        public SOLRITRARoom Room(int Index)
        {
            // Uses the same 1-based rule as Remove: with three rooms, Room(3) reads list slot 2
            // and Room(0) throws.
            return solritraRoomCollection[Index - 1];                    
        }

        public void AddRoomByID(int RoomID)
        {
            // Adds whatever RoomByID returns; because that is null, each call raises Count by one
            // with a null entry that Room hands back.
            solritraRoomCollection.Add(RoomByID(RoomID));
        }

        public SOLRITRARoom RoomByID(int RoomID)
        {
            // Logs a warning and returns null for every RoomID without looking anything up.
            log.Warn("This plugin is directly asking for a room");
            return null;
        }

        public void LoadScheduleableRooms()
        {
            // Only writes an error entry; the room list is left as it was.
            log.Error("LoadScheduleableRooms functionality deprecated");
        }

        public void LoadRooms()
        {
            log.Error("LoadRooms functionality deprecated");
        }

        public void ClearRooms()
        {
                // Afterwards Count is 0 and every Room(i) call throws ArgumentOutOfRangeException.
                solritraRoomCollection.Clear();
        }

        /// <summary>
        /// Clears room INI settings
        /// </summary>
        /// <param name="roomid">int</param>
        public void ClearRoomINISettings(int roomid)
        {
            log.Error("ClearRoomINISettings functionality deprecated");
        }

        /// <summary>
        /// Resets the troll settings.
        /// </summary>
        /// <param name="roomid">int</param>
        public void ResetTrollSettings(int roomid)
        {
            // Throws NullReferenceException if profiles has not been assigned.
            profiles.findProfileByProfileId(roomid);
        }
       
      
		#endregion


	}
    #endregion

    #region TZData Class
    [ComVisible(true)]
    [Guid("13A9A171-025C-45C8-B155-5B2B6FB39234")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ProgId("CALLABEXTimezone.TZData")]
    public class TZData : ITZData
    {
        #region Properties and variables

        /// <summary>
        /// TZList sets only DaylightName, StandardName, SupportsDLS and DLSEnabled, so in the items
        /// it builds, this field, the other bias, date and name fields and ID keep their defaults
        /// of 0, null or false.
        /// </summary>
        private int bias;

        public int Bias
        {
            get
            {
                return bias;
            }
            set
            {
                bias = value;
            }
        }

        private int daylightBias;

        public int DaylightBias
        {
            get
            {
                return daylightBias;
            }
            set
            {
                daylightBias = value;
            }
        }

        private string daylightDate;

        public string DaylightDate
        {
            get
            {
                return daylightDate;
            }
            set
            {
                daylightDate = value;
            }
        }

        private string daylightName;

        public string DaylightName
        {
            get
            {
                return daylightName;
            }
            set
            {
                daylightName = value;
            }
        }

        private string displayName;

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        private bool dlsEnabled;

        public bool DLSEnabled
        {
            get
            {
                return dlsEnabled;
            }
            set
            {
                dlsEnabled = value;
            }
        }

        private int id;

        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        private int standardBias;

        public int StandardBias
        {
            get
            {
                return standardBias;
            }
            set
            {
                standardBias = value;
            }
        }

        private string standardDate;

        public string StandardDate
        {
            get
            {
                return standardDate;
            }
            set
            {
                standardDate = value;
            }
        }

        private string standardName;

        public string StandardName
        {
            get
            {
                return standardName;
            }
            set
            {
                standardName = value;
            }
        }

        /// <summary>
        /// Comes from the zone's usesDST, while DLSEnabled comes from inDST, so a zone can support
        /// daylight saving without being in it.
        /// </summary>
        private bool supportsDls;

        public bool SupportsDLS
        {
            get
            {
                return supportsDls;
            }
            set
            {
                supportsDls = value;
            }
        }
        #endregion

        #region Method Methods
        public DateTime LocalTimeToSpecificTime(TZData Zone, DateTime Date)
        {
            return DateTime.Now;

        }

        public DateTime LocalTimeToUTC(DateTime Date)
        {
            return DateTime.UtcNow;
        }

        public DateTime UTCToLocalTime(DateTime Date)
        {
            return DateTime.Now;
        }
        #endregion
    }
    


    #endregion

    #region TZList Class
    /// <summary>
    /// FCanCreate marks the type library entry as creatable, so COM clients can instantiate the
    /// list directly.
    /// </summary>
    [ComVisible(true)]
    [Guid("8AE3FFAA-381B-4B8F-9F3E-705A3FEF900B")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ProgId("CALLABEXTimezone.TZList")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class TZList : ITZList, System.Collections.IEnumerable
    {
        #region Properties and variables
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TZList).Name);
        /// <summary>
        /// Filled once by the constructor and not changed afterwards, so Count, the indexer and
        /// enumeration all see the same zones in the order readTimeZones returned them.
        /// </summary>
        private List<TZData> zones = new List<TZData>();
        #endregion

        /// <summary>
        /// Holds the zones of the time zone file, in its order.
        /// </summary>
        public TZList()
        {
            // An exception from readTimeZones is not caught here and escapes the constructor,
            // whereas getSolritraTimeZone logs failures and recovers.
            foreach (solritra.legacy.troller.common.rest.SolritraTimeZone tz in solritra.legacy.troller.common.rest.SolritraTimeZones.readTimeZones())
            {
                zones.Add(new TZData { DaylightName = tz.dstLongName, StandardName = tz.longName, SupportsDLS = tz.usesDST, DLSEnabled = tz.inDST });
            }
        }

        public solritra.legacy.troller.common.rest.SolritraTimeZone getSolritraTimeZone(int tzId)
        {
            solritra.legacy.troller.common.rest.SolritraTimeZone localTimeZone = new solritra.legacy.troller.common.rest.SolritraTimeZone();
            try
            {
                // Deserializes the whole data file on every call instead of using zones, so a
                // change to the file shows up here without rebuilding the list.
                solritra.legacy.troller.common.rest.SolritraTimeZones localTimeZones = solritra.legacy.troller.common.misc.XMLFileSerializer.DeserializeFromXML<solritra.legacy.troller.common.rest.SolritraTimeZones>(solritra.legacy.troller.common.rest.SolritraTimeZones.SolritraTimeZoneDataFile);
                localTimeZone = localTimeZones.findTimeZoneByLocalId(tzId);
            }
            catch (Exception ex)
            {
                // Any failure in reading or lookup is logged and produces an empty
                // SolritraTimeZone instead of an exception.
                log.Error("getSolritraTimeZone failed: " + ex.Message);
                localTimeZone = new solritra.legacy.troller.common.rest.SolritraTimeZone();
            }
            return localTimeZone;
        }

        #region Method (Properties) Methods
        public int Count
        {
            get { return zones.Count; }
        }

        public TZData CurrentTimezone
        {
            get
            {
                // Treats the first zone read as the current one; when the list is empty this
                // throws ArgumentOutOfRangeException.
                return zones[0];
            }
        }

        public string DLLName
        {
            get
            {
                return "solritra.legacy.troller.common";
            }
        }

        public string DLLVersion
        {
            get
            {
                return "0";
            }
        }

        public DateTime DLLVersionDate
        {
            get
            {
                return DateTime.Now;
            }
        }

        public TZData this[int Index]
        {
            get
            {
                // Indexing is 0-based, unlike SOLRITRARoomManager.Room: this[0] is the same item
                // as CurrentTimezone.
                return zones[Index];
            }
        }

        

        public TZData ItemFromID(int timezoneID)
        {
            TZData data = new TZData();
            // Goes through getSolritraTimeZone, so a failed read yields a TZData built from an
            // empty zone; ID is left at 0 in every case.
            solritra.legacy.troller.common.rest.SolritraTimeZone tz = getSolritraTimeZone(timezoneID);
            data.DaylightName = tz.dstLongName;
            data.StandardName = tz.longName;
            data.SupportsDLS = tz.usesDST;
            data.DLSEnabled = tz.inDST;
            log.Debug("Using " + tz.longName + " (" + tz.id + ") for a booking");
            return data;
        }
        #endregion

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Yields the TZData items of zones as untyped objects, in the same order as the
            // indexer.
            return zones.GetEnumerator();
        }
    }
    #endregion
}
