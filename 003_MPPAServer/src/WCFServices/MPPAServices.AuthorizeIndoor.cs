/*
 * Handles two kinds of indoor card authorization request from mobile clients. Each call restarts
 * its authorization timer and registers the request so duplicates are turned away. It then finds
 * the site's pending request, builds a CardServiceResponse that echoes that request's IDs and
 * sends it as XML over the site's SSL stream. Next it sets the active transaction to
 * WAITING_FOR_RECEIPT, saves its new mobile request ID and starts a receipt timeout. Every exit
 * path removes the registered request and the authorization timer again, and both paths that reach
 * the send drop the consumed pending entry from the shared response list.
 */
using com.selvenex.services.mppa.businessLayer;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static com.selvenex.services.mppa.core.Assets.GlobalRequests;
using static com.selvenex.services.mppa.core.Assets.NoUserIndoorRequests;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public partial class MPPAServices : IMPPAServices
    {
        /// <summary>
        /// Returns success with code "000" only after the reply has been sent and the transaction
        /// saved. Each failure returns the numeric ServerErrorCodes value as a string. A mileage of
        /// -1 means no odometer value is put into InString.
        /// </summary>
        public async Task<ResponseStatus> AuthorizeIndoor(string userID, string PIN, int mileage)
        {
            RequestModel request = new RequestModel(userID);

            // Clears any card-authorize and card-transaction timers for this user and restarts the
            // indoor authorize timer, so that only this timer runs while the call is in progress.
            AuthorizeCardTimeoutTimerPool.RemoveElement(userID);
            CardTransactionTimeoutTimerPool.RemoveElement(userID);
            AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
            AuthorizeIndoorTimeoutTimerPool.AddElement(userID, GeneralSettings.CardTransactionTimeoutInSeconds);


            try
            {
                // AddElement returning false means a request for this user is already registered,
                // and the caller gets RequestAlreadyExists.
                if (CardAuthorizationRequests.AddElement(request) == false)
                {
                    CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }

                MobileAuthService mobileAuthService = new MobileAuthService();
                PINConverter pinConverter = new PINConverter();
                var encryptedPIN = "";
                try
                {
                    // A null or empty PIN leaves encryptedPIN as an empty string. With mileage 42
                    // and a card that is neither Vehicle nor Driver, InString then becomes
                    // ";ODO=42".
                    if (!String.IsNullOrEmpty(PIN))
                    {
                        encryptedPIN = pinConverter.EncryptPIN(PIN);
                    }
                }
                catch (Exception e)
                {
                    // Any failure while encrypting is reported to the caller as
                    // ClientPublicKeyInvalid.
                    Log.Socket.Debug("There was an error while trying to encrypt the pin: " + e.ToString());
                    CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.ClientPublicKeyInvalid).ToString() };
                }

                // The pending site request for this user; its RequestID, CardAcceptorID,
                // WorkstationID and RequestType are copied into the reply so the site can match
                // it. If there is no entry, the result is UserNotFound.
                ResponseModelAuth requestActive = responseListGlobal.Where(x => x.UserId == userID).FirstOrDefault();
                if (requestActive == null)
                {
                    CardAuthorizationRequests.RemoveElement(request);
                    AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.UserNotFound).ToString() };
                }

                try
                {
                    ActiveTransactionClass atc = new ActiveTransactionClass();
                    TransactionActiveStatu activeTransaction = atc.GetActiveTransactionByUserId(userID);
                    // This status is replaced by WAITING_FOR_RECEIPT before SaveMobileRequestId is
                    // called below.
                    activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_CARD_TRANSACTION.ToString();
                    string message = string.Empty;
                    // The site connection is chosen by the transaction's card acceptor and
                    // workstation, and its SSLStream carries the reply.
                    SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                    CardTransactionMessage ctm = new CardTransactionMessage();
                    CardServiceResponse csr = new CardServiceResponse();
                    csr.RequestID = requestActive.request.RequestID;
                    csr.CardAcceptorID = requestActive.request.CardAcceptorID;
                    csr.WorkstationID = requestActive.request.WorkstationID;
                    csr.RequestType = requestActive.request.RequestType;

                    CardClass cardCls = new CardClass(new MPPAEntities());
                    Card card = cardCls.GetCardForUser(activeTransaction.AspNetUser.Id);

                    // Example: PAN "123" with Track "ABC" gives "123;TRACK=ABC"; with an empty or
                    // null track it gives just "123".
                    string CardId = !String.IsNullOrEmpty(card.Track) ? card.PAN + ";TRACK=" + card.Track : card.PAN;
                    string InString = "";
                    // Vehicle is checked first, so a description containing both words counts as a
                    // vehicle card. Vehicle cards send only "ODO=42", or an empty string when
                    // mileage is -1. Driver cards send only the encrypted PIN. Any other card
                    // sends the PIN, followed by ";ODO=42" when a mileage is given.
                    if (card.CardSystemType.Description.Contains("Vehicle"))
                        InString = mileage != -1 ? "ODO=" + mileage : InString;
                    else if (card.CardSystemType.Description.Contains("Driver"))
                    {
                        InString = encryptedPIN;
                    }
                    else
                        InString = mileage != -1 ? encryptedPIN + ";ODO=" + mileage : encryptedPIN;

                    csr.CardValues = new CardServiceResponseCardValues()
                    {
                        CardID = CardId,
                        InString = InString,
                        CardCircuit = card.CardLayout.GroupCode,
                        CardEntryMode = "MPPA"
                    };
                    // A fresh mobile auth request ID is generated for this user and written to the
                    // database by SaveMobileRequestId.
                    activeTransaction.MobileAuthRequestID = IdGenerator.GetNewRequestIdByUserId(userID);

                    if (encryptedPIN != null)
                    {
                        activeTransaction.EncryptedPIN = encryptedPIN;
                    }

                    if (card.PAN != null)
                    {
                        activeTransaction.CardId = card.PAN;
                    }

                    try
                    {
                        // The odometer is stored as text, so a mileage of -1 is stored as "-1".
                        activeTransaction.Odometer = mileage.ToString();
                    }
                    catch (Exception e)
                    {
                        Log.Socket.Error("No odometer value: " + e.Message);
                    }

                    message = XmlTools.SerializeToXML<CardServiceResponse>(csr);
                    // Any exception from looking up or sending on the site connection lands in the
                    // catch below, which returns LoadSystemError.
                    new SocketManager().SendMessageSSL(sma.SSLStream, XmlTools.SerializeToXML<CardServiceResponse>(csr));
                    activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_RECEIPT.ToString();
                    atc.SaveMobileRequestId(activeTransaction);
                    CardAuthorizationRequests.RemoveElement(request);

                    // Starts the receipt timeout, keyed by the transaction's GUID (Guid.Empty when
                    // it has none), using IndoorReceiptTimeoutInSeconds and the RECEIPT message
                    // type.
                    TransactionTimeoutTimerPool.AddElement(activeTransaction.TransactionGuid ?? Guid.Empty, GeneralSettings.IndoorReceiptTimeoutInSeconds, TransactionMessages.RECEIPT);
                    AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);

                    // Removing the entry consumes the site's pending request, so a repeat call for
                    // this user gets UserNotFound.
                    responseListGlobal.Remove(requestActive);
                }
                catch (Exception e)
                {
                    // The pending request is dropped even on failure, so the client cannot retry
                    // against the same site request.
                    responseListGlobal.Remove(requestActive);
                    AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                    CardAuthorizationRequests.RemoveElement(request);
                    Log.Socket.Debug("Error on online payment: " + e.Message);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.LoadSystemError).ToString() };
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the inner block, such as the lookup in
                // responseListGlobal. These are reported as AuthorizeCardPumpWCFServiceError.
                AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                CardAuthorizationRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString() };
            }

            AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
            return new ResponseStatus { Status = ResponseStatusEnum.success, Code = "000" };
        }
        /// <summary>
        /// Same flow for a transaction without a user. Duplicates are detected per card acceptor
        /// and mobile application ID, while the timer and the pending-request lookup are keyed by
        /// TransactionGuid. No card data is sent.
        /// </summary>
        public async Task<ResponseStatus> AuthorizeIndoorThirdParty(string CardAcceptorId, string MobileApplicationId, string TransactionGuid)
        {
            NoUserIndoorRequestModel request = new NoUserIndoorRequestModel(CardAcceptorId, MobileApplicationId);

            // Clears the card-transaction timer for this acceptor and application, then restarts
            // the authorization timer for the transaction GUID.
            CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(CardAcceptorId, MobileApplicationId);
            AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(TransactionGuid);
            AuthorizeIndoorThirdPartyTimeoutTimerPool.AddElement(TransactionGuid, GeneralSettings.CardTransactionTimeoutInSeconds);


            try
            {
                if (NoUserIndoorRequest.AddElement(request) == false)
                {
                    NoUserIndoorRequest.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }

                MobileAuthService mobileAuthService = new MobileAuthService();

                // Matches on the TransactionGuid string exactly as the caller passed it.
                ResponseModelAuthNoUser requestActive = responseListGlobalNoUser.Where(x => x.TransactionGuid == TransactionGuid).FirstOrDefault();
                if (requestActive == null)
                {
                    NoUserIndoorRequest.RemoveElement(request);
                    AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(TransactionGuid);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.UserNotFound).ToString() };
                }

                try
                {
                    ActiveTransactionClass atc = new ActiveTransactionClass();
                    // The active transaction is found by card acceptor, transaction GUID and
                    // mobile application ID rather than by user.
                    TransactionActiveStatu activeTransaction = atc.GetActiveTransactionForThirdParty(CardAcceptorId, TransactionGuid, MobileApplicationId);
                    activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_CARD_TRANSACTION.ToString();
                    string message = string.Empty;
                    SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                    CardTransactionMessage ctm = new CardTransactionMessage();
                    CardServiceResponse csr = new CardServiceResponse();
                    csr.RequestID = requestActive.request.RequestID;
                    csr.CardAcceptorID = requestActive.request.CardAcceptorID;
                    csr.WorkstationID = requestActive.request.WorkstationID;
                    csr.RequestType = requestActive.request.RequestType;

                    // CardCircuit carries the mobile application ID; CardID and InString are left
                    // unset.
                    csr.CardValues = new CardServiceResponseCardValues()
                    {
                        CardCircuit = MobileApplicationId,
                        CardEntryMode = "MPPA"
                    };
                    StationClass stationClass = new StationClass(new MPPAEntities());
                    // The station for the transaction's acceptor and workstation supplies the
                    // MandatorGuid used to generate the new request ID.
                    Station station = stationClass.GetStation(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                    activeTransaction.MobileAuthRequestID = IdGenerator.GetNewRequestIdByMandatorGuid(station.MandatorGuid.ToString());
                    message = XmlTools.SerializeToXML<CardServiceResponse>(csr);
                    new SocketManager().SendMessageSSL(sma.SSLStream, XmlTools.SerializeToXML<CardServiceResponse>(csr));
                    activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_RECEIPT.ToString();
                    atc.SaveMobileRequestId(activeTransaction);
                    NoUserIndoorRequest.RemoveElement(request);

                    // Receipt timeout as in AuthorizeIndoor, falling back to Guid.Empty when the
                    // saved transaction has no GUID.
                    TransactionTimeoutTimerPool.AddElement(activeTransaction.TransactionGuid ?? Guid.Empty, GeneralSettings.IndoorReceiptTimeoutInSeconds, TransactionMessages.RECEIPT);
                    AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(TransactionGuid);

                    // Consumes the pending no-user request so the same TransactionGuid cannot be
                    // authorized twice.
                    responseListGlobalNoUser.Remove(requestActive);
                }
                catch (Exception e)
                {
                    responseListGlobalNoUser.Remove(requestActive);
                    AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(TransactionGuid);
                    NoUserIndoorRequest.RemoveElement(request);
                    Log.Socket.Debug("Error on online payment: " + e.Message);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.LoadSystemError).ToString() };
                }
            }
            catch (Exception ex)
            {
                // Outer failures are reported with the same code as in AuthorizeIndoor.
                AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(TransactionGuid);
                NoUserIndoorRequest.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString() };
            }

            AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(TransactionGuid);
            return new ResponseStatus { Status = ResponseStatusEnum.success, Code = "000" };
        }
    }
}
