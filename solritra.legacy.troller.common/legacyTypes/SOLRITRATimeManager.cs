/*
 * Converts DateTimes between a zone's local time and UTC by subtracting or adding that zone's
 * fixed millisecond offset. The last zone looked up is cached in currentTimeZone and shared by
 * GetUTC, ConvertUTCtoLocal and GetCurrentLocalTime. A call with a different tzId reads the zone
 * list again and replaces the cached zone, and an id that is not found falls back to a
 * default-constructed SolritraTimeZone. resetCurrentTimeZone puts that default back.
 */
using System;
using System.Runtime.InteropServices;

using solritra.legacy.troller.common.misc;
using solritra.legacy.troller.common.rest;

using log4net;

namespace solritra.legacy.troller.common.legacyTypes
{
    public class SOLRITRATimeManager : IRMSTimeManager
    {
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger("TimeMgr");

        /// <summary>
        /// Any call whose tzId equals this zone's localId reuses the zone without reading the zone
        /// list.
        /// </summary>
        private solritra.legacy.troller.common.rest.SolritraTimeZone currentTimeZone = new SolritraTimeZone();

        public SOLRITRATimeManager()
        {
        } 

        public void resetCurrentTimeZone()
        {
            // After a reset, the next call with an id other than the default zone's localId
            // reloads the zone list.
            this.currentTimeZone = new SolritraTimeZone();
        }

        [ComVisible(true)]
        public DateTime GetUTC(DateTime dateTime, int tzId = 0, bool supportDLS = true)
        {
            // The zone list is only read when the id changes. For example, two GetUTC calls with
            // tzId 5 read it once, but a call with 7 in between makes the second call with 5 read
            // it again.
            if (tzId != this.currentTimeZone.localId)
            {
                //get the tz now
                solritra.legacy.troller.common.rest.SolritraTimeZones timeZones = solritra.legacy.troller.common.rest.SolritraTimeZones.readTimeZones();
                this.currentTimeZone = timeZones.findTimeZoneByLocalId(tzId);
                // If the id is not found, the conversion uses the default zone's offset instead of
                // failing.
                if (this.currentTimeZone == null)
                    this.currentTimeZone = new SolritraTimeZone();

                timeZones.Clear();
                timeZones = null;
            }


            // The zone offset is in milliseconds and is subtracted, since this converts toward UTC;
            // supportDLS is not used. With an offset of 3600000 (one hour), 10:00 becomes 09:00.
            return dateTime.AddMilliseconds(-this.currentTimeZone.offset);
        }

        [ComVisible(true)]
        public DateTime ConvertUTCtoLocal(DateTime utctime, int tzId = 0, bool supportDls = true)
        {
            // This uses the same cache and fallback as GetUTC, and it replaces the zone that
            // GetUTC relies on.
            if (tzId != this.currentTimeZone.localId)
            {
                //get the tz now
                solritra.legacy.troller.common.rest.SolritraTimeZones timeZones = solritra.legacy.troller.common.rest.SolritraTimeZones.readTimeZones();
                this.currentTimeZone = timeZones.findTimeZoneByLocalId(tzId);
                if(this.currentTimeZone == null)
                    this.currentTimeZone = new SolritraTimeZone();
                timeZones = null;
            }

            // This adds the offset that GetUTC subtracts, so GetUTC followed by this returns the
            // starting time; supportDls is not used.
            return utctime.AddMilliseconds(this.currentTimeZone.offset);

        }


        public string GetTimeZoneName(int tzId = 0)
        {
            log.Error("GetTimeZoneName - not implemented");
            return "not implemented";
        }

        public DateTime GetRemoteTime(string serverName)
        {
            log.Warn("GetRemoteTime should be used.");
            return DateTime.Now;
        }

        public DateTime GetRemoteUTC(string serverName)
        {
            log.Warn("GetRemoteUTC is not supported. Was used by exchangeMAPI and OutlookMAPI plugins");
            return DateTime.UtcNow;
        }
        
        /// <summary>
        /// Uses UTC as the base before adding the zone offset, as ConvertUTCtoLocal does.
        /// </summary>
        public DateTime GetCurrentLocalTime(int tzId = 0, bool supportDls = true)
        {
            log.Error("GetCurrentLocalTime should not be getting called");
            // The lookup and fallback are the same as in GetUTC, so this call can also change the
            // cached zone.
            if (tzId != this.currentTimeZone.localId)
            {
                //get the tz now
                solritra.legacy.troller.common.rest.SolritraTimeZones timeZones = solritra.legacy.troller.common.rest.SolritraTimeZones.readTimeZones();
                this.currentTimeZone = timeZones.findTimeZoneByLocalId(tzId);
                if (this.currentTimeZone == null)
                    this.currentTimeZone = new SolritraTimeZone();
                timeZones = null;
            }
            
            return System.DateTime.UtcNow.AddMilliseconds(this.currentTimeZone.offset);

        }

        public int GetCurrentTimeZoneID()
        {
            log.Error("GetCurrentTimeZoneID should not be getting called");

            return 0;
        }
    }
}
