namespace solritra.legacy.troller.common.configuration
{
    /// <summary>
    /// Plugin constants
    /// </summary>
    public class PluginConstants
    {
        #region Exchange 2010 Plugin
        /// <summary>
        /// Exchange 2010 plugin
        /// </summary>
        public const string EXCHANGE_2010 = "SOLRITRAExchange2010Plugin";

        /// <summary>
        /// Exchange ews plugin
        /// </summary>
        public const string EXCHANGE_EWS = "SOLRITRAExchangeEWSPlugin";

        /// <summary>
        /// Webservice url key
        /// </summary>
        public const string WEBSERVICE_URL_KEY = "WebServiceURL";

        /// <summary>
        /// Webservice login
        /// </summary>
        public const string WEBSERVICE_LOGIN = "WebServiceLoginID";

        /// <summary>
        /// Webservice password
        /// </summary>
        public const string WEBSERVICE_PASSWORD = "WebServicePassword";

        /// <summary>
        /// Webservice domain
        /// </summary>
        public const string WEBSERVICE_DOMAIN = "WebServiceDomain";

        /// <summary>
        /// Windows authentication
        /// </summary>
        public const string WINDOWS_AUTHENTICATION = "WindowsAuthentication";

        /// <summary>
        /// Certificate authentication
        /// </summary>
        public const string CERTIFICATE_AUTHENTICATION = "CertificateAuthentication";

        /// <summary>
        /// Mapped certificate path
        /// </summary>
        public const string MAPPED_CERTIFICATE_PATH = "MappedCertificatePath";

        /// <summary>
        /// Validation Error flags
        /// </summary>
        public const string VALIDATION_ERROR_FLAGS = "ValidationErrorFlags";

        /// <summary>
        /// No SSL certificate validation
        /// </summary>
        public const string NO_SSL_CERTIFICATE_VALIDATION = "NoSSLCertificateValidation";
        #endregion

        #region PeopleCube Plugin
        /// <summary>
        /// PeopleCube plugin
        /// </summary>
        public const string PEOPLECUBE = "RMSPPCWSPlugin";
        /// <summary>
        /// PeopleCube Web Service Url
        /// </summary>
        public const string PEOPLECUBE_WEB_SERVICE_URL = "WebServiceURL";
        /// <summary>
        /// PeopleCube Web Service Login Id
        /// </summary>
        public const string PEOPLECUBE_WEB_SERVICE_LOGIN_ID = "WebServiceLoginID";
        /// <summary>
        /// PeopleCube Web Service Password
        /// </summary>
        public const string PEOPLECUBE_WEB_SERVICE_PASSWORD = "WebServicePassword";
        /// <summary>
        /// PeopleCube filtered (excluded) location ids
        /// </summary>
        public const string PEOPLECUBE_FILTERED_LOCATIONS_IDS = "FilteredLocationIDs";

        #endregion

        #region EMS plugin
        /// <summary>
        /// EMS plugin
        /// </summary>
        public const string EMS = "CALLABEX.SOLRITRA.Plugin.Scheduling.EMS";
        /// <summary>
        /// EMS Hostname
        /// </summary>
        public const string EMS_HOSTNAME = "SOLRITRA_EMSHostName";
        public const string EMS_AUTHTYPE = "AUTHTYPE";
        /// <summary>
        /// EMS Path
        /// </summary>
        public const string EMS_PATH = "SOLRITRA_EMSPath";
        /// <summary>
        /// EMS System User
        /// </summary>
        public const string EMS_SYSTEM_USER = "SystemUserName";
        /// <summary>
        /// EMS Password
        /// </summary>
        public const string EMS_PASSWORD = "SystemPassword";
        /// <summary>
        /// EMS Status
        /// </summary>
        public const string EMS_STATUS = "Status";
        /// <summary>
        /// EMS User
        /// </summary>
        public const string EMS_USER = "User";
        /// <summary>
        /// EMS group
        /// </summary>
        public const string EMS_GROUP = "Group";
        #endregion

