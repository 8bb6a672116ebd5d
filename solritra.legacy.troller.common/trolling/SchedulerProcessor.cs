/*
 * Runs one scheduling plugin over queued scheduler requests, both in full sync cycles
 * (processWork) and in ad hoc add/extend/end bookings (processAddExtendEnd). Callers must call
 * initialize before either run and cleanup afterwards. For each request, prepareRoom fetches the
 * profile's timezone from the server, updates the local timezone cache and builds the room object
 * the plugin works on. While the plugin runs, it raises profileUpdateEvent; updateBookingsEvent
 * relays those booking changes through the REST client and sets the per-profile flags that
 * finalizeProfile reports when the profile ends. Both run methods end by raising cycleComplete.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.misc;
using solritra.legacy.troller.common.plugin;
using solritra.legacy.troller.common.rest;
using solritra.legacy.troller.common.legacyTypes;
using log4net;
using System.Net;

using SOLRITRALibrary = solritra.legacy.troller.common.legacyTypes;

namespace solritra.legacy.troller.common.trolling
{
    /// <summary>
    /// Drives one plugin through sync cycles and ad-hoc booking requests, relaying plugin booking
    /// changes to the SOLRITRA server through the REST client.
    /// </summary>
    public class SchedulerProcessor
    {
        /// <summary>
        /// A single logger named "Processor" is shared by every instance; prepareRoom also logs
        /// through it by its qualified name.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger("Processor");

        /// <summary>
        /// Raised only for a successful ad hoc request whose plugin is not the Lotus Notes one. It
        /// receives a new AdhocTroll request that carries the original booking request. It is
        /// invoked without a null check, so a handler must be attached first.
        /// </summary>
        public delegate void AdhocRequestFinished(SchedulerRequest request);
        public event AdhocRequestFinished adhocRequestComplete;

        /// <summary>
        /// Raised once at the end of every processWork and processAddExtendEnd run, including the
        /// early exit when there is no plugin. It is invoked without a null check, so a handler
        /// must be attached before either run.
        /// </summary>
        public delegate void ProcessingFinished();
        public event ProcessingFinished cycleComplete;

        SOLRITRARestClient restClient = new SOLRITRARestClient();

        /// <summary>
        /// Defaults to thirty days before today. initialize replaces it, and prepareRoom clamps
        /// each room's last-updated time to this date.
        /// </summary>
        private DateTime expiryDate = DateTime.Today.AddDays(-30);

        private SchedulerRequestList requestList = new SchedulerRequestList();

        /// <summary>
        /// Reloaded from storage at the start of each cycle and each ad hoc request. prepareRoom
        /// may add or replace entries and write the cache back.
        /// </summary>
        private SolritraTimeZones timezones = new SolritraTimeZones();
        Scheduler solritraScheduler = null;
        resourceProfiles currentProfiles = null;
        private SOLRITRASchedulingPlugin activePlugin = null;

        /// <summary>
        /// Collects occurrences of a recurring booking across updateBookingsEvent calls until the
        /// last occurrence arrives. It is then sent as one batch and cleared. It is shared by all
        /// profiles in a run.
        /// </summary>
        private BookingsDto bookings = new BookingsDto();

        public SchedulerProcessor(Scheduler scheduler)
        {
            solritraScheduler = scheduler;
        }

        /// <summary>
        /// Collects garbage before binding the new plugin and profiles. It clears any previous
        /// abort request, so the next run starts unaborted. The REST client is recreated here
        /// because cleanup nulls it.
        /// </summary>
        public void initialize(SOLRITRASchedulingPlugin plugin, resourceProfiles profiles, DateTime expiryDate, bool smtpEnabled)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            activePlugin = plugin;
            currentProfiles = profiles;
            this.expiryDate = expiryDate;
            activePlugin.profiles = profiles;
            activePlugin.SMTPEnabled = smtpEnabled;
            activePlugin.Abort = false;
            // cleanup drops the client, so a processor that runs again gets a new one.
            if (restClient == null)
            {
                restClient = new SOLRITRARestClient();
            }
            restClient.Initialize();
        }

        /// <summary>
        /// Creates a fresh plugin, initializes it by name, then delegates to the overload above.
        /// Any previously active plugin is replaced without being released.
        /// </summary>
        public void initialize(String pluginName, resourceProfiles profiles, DateTime expiryDate, bool smtpEnabled)
        {
            activePlugin = new SOLRITRASchedulingPlugin();
            activePlugin.initialize(pluginName);
            initialize(activePlugin, profiles, expiryDate, smtpEnabled);
        }

        /// <summary>
        /// Releases the plugin and REST client; after this the processor cannot run again until
        /// initialize is called, which makes a new REST client.
        /// </summary>
        public void cleanup()
        {
            if (activePlugin != null)
            {
                activePlugin.releasePlugin();
                activePlugin = null;
            }

            if (restClient != null)
            {
                restClient.cleanup();
                restClient = null;
            }
            if (currentProfiles != null)
            {
                currentProfiles = null;
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Reads false when no plugin is bound. Writes are ignored when no plugin is bound.
        /// </summary>
        public bool abort
        {
            get { return activePlugin != null ? activePlugin.Abort : false; }
            set { if (activePlugin != null) activePlugin.Abort = value; }
        }

        public resourceProfiles profiles
        {
            get { return currentProfiles; }
            // The setter dereferences activePlugin, so it may only be used after initialize and
            // before cleanup.
            set
            {
                currentProfiles = value;
                activePlugin.profiles = value;
            }
        }

        /// <summary>
        /// Runs one full sync over every queued request. Overall success is tracked in result,
        /// which any failing profile turns false while the loop continues with the next request.
        /// Timing totals are kept for the summary logs in the finally block.
        /// </summary>
        public void processWork()
        {
            bool result = true;

            DateTime processingStart = DateTime.UtcNow;

            long processCount = 0;
            TimeSpan totalProcessing = new TimeSpan(0);

            // Plugin time is accumulated in raw ticks, where one tick is 100 ns, and converted to
            // a TimeSpan only for logging.
            long pluginProcessing = 0;
            restClient.callCounter = 0;

            try
            {
                // In this early exit cycleComplete fires here and the return skips the final
                // Invoke. The finally block still runs and clears mainCycleInProgress.
                if (activePlugin == null)
                {
                    log.Warn("Something fairly catastrophic is going on. Trying to correct.");
                    solritraScheduler.pluginError = "Hugely unexpected result, no plugin";
                    solritraScheduler.mainCycleInProgress = false;
                    cycleComplete.Invoke();
                    return;
                }

                timezones = SolritraTimeZones.readTimeZones();

                // Subscribes for the duration of the cycle; the finally block unsubscribes so
                // repeated cycles do not stack handlers.
                activePlugin.profileUpdateEvent += updateBookingsEvent;

                // Captured before the loop drains the queue. If any work was queued, the resource
                // profiles are written back after the loop.
                bool resChanged = (requestCount > 0);

                processingStart = DateTime.UtcNow;

                if (activePlugin.beginTrollingProcess() == true)
                {
                    solritraScheduler.mainCycleInProgress = activePlugin.trollInProgress;
                    solritraScheduler.pluginError = "";
                    log.Debug("MainCycle: Mapped Profile Count: " + currentProfiles.mappedCount);
                    log.Debug("MainCycle: Work count: " + requestCount);

                    bool profileResult = false;

                    // Reads nextRequest until it yields null, so this loop's end depends on the
                    // request list eventually returning null.
                    for (SchedulerRequest request = nextRequest; (request != null); request = nextRequest)
                    {
                        profileResult = false;

                        resourceProfile profile = request.profile;

                        DateTime profileStart = DateTime.UtcNow;

                        log.Info("ProcessingProfile: [" + request.schedulerOperation + "] " + profile.friendlyName + " (" + profile.id + ") ");

                        SOLRITRARoom solritraRoom = null;
                        // If the server cannot supply the profile's timezone, the profile is
                        // skipped and marked failed, and finalizeProfile is not called for it.
                        HttpStatusCode status = prepareRoom(profile, expiryDate, out solritraRoom);
                        if (status == HttpStatusCode.OK)
                        {
                            try
                            {
                                log.Debug("ProcessingProfile:  Last Processed: " + profile.lastTroll);

                                DateTime pluginStart = DateTime.UtcNow;
                                profileResult = activePlugin.processAppointments(solritraRoom);
                                result &= profileResult;    // all good so far...
                                log.Debug("ProcessingProfile:  Result: " + profileResult);
                                pluginProcessing += (DateTime.UtcNow.Ticks - pluginStart.Ticks);

                                log.Info("ProcessingProfile:  Plugin duration: " + (DateTime.UtcNow - pluginStart));

                                // Runs before the communication-error flag is reset below, so
                                // finalizeProfile can still skip the troll-time update when a
                                // server call failed during this profile.
                                finalizeProfile(solritraRoom, pluginStart, profileResult);
                                if (!activePlugin.solritraProfileError)
                                {
                                    log.Info("ProcessingProfile: Complete for " + profile.friendlyName + " (" + profile.id + ") \n");
                                }
                                else
                                {
                                	log.Warn("ProcessingProfile: Communication Error with SOLRITRA while processing: " + profile.friendlyName + " (" + profile.id + ") \n");
                                }
                                // Cleared after every successful profile so a server error is
                                // reported only for the profile in which it happened.
                                activePlugin.solritraProfileError = false;
                            }
                            catch (Exception ex)
                            {
                                // An exception skips finalizeProfile for this profile, so neither
                                // completeSync nor failSync is sent for it, but the loop goes on.
                                log.Error("Exception processing: " + profile.friendlyName + " (" + profile.id + ") -- " + ex.Message);
                                result = false;
                            }
                        }
                        else
                        {
                            log.Warn("Unable to process " + profile.friendlyName + " (" + profile.id + ")  -- error: " + status.ToString());
                            result = false;
                        }
                        totalProcessing += (DateTime.UtcNow - profileStart);
                        log.Info("ProcessingProfile:  Profile duration: " + (DateTime.UtcNow - profileStart));
                        processCount++;
                    }

                    if (resChanged == true)
                        solritraScheduler.writeResourceProfiles();


                    // When ending the plugin's troll fails, the server is notified and the plugin
                    // is set to abort.
                    if (activePlugin.endTrollingProcess() == false)
                    {
                        log.Error("MainCycle: Plugin EndTrollingProcess failed: [" + activePlugin.ErrorDescription + "]");
                        restClient.notifyTrollerError();
                        activePlugin.Abort = true;
                    }
                }
                else
                {
                    // The server is notified only when ErrorDescription differs from String.Empty;
                    // the cycle counts as failed either way.
                    if (activePlugin.ErrorDescription != String.Empty)
                    {
                        log.Error("MainCycle: Plugin BeginTrollingProcess failed: [" + activePlugin.ErrorDescription + "]");
                        restClient.notifyTrollerError();
                    }
                    result = false;
                }
            }
            catch (Exception ex)
            {
                log.Error("MainCycle: Exception: " + ex.Message);
                result = false;
            }
            finally
            {
                // Copies the plugin's error text to the scheduler whenever the cycle failed,
                // including failures from exceptions.
                if (result == false && activePlugin != null)
                {
                    solritraScheduler.pluginError = activePlugin.ErrorDescription;
                }
                // If an exception left the plugin mid-troll, it is aborted and its troll is ended
                // here so the next cycle can begin cleanly.
                if (activePlugin != null && activePlugin.trollInProgress == true)
                {
                    log.Debug("cycle in progress, abort");
                    activePlugin.Abort = true;
                    activePlugin.endTrollingProcess();
                }
                solritraScheduler.mainCycleInProgress = false;

                log.Info("MainCycle: Duration:                " + (DateTime.UtcNow - processingStart));
                log.Info("MainCycle: Profile time:            " + totalProcessing);
                log.Info("MainCycle: Profile Plugin time:     " + new TimeSpan(pluginProcessing));
                log.Info("MainCycle: Profiles processed:      " + processCount);
                // Guards the division: with zero profiles the average is logged as zero. With
                // 30,000,000 ticks over 3 profiles, the average is 10,000,000 ticks, which is one
                // second.
                if(processCount != 0)
        	        log.Info("MainCycle: Avg Profile Plugin Time: " + new TimeSpan(pluginProcessing/processCount));
                else
                    log.Info("MainCycle: Avg Profile Plugin Time: 00:00:00");

                log.Debug("MainCycle: Calls to SOLRITRAServer:      " + restClient.callCounter);

                if (activePlugin != null)
                    activePlugin.profileUpdateEvent -= updateBookingsEvent;
            }
            cycleComplete.Invoke();
        }

        /// <summary>
        /// Per-profile flag set by updateBookingsEvent or by a delete count. finalizeProfile resets
        /// it after reporting it with completeSync.
        /// </summary>
        bool currentLocationUpdatedToday = false;

        /// <summary>
        /// Counts full booking deletions relayed during the current profile. finalizeProfile resets
        /// it to zero.
        /// </summary>
        int deleteOperationCount = 0;
        /// <summary>
        /// Reports the profile's outcome to the server. The success path stores the troll start
        /// time both in the plugin and in the scheduler's profiles, but only when no server
        /// communication error occurred. Both per-profile counters are reset at the end so they
        /// cannot carry over to the next profile.
        /// </summary>
        private void finalizeProfile(SOLRITRARoom solritraRoom, DateTime processingStart, bool profileOk)
        {
            if (profileOk)
            {
                if (!activePlugin.solritraProfileError)
                {
                    activePlugin.UpdateRoomTrollTime(solritraRoom, processingStart);
                    solritraScheduler.updateProfileTrollTime(solritraRoom.idRoomID, processingStart);
                }
                // Any deletion during the profile forces the updated-today flag, even when no
                // booking fell on the local current date.
                if (currentLocationUpdatedToday == false && deleteOperationCount > 0)
                {
                    currentLocationUpdatedToday = true;
                }
                restClient.completeSync(solritraRoom.idRoomID, currentLocationUpdatedToday);
            }
            else
            {
                log.Error("Error processing profile (" + solritraRoom.idRoomID + "): " + solritraRoom.RoomName + ": " + activePlugin.ErrorDescription);
                restClient.failSync(solritraRoom.idRoomID);
            }
            currentLocationUpdatedToday = false;
            deleteOperationCount = 0;
        }

        //....................................................
        //
        public void processAddExtendEnd()
        //
        //....................................................
        {
            // Handles ad hoc add, extend and end requests. An exception is caught outside the
            // loop, so it stops all remaining requests in this call; cycleComplete still fires
            // afterwards.
            try
            {
                if (activePlugin == null)
                {
                    // Unlike processWork, this path does not clear mainCycleInProgress. The return
                    // skips the final cycleComplete Invoke, since it has already fired here.
                    log.Warn("Something fairly catastrophic is going on. Trying to correct.");
                    solritraScheduler.pluginError = "Hugely unexpected result, no plugin";
                    cycleComplete.Invoke();
                    return;
                }

                activePlugin.profileUpdateEvent += updateBookingsEvent;

                log.Debug("AdhocProcess: Work count: " + requestCount);

                for (SchedulerRequest request = nextRequest; (request != null); request = nextRequest)
                {
                    resourceProfile profile = request.profile;

                    log.Info("AdhocProcess: [" + request.schedulerOperation + "] " + profile.friendlyName + " (" + profile.id + ") ");

                    SOLRITRAAppointment appt = new SOLRITRAAppointment();
                    // An add builds a new appointment from the request fields. Extend and end look
                    // up the existing appointment instead.
                    if (request.schedulerOperation == SchedulerOperation.Add)
                    {
                        appt.txtSubject = request.bookingRequest.subject;
                        appt.memDetails = request.bookingRequest.details;
                        appt.utcStartTime = TimeConversions.ConvertJavaMillisToDateTime(request.bookingRequest.startDateTimeMillis);
                    }
                    else
                    {
                        // The external id has the form room-appointment, as built in
                        // processAdhocRequest. For "12-ABC", IndexOf gives 2 and Substring(3)
                        // yields "ABC". With no dash, IndexOf returns -1 and the whole id is used.
                        int index = request.bookingRequest.externalBookingId.IndexOf('-');
                        string externalCompositeId = request.bookingRequest.externalBookingId.Substring(index + 1);
                        appt = (SOLRITRAAppointment)activePlugin.GetAppointment(externalCompositeId, request.bookingRequest.resourceProfileId);
                    }
                    // Every operation takes its end time from the request. The start time of an
                    // existing appointment is kept as the plugin returned it.
                    appt.utcEndTime = TimeConversions.ConvertJavaMillisToDateTime(request.bookingRequest.endDateTimeMillis);

                    appt.idRoomID = (short)request.bookingRequest.resourceProfileId;

                    BookingResponseDto bookingResponse = new BookingResponseDto();
                    // processAdhocRequest has already sent the booking response to the server. The
                    // bookingResponse value it fills is not used after this call.
                    if (processAdhocRequest(request.schedulerOperation, request.profile, appt, request.bookingRequest.clientGatewayUid, ref bookingResponse))
                    {
                        // this is done via the thread with the BookingRequestDto()
                        SchedulerRequest newRequest = new SchedulerRequest(profile, SchedulerOperation.AdhocTroll);
                        newRequest.bookingRequest = request.bookingRequest;

                        // For the Lotus Notes plugin the change is applied to the plugin directly
                        // and the sync is completed with the updated-today flag set. Other plugins
                        // hand the follow-up work to adhocRequestComplete handlers.
                        if (activePlugin.Name == PluginConstants.LOTUSNOTES)
                        {
                            switch (request.schedulerOperation)
                            {
                                case SOLRITRALibrary.SchedulerOperation.Add:
                                    activePlugin.AddAppointment(appt);
                                    break;
                                case SOLRITRALibrary.SchedulerOperation.Extend:
                                case SOLRITRALibrary.SchedulerOperation.End:
                                    activePlugin.ModifyAppointment(appt);
                                    break;
                            }
                            restClient.completeSync(appt.idRoomID, true);
                        }
                        else
                        {
                            adhocRequestComplete.Invoke(newRequest);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error("processAddExtendEnd: Exception: " + ex.Message);
            }
            finally
            {
                if (activePlugin != null)
                    activePlugin.profileUpdateEvent -= updateBookingsEvent;
            }
            cycleComplete.Invoke();
        }

        //....................................................
        //
        private bool processAdhocRequest(SchedulerOperation operation, resourceProfile profile, SOLRITRAAppointment appt, String clientUid,
            ref BookingResponseDto bookingResponse)
        //
        //....................................................
        {
            log.Debug("processAdhocRequest: " + appt.toXmlString());

            // Reloaded before prepareRoom so that the cache it compares against and may rewrite
            // reflects storage.
            timezones = SolritraTimeZones.readTimeZones();

            SOLRITRARoom solritraRoom = null;
            HttpStatusCode status = prepareRoom(profile, expiryDate, out solritraRoom);
            if (status != HttpStatusCode.OK)
            {
                log.Warn("Unable to " + operation.ToString() + " booking for profile: " + profile.friendlyName + " -- error: " + status.ToString());
                return false;
            }

            SOLRITRATimeManager timemgr = new SOLRITRATimeManager();
            appt.dtStartTime = timemgr.ConvertUTCtoLocal(appt.utcStartTime, solritraRoom.idTimezoneID, true);
            appt.dtEndTime = timemgr.ConvertUTCtoLocal(appt.utcEndTime, solritraRoom.idTimezoneID, true);

            bool ok = false;
            // Operations other than add, extend and end leave ok false, which produces a failed
            // response.
            switch(operation)
            {
                case SchedulerOperation.Add:
                    ok = activePlugin.AddPostedAppointment(solritraRoom, appt, false);
                    break;
                case SchedulerOperation.Extend:
                    ok = activePlugin.ExtendAppointment(solritraRoom, appt, false);
                    break;
                case SchedulerOperation.End:
                    ok = activePlugin.EndAppointment(solritraRoom, appt, false);
                    break;
            }
            bookingResponse = new BookingResponseDto();
            bookingResponse.subject = appt.txtSubject;
            // Uses the same numeric mapping that SchedulerRequest reads back with Enum.ToObject.
            bookingResponse.type = (int)operation;
            // Builds the room-appointment form that processAddExtendEnd splits at the first dash.
            // For example, room 12 and appointment ABC give "12-ABC".
            bookingResponse.externalBookingId = appt.idRoomID.ToString() + "-" + appt.idSCHAppointmentID;
            bookingResponse.startDateTimeMillis = TimeConversions.ConvertDateTimeToJavaMillis(appt.utcStartTime);
            bookingResponse.endDateTimeMillis = TimeConversions.ConvertDateTimeToJavaMillis(appt.utcEndTime);

            bookingResponse.clientGatewayUid = clientUid;
            bookingResponse.success = true;
            bookingResponse.errorMessage = "";
            
            if (ok)
            {
                log.Debug("Successful " + operation.ToString() + " booking for profile: " + profile.friendlyName);
            }
            else
            {
                bookingResponse.success = false;
                bookingResponse.errorMessage = activePlugin.ErrorDescription;
                log.Warn("unable to " + operation.ToString() + " booking for profile: " + profile.friendlyName);
            }

            restClient.submitAdhocResponse(profile.id, bookingResponse);

            return ok;
        }

        //....................................................
        //
        public void updateBookingsEvent(long profileId, BookingDto booking)
        //
        //....................................................
        {
            switch (booking.operation)
            {
                case SOLRITRALibrary.PluginToSOLRITRAOperation.Add:
                    if (booking.singleEvent)
                    {
                      log.DebugFormat("Calling saveBookingForResourceProfile {0}", booking.locationId);
                        restClient.saveBookingForResourceProfile(booking);
                    }
                    else
                    {
                        bookings.Add(booking);
                        if (booking.isLastOccurrence)
                        {
                          restClient.saveBookingsForResourceProfile(profileId, bookings);
                          bookings.Clear();
                        }
                    }
                    break;
                case SOLRITRALibrary.PluginToSOLRITRAOperation.Update:
                    if (booking.singleEvent)
                    {
                        restClient.saveBookingForResourceProfile(booking);
                    }
                    else
                    {
                        bookings.Add(booking);
                        if (booking.isLastOccurrence)
                        {
                          log.DebugFormat("Calling saveBookingsForResourceProfile {0} with {1} bookings.", profileId, bookings.Count);
                            restClient.saveBookingsForResourceProfile(profileId, bookings);
                            bookings.Clear();
                        }
                    }
                    break;
                case SOLRITRALibrary.PluginToSOLRITRAOperation.Delete:
                    // This marker id means only one occurrence is removed, identified by its event
                    // id and start time. Such removals are not added to deleteOperationCount.
                    if ("DELETED-OCCURRENCE".Equals(booking.externalBookingId))
                    {
                        restClient.deleteOccurrence(booking.eventDto.externalEventId, booking.startDateTimeMillis);
                    }
                    else
                    {
                        restClient.deleteBooking(booking.externalBookingId);
                        restClient.deleteEvent(booking.eventDto.externalEventId);
                        ++deleteOperationCount;
                    }
                    break;
            }

            /*
             * Update the "lastExc" value only if the
             * date of the operation is today. To that end,
             * the date has to be corrected.
             * Also, make an exception for All Day events. They
             * should update the last execution date regardless 
             */
            DateTime utcNow = DateTime.UtcNow;
            // The dates below are shifted by the profile's saved offset so that "today" is
            // compared in the location's local time, not in UTC. For example, with an offset of
            // -18,000,000 ms (five hours behind), 02:00 UTC becomes 21:00 on the previous day. A
            // booking at 23:00 UTC the previous day becomes 18:00, so the dates match and the flag
            // is set.
            DateTime bookingStart = TimeConversions.ConvertJavaMillisToDateTime(booking.startDateTimeMillis);
            // When the profile is not found, no shift is applied and UTC dates are compared.
            resourceProfile profile = profiles.findProfileByProfileId(profileId);
            if (profile != null)
            {
                utcNow = utcNow.AddMilliseconds(profile.locationTimezoneOffset);
                bookingStart = bookingStart.AddMilliseconds(profile.locationTimezoneOffset);
            }
            if ((!currentLocationUpdatedToday && bookingStart.Date == utcNow.Date) || booking.eventDto.allDayEvent)
            {
                currentLocationUpdatedToday = true;
            }
        }

        //....................................................
        //
        private HttpStatusCode prepareRoom(resourceProfile profile, DateTime expiry, out SOLRITRARoom room)
        //
        //....................................................
        {
            /*
             * Create the SOLRITRA Room to pass to the plugin
             */
            SolritraTimeZone timezone = null;
            HttpStatusCode status = restClient.getResourceProfileTimezone(profile.id, out timezone);
            if (status != HttpStatusCode.OK)
            {
                room = null;
                return status;
            }

            // The cast assumes the plugin's time manager is a SOLRITRATimeManager. Its current
            // zone is reset before each room so no previous profile's zone carries over.
            SOLRITRATimeManager timemgr = (SOLRITRATimeManager)activePlugin.TimeMgr;
            timemgr.resetCurrentTimeZone();
            SolritraTimeZone loadedTimezone = timezones.findTimeZoneById(timezone.id);
            if (loadedTimezone == null || loadedTimezone.CompareTo(timezone) != 0)
            {
                if (loadedTimezone != null)
                {
                    // update
                    timezone.localId = loadedTimezone.localId;
                    timezones.Remove(loadedTimezone);
                    timezones.Add(timezone);
                }
                else
                {
                    // create
                    timezone.localId = timezones.nextId;
                    timezones.Add(timezone);
                }
                SchedulerProcessor.log.Info("Add/Update of timezone: " + timezone.id + " (" + timezone.longName + ")");
                timezones.writeTimeZones();
            }
            else {
                timezone.localId = loadedTimezone.localId;
            }

            // just construct the object required from the data given
            room = new SOLRITRARoom((Int16)profile.id, profile.friendlyName, profile.mapped);
            room.utcScheduleLastUpdated = profile.lastTroll;
            // consider the expiry date, not persisted
            DateTime lastTrollDate = profile.lastTroll;
            // A last troll older than the expiry date is clamped to that date. For example, a last
            // troll sixty days ago with a thirty-day expiry gives a last-updated value of thirty
            // days ago.
            if (lastTrollDate.Date < expiry.Date)
            {
                room.utcScheduleLastUpdated = expiry.Date;
            }
            room.utcCurrentTroll = DateTime.UtcNow;
            room.dtExpiryDate = expiry.Date;
            // The room counts as trolled only when its last troll date is strictly after the
            // expiry date.
            room.bTrolled = profile.lastTroll.Date > expiry.Date;
            room.idTimezoneID = (Int16)timezone.localId;

            /*
             * Save the current offset. We'll need it to determine whether
             * the operation is in the same day (local or UTC)
             */
            if (profile.locationTimezoneOffset != timezone.rawOffset)
            {
                profile.locationTimezoneOffset = timezone.rawOffset;
                solritraScheduler.writeResourceProfiles();
            }
            return status;
        }

    #region Requests
        /// <summary>
        /// Forwards the adhoc flag to the request list, which decides how the request is queued.
        /// </summary>
        public void addRequest(SchedulerRequest request, bool adhoc)
        {
            requestList.addRequest(request, adhoc);
        }


        /// <summary>
        /// The processing loops read this repeatedly until it returns null.
        /// </summary>
        private SchedulerRequest nextRequest
        {
            get { return requestList.nextRequest; }
        }

        public int requestCount
        {
            get { return requestList.requestCount; }
        }
    #endregion
    }
}
