// The shared part of the stand-in servers in stubs/ (SaferPay, PayLane): an HTTP listener on 127.0.0.1 at the port given to
// the constructor, serving one request at a time on a thread of its own until Stop. Each request's method, path, Authorization
// header and body go to the stand-in's Answer; its JSON answer is sent back with the status it gives.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs
{
    public abstract class JsonStandInServer
    {
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;

        protected JsonStandInServer(int port)
        {
            BaseAddress = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseAddress);
        }

        protected string BaseAddress { get; }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        /// <summary>The HTTP status and the JSON answer to a request; path is relative to the base address.</summary>
        protected abstract int Answer(string method, string path, string authorization, string body, out JObject answer);

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (HttpListenerException)
                {
                    // the client has gone
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                    // the listener has answered the request itself (411 for a POST without Content-Length)
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            JObject answer;
            var status = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Headers["Authorization"], body, out answer);

            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
