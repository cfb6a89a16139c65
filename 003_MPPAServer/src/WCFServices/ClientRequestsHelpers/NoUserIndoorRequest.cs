/*
 * Holds a process-wide registry of pending requests keyed by card acceptor id and mobile
 * application id, plus the model class stored in it. Each model owns a TaskCompletionSource; a
 * caller adds it with AddElement and awaits, SetResult completes it by key, and RemoveElement
 * removes it by key or by reference. Completion does not remove the entry, so AddElement with the
 * same keys returns false until RemoveElement runs. One static lock serializes all access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using businesslayer = com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
	public class NoUserIndoorRequest
	{
		private static List<NoUserIndoorRequestModel> _requestList = new List<NoUserIndoorRequestModel>();
		private static object _objectLock = new object();

		public static bool RemoveElement(string cardAcceptorId, string mobileapplicationId)
		{
			lock (_objectLock)
			{
				try
				{
					// Matching is ordinal and case-sensitive; an exception here, such as
					// SingleOrDefault meeting duplicates, is logged and returns false.
					var request = _requestList.Where(r => r.CardAcceptorId == cardAcceptorId && r.MobileapplicationId == mobileapplicationId).SingleOrDefault();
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

        public static bool RemoveElement(NoUserIndoorRequestModel request)
        {
            lock (_objectLock)
            {
                // The model does not override Equals, so only the exact registered instance is
                // removed, not another model with equal keys.
                return _requestList.Remove(request);
            }
        }

        public static bool AddElement(NoUserIndoorRequestModel request)
        {
            lock (_objectLock)
            {
                if (!_requestList.Any(r => r.CardAcceptorId == request.CardAcceptorId && r.MobileapplicationId == request.MobileapplicationId))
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

        public static void SetResult(string cardAcceptorId, string mobileApplicationId, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var request = _requestList.Where(r => r.CardAcceptorId == cardAcceptorId && r.MobileapplicationId == mobileApplicationId).SingleOrDefault();
                if (request != null)
                {
                    // Throws if this entry was already completed, since a TaskCompletionSource
                    // accepts one result.
                    request.TaskCompletitionSource.SetResult(result);
                }
            }
        }
    }

    public class NoUserIndoorRequestModel
    {
        public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
        private string _cardAcceptorId { get; set; }

        private string _mobileApplicationId { get; set; }

        /// <summary>
        /// Both keys are fixed here; the private setters are not used anywhere else in the class.
        /// </summary>
        public NoUserIndoorRequestModel(string cardAcceptorId, string mobileapplicationId)
        {
            _cardAcceptorId = cardAcceptorId;
            _mobileApplicationId = mobileapplicationId;
        }

        public string CardAcceptorId
        {
            get { return _cardAcceptorId; }
        }

        public string MobileapplicationId
        {
            get { return _mobileApplicationId; }
        }
    }
}
