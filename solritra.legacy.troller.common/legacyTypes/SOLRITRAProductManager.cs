/*
 * Describes the product to the host through the IRMSProductManager interface, using fixed identity
 * values set as field initializers. The fields are never reassigned and the properties have no
 * setters, so each instance always reports the same name, key, description, version text and zero
 * ids.
 */
using System;

namespace solritra.legacy.troller.common.legacyTypes
{
    public class SOLRITRAProductManager : IRMSProductManager
    {
        #region Constructor

        public SOLRITRAProductManager()
        {
        }

        #endregion Constructor

        #region Parameters

        /// <summary>
        /// Both numeric ids start at zero and are exposed only through getters, so ProductID and
        /// WebUpdateID always return zero.
        /// </summary>
        private long productID = 0;
        private long webUpdateID = 0;
        private string name = "SOLRITRA Enterprise Legacy Troller";
        /// <summary>
        /// Key and ShortName hold the same text, so callers that use either one get an identical
        /// value.
        /// </summary>
        private string key = "SOLRITRAEnterpriseLegacyTroller";
        private string shortName = "SOLRITRAEnterpriseLegacyTroller";
        private string displayName = "SOLRITRA Enterprise Legacy Troller";
        private string description = "Troller for SOLRITRA Enterprise via SOLRITRA 3 scheduling plugins";
        private string version = "4.1";
        private string versionDate = "2012-07-04";

        #endregion Parameters

        #region Properties

        public string Name
        {
            get { return name; }
        }

        public string Logo
        {
            get { return ""; }
        }

        public string Key
        {
            get { return key; }
        }

        public string ShortName
        {
            get { return shortName; }
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        public string Description
        {
            get { return description; }
        }

        public string Version
        {
            get { return version; }
        }

        public string VersionDate
        {
            get { return versionDate; }
        }

        public long ProductID
        {
            get { return productID; }
        }

        public long WebUpdateID
        {
            get { return webUpdateID; }
        }

        #endregion Properties
    }
}
