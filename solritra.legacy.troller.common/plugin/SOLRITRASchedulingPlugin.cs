/*
 * Hosts one scheduling plugin, created by name through COM and called through the CLateBinding
 * wrapper in boundPlugin, and is passed to that plugin as its IRMSPluginHost so the plugin can
 * call back in. The host drives the plugin's lifecycle (initialize, register,
 * beginTrollingProcess, processAppointments per room, endTrollingProcess, releasePlugin), and
 * almost every member reads boundPlugin directly, so initialize must succeed first. Appointments
 * the plugin reports become BookingDto objects raised through profileUpdateEvent with the room id.
 * Lookups, counts, deletions and mail go through a REST client that normally lives from
 * beginTrollingProcess to endTrollingProcess. Global settings go to the INI file's plugin section,
 * and per-room settings go to the resource profiles handed in through profiles.
 */
namespace solritra.legacy.troller.common.plugin
{
    using System;
    using System.Runtime.InteropServices;
    using solritra.legacy.troller.common.legacyTypes;
    using solritra.legacy.troller.common.misc;
    using solritra.legacy.troller.common.rest;
    using System.Net;

    /// <summary>
    /// AutoDual exposes the public members to COM clients as a dual interface, and the ProgId lets
    /// them create this host by that name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), 
     ComVisible(true), 
     ProgId("SOLRITRATroller.SOLRITRASchedulingPlugin")]
    public class SOLRITRASchedulingPlugin : IRMSPluginHost
    {

        /// <summary>
        /// AddAppointment, ModifyAppointment, ModifyAppointment_old and DeleteAppointment invoke
        /// the event with no null check, so a subscriber must be attached before the plugin reports
        /// appointments.
        /// </summary>
        public delegate void ProfileUpdated(long profileId, BookingDto booking);
        public event ProfileUpdated profileUpdateEvent;

        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger("PluginHost");

        private SOLRITRAProductManager productManager = new SOLRITRAProductManager();
        private SOLRITRATimeManager timeManager = new SOLRITRATimeManager();
        private SOLRITRARoomManager roomManager = new SOLRITRARoomManager();
        /// <summary>
        /// Set only after instantiatePlugin succeeds in initialize; it is used only in log
        /// messages.
        /// </summary>
        private String _pluginName = "";

        /// <summary>
        /// Null until initialize creates the plugin, and again after releasePlugin or after a
        /// failed initialize, because instantiatePlugin clears it through its ref argument.
        /// </summary>
        private solritra.legacy.troller.common.misc.CLateBinding boundPlugin;
        /// <summary>
        /// Built by createTrollCycleRestClient and cleared by releaseTrollCycleRestClient;
        /// GetAppointment creates a temporary one when it is null, while the other REST-backed
        /// methods require it to exist.
        /// </summary>
        private solritra.legacy.troller.common.rest.SOLRITRARestClient trollCycleRestClient;

        private solritra.legacy.troller.common.configuration.resourceProfiles _profiles = new solritra.legacy.troller.common.configuration.resourceProfiles();
        public solritra.legacy.troller.common.configuration.resourceProfiles profiles
        {
            // Write-only: the room manager's rooms are cleared before it receives the new list, so
            // it starts from an empty set for the replaced profiles.
            set
            {
                _profiles = value;

                roomManager.ClearRooms();
                roomManager.profiles = _profiles;
            }
        }

        private bool registered;
        private bool _abort;
        private bool _trollInProgress = false;
        /// <summary>
        /// Set when GetAppointment gets a status other than OK or NotFound, and cleared at the
        /// start of every GetAppointment call; AddAppointment is the only method that reads it.
        /// </summary>
        private bool solritraCommunicationError = false;
        public bool trollInProgress{
            get { return _trollInProgress; }
        }


        private bool _solritraProfileError = false;



        private bool _smtpEnabled;
        

        private solritra.legacy.troller.common.configuration.INIFile iniFile;
        
        /// <summary>
        /// The INI file is opened at construction and shared by the setting methods, registration
        /// and REST client creation.
        /// </summary>
        public SOLRITRASchedulingPlugin()
        {
            this.iniFile = new solritra.legacy.troller.common.configuration.INIFile(solritra.legacy.troller.common.configuration.INIFile.configFile);
        }

        #region Public Methods
        public bool Registered
        {
            get { return registered; }
            set { registered = value; }
        }

        public bool solritraProfileError
        {
            get { return _solritraProfileError;  }
            set { _solritraProfileError = value;  }
        }

        /// <summary>
        /// Each call assigns a new client to the field, so callers pair it with
        /// releaseTrollCycleRestClient; if the max delete segment key is missing, the string "1500"
        /// is passed on.
        /// </summary>
        private void createTrollCycleRestClient()
        {
            String solritra_url = iniFile.GetValue(solritra.legacy.troller.common.configuration.INIFile.CONFIGURATION_SECTION, solritra.legacy.troller.common.configuration.INIFile.SOLRITRA_URL);
            String solritra_user = iniFile.GetValue(solritra.legacy.troller.common.configuration.INIFile.CONFIGURATION_SECTION, solritra.legacy.troller.common.configuration.INIFile.SOLRITRA_USER);
            String solritra_password = iniFile.GetValue(solritra.legacy.troller.common.configuration.INIFile.CONFIGURATION_SECTION, solritra.legacy.troller.common.configuration.INIFile.SOLRITRA_PASSWORD);
            String trollerId    = iniFile.GetValue(solritra.legacy.troller.common.configuration.INIFile.CONFIGURATION_SECTION, solritra.legacy.troller.common.configuration.INIFile.SOLRITRA_TROLLER_ID);
            String maxDeleteSegment = iniFile.GetValue(solritra.legacy.troller.common.configuration.INIFile.CONFIGURATION_SECTION, solritra.legacy.troller.common.configuration.INIFile.SOLRITRA_MAX_DELETE_SEGMENT, "1500");

            trollCycleRestClient = new solritra.legacy.troller.common.rest.SOLRITRARestClient();
            trollCycleRestClient.Initialize(solritra_url, solritra_user, solritra_password, trollerId, maxDeleteSegment);
        }

        /// <summary>
        /// Calls cleanup and nulls the field, so a later GetAppointment knows it must build a
        /// temporary client; a second call does nothing.
        /// </summary>
        private void releaseTrollCycleRestClient(){
            if (trollCycleRestClient != null)
            {
                trollCycleRestClient.cleanup();
                trollCycleRestClient = null;
            }
        }
        /// <summary>
        /// Reads Name from the bound plugin on every call. For example, when Name equals
        /// EXCHANGE_EWS the result is ';', and for a plugin not in the three-way test it is ','.
        /// </summary>
        private char getAttendeeSeparator()
        {
            char separator = ',';
            if(Name == solritra.legacy.troller.common.configuration.PluginConstants.EXCHANGE_2010 || Name == solritra.legacy.troller.common.configuration.PluginConstants.EXCHANGE_EWS || Name == solritra.legacy.troller.common.configuration.PluginConstants.PEOPLECUBE)
            {
                separator = ';';
            }
            return separator;
        }
        /// <summary>
        /// Returns 0 on success, and -2 when the ProgID is not registered or creating the object
        /// threw. The plugin argument is non-null only when the result is 0. CreateObject activates
        /// by ProgID on Windows, and elsewhere creates the class whose ProgId attribute fits from
        /// an assembly in the program's folder.
        /// </summary>
        private int instantiatePlugin(string pluginName, ref solritra.legacy.troller.common.misc.CLateBinding plugin)
        {
            // Clearing the ref argument first means that, when initialize passes boundPlugin, a
            // failed attempt leaves the host with no bound plugin.
            plugin = null;
            log.Debug("Trying to instantiate " + pluginName + " as an SOLRITRA Scheduling Plugin");

            // The COM ProgID is the plugin name followed by ".SCHPlugin". For example,
            // "SOLRITRAExchangeEWSPlugin" becomes "SOLRITRAExchangeEWSPlugin.SCHPlugin".
            string scheduleplugin = pluginName + ".SCHPlugin";
            try
            {
                object boundObject = Microsoft.VisualBasic.Interaction.CreateObject(scheduleplugin, "");
                plugin = new solritra.legacy.troller.common.misc.CLateBinding(boundObject);
                return 0;
            }
            catch (Exception e)
            {
                log.Error("Error instantiating plugin: " + pluginName + ":  " + e.Message);
                return -2;
            }
        }

        //---------------------------------------------------------------
        // Client_API says: The client API will do this as part of the shutdown process; only SOLRITRA
        // modules that programmatically unload plug-ins need to call this function.
        //---------------------------------------------------------------
        public void releasePlugin()
        {
            log.Debug("Releasing plugin: " + _pluginName);

            if (boundPlugin != null)
            {
                // Terminate is invoked while the wrapper is still bound, and only then is the COM
                // reference released and the returned count logged.
                terminate();
                int iRefs = boundPlugin.releaseComObject();
                log.Info("Releasing "+_pluginName+" returned "+ iRefs);
            }

            boundPlugin = null;

            // Collect followed by WaitForPendingFinalizers makes the runtime finish collecting and
            // finalizing the released objects before this method returns.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            log.Debug("Plugin released\n");

        }
        #endregion


#region IRMSPluginHost Implementation

        public bool SMTPEnabled
        {
            get { return _smtpEnabled;  }
            set { _smtpEnabled = value;  }
        }

        public bool IsMappingVisible
        {
            get { return false; }
        }

        public string Owner
        {
            get { return "SOLRITRA Enterprise"; }
        }

        public bool Abort
        {
            get { return _abort;  }
            set { _abort = value;  }
        }

        /// <summary>
        /// Key and stored value are trimmed, a null Value is stored as "", and the result is always
        /// true. For example, (" Host ", " srv ") stores key "Host" with value "srv". The value is
        /// logged only when Encrypt is false, so plaintext of encrypted settings is not logged.
        /// </summary>
        public bool SaveSetting(string KeyName, Object Value, bool Encrypt = false)
        {
            if (!Encrypt)
            {
                if (Value != null)
                {
                    log.Debug("SaveSetting: (" + KeyName + ") Value=" + Value.ToString());
                }
                else
                {
                    log.Debug("SaveSetting: (" + KeyName + ") NO Value");
                }
            }

            KeyName = KeyName.Trim();
            string valString = Value != null ? Value.ToString() : "";
            // An empty value is stored unencrypted, which matches LoadSetting, where an empty
            // result is never decrypted.
            if (Encrypt && valString != "")
            {
                valString = solritra.legacy.troller.common.misc.Encryption.Encrypt(valString);
            }
            iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, KeyName, valString.Trim());

            return true;
        }

        public bool SaveSetting(string KeyName, Object Value)
        {
            log.Debug("SaveSetting_2");
            return SaveSetting(KeyName, Value, false);
        }

        /// <summary>
        /// A null default becomes "". The key is trimmed like in SaveSetting. When Encrypt is true,
        /// a missing key returns the default passed through Decrypt, so encrypted reads need an
        /// empty default or one that is itself encrypted.
        /// </summary>
        public string LoadSetting(string KeyName, Object DefaultValue = null, bool Encrypt = false)
        {
            if (DefaultValue == null)
            {
                DefaultValue = "";
            }

            KeyName = KeyName.Trim();
            string retVal = iniFile.GetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, KeyName, DefaultValue.ToString());
            if (Encrypt && retVal != "")
            {
                retVal = solritra.legacy.troller.common.misc.Encryption.Decrypt(retVal);
            }


            if (!String.IsNullOrEmpty(retVal) && !Encrypt)
            {
                log.Debug("LoadSetting: (" + KeyName + ") Value=" + retVal.ToString());
            }

            return retVal;

        }
        public string LoadSetting(string KeyName, Object DefaultValue)
        {
            return LoadSetting(KeyName, DefaultValue, false);
        }

        /// <summary>
        /// Writes an empty value rather than removing the key. The key is not trimmed here, so
        /// callers must pass it as SaveSetting stored it.
        /// </summary>
        public bool ClearSetting(string KeyName)
        {
            log.Debug("ClearSetting");
            iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, KeyName, "");
            return true;
        }

        /// <summary>
        /// Finds the profile by id and returns false when there is none. Value must not be null,
        /// since its ToString is called.
        /// </summary>
        public bool SaveRoomSetting(int RoomID, string KeyName, string Value, bool Encrypt = false)
        {
            log.Debug("SaveRoomSetting"); 

            solritra.legacy.troller.common.configuration.resourceProfile profile = _profiles.findProfileByProfileId(RoomID);
            if (profile == null)
            {
                log.Error("Unable to find resource profile for location: " + RoomID.ToString());
                return false;
            }

            // The "configured" key, in any letter case, also sets profile.mapped. For example,
            // "True" gives true, while "yes" fails TryParse and gives false. The text is still
            // stored as a location setting below.
            if (KeyName.ToLower() == "configured")
            {
                bool state = false;
                Boolean.TryParse(Value, out state);
                profile.mapped = state;
            }

            string valString = Value.ToString();
            if (Encrypt && valString != "")
            {
                valString = solritra.legacy.troller.common.misc.Encryption.Encrypt(valString);
            }

            profile.setLocationSetting(KeyName, valString);

            return true;
        }


        public bool SaveRoomSetting(int RoomID, string KeyName, string Value)
        {
            log.Debug("SaveRoomSetting_2");
            return SaveRoomSetting(RoomID, KeyName, Value, false);
        }

        /// <summary>
        /// Returns "" rather than DefaultValue when there are no profiles or no profile has this
        /// id. A stored empty or missing value yields DefaultValue undecrypted, or the stored null
        /// or "" when no default is given. Only non-empty stored values are decrypted.
        /// </summary>
        public string LoadRoomSetting(int RoomID, string KeyName, string DefaultValue = null, bool Encrypt = false)
        {
            if (_profiles.Count <= 0)
            {
                log.Warn("No resource profiles detected.");
                return "";
            }

            //this is the table with all the configuration.
            solritra.legacy.troller.common.configuration.resourceProfile profile = _profiles.Find(rsrc => (rsrc.id == RoomID));
            if (profile == null)
            {
                log.Warn("Unable to find resource profile for location: " + RoomID.ToString());
                return "";
            }
                                        
            // "configured" is answered from profile.mapped as "True" or "False", ignoring the
            // stored setting and the Encrypt flag.
            if (KeyName.ToLower() == "configured")
            {
                return profile.mapped.ToString();
            }
            else
            {

                string retVal = profile.getLocationSetting(KeyName);
                

                if (retVal == null || retVal.Length < 1)
                {
                    if (DefaultValue != null)
                    {
                        retVal = DefaultValue.ToString();
                    }
                }
                else
                {
                    if (Encrypt && retVal != "")
                    {
                        retVal = solritra.legacy.troller.common.misc.Encryption.Decrypt(retVal);
                    }
                }

                return retVal;
            }

        }    

        public string LoadRoomSetting(int RoomID, string KeyName, string DefaultValue)
        {
            return LoadRoomSetting(RoomID, KeyName, DefaultValue, false);
        }



        #region Debug Methods

        /// <summary>
        /// Enum.ToObject accepts any short, including values the enum does not define. Those fall
        /// to the default case and are logged at Debug.
        /// </summary>
        public bool DebugPost(short MessageType, string Message, int Extended = 0)
        {

            solritra.legacy.troller.common.legacyTypes.SOLRITRADebugMessageType msgType = (SOLRITRADebugMessageType)Enum.ToObject(typeof(SOLRITRADebugMessageType), MessageType);
            return DebugPost(msgType, Message, Extended);
        }


        public bool DebugPost(short MessageType, string Message)
        {
            log.Debug("DebugPost_2");
            solritra.legacy.troller.common.legacyTypes.SOLRITRADebugMessageType msgType = (SOLRITRADebugMessageType)Enum.ToObject(typeof(SOLRITRADebugMessageType), MessageType);
            return DebugPost(msgType, Message, 0);
        }

        /// <summary>
        /// Error, Warning and Attention go to the matching log levels, and every other value goes
        /// to Debug; the result is always true.
        /// </summary>
        private bool DebugPost(SOLRITRADebugMessageType MessageType, string Message, int Extended)
        {
            switch (MessageType)
            {
                case SOLRITRADebugMessageType.Error:
                    log.Error(Message);
                    break;

                case SOLRITRADebugMessageType.Warning:
                    log.Warn(Message);
                    break;

                case SOLRITRADebugMessageType.Attention:
                    log.Info(Message);
                    break;

                default:
                    log.Debug(Message);
                    break;
            }

            return true;
        }




        #endregion

        #region Appointment Methods

        /// <summary>
        /// Skipped while the last GetAppointment saw a communication error. Any exception,
        /// including one thrown by an event handler, is logged and swallowed, so the plugin sees no
        /// failure.
        /// </summary>
        public void AddAppointment(solritra.legacy.troller.common.legacyTypes.IRMSAppointment iAppt)
        {
            try
            {
                if (solritraCommunicationError)
                {
                    log.Warn("    AddAppointment failed. Communication Error with the SOLRITRA Server has been detected.");
                    return;
                }
                // The cast needs the concrete SOLRITRAAppointment type. Any other implementation
                // throws, and the exception is caught below and logged as an error.
                solritra.legacy.troller.common.legacyTypes.SOLRITRAAppointment appt = (solritra.legacy.troller.common.legacyTypes.SOLRITRAAppointment)iAppt;
                log.Debug("   AddAppointment in Troller: " + appt.idRoomID + "-" + appt.idSCHAppointmentID);
                // The separator and plugin name are read from the bound plugin on each
                // appointment.
                BookingDto dto = new BookingDto(appt, getAttendeeSeparator(),Name);
                dto.operation = PluginToSOLRITRAOperation.Add;
              
                profileUpdateEvent(appt.idRoomID, dto);

            }
            catch(Exception e)
            {
                log.Error("Exception in AddAppointment" + e.Message);
            }
        }

        /// <summary>
        /// Filled by GetAppointment through its out argument, compared in isModified, and set to
        /// null by ModifyAppointment_old and DeleteAppointment.
        /// </summary>
        BookingDto currentBooking;
        /// <summary>
        /// Requires GetAppointment to have loaded currentBooking first. Both DTOs get the same
        /// separator before CompareTo, and any non-zero result counts as a change.
        /// </summary>
        private bool isModified(SOLRITRAAppointment appt)
        {
            currentBooking.attendeeSeparator = getAttendeeSeparator();
            //Check if the data in the MetaData fields has changed.
            BookingDto booking = new BookingDto(appt,getAttendeeSeparator(),Name);
            
            return booking.CompareTo(currentBooking) != 0;
        }
        /// <summary>
        /// Always sends an Update without comparing to currentBooking, and leaves currentBooking as
        /// it is. Exceptions are logged and swallowed.
        /// </summary>
        public void ModifyAppointment(solritra.legacy.troller.common.legacyTypes.IRMSAppointment iAppt)
        {
            try
            {
                SOLRITRAAppointment appt = (SOLRITRAAppointment)iAppt;
                log.Debug("   ModifyAppointment in Troller: " + appt.idRoomID + "-" + appt.idSCHAppointmentID);
                BookingDto dto = new BookingDto(appt, getAttendeeSeparator(), Name);
                dto.operation = PluginToSOLRITRAOperation.Update;

                profileUpdateEvent(appt.idRoomID, dto);
            }
            catch (Exception e)
            {
                log.Error("Exception in ModifyAppointment" + e.Message);
            }
            
        }
        /// <summary>
        /// Sends an Update only when isModified reports a difference, then clears currentBooking in
        /// either branch. It has no try/catch, so a null currentBooking or a cast failure reaches
        /// the caller.
        /// </summary>
        public void ModifyAppointment_old(solritra.legacy.troller.common.legacyTypes.IRMSAppointment iAppt)
        { 

            SOLRITRAAppointment appt = (SOLRITRAAppointment)iAppt;
            if (isModified(appt))
            {
                log.Debug("   ModifyAppointment: " + appt.idRoomID + "-" + appt.idSCHAppointmentID);
                BookingDto dto = new BookingDto(appt, getAttendeeSeparator(), Name);
                
                dto.operation = PluginToSOLRITRAOperation.Update;

                profileUpdateEvent(appt.idRoomID, dto);
            }
            else
            {
                log.Debug("   ModifyAppointment: No discernable difference, will not modify. ExternalID: " + appt.idSCHAppointmentID);
            }

            currentBooking = null;
        }
        /// <summary>
        /// Always returns true. A normal id becomes the booking key "room-id": for example, room 12
        /// and "ABC" give "12-ABC", the same key GetAppointment and UpdateAppointmentTrollTime use.
        /// </summary>
        public bool DeleteAppointment(string externalAppointmentID, long roomId)
        {
            log.DebugFormat("   DeleteAppointment:  extId = {0}, roomId = {1} ",externalAppointmentID, roomId);
            BookingDto dto = new BookingDto();
            dto.operation = PluginToSOLRITRAOperation.Delete;
            // This id form is comma-separated: part 1 is the event id and part 2 a tick count that
            // is converted to Java milliseconds. Fewer than three parts, or non-numeric ticks,
            // throw out of this method.
            if (externalAppointmentID.StartsWith("DELETED-OCCURRENCE"))
            {
                dto.externalBookingId = "DELETED-OCCURRENCE";
                //This is a special encoding for deleted occurrences.

                string[] idarray = externalAppointmentID.Split(",".ToCharArray());
                dto.eventDto.externalEventId = idarray[1];
                dto.startDateTimeMillis = TimeConversions.ConvertTicksToJavaMillis(Convert.ToInt64(idarray[2]));


            }
            else
            {
                dto.externalBookingId = roomId + "-" + externalAppointmentID;
                dto.eventDto.externalEventId = externalAppointmentID;
            }
            profileUpdateEvent(roomId, dto);

            currentBooking = null;
            return true;
        }
        
        
        /// <summary>
        /// Returns the concrete SOLRITRAAppointment type that AddAppointment and ModifyAppointment
        /// cast to.
        /// </summary>
        public IRMSAppointment CreateAppointment()
        {
            return new SOLRITRAAppointment();
        }

        /// <summary>
        /// Works outside a troll cycle by creating a client for this one call and releasing it
        /// afterwards. Both not-found and failure return null; only failure sets the two error
        /// flags, which is how callers can tell them apart.
        /// </summary>
        public solritra.legacy.troller.common.legacyTypes.IRMSAppointment GetAppointment(string externalAppointmentID, Int64 roomId)
        {
            SOLRITRAAppointment appt = new SOLRITRAAppointment();

            // Cleared before each lookup, so the flag always describes the most recent
            // GetAppointment.
            solritraCommunicationError = false;

            bool tempCreated = false;
            if (trollCycleRestClient == null)
            {
                createTrollCycleRestClient();
                tempCreated=true;
            }

            // The booking stored in currentBooking here is the baseline that isModified later
            // compares against.
            HttpStatusCode status = trollCycleRestClient.getBookingByExternalId(roomId+"-"+externalAppointmentID, out currentBooking);
            if (tempCreated)
            {
                releaseTrollCycleRestClient();
            }
            if (status == System.Net.HttpStatusCode.NotFound)
            {
                log.Debug("GetAppointment(" + roomId + ") Not Found: " + externalAppointmentID);
                return null;
            }
            else if (status == System.Net.HttpStatusCode.OK)
            {
                // The separator is set before conversion, so attendees are split the same way the
                // plugin joins them.
                currentBooking.attendeeSeparator = getAttendeeSeparator();
                appt = currentBooking.toSOLRITRAAppointment();
                // The long room id is cast to int; in the default unchecked context, ids above
                // int.MaxValue wrap.
                appt.idRoomID = (int)roomId;
                return appt;
            }
            else
            {
                log.Error("GetAppointment("+roomId+") getBookingByExternalId(in getAppt) return status of: " + status.ToString() + " for  " + externalAppointmentID);
                // solritraCommunicationError is cleared at the next lookup. _solritraProfileError stays set
                // until something assigns solritraProfileError.
                solritraCommunicationError = true;
                _solritraProfileError = true;
                return null;
            }
        }

        /// <summary>
        /// Requires the troll-cycle client, since unlike GetAppointment it creates none. Only
        /// whether SQLConditional is non-null matters: it selects the room-specific count, and its
        /// text is ignored.
        /// </summary>
        public int AppointmentCount(int RoomID, DateTime ExpiryDate, string SQLConditional = null)
        {
            bool isRoomSpecific = false;
            if (SQLConditional != null) { isRoomSpecific = true;}
            
            int count = (int)trollCycleRestClient.getBookingCountForResourceProfile(RoomID, ExpiryDate, isRoomSpecific);
            log.Debug("AppointmentCount: profileId: " + RoomID + " -- expiry: " + ExpiryDate + " returned " + count);
            return count;
        }

        public int AppointmentCount(int RoomID, DateTime ExpiryDate)
        {
            log.Debug("AppointmentCount_2");
            return AppointmentCount(RoomID, ExpiryDate, null);
        }

        /// <summary>
        /// Returns 0 when GetAppointment finds nothing or fails, 1 when the touch succeeds, and -1
        /// when it fails. The lookup also refreshes currentBooking and the communication flag.
        /// </summary>
        public int UpdateAppointmentTrollTime(int RoomID, string SCHAppointmentID, DateTime TimeStamp)
        {
            log.Debug("UpdateAppointmentTrollTime: " + RoomID + "-" + SCHAppointmentID + " -- " + TimeStamp);
            solritra.legacy.troller.common.legacyTypes.SOLRITRAAppointment appt = (SOLRITRAAppointment)GetAppointment(SCHAppointmentID,RoomID);

            if (appt == null) { return 0; }


            if (trollCycleRestClient.touchBooking(RoomID.ToString()+"-"+SCHAppointmentID, TimeStamp))
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// The cutoff sent to the server is five minutes earlier than the given time; for example,
        /// 10:00 becomes 09:55. The long count is cast to int.
        /// </summary>
        public int RemoveOldAppointments(int RoomID, DateTime TimeStamp)
        {
            TimeStamp = TimeStamp.AddMinutes(-5);
            log.Debug("RemoveOldAppointments: " + RoomID + " -- " + TimeStamp);
            long nRemoved = trollCycleRestClient.deleteBookingsForResourceProfileAndDate(RoomID, TimeStamp);

            return (int)nRemoved;
        }

        #endregion

        #region Email Methods
        /// <summary>
        /// Uses the troll-cycle client, so it needs beginTrollingProcess to have run.
        /// </summary>
        public bool SendEmail (string MessageTo, string MessageCC, string Subject, string Message)
        {
            return trollCycleRestClient.sendEmail(MessageTo, MessageCC, Subject, Message);
        }
        #endregion


        #region Utility Methods

        /// <summary>
        /// Method used at runtime to encode the passed text to ensure SQL query conformance
        /// </summary>
        /// <param name="sValue">The passed text to be encoded</param>
        /// <returns></returns>
        public string EncodeSQLString(String sValue)
        {
            // Returns the text unchanged.
            return sValue;
        }

        /// <summary>
        /// Method used at runtime to encode the passed date to ensure SQL query conformance
        /// </summary>
        /// <param name="dtDate">The passed date to be encoded</param>
        /// <returns></returns>
        public String EncodeSQLDate(DateTime dtDate)
        {
            // DateTime.ToString uses the current culture's general format.
            return dtDate.ToString();
        }

        /// <summary>
        /// Method used at runtime to encode the passed boolean to ensure SQL query conformance
        /// </summary>
        /// <param name="bState">The passed boolean to be encoded</param>
        /// <returns></returns>
        public String EncodeSQLBool(bool bState)
        {
            // Yields "True" or "False".
            return bState.ToString();
        }

        /// <summary>
        /// Method used at runtime to encrypt the passed string
        /// </summary>
        /// <param name="Text">The string to be encrypted</param>
        /// <returns></returns>
        public string EncryptString(string Text)
        {
            return solritra.legacy.troller.common.misc.Encryption.Encrypt(Text);
        }

        /// <summary>
        /// Method used at runtime to decrypt the passed string
        /// </summary>
        /// <param name="Cypher">The string to be decrypted</param>
        /// <returns></returns>
        public string DecryptString(string Cypher)
        {
            return solritra.legacy.troller.common.misc.Encryption.Decrypt(Cypher);
        }

        /// <summary>
        /// Method used to update the trolltime of the specified room
        /// </summary>
        /// <param name="Room">The room in question</param>
        /// <param name="Timestamp">The time of the troll</param>
        /// <returns></returns>
        public bool UpdateRoomTrollTime(solritra.legacy.troller.common.legacyTypes.IRMSRoom Room, DateTime Timestamp)
        {
            // Records the time on the profile object found by id; false when no profile has that
            // id.
            solritra.legacy.troller.common.configuration.resourceProfile profile = _profiles.findProfileByProfileId(Room.idRoomID);
            if (profile == null)
            {
                log.Error("Unable to find resource profile for location: " + Room.idRoomID.ToString());
                return false;
            }
            profile.lastTroll = Timestamp;
            return true;
        }



        /// <summary>
        /// Post a meeting through the bound plugin.
        /// </summary>
        /// <param name="Room">The room in question</param>
        /// <param name="Appointment">The appointment to be added</param>
        /// <returns></returns>
        public bool AddPostedAppointment(SOLRITRARoom Room, SOLRITRAAppointment Appointment, bool bBypassConflictCheck)
        {

            // Arguments are matched to the plugin method by position, so their order must follow
            // the plugin's signature.
            object[] args = new object[3];
            args[0] = Room;
            args[1] = Appointment;
            args[2] = bBypassConflictCheck;
            return this.boundPlugin.GetBooleanMethod("AddPostedAppointment", args);
        }

        public bool ExtendAppointment(SOLRITRARoom Room, SOLRITRAAppointment Appointment, bool SendResponse)
        {
            object[] args = new object[3];
            args[0] = Room;
            args[1] = Appointment;
            args[2] = SendResponse;
            // ExtendAppointment and EndAppointment both call the plugin's ModifyAppointment with
            // the same three arguments, so the plugin can tell them apart only from those values.
            return this.boundPlugin.GetBooleanMethod("ModifyAppointment", args);
        }

        public bool EndAppointment(SOLRITRARoom Room, SOLRITRAAppointment Appointment, bool SendResponse)
        {
            object[] args = new object[3];
            args[0] = Room;
            args[1] = Appointment;
            args[2] = SendResponse;
            return this.boundPlugin.GetBooleanMethod("ModifyAppointment", args);
        }

        #endregion

        /// <summary>
        /// Returns the wrapper, not the COM object; GetObject returns the underlying object and
        /// throws when no plugin is bound.
        /// </summary>
        public object Interface()
        {
            if (boundPlugin == null)
            {
                return null;
            }
            return boundPlugin;
        }

        public object GetObject()
        {
            log.Debug("GetObject");
            return boundPlugin.GetUnderlyingObject();
        }

        /// <summary>
        /// The external time manager for the host.
        /// </summary>
        public IRMSTimeManager TimeMgr
        {
            get { return timeManager; }
        }

        /// <summary>
        /// Contains Application Configuration Functionality provided by SOLRITRA
        /// </summary>
        public IRMSProductManager ProductManager
        {
           get { return productManager; }
        }

        /// <summary>
        /// The external room manager for the host.
        /// </summary>
        public SOLRITRARoomManager RoomMgr
        {
           get {return roomManager; }
        }

        /// <summary>
        /// Needed for restoring the mappings of Calendar Mappings
        /// </summary>
        /// <param name="oldid">The NEW external id, which is actually the original id of the plugin when it was registered</param>
        /// <param name="newid">The new id, which is the id that is currently being used</param>
        /// <param name="roomid">The room id for the mapping</param>
        /// <returns></returns>
        public bool ChangeExternalSchedulingID(string oldid, string newid, int roomid)
        {
            log.Warn("ChangeExternalSchedulingID not implemented yet");
            return false;
        }

        /// <summary>
        /// The internal name of the plugin. This is intended not to be changed after the plugin has been 
        /// developed.
        /// </summary>
        public string Name
        {
            // Each read of this and the following plugin properties is a late-bound call on
            // boundPlugin and throws when no plugin is bound.
            get { return boundPlugin.GetStringProperty("Name"); }
        }

        /// <summary>
        /// The user visible plugin name or title.
        /// </summary>
        public string DisplayName
        {
            get { return boundPlugin.GetStringProperty("DisplayName"); }
        }

        /// <summary>
        /// The user visible version number.
        /// </summary>
        public string Version
        {
            get { return boundPlugin.GetStringProperty("Version"); }
        }

        /// <summary>
        /// The user visible version date.
        /// </summary>
        public string VersionDate
        {
            get { return boundPlugin.GetStringProperty("VersionDate"); }
        }

        /// <summary>
        /// The Path to the plugin DLL
        /// </summary> 
        public string Path
        {
            get { return boundPlugin.GetStringProperty("Path"); }
        }

        /// <summary>
        /// The Instance number of the plugin (the same plugin loaded twice will have a number)
        /// </summary>
        public Int64 Instance
        {
            get { return boundPlugin.GetLongProperty("Instance"); }
        }

        /// <summary>
        /// The name of the company that created the plugin.
        /// </summary>
        public string CompanyName
        {
            get { return boundPlugin.GetStringProperty("CompanyName"); }
        }

        /// <summary>
        /// Plugin Comments.
        /// </summary>
        public string Comments
        {
            get { return boundPlugin.GetStringProperty("Comments"); }
        }

        /// <summary>
        /// A description of the plugin.
        /// </summary>
        public string Description
        {
            get { return boundPlugin.GetStringProperty("Description"); }
        }

        /// <summary>
        /// Name of the plug-in DLL file this is that the host uses to identify and load the plug-in archive
        /// </summary>
        public string DLLName
        {
            get { return boundPlugin.GetStringProperty("DLLName"); }
        }

        /// <summary>
        /// Name of the plug-in help file that can be opened with the host program.
        /// </summary>
        public string HelpFile
        {
            get { return boundPlugin.GetStringProperty("HelpFile"); }
        }

        /// <summary>
        /// Trademarked legal notices.
        /// </summary>
        public string LegalTrademarks
        {
            get { return boundPlugin.GetStringProperty("LegalTrademarks"); }
        }

        /// <summary>
        /// Indicates whether this plug-in has implemented the optional global configuration functionality.
        /// </summary>
        public bool GlobalConfigSupported
        {
            get { return boundPlugin.GetBooleanProperty("GlobalConfigSupported"); }
        }

        /// <summary>
        /// Indicates whether this plug-in requires a global configuration be completed before it can function.
        /// </summary>
        public bool GlobalConfigRequired
        {
            get { return boundPlugin.GetBooleanProperty("GlobalConfigRequired"); }
        }

        /// <summary>
        /// Legal copyright notice.
        /// </summary>
        public string LegalCopyright
        {
            get { return boundPlugin.GetStringProperty("LegalCopyright"); }
        }

        /// <summary>
        /// The most recent error description.
        /// </summary>
        public string ErrorDescription
        {
            get { return boundPlugin.GetStringProperty("ErrorDescription"); }
        }
        /// <summary>
        /// Same value as ErrorDescription; the troll methods log it after a failed plugin call.
        /// </summary>
        private string PluginError
        {
            get { return boundPlugin.GetStringProperty("ErrorDescription"); }
        }
#endregion

#region IRMSSchedulingPlugin Implementation

        /// <summary>
        /// Passes this host to the plugin's Initialize so the plugin can call back in.
        /// instantiatePlugin returns only 0 or -2. The plugin stays bound even when Initialize
        /// returns false, which lets reInitialize retry.
        /// </summary>
        public bool initialize(String pluginName)
        {
            int iRes = instantiatePlugin(pluginName, ref boundPlugin);
            if (iRes != 0)
            {
                if (iRes == -2)
                {
                    log.Error("Failed to create object: " + pluginName);
                }
                return false;
            }

            this._pluginName = pluginName;

            log.Info("Initializing: " + pluginName);
            bool bRes = boundPlugin.GetBooleanMethod("Initialize", this);

            if (bRes == true)
            {
                log.Info(String.Format("Scheduling Plugin Initialized Successfully: {0}", this.DisplayName));
            }
            else
            {
                log.Error(String.Format("Scheduling Plugin Failed To Initialize {0}:{1}", this.DisplayName, this.ErrorDescription));
            }

            return bRes;
        }

        /// <summary>
        /// Repeats Initialize on the existing object without re-creating it; false when nothing is
        /// bound.
        /// </summary>
        public bool reInitialize()
        {
            if (boundPlugin == null)
            {
                return false;
            }

            bool bRes = boundPlugin.GetBooleanMethod("Initialize", this);

            if (bRes == true)
            {
                log.Debug(String.Format("Scheduling Plugin Reinitialized Successfully: {0}", this.DisplayName));
            }
            else
            {
                log.Error(String.Format("Scheduling System Plugin Failed To reinitialize {0}:{1}", this.DisplayName, this.ErrorDescription));
            }

            return bRes;
        }

        /// <summary>
        /// releasePlugin calls this before releasing the COM reference.
        /// </summary>
        public void terminate()
        {
            if (boundPlugin == null)
            {
                return;
            }
            boundPlugin.InvokeMethod("Terminate");
        }

        /// <summary>
        /// Returns true only when preRegisterProcess succeeds and, if the plugin requires global
        /// configuration, that dialog also returns true. Exceptions become false. The Registered
        /// property is not changed here.
        /// </summary>
        public bool register()
        {
            try
            {
                if (this.preRegisterProcess())
                {
                    if (GlobalConfigRequired)
                    {
                        return this.displayGlobalConfig();
                    }
                    else
                    { 
                        return true; 
                    } 
                }
            }
            catch(Exception ex)
            {
                log.Error("register: "+ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Writes the plugin's metadata only after its Register returns true. If a property read
        /// throws partway through, the keys written before it stay in the file and the result is
        /// false.
        /// </summary>
        public bool preRegisterProcess()
        {
            try
            {
                if (boundPlugin == null) { return false;}
                if (boundPlugin.GetBooleanMethod("Register"))
                {
                    // Write the plugin properties to the plugin configuration section
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "Name", this.Name);
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "DisplayName", this.DisplayName);
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "Version", this.Version);
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "VersionDate", this.VersionDate);
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "Path", this.Path);
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "CompanyName", this.CompanyName);
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "Comments", this.Comments);
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "Description", this.Description);
                    // The extension is appended, so "Foo" is stored as "Foo.dll".
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "DLLName", this.DLLName + ".dll");
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "LegalTrademarks", this.LegalTrademarks);
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "LegalCopyright", this.LegalCopyright);
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "GlobalConfigSupported", this.GlobalConfigSupported.ToString());
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "GlobalConfigRequired", this.GlobalConfigRequired.ToString());
                    // Date and time are UTC, written in the current culture's short formats.
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "RegisteredDate", DateTime.UtcNow.ToShortDateString());
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "RegisteredTime", DateTime.UtcNow.ToShortTimeString());
                    
                    bool isRegistered = true;
                    iniFile.SetValue(solritra.legacy.troller.common.configuration.INIFile.PLUGIN_CONFIGURATION_SECTION, "Registered", isRegistered.ToString());
                    return isRegistered;
                }
            }
            catch(Exception ex)
            {
                log.Error("preRegisterProcess: "+ex.Message);
            }

            // Registration failed
            return false;
        }

        public bool unregister()
        {
            // With no plugin bound the call throws, and retVal keeps its starting value of false.
            bool retVal = false;
            try
            {
                retVal = boundPlugin.GetBooleanMethod("Unregister");
            }
            catch (Exception ex){ log.Error("Unregister: " + ex.Message); }

            return retVal;
        }

        /// <summary>
        /// False when no plugin is bound or the call throws.
        /// </summary>
        public bool displayGlobalConfig()
        {
            bool retVal = false;
            try
            {
                if (boundPlugin != null)
                {
                    retVal = boundPlugin.GetBooleanMethod("DisplayGlobalConfig");
                }
            }
            catch (Exception ex) { log.Error("DisplayGlobalConfig: " + ex.Message); }
            return retVal;
        }

        public void about()
        {
            if (boundPlugin != null)
            {
                boundPlugin.InvokeMethod("About");
            }
        }

        /// <summary>
        /// The client is created before the plugin starts, so host methods it calls during the
        /// cycle have one. It stays even when the plugin refuses, until endTrollingProcess releases
        /// it. Exceptions from the plugin call are not caught here.
        /// </summary>
        public bool beginTrollingProcess()
        {
            createTrollCycleRestClient();
            if (boundPlugin.GetBooleanMethod("BeginTrollingProcess"))
            {
                _trollInProgress = true;
            }
            else
            {
                log.Warn(PluginError);
                _trollInProgress = false;
            }
            return _trollInProgress;
        }

        /// <summary>
        /// _trollInProgress is cleared in finally whatever the plugin does; an exception counts as
        /// failure and the plugin's error text is logged.
        /// </summary>
        public bool endTrollingProcess()
        {
            bool retval = false;
            try
            {
                retval = boundPlugin.GetBooleanMethod("EndTrollingProcess");
            }
            catch(Exception e) {log.Error(e.Message);}
            finally
            {
                _trollInProgress = false;
            }
            if (!retval)
            {
                log.Error(PluginError);
            }
            
            // Released only after the plugin's EndTrollingProcess returns, so host methods it
            // calls meanwhile still have a client.
            releaseTrollCycleRestClient();
            
            return retval;
        }

        /// <summary>
        /// Expected between beginTrollingProcess and endTrollingProcess, because AppointmentCount,
        /// RemoveOldAppointments and SendEmail use the troll-cycle client without creating one.
        /// Exceptions are logged and return false.
        /// </summary>
        public bool processAppointments(SOLRITRARoom room)
        {
            log.Debug("------------------------ processAppointments for profileId: " + room.idRoomID + " ------------------------");
            bool retval = false;

            try
            {
                retval = boundPlugin.GetBooleanMethod("ProcessAppointments", room);
            }
            catch (Exception e) { log.Error(e.Message); }

            if (!retval)
            {
                log.Error("ERROR: " + PluginError);
            }

            return retval;
        }

        /// <summary>
        /// Returns true without using its arguments.
        /// </summary>
        public bool ProcessAppointmentNotification(SOLRITRAAppointment appt, object Notification)
        {
            return true;
        }

#endregion
    }
}
