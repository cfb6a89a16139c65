/*
 * Unsolicited-response handler that only stores the response passed to its constructor.
 * MessageTypeHandler routes AbortRequest responses to AbortTransactionMessage instead, so this
 * type is never returned by that dispatcher.
 */
using System;
using System.Net.Sockets;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.datamodel;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages
{
    public class AbortRequestMessage : UnsolicitedMessageHandler
    {
        public AbortRequestMessage(UnsolicitedResponse unsolicitedResponse)
        {
            UnsolicitedResponse = unsolicitedResponse;
        }

        public override void HandleResponseOperation(Socket socket)
        {
            throw new NotImplementedException();
        }
    }
}
