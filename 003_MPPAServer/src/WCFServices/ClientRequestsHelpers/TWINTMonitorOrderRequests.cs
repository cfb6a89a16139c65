/*
 * Keeps a process-wide list of pending RequestModelTWINTMonitorOrder entries keyed by order id,
 * card acceptor id and transaction Guid string. AddElement refuses a duplicate key, SetResult
 * completes the matching entry's TaskCompletionSource so its awaiting caller resumes, and
 * RemoveElement takes the entry out by key or by instance. Because SetResult leaves the entry
 * listed, a caller must remove it before the same key can be registered again. Every method locks
 * the same static object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using businesslayer = com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    public class TWINTMonitorOrderRequests
    {
        private static List<RequestModelTWINTMonitorOrder> _requestList = new List<RequestModelTWINTMonitorOrder>();
        private static object _objectLock = new object();

        public static bool RemoveElement(string orderId, string cardAcceptorId, string transactionGuid)
        {
            lock (_objectLock)
            {
                try
                {
                    // All three strings must match with ordinal, case-sensitive equality, so a
                    // Guid written in upper case won't match the same Guid in lower case.
                    // Exceptions are logged and reported as false.
                    var request = _requestList.Where(r => r.OrderId == orderId && r.CardAcceptorId == cardAcceptorId && r.TransactionGuid == transactionGuid).SingleOrDefault();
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

        public static bool RemoveElement(RequestModelTWINTMonitorOrder request)
        {
            lock (_objectLock)
            {
                return _requestList.Remove(request);
            }
        }

        public static bool AddElement(RequestModelTWINTMonitorOrder request)
        {
            lock (_objectLock)
            {
                if (!_requestList.Any(r => r.OrderId == request.OrderId && r.CardAcceptorId == request.CardAcceptorId && r.TransactionGuid == request.TransactionGuid))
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

        public static void SetResult(string orderId, string cardAcceptorId, string transactionGuid, ResponseStatus result)
        {
            lock (_objectLock)
            {
                // A key with no entry is ignored silently; an entry already completed makes
                // SetResult throw.
                var request = _requestList.Where(r => r.OrderId == orderId && r.CardAcceptorId == cardAcceptorId && r.TransactionGuid == transactionGuid).SingleOrDefault();
                if (request != null)
                {
                    request.TaskCompletitionSource.SetResult(result);
                }
            }
        }
    }
}
