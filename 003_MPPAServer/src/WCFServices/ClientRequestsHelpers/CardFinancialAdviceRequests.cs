/*
 * Registers pending card financial-advice requests and lets another thread complete them with a
 * ResponseStatus. Entries are unique on UserId, CardAcceptorId, WorkstationId and PumpNumber:
 * AddElement returns false rather than add a second entry with the same four values, and the
 * string RemoveElement overload removes by those same four. SetResult matches on those four plus
 * CarEWalletTransactionID, then completes the entry's TaskCompletitionSource without removing it.
 * The static list is shared process-wide, and every access holds the one static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.selvenex.services.mppa.businessLayer.Assets;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    public class CardFinancialAdviceRequest
    {
        private static List<RequestModelCardFinancialAdvice> _acqRequestList = new List<RequestModelCardFinancialAdvice>();
        private static object _objectLock = new object();

        public static bool RemoveElement(string userId, string cardAcceptorId, string workstationId, string pumpNumber)
        {
            lock (_objectLock)
            {
                try
                {
                    // If SingleOrDefault sees more than one match it throws; the catch logs the
                    // exception text, and the method reports false, the same as for no match.
                    var request = _acqRequestList.Where(r => r.UserId == userId
                                                         && r.CardAcceptorId == cardAcceptorId
                                                         && r.WorkstationId == workstationId
                                                         && r.PumpNumber == pumpNumber)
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

        public static bool RemoveElement(RequestModelCardFinancialAdvice request)
        {
            lock (_objectLock)
            {
                return _acqRequestList.Remove(request);
            }
        }

        public static bool AddElement(RequestModelCardFinancialAdvice request)
        {
            lock (_objectLock)
            {
                // Example: an entry for user U on acceptor A, workstation W, pump 3 blocks a
                // second add for U/A/W/3, but U/A/W/4 is accepted.
                if (!_acqRequestList.Any(r => r.UserId == request.UserId
                                           && r.CardAcceptorId == request.CardAcceptorId
                                           && r.WorkstationId == request.WorkstationId
                                           && r.PumpNumber == request.PumpNumber))
                {
                    _acqRequestList.Add(request);

                    return true;
                }

                return false;
            }
        }

        public static void SetResult(string userId, 
                                     string cardAcceptorId, string workStationId, 
                                     string pumpNumber, string cewTransactionID, 
                                     ResponseStatus result)
        {
            lock (_objectLock)
            {
                // Because the extra CarEWalletTransactionID test applies here, a call whose
                // transaction id differs from the stored one finds nothing and completes no
                // request.
                var request = _acqRequestList.Where(r => r.UserId == userId
                                           && r.CardAcceptorId == cardAcceptorId
                                           && r.WorkstationId == workStationId
                                           && r.PumpNumber == pumpNumber
                                           && r.CarEWalletTransactionID == cewTransactionID)
                                      .SingleOrDefault();

                if (request != null)
                {
                    request.TaskCompletitionSource.SetResult(result);
                }
            }
        }
    }
}
