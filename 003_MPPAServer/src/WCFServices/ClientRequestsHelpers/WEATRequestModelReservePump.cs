/*
 * Identifies one pending reservation request by card acceptor id and pump number, both strings,
 * and carries the TaskCompletionSource through which WEATReservePumpRequests.SetResult delivers a
 * ResponseStatus to the awaiting caller.
 */
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    public class WEATRequestModelReservePump
    {
        public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
        private string _cardAcceptorId { get; set; }
        private string _pumpNumber { get; set; }

        public WEATRequestModelReservePump(string cardAcceptorId, string pumpNumber)
        {
            _cardAcceptorId = cardAcceptorId;
            _pumpNumber = pumpNumber;
        }

        public string CardAcceptorId
        {
            get { return _cardAcceptorId; }
        }

        public string PumpNumber
        {
            get {return _pumpNumber; }
        }
    }
}
