/*
 * Defines a pending authorization request model and a process-wide registry of such requests keyed
 * by card acceptor id, workstation id and card Guid. A caller builds an IxdeVikAuthRequestModel,
 * registers it with AddElement and awaits its TaskCompletionSource; other code completes it
 * through SetResult with the same three keys, and RemoveElement drops it. SetResult does not
 * remove the entry, so the key stays taken until RemoveElement runs. All list access goes through
 * one static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using businesslayer = com.selvenex.services.mppa.businessLayer;


namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    public class IxdeVikAuthRequestModel
    {
        /// <summary>
        /// Completed through IxdeVikRequest.SetResult; awaiting callers resume with the
        /// ResponseStatus passed there.
        /// </summary>
        public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
        private string _cardAcceptorId { get; set; }
        private string _workstationId { get; set; }
        /// <summary>
        /// Nullable although the constructor always supplies a Guid, so lookups compare Guid?
        /// values and a null key passed to RemoveElement or SetResult never matches a registered
        /// entry.
        /// </summary>
        private Guid? _cardGuid { get; set; }

        public IxdeVikAuthRequestModel(string cardAcceptorId, string workstationId, Guid cardGuid)
        {
            _cardAcceptorId = cardAcceptorId;
            _workstationId = workstationId;
            _cardGuid = cardGuid;
        }

        public string CardAcceptorId
        {
            get { return _cardAcceptorId; }
        }

        public string WorkstationId
        {
            get { return _workstationId; }
        }

        public Guid? CardGuid
        {
            get { return _cardGuid; }
        }
    }

    public class IxdeVikRequest
    {
        private static List<IxdeVikAuthRequestModel> _acqRequestList = new List<IxdeVikAuthRequestModel>();
        private static object _objectLock = new object();

        public static bool RemoveElement(string cardAcceptorId, string workstationId, Guid? cardGuid)
        {
            lock (_objectLock)
            {
                try
                {
                    // Strings compare with ordinal, case-sensitive equality; an exception from
                    // SingleOrDefault meeting duplicate keys is logged and reported as false.
                    var request = _acqRequestList.Where(r => r.CardAcceptorId == cardAcceptorId && r.WorkstationId == workstationId && r.CardGuid == cardGuid).SingleOrDefault();
                    if (request != null)
                    {
                        _acqRequestList.Remove(request);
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

        public static bool RemoveElement(IxdeVikAuthRequestModel request)
        {
            lock (_objectLock)
            {
                return _acqRequestList.Remove(request);
            }
        }

        public static bool AddElement(IxdeVikAuthRequestModel request)
        {
            lock (_objectLock)
            {
                // Rejects a second request with the same three keys, which keeps the single-match
                // lookups in RemoveElement and SetResult valid.
                if (!_acqRequestList.Any(r => r.CardAcceptorId == request.CardAcceptorId && r.WorkstationId == request.WorkstationId && r.CardGuid == request.CardGuid))
                {
                    _acqRequestList.Add(request);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static void SetResult(string cardAcceptorId, string workStationId, Guid? cardGuid, ResponseStatus result)
        {
            lock (_objectLock)
            {
                var request = _acqRequestList.Where(r => r.CardAcceptorId == cardAcceptorId && r.WorkstationId == workStationId && r.CardGuid == cardGuid).SingleOrDefault();
                if (request != null)
                {
                    request.TaskCompletitionSource.SetResult(result);
                }
            }
        }
    }
}
