/*
 * Holds pending SchedulerRequest objects in one linked list, and every read or change of it takes
 * the instance's mutex. addRequest queues ordinary requests at the back and ad-hoc ones at the
 * front, so ad-hoc work is taken first. nextRequest removes and returns the front request, or null
 * when the list is empty. requestCount reports the current size.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace solritra.legacy.troller.common.trolling
{
    /// <summary>
    /// This simple class just supports listing a set of SchedulerRequest objects.
    /// the addRequest is thread safe in that if we add a request while the thread 
    /// is running we have to put the mutex around the add operation to make
    /// sure we don't corrupt the data.
    /// </summary>
    public class SchedulerRequestList
    {
        /// <summary>
        /// The mutex belongs to each instance, so it only guards this list's own requests.
        /// </summary>
        private Mutex requestListMutex = new Mutex();
        private LinkedList<SchedulerRequest> requestList = new LinkedList<SchedulerRequest>();
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger("RequestList");

        public SchedulerRequestList() { }

        public void addRequest (SchedulerRequest request, bool adhoc)
        {
            try
            {
                requestListMutex.WaitOne();

                // Example: adding A and B as ordinary, then C as ad-hoc, gives the order C, A, B.
                // A later ad-hoc request goes ahead of earlier ad-hoc ones.
                if (!adhoc)
                {
                    requestList.AddLast(request);
                }
                else
                {
                    requestList.AddFirst(request);
                }
            }
            catch (Exception e)
            {
                SchedulerRequestList.log.Error(e.Message);
            }
            finally
            {
                requestListMutex.ReleaseMutex();
            }
        }

        public SchedulerRequest nextRequest
        {
            get
            {
                // requestCount takes and releases the mutex on its own, so this empty check runs
                // before the removal takes the lock.
                if (this.requestCount == 0)
                {
                    return null;
                }

                SchedulerRequest theRequest = null;
                try
                {
                    requestListMutex.WaitOne();

                    // If the list is empty at this point, theNode is null. The exception is logged
                    // and null is returned.
                    LinkedListNode<SchedulerRequest> theNode = this.requestList.First;
                    theRequest = theNode.Value;
                    this.requestList.RemoveFirst();
                }
                catch (Exception e)
                {
                    SchedulerRequestList.log.Error(e.Message);
                }
                finally
                {
                    requestListMutex.ReleaseMutex();
                }
                return theRequest;
            }
        }

        public int requestCount
        {
            get
            {
                // If the read throws, the count is reported as 0.
                int requests = 0;
                try
                {
                    requestListMutex.WaitOne();
                    requests = this.requestList.Count;
                }
                catch (Exception e)
                {
                    SchedulerRequestList.log.Error(e.Message);
                }
                finally
                {
                    requestListMutex.ReleaseMutex();
                }
                return requests;
            }
        }
    }
}
