/*
 * Holds a user id set at construction and a TaskCompletionSource whose Task a caller awaits until
 * a ResponseStatus is delivered.
 */
using System.Threading.Tasks;
using businesslayer = com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
	public class RequestModelCeWAuthCard
	{
		public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
		private string _userId { get; set; }

		public RequestModelCeWAuthCard(string userId)
		{
			_userId = userId;
		}

		public string UserId
		{
			get { return _userId; }
		}
	}
}
