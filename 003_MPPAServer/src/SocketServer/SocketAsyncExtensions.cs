/*
 * Wraps socket and SSL stream I/O in Tasks so callers can await one read into, or one write from,
 * a whole byte array. For plain sockets Task.Factory.FromAsync pairs each Begin call with its End
 * call, and for SslStream the stream's own async methods are used.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.SocketServer
{
    public static class SocketAsyncExtensions
    {
        public static Task<int> ReadAsync(this Socket socket, byte[] result)
        {   
            // The task's int is the byte count EndReceive reports, which can be less than
            // result.Length; zero means the peer closed the connection.
            return Task.Factory.FromAsync(
                (asyncCallback, state) => socket.BeginReceive(result, 0, result.Length,
                                                                    SocketFlags.None, asyncCallback, state),
                asyncResult => socket.EndReceive(asyncResult), null);
        }

        public static Task<int> SendAsync(this Socket socket, byte[] result)
        {
            return Task.Factory.FromAsync(
                 (asyncCallback, state) => socket.BeginSend(result, 0, result.Length,
                                                                    SocketFlags.None, asyncCallback, state),
                asyncResult => socket.EndSend(asyncResult), null);
        }

        public static Task<int> ReadSSLAsync(this SslStream socket, byte[] result)
        {
            return socket.ReadAsync(result, 0, result.Length);
        }

        public static Task SendSSLAsync(this SslStream socket, byte[] result)
        {
            return socket.WriteAsync(result, 0, result.Length);
        }
    }
}
