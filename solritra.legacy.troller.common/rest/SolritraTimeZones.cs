/*
 * Keeps the list of time zones and loads it from, or saves it to, an XML file under the common
 * application data folder. The file path is built from the "configPath" app setting. readTimeZones
 * always returns a list, which is empty when the file can't be read. writeTimeZones reports
 * through its return value whether the save succeeded. nextId gives the local id to use for a
 * newly added zone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Configuration;
using System.IO;
using RestSharp;
using log4net;
using solritra.legacy.troller.common.misc;

namespace solritra.legacy.troller.common.rest
{
    /// <summary>
    /// The list itself is the XML root "solritraTimeZones"; each item is written as a child
    /// element.
    /// </summary>
    [XmlRoot("solritraTimeZones")]
    public class SolritraTimeZones : List<SolritraTimeZone>
    {
        protected static readonly ILog log = LogManager.GetLogger("TimeZones");

        public SolritraTimeZones() : base()
        {
        }

        /// <summary>
        /// Uses List.Find, so it returns the first zone whose id equals the argument, or the
        /// default value when none matches.
        /// </summary>
        public SolritraTimeZone findTimeZoneById(string id)
        {
            return this.Find(new Predicate<SolritraTimeZone>(
                delegate(SolritraTimeZone zone)
                {
                    return (zone.id == id);
                }));
        }

        /// <summary>
        /// Returns the first match by localId, or the default value when no zone has it.
        /// </summary>
        public SolritraTimeZone findTimeZoneByLocalId(long localId)
        {
            return Find(new Predicate<SolritraTimeZone>(
                delegate(SolritraTimeZone zone)
                {
                    return zone.localId == localId;
                }));
        }

        /// <summary>
        /// Returns one more than the largest localId, counting from a floor of 0. An empty list
        /// gives 1, ids 3 and 7 give 8, and a list with only negative ids gives 1.
        /// </summary>
        public long nextId
        {
            get
            {
                long nextId = 0;

                if (this.Count > 0)
                {
                    foreach (SolritraTimeZone tz in this)
                    {
                        if (tz.localId > nextId)
                        {
                            nextId = tz.localId;
                        }
                    }
                }

                nextId++;

                return nextId;
            }
        }

        /// <summary>
        /// The path is rebuilt on every access, so a change to the configPath setting affects later
        /// reads and writes.
        /// </summary>
        public static string SolritraTimeZoneDataFile
        {
            get
            {
                return System.IO.Path.Combine(
                    System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.CommonApplicationData),
                    Convert.ToString(ConfigurationManager.AppSettings["configPath"]),
                    "LegacyTrollerTZ.xml");
            }
        }

        public static SolritraTimeZones readTimeZones()
        {
            SolritraTimeZones zones = null;

            try
            {
                zones = XMLFileSerializer.DeserializeFromXML<SolritraTimeZones>(SolritraTimeZoneDataFile);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            // This covers both a failed read and a deserializer that returns null, so the method
            // always returns a list.
            if (null == zones)
            {
                zones = new SolritraTimeZones();
            }

            return zones;
        }

        public bool writeTimeZones()
        {
            bool success = false;

            try
            {
                XMLFileSerializer.SerializeToXML<SolritraTimeZones>(this, SolritraTimeZoneDataFile);
                // This line is reached only if the serializer returns without throwing. Any
                // exception instead leaves the result false after logging.
                success = true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            return success;
        }
    }
}
