/*
 * Holds a user id and a pump number, both fixed by the constructor and exposed read-only, together
 * with a TaskCompletionSource that can be completed once with a ResponseStatus.
 */
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
    public class HuthRequestModel
    {
        private string _userId { get; set; }

        private int _pumpNo { get; set; }

        public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();

        public HuthRequestModel(string userID, int PumpNo)
        {
            _userId = userID;
            _pumpNo = PumpNo;
        }

        public string UserId
        {
            get
            {
                return _userId;
            }
        }

        public int PumpNo
        {
            get
            {
                return _pumpNo;
            }
        }
    }


}
