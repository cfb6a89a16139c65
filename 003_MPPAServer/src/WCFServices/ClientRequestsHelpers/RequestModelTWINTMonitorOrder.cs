/*
 * Describes one pending request identified by order id, card acceptor id and transaction Guid
 * text, with a TaskCompletionSource the waiting caller awaits. TWINTMonitorOrderRequests uses all
 * three strings together as the lookup key, so each must match exactly, case included.
 */
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    public class RequestModelTWINTMonitorOrder
    {
        public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
        private string _orderId { get; set; }
        private string _cardAcceptorId { get; set; }
        private string _transactionGuid { get; set; }

        public RequestModelTWINTMonitorOrder(string orderID, string cardAcceptorId, string transactionGuid)
        {
            _orderId = orderID;
            _cardAcceptorId = cardAcceptorId;
            _transactionGuid = transactionGuid;
        }

        public string OrderId
        {
            get { return _orderId; }
        }

        public string CardAcceptorId
        {
            get { return _cardAcceptorId; }
        }

        public string TransactionGuid
        {
            get { return _transactionGuid; }
        }
    }
}
