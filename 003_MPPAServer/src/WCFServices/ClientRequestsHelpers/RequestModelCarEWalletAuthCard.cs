/*
 * Pairs a user id, fixed at construction, with a TaskCompletionSource that a waiting caller awaits
 * until other code supplies the ResponseStatus result.
 */
using System.Threading.Tasks;
using businesslayer = com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
	public class RequestModelCarEWalletAuthCard
	{
		public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
		private string _userId { get; set; }

		public RequestModelCarEWalletAuthCard(string userId)
		{
			_userId = userId;
		}

		public string UserId
		{
			get { return _userId; }
		}
	}
}
