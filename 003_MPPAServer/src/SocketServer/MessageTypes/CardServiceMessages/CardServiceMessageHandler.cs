/*
 * Base class for card service message handlers. Subclasses supply request handling, response
 * handling and response building. This class holds the current request, the response and a shared
 * Result that its checks fill in on failure. XMLValidation and CreateDeserializationErrorResponse
 * work on raw XML, so a caller can check a message's header attributes before deserializing it and
 * can still answer when deserialization fails. CheckTerminal looks a terminal up in the database
 * and returns null when it is missing or logged out, leaving the reason in Result.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Linq;


namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages
{
    public abstract class CardServiceMessageHandler
    {
        public CardServiceRequest CardServiceRequest { get; set; }
        public CardServiceResponse CardServiceResponse { get; set; }
        /// <summary>
        /// Result must be set before CheckTerminal runs, because that method writes into it
        /// directly. The transaction handler in this document creates a new one at the start of
        /// each request for this reason.
        /// </summary>
        public Result Result { get; set; }

        /// <summary>
        /// Checks that the root element carries the RequestType, WorkstationID and RequestID
        /// attributes. All three are tested instead of stopping at the first miss, so every missing
        /// attribute gets its own log line. The method returns false if any of them is absent.
        /// XElement.Parse throws on text that is not well-formed XML.
        /// </summary>
        public static bool XMLValidation(string xmlMessage)
        {
            var result = true;
            var xmlDocument = XElement.Parse(xmlMessage);
            var typeAttribute = xmlDocument.Attribute("RequestType");
            var workstationIDAttribute = xmlDocument.Attribute("WorkstationID");
            var requestIDAttribute = xmlDocument.Attribute("RequestID");
            if (typeAttribute == null)
            {
                result = false;
                Log.Socket.Error("RequestType missing.");
            }
            if (workstationIDAttribute == null)
            {
                result = false;
                Log.Socket.Error("WorkstationID missing.");
            }
            if (requestIDAttribute == null)
            {
                result = false;
                Log.Socket.Error("RequestID missing.");
            }

            return result;
        }

        public abstract void HandleResponseOperation(Socket socket);
        public abstract void HandleRequestOperation(Socket socket);

        public Terminal CheckTerminal(string workstationID, string cardAcceptorID, MPPAEntities db)
        {
            Terminal terminal = null;
            // Both IDs must match, so the terminal is found only under the station whose
            // CardAcceptorID was sent.
            terminal = db.Terminals.FirstOrDefault(t => t.WorkstationID == workstationID && t.Station.CardAcceptorID == cardAcceptorID);

            if (terminal == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = $"There is no terminal with WorkstationID = {workstationID} and CardAcceptorID = {cardAcceptorID} in database.";
                Log.Socket.Debug($"There is no terminal with WorkstationID = {workstationID} belonging to station with CardAcceptorID = {cardAcceptorID} in database.");
            }

            else
            {
                if (!terminal.IsLoggedIn)
                {
                    Result.OverallResult = RequestResultType.Failure;
                    Result.ActionCode = "949";
                    Result.ActionCodeText = "Terminal is not logged in (database).";
                    Log.Socket.Debug($"The terminal with WorkStatioID = {workstationID} and CardAcceptorID = {cardAcceptorID} is not logged in (database).");
                    // Dropping the found terminal makes a logged-out terminal look the same to
                    // callers as a missing one. Only Result and its action code tell the two cases
                    // apart.
                    terminal = null;
                }
            }

            return terminal;
        }

        public abstract CardServiceResponse CreateResponse();

        /// <summary>
        /// Builds a failure response from the header attributes alone, for a message that could not
        /// be deserialized. WorkstationID and RequestID are read without null checks, so the
        /// attributes must be present, as XMLValidation confirms. RequestType is copied only when
        /// its text names a CardRequestType value; otherwise the response keeps the enum's default.
        /// </summary>
        public static CardServiceResponse CreateDeserializationErrorResponse(string xmlMessage)
        {
            var response = new CardServiceResponse();
            var requestTypeAttribute = XElement.Parse(xmlMessage).Attribute("RequestType");
            var workstationIDAttribute = XElement.Parse(xmlMessage).Attribute("WorkstationID");
            var requestIDAttribute = XElement.Parse(xmlMessage).Attribute("RequestID");

            CardRequestType requestType;
            if (Enum.TryParse(requestTypeAttribute.Value, out requestType))
                response.RequestType = requestType;
            response.OverallResult = RequestResultType.Failure;
            response.WorkstationID = workstationIDAttribute.Value;
            response.RequestID = requestIDAttribute.Value;

            if (!response.OverallResult.ToString().Equals("Success"))
                Log.Socket.Debug($"The OverallResult of the response message is set to '{response.OverallResult.ToString()}'.");
            return response;
        }
    }
}