        #region Lotus Notes / Lotus Domino Bridge plugin
        /// <summary>
        /// LotusNotes plugin
        /// </summary>
        public const string LOTUSNOTES = "SOLRITRALotusNotesPlugin";
        public const string LOTUSDOMINO = "SOLRITRALotusDominoPlugin";
        /// <summary>
        /// LotusNotes password
        /// </summary>
        public const string LOTUSNOTES_PASSWORD = "Password";
        /// <summary>
        /// LotusNotes server
        /// </summary>
        public const string LOTUSNOTES_SERVER = "DefaultServer";
        /// <summary>
        /// LotusNotes db
        /// </summary>
        public const string LOTUSNOTES_RESOURCEDB = "ResourceDB";
        public const string LOTUSNOTES_RESOURCEDB_TITLE = "ResourceDB.Title";
        public const string LOTUSNOTES_ROOM_LIST_VIEW_NAME = "RoomListView";
        public const string RESOURCE_ONLY = "ResourceOnly";
        #endregion

        #region GroupWise plugin
        /// <summary>
        /// GroupWise plugin
        /// </summary>
        public const string GROUPWISE = "SOLRITRANovellGroupWisePlugin";
        /// <summary>
        /// GroupWise mailbox
        /// </summary>
        public const string GROUPWISE_MAILBOX = "Mailbox";
        /// <summary>
        /// GroupWise password
        /// </summary>
        public const string GROUPWISE_PASSWORD = "Password";
        #endregion

        #region Planon plugin
        /// <summary>
        /// Planon plugin
        /// </summary>
        public const string PLANON = "SOLRITRAPlanonEnterprisePlugin";
        /// <summary>
        /// PlanonEnterprise Web Service Url
        /// </summary>
        public const string PLANON_WEB_SERVICE_URL = "WebServiceURL";
        /// <summary>
        /// PlanonEnterprise Web Service Login Id
        /// </summary>
        public const string PLANON_WEB_SERVICE_LOGIN_ID = "WebServiceLoginID";
        /// <summary>
        /// PlanonEnterprise Web Service Password
        /// </summary>
        public const string PLUGIN_WEB_SERVICE_PASSWORD = "WebServicePassword";

        /// <summary>
        /// PlanonEnterprise Web Service verified (password)
        /// </summary>
        public const string PLUGIN_WEB_SERVICE_VERIFIED = "WebServiceRootVerified";

        /// <summary>
        /// Constant for Space Unit ID (both space and unit code)
        /// </summary>
        public const string ROOM_SETTING_SPACEUNIT_ID = "SpaceUnitID";

        /// <summary>
        /// Constant for the space unit name
        /// </summary>
        public const string ROOM_SETTING_SPACEUNIT_NAME = "SpaceUnitName";
        /// <summary>
        /// Constant for the space unit property id
        /// </summary>
        public const string ROOM_SETTING_SPACEUNIT_PROPERTY_ID = "SpaceUnitPropertyID";
        #endregion

        #region R25 plugin
        /// <summary>
        /// R25 plugin
        /// </summary>
        public const string R25 = "RMSR25Plugin";

        /// <summary>
        /// R25 Host URL
        /// </summary>
        public const string R25_HOST_URI = "R25WebServiceUrl";

        /// <summary>
        /// R25 system user name
        /// </summary>
        public const string R25_USER_NAME = "SystemUserName";

        /// <summary>
        /// R25 system password
        /// </summary>
        public const string R25_PASSWORD = "SystemPassword";

        /// <summary>
        /// R25 space Xml name
        /// </summary>
        public const string R25_SPACE_XML = "spaces.xml";

        
        #endregion
        #region SOLRITRA Update constants
        /// <summary>
        /// SOLRITRA registry key
        /// </summary>
        public const string SOLRITRA_REGISTRY_KEY = "SOFTWARE\\CALLABEX Corp.\\SOLRITRA";
        #endregion
    }
}
