/*
 * Keeps two in-memory registries of pending requests that are completed from elsewhere.
 * Reserve-pump requests are keyed by user, card acceptor, workstation and pump number;
 * acquire-pump requests use the same fields without the user. A caller adds its request, waits on
 * the request's TaskCompletionSource, and removes it afterwards. SetResult finds the entry by key
 * and completes its source without removing it. Both lists are static and guarded by one lock
 * object, so operations on either list are serialized across threads.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public class ReservePumpRequests
    {
        /// <summary>
        /// AddElement refuses a request whose key is already present, and only AddElement adds.
        /// Each key therefore appears at most once, and the SingleOrDefault lookups match zero or
        /// one entry.
        /// </summary>
        private static List<RequestModelReservePump> _requestList = new List<RequestModelReservePump>();
        private static List<ClientRequestsHelpers.RequestModelAcquirePump> _acqRequestList = new List<ClientRequestsHelpers.RequestModelAcquirePump>();
        private static object _objectLock = new object();

        /// <summary>
        /// Removes by key and returns true only when an entry was found and removed. The catch
        /// turns any exception from the lookup into a logged false.
        /// </summary>
        public static bool RemoveElement(string userId, string cardAcceptorId, string workstationId, string pumpNumber)
        {

            lock (_objectLock)
            {
                try
                {
                    var elementToRemove = _requestList.Where(r =>
                                                r.UserId == userId &&
                                                r.CardAcceptorId == cardAcceptorId &&
                                                r.WorkstationId == workstationId &&
                                                r.PumpNumber == pumpNumber).SingleOrDefault();

                    if (elementToRemove != null)
                    {
                        _requestList.Remove(elementToRemove);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Assets.Log.Socket.Error(ex.ToString());
                    return false;
                }
                return false;

            }
        }
        /// <summary>
        /// Removes by reference. RequestModelReservePump does not override Equals, so only this
        /// exact instance is removed, and false means it was no longer listed.
        /// </summary>
        public static bool RemoveElement(RequestModelReservePump request)
        {

            lock (_objectLock)
            {
                return _requestList.Remove(request);
            }
        }

        /// <summary>
        /// Example: a second request with the same user, acceptor, workstation and pump "3" is
        /// rejected with false even though it is a different object, so the first request keeps its
        /// place.
        /// </summary>
        public static bool AddElement(RequestModelReservePump request)
        {
            lock (_objectLock)
            {
                bool exists = _requestList.Any(r =>
                                                r.UserId == request.UserId &&
                                                r.CardAcceptorId == request.CardAcceptorId &&
                                                r.WorkstationId == request.WorkstationId &&
                                                r.PumpNumber == request.PumpNumber);

                if (!exists)
                {
                    _requestList.Add(request);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Completes the matching request's source so its awaiting caller resumes, and leaves the
        /// entry in the list. With no match it does nothing. A second call for the same key throws
        /// InvalidOperationException from TaskCompletionSource.SetResult, and this method does not
        /// catch it.
        /// </summary>
        public static void SetResult(string userId, string cardAcceptorId, string workStationId, string pumpNumber, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var elementToSet = _requestList.Where(r =>
                                                    r.UserId == userId &&
                                                    r.CardAcceptorId == cardAcceptorId &&
                                                    r.WorkstationId == workStationId &&
                                                    r.PumpNumber == pumpNumber).SingleOrDefault();

                if (elementToSet != null)
                {
                    elementToSet.TaskCompletitionSource.SetResult(result);
                }
            }
        }

        /// <summary>
        /// Acquire pump methods
        /// </summary>
        public static bool RemoveElement(string cardAcceptorId, string workstationId, string pumpNumber)
        {

            // Same as the reserve-pump removal by key, but on the acquire list and without any
            // user in the match.
            lock (_objectLock)
            {
                try
                {
                    var elementToRemove = _acqRequestList.Where(r =>
                                                r.CardAcceptorId == cardAcceptorId &&
                                                r.WorkstationId == workstationId &&
                                                r.PumpNumber == pumpNumber).SingleOrDefault();

                    if (elementToRemove != null)
                    {
                        _acqRequestList.Remove(elementToRemove);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Assets.Log.Socket.Error(ex.ToString());
                    return false;
                }
                return false;

            }
        }
        public static bool RemoveElement(ClientRequestsHelpers.RequestModelAcquirePump request)
        {

            lock (_objectLock)
            {
                return _acqRequestList.Remove(request);
            }
        }

        public static bool AddElement(ClientRequestsHelpers.RequestModelAcquirePump request)
        {
            lock (_objectLock)
            {
                // The key is acceptor, workstation and pump only, so at most one acquire request
                // per pump is pending, whichever user made it.
                bool exists = _acqRequestList.Any(r =>
                                                r.CardAcceptorId == request.CardAcceptorId &&
                                                r.WorkstationId == request.WorkstationId &&
                                                r.PumpNumber == request.PumpNumber);

                if (!exists)
                {
                    _acqRequestList.Add(request);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Pump numbers are compared as exact strings, so "3" and "03" are different keys and a
        /// mismatch silently completes nothing.
        /// </summary>
        public static void SetResult(string cardAcceptorId, string workStationId, string pumpNumber, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var elementToSet = _acqRequestList.Where(r =>
                                                    r.CardAcceptorId == cardAcceptorId &&
                                                    r.WorkstationId == workStationId &&
                                                    r.PumpNumber == pumpNumber).SingleOrDefault();

                if (elementToSet != null)
                {
                    elementToSet.TaskCompletitionSource.SetResult(result);
                }
            }
        }
    }

    /// <summary>
    /// Holds one pending reserve-pump request. Its key fields are set once by the constructor and
    /// exposed read-only, and its own TaskCompletionSource carries the result.
    /// </summary>
    public class RequestModelReservePump
    {
        private string _userId { get; set; }
        private string _cardAcceptorId { get; set; }
        private string _workstationId { get; set; }
        private string _pumpNumber { get; set; }
        /// <summary>
        /// Each instance gets a new source that can be completed once; SetResult completes it and
        /// the waiting caller awaits its Task.
        /// </summary>
        public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();

        public RequestModelReservePump(string userID, string cardAcceptorId, string workstationId, string pumpNumber)
        {
            this._userId = userID;
            this._cardAcceptorId = cardAcceptorId;
            this._workstationId = workstationId;
            this._pumpNumber = pumpNumber;
        }
        public string UserId { get { return _userId; } }
        public string CardAcceptorId { get { return _cardAcceptorId; } }
        public string WorkstationId { get { return _workstationId; } }
        public string PumpNumber { get { return _pumpNumber; } }

    }
}
