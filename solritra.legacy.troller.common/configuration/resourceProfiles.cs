using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.configuration
{
    /// <summary>
    /// The troller's rooms, as kept in the profile file and sent to and from the server.
    /// </summary>
    [XmlRoot("resourceProfiles")]
    public class resourceProfiles : List<resourceProfile>
    {
        /// <summary>
        /// Lies in the folder of INIFile.configFile.
        /// </summary>
        public static string resourceProfileDataFile
        {
            get { return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(INIFile.configFile), "LegacyTrollerProfiles.xml"); }
        }

        public resourceProfile findProfileByProfileId(long id)
        {
            return Find(profile => profile.id == id);
        }

        public resourceProfile findProfileByExternalId(string externalId)
        {
            return Find(profile => profile.externalId == externalId);
        }

        public int mappedCount
        {
            get { return FindAll(profile => profile.mapped).Count; }
        }
    }
}
