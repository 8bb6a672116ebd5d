/*
 * Holds one unit of scheduler work: a resource profile, the operation to perform on it and, for
 * server-originated bookings, the booking request. The operation either comes from the booking
 * request's numeric type or is supplied directly.
 */
using System;
using System.Xml.Serialization;
using log4net;

using solritra.legacy.troller.common.rest;
using solritra.legacy.troller.common.configuration;

using SOLRITRALibrary = solritra.legacy.troller.common.legacyTypes;


namespace solritra.legacy.troller.common.trolling
{
   public class SchedulerRequest
   {
      private SOLRITRALibrary.SchedulerOperation _schedulerOperation = SOLRITRALibrary.SchedulerOperation.Add;

      private BookingRequestDto _bookingRequest = null;
      private resourceProfile _profile = null;

      public SchedulerRequest(BookingRequestDto bookingRequest, resourceProfile profile)
      {
         _bookingRequest = bookingRequest;
         _profile = profile;
         if (_bookingRequest != null)
         {
            // Enum.ToObject converts the number without validating it, so an unknown type yields
            // an undefined operation value. With a null request, the operation stays at the
            // default Add.
            _schedulerOperation = (SOLRITRALibrary.SchedulerOperation) Enum.ToObject(typeof(SOLRITRALibrary.SchedulerOperation), bookingRequest.type);
         }
      }

      /// <summary>
      /// Starts without a booking request. Callers such as processAddExtendEnd attach one
      /// afterwards through the setter.
      /// </summary>
      public SchedulerRequest(resourceProfile profile, SOLRITRALibrary.SchedulerOperation schedulerOperation)
      {
         _bookingRequest = null;
         _profile = profile;
         _schedulerOperation = schedulerOperation;
      }

      public SOLRITRALibrary.SchedulerOperation schedulerOperation
      {
         get { return _schedulerOperation; } set { _schedulerOperation = value; }
      }

      public BookingRequestDto bookingRequest
      {
         get { return _bookingRequest; } set { _bookingRequest = value; }
      }

      public resourceProfile profile
      {
         get { return _profile; } set { _profile = value; }
      }
   } //class
}
