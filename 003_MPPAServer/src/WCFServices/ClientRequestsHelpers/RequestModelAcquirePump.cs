/*
 * Carries one pending request identified by card acceptor id, workstation id and pump number, all
 * as strings, together with the TaskCompletionSource through which other code hands a
 * ResponseStatus back to the waiting caller. Values are set once in the constructor.
 */
using System.Threading.Tasks;
using businesslayer = com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
	public class RequestModelAcquirePump
	{
		public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
		private string _cardAcceptorId { get; set; }
		private string _workstationId { get; set; }
		private string _pumpNumber { get; set; }

		public RequestModelAcquirePump(string cardAcceptorId, string workstationId, string pumpNumber)
		{
			_cardAcceptorId = cardAcceptorId;
			_workstationId = workstationId;
			_pumpNumber = pumpNumber;
		}

		public string CardAcceptorId
		{
			get { return _cardAcceptorId; }
		}

		public string WorkstationId
		{
			get { return _workstationId; }
		}

		public string PumpNumber
		{
			get { return _pumpNumber; }
		}
	}
}
