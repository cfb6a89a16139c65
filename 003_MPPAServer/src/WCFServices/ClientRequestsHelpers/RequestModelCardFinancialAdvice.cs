/*
 * Bundles the identifiers of one pending request, namely user id, card acceptor id, workstation
 * id, pump number and a transaction id, with a TaskCompletionSource that delivers the
 * ResponseStatus to whoever awaits it. All values are set once in the constructor and exposed
 * read-only.
 */
using System.Threading.Tasks;
using businesslayer = com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
	public class RequestModelCardFinancialAdvice
	{
		public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
		private string _userId { get; set; }
		private string _cardAcceptorId { get; set; }
		private string _workstationId { get; set; }
		private string _pumpNumber { get; set; }
		/// <summary>
		/// Exposed as CarEWalletTransactionID; the constructor argument is stored unchanged.
		/// </summary>
		private string _cewTransactionID { get; set; }

		public RequestModelCardFinancialAdvice(string userID, string cardAcceptorId, string workstationId, string pumpNumber, string cewTransactionID)
		{
			_userId = userID;
			_cardAcceptorId = cardAcceptorId;
			_workstationId = workstationId;
			_pumpNumber = pumpNumber;
			_cewTransactionID = cewTransactionID;
		}

		public string UserId
		{
			get { return _userId; }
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

		public string CarEWalletTransactionID
		{
			get { return _cewTransactionID; }
		}

	}
}
