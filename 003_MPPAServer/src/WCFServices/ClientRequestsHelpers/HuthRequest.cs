/*
 * Keeps a process-wide list of pending requests keyed by user id and pump number, each with a
 * completion source that SetResult fills for a waiting caller. A request is registered with
 * AddElement, completed elsewhere through SetResult, and dropped with RemoveElement. SetResult
 * leaves the entry listed, so the key stays blocked until RemoveElement runs. Every method takes
 * the same static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using businesslayer = com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
	public class HuthRequest
	{
		private static List<HuthRequestModel> _requestList = new List<HuthRequestModel>();
		private static object _objectLock = new object();

		public static bool RemoveElement(string userId, int pumpNo)
		{
			lock (_objectLock)
			{
				try
				{
					// SingleOrDefault throws if two entries share the key; AddElement prevents
					// that, and the catch logs and returns false anyway.
					var request = _requestList.Where(r => r.UserId == userId && r.PumpNo == pumpNo).SingleOrDefault();
					if (request != null)
					{
						_requestList.Remove(request);
						return true;
					}
					else return false;
				}
				catch (Exception e)
				{
					businesslayer.Assets.Log.Socket.Error(e.ToString());
					return false;
				}
			}
		}

        public static bool RemoveElement(HuthRequestModel request)
        {
            lock (_objectLock)
            {
                return _requestList.Remove(request);
            }
        }

        public static bool AddElement(HuthRequestModel request)
        {
            lock (_objectLock)
            {
                if (!_requestList.Any(r => r.UserId == request.UserId && r.PumpNo == request.PumpNo))
                {
                    _requestList.Add(request);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static void SetResult(string userId, int pumpNo, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var request = _requestList.Where(r => r.UserId == userId && r.PumpNo == pumpNo).SingleOrDefault();
                if (request != null)
                {
                    // A completion source accepts one result, so a second SetResult for an entry
                    // still listed throws.
                    request.TaskCompletitionSource.SetResult(result);
                }
            }
        }
    }
}
