/*
 * Tracks card-authorization requests keyed by UserId alone, so a user can have at most one waiting
 * entry at a time. AddElement refuses a second entry for the same UserId and returns false.
 * SetResult completes the waiting entry's TaskCompletitionSource, and RemoveElement drops the
 * entry; completing an entry does not remove it. All access goes through one static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.selvenex.services.mppa.businessLayer.Assets;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    /// <summary>
    /// Class for creating wait objects for each card authorizing request.
    /// It keeps an list of active requests.
    /// </summary>
    public class CarEWalletAuthCardRequest
    {
        //the list of requests used to authorize the card
        private static List<RequestModel> _acqRequestList = new List<RequestModel>();
        private static object _objectLock = new object();

        public static bool RemoveElement(string userId)
        {
            lock (_objectLock)
            {
                try
                {
                    // A lookup by UserId that finds nothing returns false; one that finds several
                    // throws inside SingleOrDefault, which is logged and also returns false.
                    var request = _acqRequestList.Where(r => r.UserId == userId).SingleOrDefault();
                    if (request != null)
                    {
                        _acqRequestList.Remove(request);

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
                return _acqRequestList.Remove(request);
            }
        }

        public static bool AddElement(RequestModel request)
        {
            lock (_objectLock)
            {
                if (!_acqRequestList.Any(r => r.UserId == request.UserId))
                {
                    _acqRequestList.Add(request);

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Does nothing when no entry has this UserId, so a result that arrives after removal is
        /// dropped without notice.
        /// </summary>
        public static void SetResult(string userId, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var request = _acqRequestList.Where(r => r.UserId == userId).SingleOrDefault();

                if (request != null)
                {
                    request.TaskCompletitionSource.SetResult(result);
                }
            }
        }
    }
}
