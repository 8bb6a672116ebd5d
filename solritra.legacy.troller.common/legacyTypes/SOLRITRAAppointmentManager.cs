/*
 * Fetches bookings for one location and time range through a REST client, converts each to a
 * SOLRITRAAppointment and keeps them in a list that callers read through Count and the 1-based
 * Item. The REST client is built on the first fetch and reused by later fetches on the same
 * instance. Each public operation has a chain of overloads that fill in default arguments and
 * forward to one full-argument form. Fetch results are reported as numbers: the count held after
 * the fetch, 0 for an empty reply, or -1 on an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using solritra.legacy.troller.common.misc;
using log4net;

using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.rest;

namespace solritra.legacy.troller.common.legacyTypes
{
    /// <summary>
    /// ProgId and Guid are how COM clients find this class, so changing either stops existing
    /// registrations from resolving it. ClassInterfaceType.None means no class interface is
    /// generated for the class.
    /// </summary>
    [ProgId("SOLRITRAApptInterface.SOLRITRAAppointmentMgr")]
    [Guid("91A3D842-82B1-475E-B422-2B42C6AD8A11")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class SOLRITRAAppointmentManager
    {
        /// <summary>
        /// Holds the appointments fetched; GetAppointments clears it first unless asked to retain
        /// the existing appointments.
        /// </summary>
        private List<solritra.legacy.troller.common.legacyTypes.SOLRITRAAppointment> appointmentCollection = new List<solritra.legacy.troller.common.legacyTypes.SOLRITRAAppointment>();
        /// <summary>
        /// ConflictingAppt reads this list with a 0-based index, unlike Item, which is 1-based.
        /// </summary>
        private List<SOLRITRAAppointment> m_Conflict = new List<SOLRITRAAppointment>();
        /// <summary>
        /// This stays null until InitializeRestClient runs. After that, one client is kept for the
        /// life of the manager.
        /// </summary>
        private solritra.legacy.troller.common.rest.SOLRITRARestClient restClient;

        /// <summary>
        /// This logger is static, so every manager instance writes under the same logger name.
        /// </summary>
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger("SOLRITRAApptMgr");

        /// <summary>
        /// The constructor does no work. The REST client is only created on the first
        /// GetAppointments call.
        /// </summary>
        public SOLRITRAAppointmentManager()
        {
        }

        /// <summary>
        /// Number of appointments currently held, including those of earlier fetches that were
        /// retained.
        /// </summary>
        public int Count()
        {
            return appointmentCollection.Count;
        }

        public SOLRITRAAppointment Item(int index)
        {
            // Item is 1-based: Item(1) returns the first appointment. Item(0), or any index above
            // Count(), makes the List indexer throw ArgumentOutOfRangeException.
            return appointmentCollection[index - 1];
        }

        private void InitializeRestClient()
        {
            // The null check makes creation lazy and one-time. Later fetches reuse the same
            // client.
            if (restClient == null)
            {
                restClient = new SOLRITRARestClient();
                restClient.Initialize();
            }
        }

        public int GetAppointments(DateTime startDateTime, DateTime endDateTime, long locationId)
        {
            // This overload differs from the full form's other callers by passing fixAllDayTimes
            // as true. The remaining defaults are -1 for the ids, Meeting for the type and false
            // for the flags.
            return GetAppointments(startDateTime, endDateTime, locationId, true, false, -1L, SOLRITRAApptType.Meeting, false, -1L, false);
        }

        public int GetAppointments(DateTime startDateTime, DateTime endDateTime, long locationId, bool fixAllDayTimes)
        {
            return GetAppointments(startDateTime, endDateTime, locationId, fixAllDayTimes, false, -1L, SOLRITRAApptType.Meeting, false, -1L, false);
        }

        [ComVisible(true)]
        public int GetAppointments(DateTime startDateTime, DateTime endDateTime, long locationId, bool fixAllDayTimes, bool retainExistingAppointments)
        {
            return GetAppointments(startDateTime, endDateTime, locationId, fixAllDayTimes, retainExistingAppointments, -1L, SOLRITRAApptType.Meeting, false, -1L, false);
        }

        public int GetAppointments(DateTime startDateTime, DateTime endDateTime, long locationId, bool fixAllDayTimes, bool retainExistingAppointments, long excludeApptId)
        {
            return GetAppointments(startDateTime, endDateTime, locationId, fixAllDayTimes, retainExistingAppointments, excludeApptId, SOLRITRAApptType.Meeting, false, -1L, false);
        }

        public int GetAppointments(DateTime startDateTime, DateTime endDateTime, long locationId, bool fixAllDayTimes, bool retainExistingAppointments, long excludeApptId, SOLRITRAApptType apptType)
        {
            return GetAppointments(startDateTime, endDateTime, locationId, fixAllDayTimes, retainExistingAppointments, excludeApptId, apptType, false, -1L, false);
        }

        public int GetAppointments(DateTime startDateTime, DateTime endDateTime, long locationId, bool fixAllDayTimes, bool retainExistingAppointments, long excludeApptId, SOLRITRAApptType apptType, bool includeDisabled)
        {
            return GetAppointments(startDateTime, endDateTime, locationId, fixAllDayTimes, retainExistingAppointments, excludeApptId, apptType, includeDisabled, -1L, false);
        }

        public int GetAppointments(DateTime startDateTime, DateTime endDateTime, long locationId, bool fixAllDayTimes, bool retainExistingAppointments, long excludeApptId, SOLRITRAApptType apptType, bool includeDisabled, long macroId)
        {
            return GetAppointments(startDateTime, endDateTime, locationId, fixAllDayTimes, retainExistingAppointments, excludeApptId, apptType, includeDisabled, macroId, false);
        }

        /// <summary>
        /// Returns the total count held after the fetch, 0 when the service returns no bookings
        /// object, or -1 on any exception. Only startDateTime, endDateTime and locationId reach the
        /// request; retainExistingAppointments keeps the earlier fetches, and the other arguments
        /// are accepted for call compatibility.
        /// </summary>
        public int GetAppointments(DateTime startDateTime, DateTime endDateTime, long locationId, bool fixAllDayTimes, bool retainExistingAppointments, long excludeApptId, SOLRITRAApptType apptType, bool includeDisabled, long macroId, bool notify)
        {
            // The try covers client setup, clearing, the fetch and every conversion. An exception
            // at any of these steps returns -1, and appointments added before the failure stay in
            // the collection.
            try
            {
                this.InitializeRestClient();
                // Clearing happens before the fetch, so a fetch that returns null or throws leaves
                // the collection empty unless earlier appointments were retained.
                if (!retainExistingAppointments)
                {
                    this.appointmentCollection.Clear();
                }
                solritra.legacy.troller.common.configuration.resourceProfiles profiles = solritra.legacy.troller.common.misc.XMLFileSerializer.DeserializeFromXML<solritra.legacy.troller.common.configuration.resourceProfiles>(solritra.legacy.troller.common.configuration.resourceProfiles.resourceProfileDataFile);
               
                solritra.legacy.troller.common.rest.BookingsDto resourceProfileBookings = restClient.getBookingsForResourceProfile(
                    locationId,
                    startDateTime,
                    endDateTime);

                // A null reply is logged and returns 0 even if retained appointments are in the
                // collection.
                if (resourceProfileBookings == null)
                {
                    log.Warn("No bookings found for locationId: " + locationId.ToString());
                    return 0;
                }

                // If items is null, the foreach throws a NullReferenceException, which the catch
                // turns into -1.
                foreach (solritra.legacy.troller.common.rest.BookingDto booking in resourceProfileBookings.items)
                {
                    // The separator is set before conversion so that toSOLRITRAAppointment uses ';'
                    // between attendees.
                    booking.attendeeSeparator = ';';
                    SOLRITRAAppointment appt = booking.toSOLRITRAAppointment();
                    // No check for duplicates is made. Retaining existing appointments and
                    // fetching the same range twice adds each booking twice.
                    this.appointmentCollection.Add(appt);
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                log.Error("Exception in GetAppointments: " + ex.Message);
                return -1;
            }

            log.Info("GetAppointments(all) for profile " + locationId.ToString() + ": found " + appointmentCollection.Count.ToString() + " bookings");
            // The total includes retained appointments. For example, 3 kept from an earlier fetch
            // plus 2 new bookings returns 5.
            return appointmentCollection.Count;
        }

        public SOLRITRAAppointment ConflictingAppt(int index)
        {
            // The index is 0-based, and an index outside the list throws
            // ArgumentOutOfRangeException.
            return m_Conflict[index];
        }

        public SOLRITRAAppointment GetBaseAppointmentByID(long AppointmentID)
        {
            // Forwards with bFixAllDayTimes set to true.
            return GetBaseAppointmentByID(AppointmentID, true);
        }

        public SOLRITRAAppointment GetBaseAppointmentByID(long AppointmentID, bool bFixAllDayTimes)
        {
            log.Warn("GetBaseAppointmentByID");
            // Callers get null here, so they must check for null before using the result.
            return null;
        }

        public int GetAppointmentByID(long AppointmentID)
        {
            // Forwards with both flags set to true.
            return GetAppointmentByID(AppointmentID, true, true);
        }

        public int GetAppointmentByID(long AppointmentID, bool bFixAllDayTimes, bool bRetainExistingAppointments)
        {
            log.Error("This function (GetAppointmentByID) appears to be completely bogus and was not migrated.");
            return -1;

        }

        public int GetMacroAppointments(long macroId, DateTime startDateTime, DateTime endDateTime)
        {
            // The overloads of GetMacroAppointments default every flag to false, unlike
            // GetAppointments, which defaults fixAllDayTimes to true.
            return GetMacroAppointments(macroId, startDateTime, endDateTime, false, false, false);
        }

        public int GetMacroAppointments(long macroId, DateTime startDateTime, DateTime endDateTime, bool fixAllDayTimes)
        {
            return GetMacroAppointments(macroId, startDateTime, endDateTime, fixAllDayTimes, false, false);
        }

        public int GetMacroAppointments(long macroId, DateTime startDateTime, DateTime endDateTime, bool fixAllDayTimes, bool retainExistingAppointments)
        {
            return GetMacroAppointments(macroId, startDateTime, endDateTime, fixAllDayTimes, retainExistingAppointments, false);
        }

        public int GetMacroAppointments(long macroId, DateTime startDateTime, DateTime endDateTime, bool fixAllDayTimes, bool retainExistingAppointments, bool includeDisabled)
        {
            log.Warn("GetMacroAppointments");
            // The -1 returned here is the same value GetAppointments uses for a failure.
            return -1;
        }

        public int GetAppointmentCountByDate(DateTime date)
        {
            log.Warn("GetAppointmentCountByDate");
            return -1;
        }

        public int GetAppointmentCountByDayIndex(int index, DateTime baseDate)
        {
            log.Warn("GetAppointmentCountByDayIndex");
            return -1;
        }

        public int LastDayofMonth(int month, int year)
        {
            log.Warn("LastDayofMonth");
            return 30;
        }

        public int GetAllMonthAppointments(int month, int year, long appointmentId)
        {
            // In this family, excludeApptId is a bool, whereas GetAppointments takes a long
            // appointment id.
            return this.GetAllMonthAppointments(month, year, appointmentId, false, false, false, SOLRITRAApptType.Meeting, false);
        }

        public int GetAllMonthAppointments(int month, int year, long appointmentId, bool fixAllDayTimes)
        {
            return this.GetAllMonthAppointments(month, year, appointmentId, fixAllDayTimes, false, false, SOLRITRAApptType.Meeting, false);
        }

        public int GetAllMonthAppointments(int month, int year, long appointmentId, bool fixAllDayTimes, bool retainExistingAppointments)
        {
            return this.GetAllMonthAppointments(month, year, appointmentId, fixAllDayTimes, retainExistingAppointments, false, SOLRITRAApptType.Meeting, false);
        }

        public int GetAllMonthAppointments(int month, int year, long appointmentId, bool fixAllDayTimes, bool retainExistingAppointments, bool excludeApptId)
        {
            return this.GetAllMonthAppointments(month, year, appointmentId, fixAllDayTimes, retainExistingAppointments, excludeApptId, SOLRITRAApptType.Meeting, false);
        }

        public int GetAllMonthAppointments(int month, int year, long appointmentId, bool fixAllDayTimes, bool retainExistingAppointments, bool excludeApptId, SOLRITRAApptType apptType)
        {
            return this.GetAllMonthAppointments(month, year, appointmentId, fixAllDayTimes, retainExistingAppointments, excludeApptId, apptType, false);
        }

        public int GetAllMonthAppointments(int month, int year, long appointmentId, bool fixAllDayTimes, bool retainExistingAppointments, bool excludeApptId, SOLRITRAApptType apptType, bool includeDisabled)
        {
            log.Warn("GetAllMonthAppointments");
            return -1;
        }

        public DateTime GetRecurringEndDate(SOLRITRAAppointment appt)
        {
            log.Error("GetRecurringEndDate should not be called");
            return DateTime.UtcNow;
        }

        public int AddAppointment(SOLRITRAAppointment appt, long locationId)
        {
            // The defaults are no conflict override and an excluded id of -1.
            return this.AddAppointment(appt, locationId, false, -1L);
        }

        public int AddAppointment(SOLRITRAAppointment appt, long locationId, bool overrideConflictCheck)
        {
            return this.AddAppointment(appt, locationId, overrideConflictCheck, -1L);
        }

        public int AddAppointment(SOLRITRAAppointment appt, long locationId, bool overrideConflictCheck, long excludeApptId)
        {
            log.Warn("AddAppointment");
            // The collection is left unchanged. The caller receives -1.
            return -1;
        }

        public int ModifyAppointment(SOLRITRAAppointment appt)
        {
            // Forwards with overrideConflictCheck set to false.
            return this.ModifyAppointment(appt, false);
        }

        public int ModifyAppointment(SOLRITRAAppointment appt, bool overrideConflictCheck)
        {
            log.Warn("ModifyAppointment");
            return -1;
        }

        public long GetConflictingAppointmentCount(SOLRITRAAppointment appt, long locationId)
        {
            // Forwards with -1 as the excluded id. The result is a long, unlike the int returned
            // by the other counting methods.
            return this.GetConflictingAppointmentCount(appt, locationId, -1L);
        }

        public long GetConflictingAppointmentCount(SOLRITRAAppointment appt, long locationId, long excludeApptId)
        {
            log.Warn("GetConflictingAppointmentCount");
            return -1L;
        }


        public int TestForConflictingAppointments(SOLRITRAAppointment appt)
        {
            // The defaults match those of GetAppointments: -1 as the excluded id, Meeting as the
            // type, and disabled items not included.
            return this.TestForConflictingAppointments(appt, -1L, SOLRITRAApptType.Meeting, false);
        }

        public int TestForConflictingAppointments(SOLRITRAAppointment appt, long excludeApptId)
        {
            return this.TestForConflictingAppointments(appt, excludeApptId, SOLRITRAApptType.Meeting, false);
        }

        public int TestForConflictingAppointments(SOLRITRAAppointment appt, long excludeApptId, SOLRITRAApptType apptType)
        {
            return this.TestForConflictingAppointments(appt, excludeApptId, apptType, false);
        }

        public int TestForConflictingAppointments(SOLRITRAAppointment appt, long excludeApptId, SOLRITRAApptType apptType, bool includeDisabled)
        {
            log.Warn("TestForConflictingAppointments");
            return -1;
        }


    }
}
