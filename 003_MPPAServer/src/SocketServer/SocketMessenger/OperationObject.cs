using System.Net.Sockets;
using System.Text;

namespace com.selvenex.services.mppa.core.SocketServer.SocketMessenger
{
    /// <summary>
    /// State of one read/send operation on a client socket
    /// </summary>
    public class OperationObject
    {
        public OperationObject(Socket socket)
        {
            Socket = socket;
            // the first read is the 4-byte message header
            Buffer = new byte[4];
            StringBuilder = new StringBuilder();
        }

        public Socket Socket { get; set; }

        public byte[] Buffer { get; set; }

        public int MessageLength { get; set; }

        public int BytesRead { get; set; }

        public StringBuilder StringBuilder { get; set; }

        public string Message { get; set; }
    }
}
