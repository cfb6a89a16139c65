/*
 * Handles a generic device event request. HandleRequestOperation only creates a fresh Result and
 * does not inspect the request. CreateResponse echoes the request's identifiers together with the
 * outcome, and adds an Event block carrying the action code and text only on failure;
 * NozzleLiftMessage inherits all of this unchanged.
 */
using System;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using System.Net.Sockets;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using System.Data.Entity.Validation;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.SocketServer.Helpers;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.DeviceMessages
{
    public class EventMessage : DeviceMessageHandler
    {
        public EventMessage(DeviceRequest deviceRequest)
        {
            DeviceRequest = deviceRequest;
        }

        public override DeviceResponse CreateResponse()
        {
            DeviceResponse response = new DeviceResponse();

            response.RequestType = DeviceRequestType.Event;
            response.RequestID = DeviceRequest.RequestID;
            response.CardAcceptorID = DeviceRequest.CardAcceptorID;
            response.WorkstationID = DeviceRequest.WorkstationID;
            response.OverallResult = Result.OverallResult;

            if (Result.OverallResult == RequestResultType.Failure)
            {
                response.Event = new DeviceResponseEvent();
                response.Event.EventActionCode = Result.ActionCode;
                response.Event.EventActionCodeText = Result.ActionCodeText;
            }

            if (!response.OverallResult.ToString().Equals("Success"))
                Log.Socket.Debug($"The OverallResult of the response message is set to '{response.OverallResult.ToString()}'.");

            return response;
        }

        /// <summary>
        /// No processing is done here, so the response carries whatever values Result starts with.
        /// It must still run before CreateResponse, which reads Result.
        /// </summary>
        public override void HandleRequestOperation(Socket socket)
        {
            Result = new Result();
        }
    }
}
