/*
 * Holds one pending request and the TaskCompletionSource its caller awaits, identified either by a
 * user id alone or by card acceptor, workstation and pump ids. ReserveIndoorRequests keys these by
 * UserId only.
 */
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    public class RequestModel
    {
        public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
        private string _userId { get; set; }
        private string _cardAcceptorId { get; set; }
        private string _workStationId { get; set; }
        private string _pumpId { get; set; }

        public RequestModel(string userID)
        {
            _userId = userID;
        }

        /// <summary>
        /// Leaves UserId null; if several such models go into ReserveIndoorRequests, the null keys
        /// collide and only the first is accepted.
        /// </summary>
        public RequestModel(string cardAcceptorId, string workStationId, string pumpId)
        {
            _cardAcceptorId = cardAcceptorId;
            _workStationId = workStationId;
            _pumpId = pumpId;
        }

        public string UserId
        {
            get { return _userId; }
        }

        public string CardAcceptorId
        {
            get { return _cardAcceptorId; }
        }

        public string WorkStationId
        {
            get { return _workStationId; }
        }

        public string PumpId
        {
            get { return _pumpId; }
        }
    }
}
