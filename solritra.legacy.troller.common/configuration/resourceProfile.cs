using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.configuration
{
    /// <summary>
    /// One room of the troller: the server's resource profile plus what the troller keeps of it
    /// locally (mapped flag, last troll time and the plugin's location settings).
    /// </summary>
    [XmlRoot("resourceProfile")]
    public class resourceProfile
    {
        public long id { get; set; }

        public string externalId { get; set; } = "";

        public string friendlyName { get; set; } = "";

        public bool mapped { get; set; }

        public DateTime lastTroll { get; set; }

        /// <summary>
        /// The room's time zone offset in milliseconds.
        /// </summary>
        public long locationTimezoneOffset { get; set; }

        [XmlArray("locationSettings")]
        [XmlArrayItem("locationSetting")]
        public List<locationSetting> locationSettings { get; set; } = new List<locationSetting>();

        /// <summary>
        /// Returns null when the key is absent, so that callers fall back to their default.
        /// </summary>
        public string getLocationSetting(string key)
        {
            locationSetting setting = locationSettings.Find(s => s.key == key);
            return setting == null ? null : setting.value;
        }

        public void setLocationSetting(string key, string value)
        {
            locationSetting setting = locationSettings.Find(s => s.key == key);
            if (setting == null)
            {
                setting = new locationSetting();
                setting.key = key;
                locationSettings.Add(setting);
            }
            setting.value = value;
        }

        /// <summary>
        /// Clears the location settings that the named plugin stored for this room.
        /// </summary>
        public void resetLocationSettings(string pluginName)
        {
            locationSettings.Clear();
        }
    }

    public class locationSetting
    {
        [XmlAttribute]
        public string key { get; set; }

        [XmlText]
        public string value { get; set; }
    }
}
