/*
 * Keeps a process-wide list of pending requests, each of which can be found either by user id or
 * by the combination of card acceptor, workstation and pump. Callers add a request, later complete
 * its task with a ResponseStatus through SetResult, and take it out through one of the
 * RemoveElement overloads. Every method works on the shared static list while holding the same
 * lock object.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;

namespace com.selvenex.services.mppa.core.WCFServices
{
    internal class AbortTransactionRequests
    {
        public static bool RemoveElement(string userId)
        {
            lock (_objectLock)
            {
                try
                {
                    // SingleOrDefault throws when more than one entry shares the user id; the
                    // catch logs that exception and returns false without removing anything.
                    RequestModel element = _requestList.Where(r => r.UserId == userId).SingleOrDefault();
                    if (element != null)
                    {
                        _requestList.Remove(element);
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

        public static bool RemoveElement(string cardAcceptorId, string workStationId, string pumpId)
        {
            lock (_objectLock)
            {
                try
                {
                    // As with the user id lookup, more than one entry with this acceptor,
                    // workstation and pump triple ends in the catch and a false result.
                    RequestModel element = _requestList.Where(r => r.CardAcceptorId == cardAcceptorId && r.WorkStationId == workStationId && r.PumpId == pumpId).SingleOrDefault();
                    if (element != null)
                    {
                        _requestList.Remove(element);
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

        public static bool RemoveElement(RequestModel request)
        {
            lock (_objectLock)
               return _requestList.Remove(request);
        }

        public static bool AddElement(RequestModel request)
        {
            lock (_objectLock)
            {
                // A request whose UserId already exists is still added when its acceptor,
                // workstation and pump triple is new; it is refused only when both the user id and
                // the triple are already present.
                if (!_requestList.Any(r => r.UserId == request.UserId))
                {
                    _requestList.Add(request);
                    return true;
                }
                else if (!_requestList.Any(r => r.CardAcceptorId == request.CardAcceptorId && r.WorkStationId == request.WorkStationId && r.PumpId == request.PumpId))
                {
                    _requestList.Add(request);
                    return true;
                }
                return false;
            }
        }

        public static void SetResult(string userId, ResponseStatus result)
        {
            lock (_objectLock)
            {
                // Completing the task leaves the entry in the list until a RemoveElement call
                // removes it, and a request that is not found is ignored.
                RequestModel request = _requestList.Where(r => r.UserId == userId).SingleOrDefault();
                if (request != null)
                    request.TaskCompletitionSource.SetResult(result);
            }
        }

        public static void SetResult(string cardAcceptorId, string workStationId, string pumpId, ResponseStatus result)
        {
            lock (_objectLock)
            {
                RequestModel request = _requestList.Where(r => r.CardAcceptorId == cardAcceptorId && r.WorkStationId == workStationId && r.PumpId == pumpId).SingleOrDefault();
                if (request != null)
                    request.TaskCompletitionSource.SetResult(result);
            }
        }

        /// <summary>
        /// Shared by all callers and read or changed only while holding _objectLock.
        /// </summary>
        private static List<RequestModel> _requestList = new List<RequestModel>();

        private static object _objectLock = new object();
    }
}
