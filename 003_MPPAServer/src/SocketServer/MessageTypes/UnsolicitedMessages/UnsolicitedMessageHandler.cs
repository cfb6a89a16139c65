using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using System;
using System.Net.Sockets;
using System.Xml.Linq;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages
{
    /// <summary>
    /// Base class for messages
    /// </summary>
    public abstract class UnsolicitedMessageHandler
    {
        /// <summary>
        /// Unsolicited Request
        /// </summary>
        public UnsolicitedRequest UnsolicitedRequest
        {
            get;
            set;
        }

        /// <summary>
        /// Unsolicited Response
        /// </summary>
        public UnsolicitedResponse UnsolicitedResponse
        {
            get;
            set;
        }

        /// <summary>
        /// Result of the overall response
        /// </summary>
        public Result Result
        {
            get;
            set;
        }

        /// <summary>
        /// Handles the response operation
        /// </summary>
        /// <param name="socket"></param>
        public abstract void HandleResponseOperation(Socket socket);

        #region STATIC METHODS
        /// <summary>
        /// Creates the response for a deserialization error
        /// </summary>
        /// <param name="xmlMessage"></param>
        /// <returns></returns>
        public static UnsolicitedResponse CreateDeserializationErrorResponse(string xmlMessage)
        {
            // Builds a failure reply from whatever the raw message still offers. XElement.Parse
            // throws on malformed XML, so this only helps when the XML is well-formed but could
            // not be mapped to a request.
            UnsolicitedResponse unsolResponse = new UnsolicitedResponse();
            // We create an UnsolicitedResponse with the UnsolicitedRequestType and the requestID also with the OverallResult failure 
            var requestTypeAttribute = System.Xml.Linq.XElement.Parse(xmlMessage).Attribute("RequestType");
            var requestIDAttribute = System.Xml.Linq.XElement.Parse(xmlMessage).Attribute("RequestID");

            UnsolicitedRequestType requestType;
            // If RequestType is absent or not an enum name, RequestType keeps its default.
            // Enum.TryParse also accepts numeric text.
            if (requestTypeAttribute != null && Enum.TryParse(requestTypeAttribute.Value, out requestType))
                unsolResponse.RequestType = requestType;

            unsolResponse.OverallResult = RequestResultType.Failure;

            // RequestID is echoed back as raw text, and is null when the attribute is absent.
            unsolResponse.RequestID = requestIDAttribute != null ? requestIDAttribute.Value : null;
            
            unsolResponse.POSData = new UnsolicitedResponsePOSData();
            unsolResponse.POSData.POSTimeStamp = DateTime.UtcNow;
            // The action code is fixed whatever was recovered from the message above.
            unsolResponse.POSData.UnsolicitedActionCode = "904";

            // We check the value for error logging purposes
            if (!unsolResponse.OverallResult.ToString().Equals("Success"))
                Log.Socket.Debug(string.Format("The OverallResult of the response message is set to '{0}'.", unsolResponse.OverallResult.ToString()));

            return unsolResponse;
        }

        /// <summary>
        /// Validates a XML 
        /// </summary>
        /// <param name="xmlMessage"></param>
        /// <returns></returns>
        public static bool XMLValidation(string xmlMessage)
        {
            // Every check runs and logs its own error, so one call reports all missing attributes
            // instead of stopping at the first.
            bool result = true;

            // Malformed XML throws here rather than returning false.
            System.Xml.Linq.XElement xmlNode = System.Xml.Linq.XElement.Parse(xmlMessage);

            var requestTypeAttribute = xmlNode.Attribute("RequestType");
            var posData = xmlNode.Element("POSData");
            var requestIDAttribute = xmlNode.Attribute("RequestID");

            if (requestTypeAttribute == null)
            {
                result = false;
                Log.Socket.Error("RequestType missing.");
            }

            if (requestIDAttribute == null)
            {
                result = false;
                Log.Socket.Error("RequestID missing.");
            }

            return result;
        }
        #endregion

    }
}
