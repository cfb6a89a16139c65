// The shared part of the web socket stand-in servers in stubs/ (Huth, WEAT), as Mono's HttpListener accepts no web sockets, on
// TcpStandInServer's listener. A request with a Sec-WebSocket-Key (and the sub-protocol given to the constructor, if any; else 400)
// is answered 101 and its WebSocketConnection goes to the stand-in's Converse; a plain HTTP request's method, path and query go to
// its Answer, whose JSON answer is sent back with the status it gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs
{
    public abstract class WebSocketStandInServer : TcpStandInServer
    {
        private readonly string subProtocol;

        protected WebSocketStandInServer(int port, string subProtocol = null) : base(port)
        {
            this.subProtocol = subProtocol;
        }

        /// <summary>Talks with a web socket client until it closes the connection (Receive returns null).</summary>
        protected abstract void Converse(WebSocketConnection connection);

        /// <summary>The JSON answer to a plain HTTP request and its HTTP status; the query's names and values are unescaped.</summary>
        protected abstract JToken Answer(string method, string path, Dictionary<string, string> query, out int status);

        protected override void Handle(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                string method, target, protocols;
                var headers = ReadHead(stream, out method, out target);
                if (!headers.ContainsKey("Sec-WebSocket-Key"))
                {
                    var query = new Dictionary<string, string>();
                    foreach (var pair in target.Contains('?') ? target.Substring(target.IndexOf('?') + 1).Split('&') : new string[0])
                    {
                        var parts = pair.Split(new[] { '=' }, 2);
                        query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
                    }
                    int status;
                    var answer = Answer(method, target.Split('?')[0], query, out status);
                    Reply(stream, status, answer);
                }
                else if (subProtocol != null && (!headers.TryGetValue("Sec-WebSocket-Protocol", out protocols) || !protocols.Split(',').Any(p => p.Trim() == subProtocol)))
                {
                    Reply(stream, 400, new JObject { ["error"] = "The sub-protocol " + subProtocol + " is needed." });
                }
                else
                {
                    Converse(WebSocketConnection.Accept(stream, headers));
                }
            }
            catch (IOException)
            {
                // the client has gone
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static void Reply(Stream stream, int status, JToken answer)
        {
            var body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None) + "\n");
            var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + (status == 200 ? "OK" : status == 404 ? "Not Found" : "Bad Request")
                + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }
    }
}
