/*
 * Handles a CardTransaction request from a site application connected over SSL.
 * HandleRequestOperation first checks the RequestID, then the terminal in the database, then that
 * the request arrived on the socket registered in the SMA pool for that station and workstation. A
 * six-digit numeric TransactionMatchCode goes to BlikSale. Any other code is matched against the
 * station's active transactions, the pending authorization is queued for the user or third-party
 * flow, the Transaction row is created or updated, and an authorization timeout is started.
 * Failures are either sent back at once over the pooled SSL stream or left in Result's
 * OverallResult.
 */
using com.selvenex.services.mppa.businessLayer.Models.BlikPayment;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages
{
    public class CardTransactionMessage : CardServiceMessageHandler
    {
        public string PIN;

        public CardTransactionMessage() { }

        public CardTransactionMessage(CardServiceRequest cardServiceRequest)
        {
            CardServiceRequest = cardServiceRequest;
        }

        public CardTransactionMessage(CardServiceResponse cardServiceResponse)
        {
            CardServiceResponse = cardServiceResponse;
        }

        /// <summary>
        /// Builds a response only when the match code is six digits and a Transaction row exists
        /// with that match code and a MobileAuthRequestID equal to the RequestID. In every other
        /// case it returns null. On success the terminal ID is taken from Result; on failure the
        /// action code and text from Result are copied into the tender authorization.
        /// </summary>
        public override CardServiceResponse CreateResponse()
        {
            int result;
            // Example: "042917" parses and is six characters long, so it passes. "42917" parses
            // but is five characters long, and "12345A" does not parse. int.TryParse also accepts
            // a leading sign, so "-12345" is six characters and passes as well.
            if (int.TryParse(CardServiceRequest.POSData.TransactionMatchCode, out result) && CardServiceRequest.POSData.TransactionMatchCode.Length == 6)
            {
                using (var db = new MPPAEntities())
                {
                    // Int32.Parse throws if RequestID is not numeric. The number is compared with
                    // the integer MobileAuthRequestID stored on the transaction.
                    int requestId = Int32.Parse(CardServiceRequest.RequestID);

                    var transaction = db.Transactions.Where(t => t.MobileAuthRequestID == requestId && t.TransactionMatchCode == CardServiceRequest.POSData.TransactionMatchCode)
                                                                .FirstOrDefault();
                    if (transaction != null)
                    {
                        var response = new CardServiceResponse();
                        if (CardServiceRequest != null)
                        {
                            response.RequestType = CardServiceRequest.RequestType;
                            response.RequestID = CardServiceRequest.RequestID;
                            if (CardServiceRequest.CardAcceptorID != null)
                                response.CardAcceptorID = CardServiceRequest.CardAcceptorID;
                            if (CardServiceRequest.WorkstationID != null)
                                response.WorkstationID = CardServiceRequest.WorkstationID;
                        }
                        // OverallResult, the terminal ID and the action texts all come from
                        // Result, so Result must already hold the outcome of handling the request.
                        response.OverallResult = Result.OverallResult;
                        if (Result.OverallResult == RequestResultType.Success)
                        {
                            if (Result.CardServiceResponseTerminal != null)
                                response.Terminal = new CardServiceResponseTerminal()
                                {
                                    TerminalID = Result.CardServiceResponseTerminal.TerminalID
                                };
                        }
                        else
                        {
                            response.Tender = new CardServiceResponseTender();
                            response.Tender.Authorization = new CardServiceResponseTenderAuthorization();
                            response.Tender.Authorization.ActionCode = Result.ActionCode;
                            response.Tender.Authorization.ActionCodeText = Result.ActionCodeText;
                        }

                        if (!response.OverallResult.ToString().Equals("Success"))
                            Log.Socket.Debug($"The OverallResult of the response message is set to '{response.OverallResult.ToString()}'.");
                        return response;
                    }

                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Requires ReferenceNumber and then CardAcceptorID. The first missing one sets Result to
        /// failure with its own text and makes the method return false.
        /// </summary>
        private bool ValidateSubtypeObject()
        {
            if (CardServiceRequest.ReferenceNumber == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "Reference number is missing.";
                return false;
            }
            if (CardServiceRequest.CardAcceptorID == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Leaves its outcome in Result. An early return keeps the failure written by the check
        /// that stopped it. Otherwise, the final line turns the local result flag into
        /// OverallResult and overwrites anything set before.
        /// </summary>
        public override void HandleRequestOperation(Socket socket)
        {
            Log.Socket.Debug("Started processing CardTransaction request message.");

            // A fresh Result for each request keeps nothing from an earlier request on this
            // handler. CheckTerminal and CheckSMA write their failure reasons into it.
            Result = new Result();

            int requestId;
            // RequestID must be an integer, because the BlikSale path parses it again with
            // int.Parse and the database stores request IDs as numbers.
            if (!int.TryParse(CardServiceRequest.RequestID, out requestId))
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = $"RequestID {CardServiceRequest.RequestID} can not be parsed into int";
                Log.Socket.Error($"RequestID {CardServiceRequest.RequestID} can not be parsed into int");
                return;
            }
            Terminal terminal = null;
            var result = true;

            //db context object
            using (var db = new MPPAEntities())
            {
                // The database check runs before the pool check. A terminal that is logged in
                // according to the database but missing from the pool therefore fails in CheckSMA,
                // with that method's own action text.
                terminal = CheckTerminal(CardServiceRequest.WorkstationID, CardServiceRequest.CardAcceptorID, db);
                if (terminal == null)
                    return;

                // Rejects a request that arrives on a socket other than the one registered in the
                // pool for this station and workstation.
                if (!CheckSMA(socket))
                    return;

                int intValue;
                // The same six-digit numeric test as in CreateResponse decides between the
                // BlikSale path and matching against active transactions.
                if (int.TryParse(CardServiceRequest.POSData.TransactionMatchCode, out intValue) && CardServiceRequest.POSData.TransactionMatchCode.Length == 6)
                {
                    BlikPaymentClass blikPayment = new BlikPaymentClass();
                    // Blocks this thread on the BlikSale task through Result until it completes. A
                    // null result counts as a failed validation and is answered immediately with
                    // code 193. Any other result only arms the timer below.
                    BlikSaleResponse blikResult = blikPayment.BlikSale(CardServiceRequest.TotalAmount.Value, CardServiceRequest.TotalAmount.Currency.ToString(),
                        CardServiceRequest.POSData.TransactionMatchCode, int.Parse(CardServiceRequest.RequestID),
                        socket.RemoteEndPoint.ToString(), terminal).Result;
                    if (blikResult == null)
                    {
                        result = false;
                        var response = new CardTransactionMessage();
                        CardServiceResponse cardServiceResponse = new CardServiceResponse();
                        cardServiceResponse.CardAcceptorID = CardServiceRequest.CardAcceptorID;
                        cardServiceResponse.WorkstationID = CardServiceRequest.WorkstationID;
                        cardServiceResponse.RequestID = CardServiceRequest.RequestID;
                        cardServiceResponse.RequestType = CardServiceRequest.RequestType;
                        cardServiceResponse.OverallResult = RequestResultType.Failure;

                        CardServiceResponseTender tender = new CardServiceResponseTender();
                        CardServiceResponseTenderAuthorization authorization = new CardServiceResponseTenderAuthorization();

                        // The authorization block carries the code, the text and the current UTC
                        // time as its time stamp. The same layout is used for the code 194 reply
                        // and the second code 193 reply further down.
                        authorization.ActionCode = "193";
                        authorization.ActionCodeText = "Validation failed";
                        authorization.TimeStamp = DateTime.UtcNow;


                        tender.Authorization = authorization;

                        cardServiceResponse.Tender = tender;

                        SiteMobileApplicationSSL sma;
                        sma = SiteMobileApplicationPoolSSL.Get(CardServiceRequest.CardAcceptorID, CardServiceRequest.WorkstationID);
                        SocketManager socketManager = new SocketManager();
                        // Serializes the response to XML and writes it to the SSL stream of the
                        // pooled application for this station and workstation. CheckSMA confirmed
                        // earlier in this request that this pool entry exists.
                        socketManager.SendMessageSSL(sma.SSLStream, XmlTools.SerializeToXML(cardServiceResponse));
                    }
                    else
                    {
                        result = true;
                        // This timer is keyed by station and workstation. Result becomes Success
                        // only at the end, through the result flag.
                        TransactionTimers.BlikAuthIndoorTimeoutTimerPool.AddElement(CardServiceRequest.CardAcceptorID, CardServiceRequest.WorkstationID, GeneralSettings.IndoorReceiptTimeoutInSeconds);
                    }
                }
                else
                {
                    // An active transaction is one of this station whose status is none of the
                    // four end states listed. The query is deferred, so each FirstOrDefault below
                    // sends its own database query.
                    var activeTransactions = db.TransactionActiveStatus.Where(a => a.CardAcceptorID == CardServiceRequest.CardAcceptorID
                && a.Status != "RECEIPT_RECEIVED" && a.Status != "COMPLETED" && a.Status != "ABORTED" && a.Status != "BLIK_SUCCEEDED");
                    // Prefers the active transaction with the same match code and otherwise falls
                    // back to any active transaction of the station. The later match-code
                    // comparison is therefore what rejects a wrong code. Example: with active rows
                    // coded A and B and a request coded C, some row is picked, its code differs
                    // from C, and the reply carries code 194.
                    var activeTransaction = activeTransactions.FirstOrDefault(a => a.TransactionMatchCode == CardServiceRequest.POSData.TransactionMatchCode) ?? activeTransactions.FirstOrDefault();

                    SessionClass session = new SessionClass(db);

                    //1. korak ---------------------------------------
                    //preveri, ce transakcija obstaja tudi v bazi
                    if (activeTransaction != null)
                    {
                        try
                        {
                            Log.Socket.Debug($"Transaction found in TransactionActiveStatus.");

                            //korak 3. ------------------------------------
                            if (CardServiceRequest.POSData.TransactionMatchCode == activeTransaction.TransactionMatchCode)
                            {
                                // A UserId marks an app user's transaction. Without one, the
                                // transaction is a third-party one, and its timer is keyed by
                                // station and ThirdParty. In both cases the card transaction timer
                                // is stopped and the request is queued in a global list, together
                                // with the key that identifies its transaction.
                                if (activeTransaction.UserId != null)
                                {
                                    TransactionTimers.CardTransactionTimeoutTimerPool
                                        .RemoveElement(activeTransaction.UserId);
                                    // User transactions are queued by UserId.
                                    GlobalRequests.responseListGlobal.Add(new GlobalRequests.ResponseModelAuth()
                                    {
                                        request = CardServiceRequest,
                                        UserId = activeTransaction.UserId
                                    });
                                }
                                else
                                {
                                    TransactionTimers.CardTransactionThirdPartyTimeoutTimerPool
                                        .RemoveElement(activeTransaction.CardAcceptorID, activeTransaction.ThirdParty);
                                    // Third-party transactions are queued by the transaction Guid
                                    // as text, the same key the third-party authorization timer
                                    // uses further down.
                                    NoUserIndoorRequests.responseListGlobalNoUser.Add(new NoUserIndoorRequests.ResponseModelAuthNoUser()
                                    {
                                        request = CardServiceRequest,
                                        TransactionGuid = activeTransaction.TransactionGuid.ToString()
                                    });
                                }
                                // The flag is set before the database work. Any exception that
                                // follows resets it to false in the catch blocks.
                                result = true;
                                Log.Socket.Debug($"The CardTransaction request was successfull.");

                                // SingleOrDefault throws if more than one row has this Guid and
                                // match code. That exception lands in the general catch below and
                                // counts as a failure.
                                var transaction = db.Transactions.Where(t => t.Guid == activeTransaction.TransactionGuid && t.TransactionMatchCode == activeTransaction.TransactionMatchCode).SingleOrDefault();
                                Station station = db.Stations.Where(s => s.Guid == terminal.StationGuid).FirstOrDefault();

                                //ce ji ni najdu v Transaction tabeli, jo ustvari
                                if (transaction == null)
                                {
                                    // A new row is built from the active transaction and the
                                    // request, already marked SUCCEEDED, with its start time taken
                                    // from the pump reservation time.
                                    var newTransaction = new Transaction();
                                    newTransaction.Guid = Guid.NewGuid();
                                    if (activeTransaction.UserId != null)
                                    {
                                        newTransaction.UserId = activeTransaction.UserId;

                                        CardClass cardClass = new CardClass(db);
                                        var card = cardClass.GetCardForUser(activeTransaction.UserId);

                                        // If GetCardForUser returns null, reading Guid throws
                                        // here. The general catch below then handles it as a
                                        // failed request.
                                        newTransaction.CardGuid = card.Guid;
                                    }
                                    newTransaction.StartDateTime = activeTransaction.ReservePumpRequestTime;
                                    newTransaction.Status = "SUCCEEDED";
                                    newTransaction.AID = activeTransaction.AID;
                                    newTransaction.TransactionMatchCode = activeTransaction.TransactionMatchCode;
                                    // Looks the terminal up again by workstation and station.
                                    // FirstOrDefault().Guid throws if no terminal is found,
                                    // although CheckTerminal found it earlier in this request.
                                    newTransaction.TerminalGuid = db.Terminals.Where(x => x.WorkstationID == CardServiceRequest.WorkstationID
                                        && x.Station.CardAcceptorID == CardServiceRequest.CardAcceptorID).FirstOrDefault().Guid;
                                    newTransaction.MobileAuthRequestID = activeTransaction.ReservePumpRequestID;
                                    newTransaction.EndDateTime = DateTime.UtcNow;
                                    if (activeTransaction.EncryptedPIN != null)
                                        newTransaction.EncryptedPIN = activeTransaction.EncryptedPIN;
                                    if (activeTransaction.Odometer != null)
                                        newTransaction.Odometer = activeTransaction.Odometer;
                                    if (activeTransaction.CardId != null)
                                        newTransaction.CardId = activeTransaction.CardId;
                                    if (CardServiceRequest.TotalAmount != null)
                                    {
                                        newTransaction.TotalAmount = CardServiceRequest.TotalAmount.Value;
                                        newTransaction.Currency = CardServiceRequest.TotalAmount.Currency.ToString();
                                    }

                                    // Only a station with AboveSite set, and only a user
                                    // transaction, takes its HostGuid from the card layout of the
                                    // user's card.
                                    if (station.AboveSite == true && activeTransaction.UserId != null)
                                    {
                                        CardClass cardClass = new CardClass(db);
                                        var card = cardClass.GetCardForUser(activeTransaction.AspNetUser.Id);
                                        newTransaction.HostGuid = card.CardLayout.HostGuid;
                                    }

                                    //dodamo na Transaction tabelo
                                    db.Transactions.Add(newTransaction);

                                    //zato, da jemlje update Transaction tabela zraven
                                    activeTransaction.TransactionGuid = newTransaction.Guid;
                                }
                                //ce si jo najdu, samo updatajo
                                else
                                {
                                    // An existing row gets only a new end time, status, terminal,
                                    // request ID and amount here. PIN, odometer and card id are
                                    // copied further down.
                                    transaction.EndDateTime = DateTime.Now;
                                    transaction.Status = "SUCCEEDED";
                                    transaction.TerminalGuid = db.Terminals.Where(x => x.WorkstationID == CardServiceRequest.WorkstationID && x.Station.CardAcceptorID == CardServiceRequest.CardAcceptorID).FirstOrDefault().Guid;
                                    transaction.MobileAuthRequestID = activeTransaction.ReservePumpRequestID;
                                    if (CardServiceRequest.TotalAmount != null)
                                    {
                                        transaction.TotalAmount = CardServiceRequest.TotalAmount.Value;
                                        transaction.Currency = CardServiceRequest.TotalAmount.Currency.ToString();
                                    }

                                    activeTransaction.TransactionGuid = transaction.Guid;
                                }


                                // Both paths move the active transaction to
                                // WAITING_FOR_MOBILEAUTH_RESPONSE and stamp its request and
                                // response times with the current UTC time.
                                activeTransaction.CardTransactionRequestTime = DateTime.UtcNow;
                                activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString();
                                activeTransaction.WorkstationID = CardServiceRequest.WorkstationID;
                                activeTransaction.CardTransactionResponseTime = DateTime.UtcNow;

                                // These copies affect only an existing row. A new row got these
                                // values when it was built, and transaction is still null in that
                                // case.
                                if (transaction != null && activeTransaction.EncryptedPIN != null)
                                    transaction.EncryptedPIN = activeTransaction.EncryptedPIN;
                                if (transaction != null && activeTransaction.Odometer != null)
                                    transaction.Odometer = activeTransaction.Odometer;
                                if (transaction != null && activeTransaction.CardId != null)
                                    transaction.CardId = activeTransaction.CardId;
                                // Saves the match branch's changes. The save after this if/else
                                // runs for both branches, so in this branch it finds nothing left
                                // pending.
                                db.SaveChanges();
                            }
                            else
                            {
                                // A wrong match code is answered at once with code 194. No timer
                                // is started, because result stays false.
                                result = false;
                                Log.Socket.Debug($"The TransactionMatchCode was not valid for any active transaction.");
                                var response = new CardTransactionMessage();
                                CardServiceResponse cardServiceResponse = new CardServiceResponse();
                                cardServiceResponse.CardAcceptorID = CardServiceRequest.CardAcceptorID;
                                cardServiceResponse.WorkstationID = CardServiceRequest.WorkstationID;
                                cardServiceResponse.RequestID = CardServiceRequest.RequestID;
                                cardServiceResponse.RequestType = CardServiceRequest.RequestType;
                                cardServiceResponse.OverallResult = RequestResultType.Failure;

                                CardServiceResponseTender tender = new CardServiceResponseTender();
                                CardServiceResponseTenderAuthorization authorization = new CardServiceResponseTenderAuthorization();

                                authorization.ActionCode = "194";
                                authorization.ActionCodeText = "Transaction matching failed";
                                authorization.TimeStamp = DateTime.UtcNow;


                                tender.Authorization = authorization;

                                cardServiceResponse.Tender = tender;

                                SiteMobileApplicationSSL sma;
                                sma = SiteMobileApplicationPoolSSL.Get(CardServiceRequest.CardAcceptorID, CardServiceRequest.WorkstationID);
                                SocketManager socketManager = new SocketManager();
                                socketManager.SendMessageSSL(sma.SSLStream, XmlTools.SerializeToXML(cardServiceResponse));
                            }
                            db.SaveChanges();

                            // The authorization timeout starts only after the saves succeed. It is
                            // keyed by UserId for a user transaction and by TransactionGuid for a
                            // third-party one, the same keys the catch blocks below remove.
                            if (result && activeTransaction.UserId != null)
                            {
                                TransactionTimers.AuthorizeIndoorTimeoutTimerPool.AddElement(activeTransaction.UserId, GeneralSettings.AuthorizeCardValueTimeoutInSeconds);
                            }
                            else if (result)
                            {
                                TransactionTimers.AuthorizeIndoorThirdPartyTimeoutTimerPool.AddElement(activeTransaction.TransactionGuid.ToString(), GeneralSettings.AuthorizeCardValueTimeoutInSeconds);
                            }

                        }
                        catch (DbEntityValidationException ex)
                        {
                            // On a validation failure, the authorization timer for this
                            // transaction is removed under the key used when it is added. Each
                            // entity and property error is then logged through ExceptionHelper.
                            result = false;
                            Log.Socket.Error($"There was an error when updating the database: " + ex);
                            if (activeTransaction.UserId != null)
                            {
                                TransactionTimers.AuthorizeIndoorTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                            }
                            else
                            {
                                TransactionTimers.AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(activeTransaction.TransactionGuid.ToString());
                            }
                            ExceptionHelper.LogDbEntityValidationException(ex);
                        }
                        catch (Exception e)
                        {
                            // Any other exception, including one thrown while building or sending
                            // the code 194 reply, gets the same timer removal and is logged. No
                            // reply is sent from here.
                            result = false;
                            if (activeTransaction.UserId != null)
                            {
                                TransactionTimers.AuthorizeIndoorTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                            }
                            else
                            {
                                TransactionTimers.AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(activeTransaction.TransactionGuid.ToString());
                            }
                            Log.Socket.Error($"There was an error while processing the message: " + e);
                        }
                    }
                    else
                    {
                        // No active transaction for this station: answered at once with code 193,
                        // the same reply as a failed BlikSale.
                        result = false;
                        Log.Socket.Debug($"The no active transaction was found for this request.");
                        var response = new CardTransactionMessage();
                        CardServiceResponse cardServiceResponse = new CardServiceResponse();
                        cardServiceResponse.CardAcceptorID = CardServiceRequest.CardAcceptorID;
                        cardServiceResponse.WorkstationID = CardServiceRequest.WorkstationID;
                        cardServiceResponse.RequestID = CardServiceRequest.RequestID;
                        cardServiceResponse.RequestType = CardServiceRequest.RequestType;
                        cardServiceResponse.OverallResult = RequestResultType.Failure;

                        CardServiceResponseTender tender = new CardServiceResponseTender();
                        CardServiceResponseTenderAuthorization authorization = new CardServiceResponseTenderAuthorization();

                        authorization.ActionCode = "193";
                        authorization.ActionCodeText = "Validation failed";
                        authorization.TimeStamp = DateTime.UtcNow;


                        tender.Authorization = authorization;

                        cardServiceResponse.Tender = tender;

                        SiteMobileApplicationSSL sma;
                        sma = SiteMobileApplicationPoolSSL.Get(CardServiceRequest.CardAcceptorID, CardServiceRequest.WorkstationID);
                        SocketManager socketManager = new SocketManager();
                        socketManager.SendMessageSSL(sma.SSLStream, XmlTools.SerializeToXML(cardServiceResponse));
                    }
                }
            }

            Log.Socket.Debug("Finished processing CardTransaction request message.");
            // Overwrites any OverallResult set earlier in this request. Example: a sent 193 or 194
            // reply leaves result false, so Result ends as Failure.
            Result.OverallResult = result ? RequestResultType.Success : RequestResultType.Failure;
        }

        /// <summary>
        /// Passes only when the pool holds an application for this station and workstation and that
        /// application is bound to this same socket object. A different socket sets only
        /// OverallResult. A missing entry also sets the action code and text, as CheckTerminal does
        /// for a logged-out terminal.
        /// </summary>
        private bool CheckSMA(Socket socket)
        {
            var sma = SiteMobileApplicationPoolSSL.Get(CardServiceRequest.CardAcceptorID, CardServiceRequest.WorkstationID);
            if (sma != null)
            {
                if (sma.Socket != socket)
                {
                    Log.Socket.Debug($"SMA with WorkstationID {CardServiceRequest.WorkstationID} and CardAcceptorID = {CardServiceRequest.CardAcceptorID} is already logged in on another socket.");
                    Result.OverallResult = RequestResultType.Failure;
                    return false;
                }
                return true;
            }
            else
            {
                Log.Socket.Debug($"The terminal with WorkStatioID = {CardServiceRequest.WorkstationID} and CardAcceptorId = {CardServiceRequest.CardAcceptorID} could not be found in SMA pool.");
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCode = "949";
                Result.ActionCodeText = "Terminal is not logged in (could not be found in SMA Pool)";
                return false;
            }
        }

        /// <summary>
        /// Copies the amount, currency and product details of one sale item onto the Transaction
        /// row found by its key, and marks it SUCCEEDED. It does not save, so a later SaveChanges
        /// on the same context writes the changes. Find returns null for an unknown key, and the
        /// first assignment then throws.
        /// </summary>
        private void UpdateDbTransaction(MPPAEntities db, Guid transactionGuid, SaleItemType product)
        {
            Transaction transaction = db.Transactions.Find(transactionGuid);
            transaction.TotalAmount = CardServiceRequest.TotalAmount.Value;
            transaction.Currency = CardServiceRequest.TotalAmount.Currency.ToString();
            transaction.ProductCode = product.ProductCode;
            transaction.ProductUnitMeasure = product.UnitMeasure.ToString();
            transaction.ProductUnitPrice = product.UnitPrice;
            transaction.ProductVATAmount = product.VATAmount.ToString();
            transaction.EndDateTime = DateTime.UtcNow;
            transaction.Status = "SUCCEEDED";
            transaction.ProductName = product.AdditionalProductInfo;
        }

        public override void HandleResponseOperation(Socket socket)
        {

        }
    }
}
