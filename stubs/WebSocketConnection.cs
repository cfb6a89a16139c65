// The server side of one RFC 6455 web socket connection for the web socket stand-ins (WebSocketStandInServer: Huth, WEAT): the
// opening handshake of a request whose head the caller has read, then whole text messages in both directions.
// The client's frames are masked, the server's are not; a fragmented message is joined; a ping is answered with a pong and a
// close with a close.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MPPA.Stubs
{
    public sealed class WebSocketConnection
    {
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private const int Continuation = 0, Text = 1, Close = 8, Ping = 9, Pong = 10;

        private readonly Stream stream;
        private readonly object sendLock = new object();

        private WebSocketConnection(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>Answers the opening handshake (101 with the accept key of Sec-WebSocket-Key) and returns the open connection.</summary>
        public static WebSocketConnection Accept(Stream stream, IDictionary<string, string> headers)
        {
            string accept;
            using (var sha1 = SHA1.Create())
            {
                // Only Sec-WebSocket-Key is used: the Upgrade, Connection and
                // Sec-WebSocket-Version headers go unchecked, although RFC 6455 has the server
                // check them.
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(headers["Sec-WebSocket-Key"].Trim() + AcceptGuid)));
            }
            var answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(answer, 0, answer.Length);
            stream.Flush();
            return new WebSocketConnection(stream);
        }

        /// <summary>The next text message, or null when the client has closed the connection.</summary>
        public string Receive()
        {
            var message = new MemoryStream();
            while (true)
            {
                var head = Read(2);
                bool final = (head[0] & 0x80) != 0;
                int opcode = head[0] & 0x0F;
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    var extended = Read(2);
                    length = (extended[0] << 8) | extended[1];
                }
                else if (length == 127)
                {
                    var extended = Read(8);
                    length = 0;
                    foreach (var b in extended)
                    {
                        length = (length << 8) | b;
                    }
                }
                var mask = (head[1] & 0x80) != 0 ? Read(4) : null;
                var payload = Read((int)length);
                for (int i = 0; mask != null && i < payload.Length; i++)
                {
                    payload[i] ^= mask[i % 4];
                }

                // Frames with any other opcode, such as binary frames (2) or unsolicited pongs,
                // are skipped and the loop reads on, whereas RFC 6455 also carries binary
                // messages; an unmasked client frame is accepted, though the standard has the
                // server fail such a connection.
                switch (opcode)
                {
                    case Close:
                        SendFrame(Close, payload);
                        return null;
                    case Ping:
                        SendFrame(Pong, payload);
                        break;
                    case Text:
                    case Continuation:
                        message.Write(payload, 0, payload.Length);
                        if (final)
                        {
                            return Encoding.UTF8.GetString(message.ToArray());
                        }
                        break;
                }
            }
        }

        public void Send(string text)
        {
            SendFrame(Text, Encoding.UTF8.GetBytes(text));
        }

        private void SendFrame(int opcode, byte[] payload)
        {
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else if (payload.Length <= ushort.MaxValue)
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(127);
                for (int shift = 56; shift >= 0; shift -= 8)
                {
                    frame.WriteByte((byte)((long)payload.Length >> shift));
                }
            }
            frame.Write(payload, 0, payload.Length);
            lock (sendLock)
            {
                stream.Write(frame.ToArray(), 0, (int)frame.Length);
                stream.Flush();
            }
        }

        private byte[] Read(int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException("The client closed the connection.");
                }
            }
            return buffer;
        }
    }
}
