// The shared part of the JSON stand-in servers in stubs/ (SaferPay, PayLane, CarEWallet), on StandInServer's listener: each request's method,
// path, Authorization header and body go to the stand-in's Answer; its JSON answer is sent back with the status it gives.
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs
{
    public abstract class JsonStandInServer : StandInServer
    {
        protected JsonStandInServer(int port) : base(port)
        {
        }

        /// <summary>The HTTP status and the JSON answer to a request; path is relative to the base address.</summary>
        protected abstract int Answer(string method, string path, string authorization, string body, out JObject answer);

        protected override void Answer(HttpListenerContext context)
        {
            JObject answer;
            var status = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Headers["Authorization"], Body(context.Request), out answer);
            Send(context.Response, status, "application/json; charset=utf-8", answer.ToString(Formatting.None));
        }
    }
}
