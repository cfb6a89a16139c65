/*
 * Provides a request type that holds a UserId and a TaskCompletionSource for a ResponseStatus, and
 * a static registry of those requests keyed by UserId. AddElement lists a request unless that
 * UserId is already waiting. SetResult completes the waiting request and logs a debug line saying
 * whether one was found, and RemoveElement takes the entry out by UserId or by reference. The list
 * is shared by the whole process, and every method locks the same object before touching it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using com.selvenex.services.mppa.core.Assets;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    public class RequestCeWWaitingToStartAuthorization
    {
        private string _userId { get; set; }

        /// <summary>
        /// Completing it a second time throws InvalidOperationException, so SetResult must not run
        /// twice for a request that is still listed.
        /// </summary>
        public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();

        public RequestCeWWaitingToStartAuthorization(string userId)
        {
            _userId = userId;
        }


        public string UserId
        {
            get
            {
                return _userId;
            }
        }
    }


    public class CeWWaitingForAuthorizationRequests
    {
        private static List<RequestCeWWaitingToStartAuthorization> _requestList = new List<RequestCeWWaitingToStartAuthorization>();
        private static object _objectLock = new object();

        public static bool RemoveElement(string userId)
        {
            lock (_objectLock)
            {
                try
                {
                    // SingleOrDefault throws on more than one match; the catch below logs that and
                    // reports false, the same answer as for no match.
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

        public static bool RemoveElement(RequestCeWWaitingToStartAuthorization request)
        {
            lock (_objectLock)
            {
                return _requestList.Remove(request);
            }
        }

        public static bool AddElement(RequestCeWWaitingToStartAuthorization request)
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

        public static void SetResult(string userId, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var request = _requestList.Where(r => r.UserId == userId).SingleOrDefault();

                if (request != null)
                {
                    // The result is set before logging, so the debug line appears only after the
                    // completion source has been completed.
                    request.TaskCompletitionSource.SetResult(result);
                    Log.Socket.Debug("CarEWallet set result for CeWWaitingForAuthRequests the result status is : " + result.Status.ToString());
                }
                else
                {
                    Log.Socket.Debug("CarEWallet set result for CeWWaitingForAuthRequests the request was NULL " );
                }
            }
        }
    }

}
