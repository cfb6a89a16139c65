// The shared part of the stand-in servers in stubs/: an HTTP listener on 127.0.0.1 at the port given to the constructor, serving
// one request at a time on a thread of its own until Stop. Each request goes to the stand-in's Answer (JSON stand-ins:
// JsonStandInServer; SOAP stand-ins answer the envelope), which sends its answer with Send.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MPPA.Stubs
{
    public abstract class StandInServer
    {
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;

        protected StandInServer(int port)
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

        /// <summary>Answers one request (its body is read with Body, the answer sent with Send).</summary>
        protected abstract void Answer(HttpListenerContext context);

        protected static string Body(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        protected static void Send(HttpListenerResponse response, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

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
                    // the listener answered the request itself (e.g. 411 for a POST without length)
                }
            }
        }
    }
}
