/*
 * Holds the card-authorization requests that are still waiting for a decision, one per UserId, in
 * a static list guarded by a single lock. A request enters through AddElement, which returns false
 * instead of adding when the UserId is already present. SetResult finds it by UserId and completes
 * its TaskCompletitionSource, and RemoveElement takes it out by UserId or by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.selvenex.services.mppa.core.Assets;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    /// <summary>
    /// with this Class we know which Service Requests Authorisation to the PAS are waiting
    /// for a response (to the authorisation decission) from the consumerclient
    /// </summary>
    public class CardAuthorizationRequests
    {
        //the list of requests used to authorize the card
        private static List<RequestModel> _requestList = new List<RequestModel>();
        private static object _objectLock = new object();

        public static bool RemoveElement(string userId)
        {
            lock (_objectLock)
            {
                try
                {
                    var request = _requestList.Where(r => r.UserId == userId).SingleOrDefault();
                    if (request != null)
                    {
                        _requestList.Remove(request);

                        return true;
                    }
                }
                catch (Exception e)
                {
                    Log.Socket.Error(e.ToString());
                    return false;
                }

                return false;
            }
        }

        public static bool RemoveElement(RequestModel request)
        {
            lock (_objectLock)
            {
                // Uses List<T>.Remove, so it drops the first entry equal to request under the
                // type's default equality and returns false when none is found.
                return _requestList.Remove(request);
            }
        }

        public static bool AddElement(RequestModel request)
        {
            lock (_objectLock)
            {
                if (!_requestList.Any(r => r.UserId == request.UserId))
                {
                    _requestList.Add(request);

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The entry stays in the list after its result is set; until the caller removes it,
        /// AddElement keeps refusing that UserId.
        /// </summary>
        public static void SetResult(string userId, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var request = _requestList.Where(r => r.UserId == userId).SingleOrDefault();

                if (request != null)
                {
                    request.TaskCompletitionSource.SetResult(result);
                }
            }
        }
    }
}
