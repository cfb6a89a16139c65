/*
 * Holds a process-wide registry of pending WEATRequestModelReservePump entries keyed by card
 * acceptor id and pump number, so one pump of one acceptor has at most one request in flight.
 * AddElement registers, SetResult completes the entry's TaskCompletionSource, and RemoveElement
 * drops it; completion alone does not remove it. The static lock guards every access, and failures
 * in removal by key go to the Log.Socket logger from the Assets namespace.
 */
using com.selvenex.services.mppa.core.Assets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    public class WEATReservePumpRequests
    {
        private static List<WEATRequestModelReservePump> _weatRequestList = new List<WEATRequestModelReservePump>();
        private static object _objectLock = new object();

        public static bool AddElement(WEATRequestModelReservePump request)
        {
            lock (_objectLock)
            {
                // Pump numbers compare as strings, so "1" and "01" count as different pumps and
                // both could be registered.
                if (!_weatRequestList.Any(r => r.CardAcceptorId == request.CardAcceptorId && r.PumpNumber == request.PumpNumber))
                {
                    _weatRequestList.Add(request);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static bool RemoveElement(WEATRequestModelReservePump request)
        {
            lock (_objectLock)
            {
                return _weatRequestList.Remove(request);
            }
        }

        public static bool RemoveElement(string cardAcceptorId, string pumpNumber)
        {
            lock (_objectLock)
            {
                try
                {
                    var request = _weatRequestList.Where(r => r.CardAcceptorId == cardAcceptorId && r.PumpNumber == pumpNumber).SingleOrDefault();
                    if (request != null)
                    {
                        _weatRequestList.Remove(request);
                        return true;
                    }
                    else return false;
                }
                catch (Exception e)
                {
                    Log.Socket.Error(e.ToString());
                    return false;
                }
            }
        }

        public static void SetResult(string cardAcceptorId, string pumpNumber, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var request = _weatRequestList.Where(r => r.CardAcceptorId == cardAcceptorId && r.PumpNumber == pumpNumber).SingleOrDefault();
                if (request != null)
                {
                    // A second call for an entry already completed throws, since a completion
                    // source takes one result.
                    request.TaskCompletitionSource.SetResult(result);
                }
            }
        }
    }

}
