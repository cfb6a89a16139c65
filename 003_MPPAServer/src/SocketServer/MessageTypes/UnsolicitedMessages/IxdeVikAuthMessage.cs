/*
 * Builds the XML for an unsolicited mobile-auth request for one terminal and card, and marks the
 * matching active transaction as waiting for its reply. GenerateRequest reads the active
 * transaction, the card and its IMEI record in one database context and fills the instance's
 * UnsolicitedRequest from them. It serializes that request before saving the transaction changes,
 * then returns the XML.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.datamodel;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages
{
    public class IxdeVikAuthMessage : UnsolicitedMessageHandler
    {
        public IxdeVikAuthMessage()
        {
            this.UnsolicitedRequest = new UnsolicitedRequest();
            this.UnsolicitedResponse = new UnsolicitedResponse();
        }
        /// <summary>
        /// Sets only the response; GenerateRequest writes into UnsolicitedRequest, which the
        /// parameterless constructor creates.
        /// </summary>
        public IxdeVikAuthMessage(UnsolicitedResponse unsolicitedResponse)
        {
            this.UnsolicitedResponse = unsolicitedResponse;
        }

        public override void HandleResponseOperation(Socket socket)
        {
        }

        public string GenerateRequest(Terminal terminal, Guid cardGuid)
        {
            var siteMobileApplication = SiteMobileApplicationPoolSSL.Get(terminal.Station.CardAcceptorID, terminal.WorkstationID);

            var xmlSend = string.Empty;
            using (MPPAEntities db = new MPPAEntities())
            {
                // SingleOrDefault throws if more than one row matches acceptor, workstation, card
                // and a null reserve-pump ID.
                var activeTransaction = db.TransactionActiveStatus.Where(x =>
                    x.CardAcceptorID == terminal.Station.CardAcceptorID &&
                    x.WorkstationID == terminal.WorkstationID &&
                    x.ReservePumpRequestID == null &&
                    x.CardGuid == cardGuid
                ).SingleOrDefault();

                UnsolicitedRequest.RequestType = UnsolicitedRequestType.MobileAuth;
                UnsolicitedRequest.CardAcceptorID = terminal.Station.CardAcceptorID;
                UnsolicitedRequest.WorkstationID = terminal.WorkstationID;
                UnsolicitedRequest.ReferenceNumber = activeTransaction.ReservePumpRequestID.ToString();
                var requestID = 0;
                // The request ID comes from a generator keyed by the mandator GUID string and is
                // reused below on the transaction row.
                requestID = IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());
                UnsolicitedRequest.RequestID = requestID.ToString();
                var unsolicitedRequestTerminal = new UnsolicitedRequestTerminal();

                var card = db.Cards.Where(c => c.Guid == cardGuid).FirstOrDefault();
                var cardInString = new CardValueType();
                unsolicitedRequestTerminal.TerminalID = string.Empty;

                // With no track the card ID is the bare PAN; otherwise the track is appended, e.g.
                // PAN 123 and track abc give "123;TRACK=abc".
                if (card.Track == null || string.IsNullOrEmpty(card.Track))
                    cardInString.CardID = card.PAN;
                else
                    cardInString.CardID = card.PAN + ";TRACK=" + card.Track;
                cardInString.CardCircuit = card.CardLayout.GroupCode;

                cardInString.CardEntryMode = CardEntryModeType.MPPA; 

                var imei = db.IMEIs.Where(i => i.Guid == card.IMEIGuid).FirstOrDefault();
                // A mileage of 1234,5 becomes "ODO=1234.5"; with no mileage the string is just
                // "ODO=".
                cardInString.InString = "ODO=" + (imei.Mileage.HasValue ? imei.Mileage.Value.ToString().Replace(',', '.') : null);

                UnsolicitedRequest.CardValues = new CardValueType[4];
                UnsolicitedRequest.CardValues[0] = cardInString;

                var posData = new UnsolicitedRequestPOSData();
                posData.POSTimeStamp = DateTime.UtcNow;
                posData.PumpNumber = activeTransaction.PumpNumber.ToString();

                UnsolicitedRequest.POSData = posData;
                UnsolicitedRequest.Terminal = unsolicitedRequestTerminal;

                // Request ID, request time, last-message time and status are changed on the
                // tracked row, so the SaveChanges below writes them.
                activeTransaction.MobileAuthRequestID = requestID;
                activeTransaction.MobileAuthRequestTime = DateTime.UtcNow;
                activeTransaction.LastMessageTime = activeTransaction.MobileAuthRequestTime;
                activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString();

                // If SaveChanges throws, the method throws and no XML is returned.
                xmlSend = Sockets.XmlTools.SerializeToXML(UnsolicitedRequest);
                db.SaveChanges();
            }

            return xmlSend;
        }
    }
}
