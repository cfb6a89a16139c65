/*
 * Keeps a process-wide registry of pending start-transaction requests, keyed by provider, pPOI,
 * vehicle and pump number, so a later reply can be matched to its request. A caller adds a
 * request, SetResult finds it by the same four keys and completes its TaskCompletitionSource, and
 * a RemoveElement overload drops it afterwards. Every method takes the same static lock, so these
 * methods never touch the shared list concurrently.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public class StartTransactionCeWRequest
    {
        /// <summary>
        /// Static and shared by all callers. Only AddElement adds entries, and it rejects a second
        /// entry with the same four keys, so each key set matches at most one entry.
        /// </summary>
        private static List<RequestModelStartTransactionCeW> _acqRequestList = new List<RequestModelStartTransactionCeW>();
        private static object _objectLock = new object();


        public static bool RemoveElement(string provider_id, string ppoi_id, string vehicle_id, string pump_nr)
        {
            lock (_objectLock)
            {
                try
                {
                    // SingleOrDefault throws if more than one entry matches; the catch logs that
                    // and returns false, the same result as no match.
                    var request = _acqRequestList.Where(r =>
                                                         r.ProviderId == provider_id
                                                         && r.pPOIId == ppoi_id
                                                         && r.VehicleId == vehicle_id
                                                         && r.PumpNumber == pump_nr)
                                                     .SingleOrDefault();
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

        /// <summary>
        /// Returns false when the request is not in the list.
        /// </summary>
        public static bool RemoveElement(RequestModelStartTransactionCeW request)
        {
            lock (_objectLock)
            {
                return _acqRequestList.Remove(request);
            }
        }

        public static bool AddElement(RequestModelStartTransactionCeW request)
        {
            lock (_objectLock)
            {
                // All four keys must be equal to count as a duplicate, so the same provider, pPOI
                // and vehicle on a different pump is added as a new entry.
                if (!_acqRequestList.Any(r => r.ProviderId == request.ProviderId
                                           && r.pPOIId == request.pPOIId
                                           && r.VehicleId == request.VehicleId
                                           && r.PumpNumber == request.PumpNumber))
                {
                    _acqRequestList.Add(request);

                    return true;
                }

                return false;
            }
        }

        public static bool SetResult(string provider_id, string ppoi_id, string vehicle_id, string pump_nr, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var request = _acqRequestList.Where(r => r.ProviderId == provider_id
                                           && r.pPOIId == ppoi_id
                                           && r.VehicleId == vehicle_id
                                           && r.PumpNumber == pump_nr)
                                      .SingleOrDefault();

                if (request != null)
                {
                    // The entry stays in the list after its result is set; removing it takes a
                    // separate RemoveElement call.
                    request.TaskCompletitionSource.SetResult(result);
                }
                // True only when a matching request was found and given the result.
                return request != null;
            }
        }
    }
}
