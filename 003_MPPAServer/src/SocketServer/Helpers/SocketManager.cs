using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace com.selvenex.services.mppa.core.SocketServer.Helpers
{
    /// <summary>
    /// Offers methods to send messages to the clients
    /// </summary>
    public class SocketManager
    {
    
        /// <summary>
        /// This method takes the Socket and sends to it the messageToSend send by the sender
        /// </summary>
        /// <param name="messageAsXML"></param>
        /// <param name="socket"></param>
        public void SendMessage(Socket socket, string messageAsXML)
        {
            // The length prefix counts UTF-8 bytes, not characters. For example, "é" is one
            // character but two bytes.
            byte[] bufferBodyAsByte = Encoding.UTF8.GetBytes(messageAsXML);
            // The prefix is the 4-byte int from BitConverter. For example, the body "<a/>" gives a
            // prefix of 4 and an 8-byte buffer.
            byte[] bufferLengthAsByte = System.BitConverter.GetBytes(bufferBodyAsByte.Length);
            XmlTools.ConvertToHostOrder(bufferLengthAsByte);

            byte[] buffer = bufferLengthAsByte.Concat(bufferBodyAsByte).ToArray();
            Log.Socket.Debug("About to send message to the client. \n" + messageAsXML);
            // A short send is only logged here. The missing bytes are not resent.
            int sendCount = socket.Send(buffer, SocketFlags.None);
            if (sendCount != buffer.Length)
                Log.Socket.Error("Failed to send the message to the client. Not all bytes sent.");
            else
                Log.Socket.Debug("The message was sent to the client.");
        }

        /// <summary>
        /// This method takes the Socket and sends to it the messageToSend send by the sender
        /// </summary>
        /// <param name="messageAsXML"></param>
        /// <param name="socket"></param>
        public void SendMessageSSL(SslStream socket, string messageAsXML)
        {
            byte[] bufferBodyAsByte = Encoding.UTF8.GetBytes(messageAsXML);
            byte[] bufferLengthAsByte = System.BitConverter.GetBytes(bufferBodyAsByte.Length);
            XmlTools.ConvertToHostOrder(bufferLengthAsByte);

            byte[] buffer = bufferLengthAsByte.Concat(bufferBodyAsByte).ToArray();
            Log.Socket.Debug("Sending message to client. \n" + messageAsXML);
            // Unlike SendMessage, this path neither checks nor logs the outcome, so write failures
            // reach the caller as exceptions.
            socket.Write(buffer);
        }
    }
}
