/*
 * Builds the handler object for each parsed socket message by switching on its request type and
 * passing the message to the chosen handler's constructor. Device requests of type Event are
 * dispatched a second time, on the event's own type, through GetEventSubtype. Every switch throws
 * NotImplementedException for any type it does not list. Result groups the terminal, card-service
 * terminal data, overall result and action code of a processed message.
 */
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using System;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.DeviceMessages;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.ServiceMessages;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages;


namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes
{
    public class MessageTypeHandler
    {
        /// <summary>
        /// Maps Login, SiteInformation, Diagnosis and Logoff to their handlers, and throws
        /// NotImplementedException for any other ServiceRequestType.
        /// </summary>
        public static ServiceMessageHandler GetServiceRequestSubtype(ServiceRequest serviceRequest)
        {
            switch (serviceRequest.RequestType)
            {
                case ServiceRequestType.Login:
                    return new LoginMessage(serviceRequest);
                case ServiceRequestType.SiteInformation:
                    return new SiteInformationMessage(serviceRequest);
                case ServiceRequestType.Diagnosis:
                    return new DiagnosisMessage(serviceRequest);
                case ServiceRequestType.Logoff:
                    return new LogoffMessage(serviceRequest);

                default: throw new NotImplementedException();

            }
        }
        /// <summary>
        /// AbortRequest responses are routed to AbortTransactionMessage, whose response handling
        /// matches them to the stored active transaction. They do not go to the AbortRequestMessage
        /// class in the same namespace.
        /// </summary>
        public static UnsolicitedMessageHandler GetUnsolicitedResponseSubtype(UnsolicitedResponse unsolicitedResponse)
        {
            switch (unsolicitedResponse.RequestType)
            {

                case UnsolicitedRequestType.AbortRequest:
                    return new AbortTransactionMessage(unsolicitedResponse);

                case UnsolicitedRequestType.ReservePump:
                    return new ReservePumpMessage(unsolicitedResponse);

                case UnsolicitedRequestType.MobileAuth:
                    return new MobileAuthMessage(unsolicitedResponse);


                default: throw new NotImplementedException();

            }
        }

        /// <summary>
        /// Event requests go through GetEventSubtype and a second switch on Event.EventType; Output
        /// requests get an OutputMessage directly.
        /// </summary>
        public static DeviceMessageHandler GetDeviceRequestSubtype(DeviceRequest deviceRequest)
        {
            switch (deviceRequest.RequestType)
            {
                case DeviceRequestType.Event:
                    return GetEventSubtype(deviceRequest);
                case DeviceRequestType.Output:
                    return new OutputMessage(deviceRequest);
                default: throw new NotImplementedException();
            }
        }

        public static CardServiceMessageHandler GetCardServiceRequestSubtype(CardServiceRequest cardServiceRequest)
        {
            switch (cardServiceRequest.RequestType)
            {
                case CardRequestType.CardFinancialAdvice:
                    return new CardFinancialAdviceMessage(cardServiceRequest);
                case CardRequestType.AbortRequest:
                    // The namespace qualifier is required because CardServiceMessages and
                    // UnsolicitedMessages are both imported, and UnsolicitedMessages also declares
                    // an AbortRequestMessage.
                    return new CardServiceMessages.AbortRequestMessage(cardServiceRequest);
                case CardRequestType.CardTransaction:
                    return new CardTransactionMessage(cardServiceRequest);
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only CardTransaction responses are handled here. CardTransactionMessage is built from a
        /// response here and from a request in the method above.
        /// </summary>
        public static CardServiceMessageHandler GetCardServiceResponseSubtype(CardServiceResponse cardServiceResponse)
        {
            switch (cardServiceResponse.RequestType)
            {
                case CardRequestType.CardTransaction:
                    return new CardTransactionMessage(cardServiceResponse);

                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Reads deviceRequest.Event, so an Event-typed request whose Event object is null throws
        /// NullReferenceException before any case is chosen.
        /// </summary>
        public static DeviceMessageHandler GetEventSubtype(DeviceRequest deviceRequest)
        {
            switch (deviceRequest.Event.EventType)
            {
                case EventTypes.TriggerPull:
                    return new TriggerPullMessage(deviceRequest);
                case EventTypes.NozzleLift:
                    return new NozzleLiftMessage(deviceRequest);
                case EventTypes.Validation:
                    return new ValidationMessage(deviceRequest);
                default: throw new NotImplementedException();
            }
        }



    }

    /// <summary>
    /// Holds the outcome fields of a processed message. AbortTransactionMessage sets OverallResult
    /// and ActionCodeText when a response lacks a CardAcceptorID.
    /// </summary>
    public class Result
    {
        public datamodel.Terminal Terminal { get; set; }

        public CardServiceResponseTerminal CardServiceResponseTerminal { get; set; }
        public RequestResultType OverallResult { get; set; }

        public string ActionCode { get; set; }

        public string ActionCodeText { get; set; }
    }
}
