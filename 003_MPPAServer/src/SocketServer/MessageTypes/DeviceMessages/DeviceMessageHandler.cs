/*
 * Base class for handlers of XML device requests that arrive over a socket. A subclass is given
 * the parsed DeviceRequest and runs HandleRequestOperation, which records its outcome in the
 * shared Result. CreateResponse then turns DeviceRequest and Result into a DeviceResponse, so
 * Result must exist before CreateResponse or the instance helpers here run. The static methods
 * work on the raw XML before deserialization: one checks the three identifying root attributes,
 * and the other builds a failure reply from them. CheckTerminal and ValidateReferenceNumber write
 * failure details into Result and also report the outcome through their return value.
 */
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using System;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net.Sockets;
using com.selvenex.services.mppa.datamodel;
using System.Xml.Serialization;
using System.Xml.Schema;
using com.selvenex.services.mppa.core.Assets;
using System.Xml.Linq;
using System.Diagnostics;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SqlTypes;
using System.Data.Entity.Core.Objects;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.DeviceMessages
{
    public abstract class DeviceMessageHandler
    {
        /// <summary>
        /// Does the request's work for the socket it came in on; implementations must assign
        /// Result, because CreateResponse reads it afterwards.
        /// </summary>
        public abstract void HandleRequestOperation(Socket socket);

        public abstract DeviceResponse CreateResponse();

        public DeviceRequest DeviceRequest { get; set; }

        public Result Result { get; set; }

        /// <summary>
        /// Returns false if RequestType, WorkstationID or RequestID is missing from the root
        /// element. All three are checked rather than stopping at the first, so each missing one
        /// gets its own error log. XElement.Parse throws on text that is not well-formed XML.
        /// </summary>
        public static bool XMLValidation(string xmlMessage)
        {
            bool isValid = true;

            XElement root = XElement.Parse(xmlMessage);
            XAttribute requestType = root.Attribute("RequestType");
            XAttribute workstationID = root.Attribute("WorkstationID");
            XAttribute requestID = root.Attribute("RequestID");

            if (requestType == null)
            {
                isValid = false;
                Log.Socket.Error("RequestType attribute is missing.");
            }

            if (workstationID == null)
            {
                isValid = false;
                Log.Socket.Error("WorkstationID attribute is missing.");
            }

            if (requestID == null)
            {
                isValid = false;
                Log.Socket.Error("RequestID attribute is missing.");
            }

            return isValid;
        }

        /// <summary>
        /// Builds a Failure reply from the raw XML when the message could not be deserialized,
        /// echoing the root's WorkstationID and RequestID. If RequestType does not parse as a
        /// DeviceRequestType, TryParse fails and the response's RequestType keeps its default
        /// value.
        /// </summary>
        public static DeviceResponse CreateDeserializationErrorResponse(string xmlMessage)
        {
            DeviceResponse response = new DeviceResponse();

            XElement root = XElement.Parse(xmlMessage);
            XAttribute requestType = root.Attribute("RequestType");
            XAttribute workstationID = root.Attribute("WorkstationID");
            XAttribute requestID = root.Attribute("RequestID");

            DeviceRequestType parsedRequestType;
            if (Enum.TryParse(requestType.Value, out parsedRequestType))
                response.RequestType = parsedRequestType;
            response.OverallResult = RequestResultType.Failure;
            response.WorkstationID = workstationID.Value;
            response.RequestID = requestID.Value;

            if (!response.OverallResult.ToString().Equals("Success"))
                Log.Socket.Debug($"The OverallResult of the response message is set to '{response.OverallResult.ToString()}'.");

            return response;
        }

        /// <summary>
        /// Writes one debug line per failing entity, naming its type and tracking state, followed
        /// by one line per failing property with its error message.
        /// </summary>
        public void LogDbEntityValidationException(DbEntityValidationException e)
        {
            foreach (var eve in e.EntityValidationErrors)
            {
                Log.Socket.Debug($"Entity of type {eve.Entry.Entity.GetType().Name} in state {eve.Entry.State} has the following validation errors:");

                foreach (var ve in eve.ValidationErrors)
                {
                    Log.Socket.Debug($"Property: {ve.PropertyName}, Error: {ve.ErrorMessage}");
                }
            }
        }

        /// <summary>
        /// Looks up the terminal by WorkstationID within the station whose CardAcceptorID matches,
        /// so the same WorkstationID at another station does not count. Returns null on failure
        /// after filling Result. An unknown terminal gets only a reason text, while a terminal that
        /// exists but is not logged in also gets action code 949.
        /// </summary>
        public Terminal CheckTerminal(string workstationID, string cardAcceptorID, MPPAEntities db)
        {
            var terminal = db.Terminals.FirstOrDefault(t => t.WorkstationID == workstationID && t.Station.CardAcceptorID == cardAcceptorID);
            if (terminal == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = $"There is no terminal with WorkstationID = {workstationID}";
                Log.Socket.Debug($"There is no terminal with WorkstationID = {workstationID} belonging to station with CardAcceptorID = {cardAcceptorID} in database.");
                return null;
            }
            else
            {
                if (!terminal.IsLoggedIn)
                {
                    Result.OverallResult = RequestResultType.Failure;
                    Result.ActionCode = "949";
                    Result.ActionCodeText = "Terminal is not logged in.";
                    Log.Socket.Debug($"The terminal with WorkStatioID = {workstationID} and CardAcceptorID = {cardAcceptorID} is not logged in.");
                    terminal = null;
                }
            }

            return terminal;
        }

        /// <summary>
        /// On success, refNumber holds the parsed value; for example, "1234" gives 1234. On null or
        /// unparsable input such as "12a", refNumber stays 0, Result is set to Failure with a
        /// reason text, and false is returned.
        /// </summary>
        public bool ValidateReferenceNumber(string referenceNumber, out int refNumber)
        {
            refNumber = 0;
            if (referenceNumber == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "Reference number is missing.";
                return false;
            }
            else if (!Int32.TryParse(referenceNumber, out refNumber))
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = $"ReferenceNumber {referenceNumber} can not be parsed into int";
                return false;
            }

            return true;
        }
    }
}
