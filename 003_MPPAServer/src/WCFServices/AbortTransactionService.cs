/*
 * Aborts fuel transactions in two ways. The AbortTransaction overloads work only on the database:
 * they find the single open TransactionActiveStatus row by user, by terminal and pump, or by
 * transaction guid, mark the linked Transaction as ABORTED when it has a match code, and delete
 * the status row. The InitiateSMARequest overloads check the request against the database and the
 * SMA socket pool, then send an AbortTransactionMessage over the terminal's SSL stream. Every
 * failure in those overloads is recorded through AbortTransactionRequests.SetResult. Each method
 * opens its own MPPAEntities context and disposes it when the method returns.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.datamodel;
using System.Data.Entity;
using System.Linq;
using System;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;

namespace com.selvenex.services.mppa.core.WCFServices
{
    class AbortTransactionService
    {
        /// <summary>
        /// Abort a SMA transaction
        /// </summary>
        /// <param name="userId">User ID</param>
        public void AbortTransaction(string userId)
        {
            using (MPPAEntities db = new MPPAEntities())
            {
                // Rows in TRIGGER_PULLED, COMPLETED or RECEIPT_RECEIVED status are skipped, so
                // only other statuses can be aborted here. If more than one remaining row matches
                // the user, SingleOrDefault throws InvalidOperationException, which this method
                // does not catch.
                var activeTransaction = db.TransactionActiveStatus.SingleOrDefault(t => t.UserId == userId 
                                        && t.Status != SocketServer.SmaPool.TransactionStatusEnum.TRIGGER_PULLED.ToString()
                                        && t.Status != SocketServer.SmaPool.TransactionStatusEnum.COMPLETED.ToString()
                                        && t.Status != SocketServer.SmaPool.TransactionStatusEnum.RECEIPT_RECEIVED.ToString());
                // When no open row matches, nothing is changed and SaveChanges is not called.
                if (activeTransaction != null)
                {
                    var transaction = db.Transactions.FirstOrDefault(t => t.Guid == activeTransaction.TransactionGuid);
                    if (transaction != null)
                    {
                        // Only a transaction that has a TransactionMatchCode is changed: it gets
                        // action code "199", a null TotalAmount and ABORTED status. Without a
                        // match code, the Transaction row is left as it is.
                        if(transaction.TransactionMatchCode != null)
                        {
                            transaction.ActionCode = "199";
                            transaction.TotalAmount = null;
                            transaction.Status = SocketServer.SmaPool.TransactionStatusEnum.ABORTED.ToString();
                        }
                    }
                    // The status row is removed whether or not the Transaction was found or
                    // changed. A single SaveChanges writes the removal and any Transaction update
                    // together.
                    db.TransactionActiveStatus.Remove(activeTransaction);
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Abort a SMA transaction by cardAcceptorID, workstationID and pumpID
        /// </summary>
        /// <param name="cardAcceptorId">Card Acceptor ID</param>
        /// <param name="workStationId">Workstation ID</param>
        /// <param name="pumpId">Pump ID</param>
        public void AbortTransaction(string cardAcceptorId, string workStationId, string pumpId)
        {
            using (MPPAEntities db = new MPPAEntities())
            {
                // Matches on card acceptor, workstation and pump. The pump number is turned into
                // text and compared with pumpId. The status exclusions, single-match rule and
                // abort steps are the same as in the user overload.
                var activeTransaction = db.TransactionActiveStatus.SingleOrDefault(t => t.CardAcceptorID == cardAcceptorId && t.WorkstationID == workStationId && t.PumpNumber.Value.ToString() == pumpId
                                        && t.Status != SocketServer.SmaPool.TransactionStatusEnum.TRIGGER_PULLED.ToString()
                                        && t.Status != SocketServer.SmaPool.TransactionStatusEnum.COMPLETED.ToString()
                                        && t.Status != SocketServer.SmaPool.TransactionStatusEnum.RECEIPT_RECEIVED.ToString());
                if (activeTransaction != null)
                {
                    var transaction = db.Transactions.FirstOrDefault(t => t.Guid == activeTransaction.TransactionGuid);
                    if (transaction != null)
                    {
                        if (transaction.TransactionMatchCode != null)
                        {
                            transaction.ActionCode = "199";
                            transaction.TotalAmount = null;
                            transaction.Status = SocketServer.SmaPool.TransactionStatusEnum.ABORTED.ToString();
                        }
                    }
                    db.TransactionActiveStatus.Remove(activeTransaction);
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Abort a SMA transaction based on transactionGuid
        /// </summary>
        /// <param name="TransactionGuid">Transaction guid</param>
        public void AbortTransactionThirdParty(string TransactionGuid)
        {
            // Guid.Parse runs before the database is opened. It throws FormatException for
            // malformed text and ArgumentNullException for null.
            Guid transGuid = Guid.Parse(TransactionGuid);

            using (MPPAEntities db = new MPPAEntities())
            {
                // Keyed only by the parsed guid, with the same status exclusions and the same
                // single-match rule as the other overloads.
                var activeTransaction = db.TransactionActiveStatus.SingleOrDefault(t => t.TransactionGuid == transGuid
                                        && t.Status != SocketServer.SmaPool.TransactionStatusEnum.TRIGGER_PULLED.ToString()
                                        && t.Status != SocketServer.SmaPool.TransactionStatusEnum.COMPLETED.ToString()
                                        && t.Status != SocketServer.SmaPool.TransactionStatusEnum.RECEIPT_RECEIVED.ToString());
                if (activeTransaction != null)
                {
                    var transaction = db.Transactions.FirstOrDefault(t => t.Guid == activeTransaction.TransactionGuid);
                    if (transaction != null)
                    {
                        if (transaction.TransactionMatchCode != null)
                        {
                            transaction.ActionCode = "199";
                            transaction.TotalAmount = null;
                            transaction.Status = SocketServer.SmaPool.TransactionStatusEnum.ABORTED.ToString();
                        }
                    }
                    db.TransactionActiveStatus.Remove(activeTransaction);
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Start a Site Mobile Application abort transaction request.
        /// </summary>
        /// <param name="cardAcceptorID">Card Acceptor ID parameter</param>
        /// <param name="workstationID">Workstation ID parameter</param>
        /// <param name="pumpNumber">Pump number parameter</param>
        /// <param name="userId">User ID parameter</param>
        public void InitiateSMARequest(string cardAcceptorID, string workstationID, string pumpNumber, string userId)
        {
            Log.Socket.Debug(string.Format("An abort transaction operation was initiated for machine with cardAcceptorID = {0}, workstationID = {1}, PumpNumber = {2} and userId = {3}. ", cardAcceptorID, workstationID, pumpNumber, userId));

            int pumpNumberInt = 0;
            // A single response object starts in failure status. Each failure path sets only its
            // Code and passes it to SetResult keyed by userId. The user-not-found path leaves Code
            // unset.
            ResponseStatus responseStatus = new ResponseStatus() { Status = SocketServer.SmaPool.ResponseStatusEnum.failure };

            // A non-numeric pump number such as "A1" goes to the else branch and records
            // PumpNumberParsingError. The text "7" parses to 7 and continues.
            if (int.TryParse(pumpNumber, out pumpNumberInt))
            {
                try
                {
                    using (MPPAEntities db = new MPPAEntities())
                    {
                        //User
                        var user = db.AspNetUsers.SingleOrDefault(u => u.Id == userId);
                        // Returning inside the using block still disposes the context.
                        if (user == null)
                        {
                            Log.Socket.Debug(string.Format("User with Id {0} was not found.", userId));
                            AbortTransactionRequests.SetResult(userId, responseStatus);
                            return;
                        }
                        
                        SessionClass sessionClass = new SessionClass(db);
                        CardClass cardClass = new CardClass(db);
                        Card card = cardClass.GetCardForUser(user.Id);
                        // A user without a card is accepted only when IsPSPSession returns true
                        // for that user. Otherwise the request fails with UserHasNoCard.
                        if(card == null && !sessionClass.IsPSPSession(userId))
                        {
                            Log.Socket.Debug(string.Format("[{0}] User with Id {1} has no card assigned.", SocketServer.SmaPool.ServerErrorCodes.UserHasNoCard.ToString(), userId));
                            responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.UserHasNoCard).ToString();
                            AbortTransactionRequests.SetResult(userId, responseStatus);
                            return;
                        }


                        //Terminal
                        var terminal = db.Terminals.Where(t => t.WorkstationID == workstationID && t.Station.CardAcceptorID == cardAcceptorID).Include(t=> t.Station).Include(p => p.Pumps).SingleOrDefault();
                        if (terminal != null)
                        {
                            //Pump number
                            if (terminal.Pumps.Any(p => p.PumpNumber == pumpNumberInt))
                            {
                                //Terminal is logged in
                                if (!terminal.IsLoggedIn)
                                {
                                    // A logged-out terminal is rejected before the socket pool is
                                    // consulted.
                                    Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal is not logged in.", SocketServer.SmaPool.ServerErrorCodes.LoggedOutServer.ToString()));
                                    responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.LoggedOutServer).ToString();
                                    AbortTransactionRequests.SetResult(userId, responseStatus);
                                    return;
                                }

                                //Get site mobile application instance from socket pool
                                var sma = SocketServer.SmaPool.SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workstationID);
                                if (sma != null)
                                {
                                    //Create abort transaction message
                                    SocketServer.MessageTypes.UnsolicitedMessages.AbortTransactionMessage abort_transaction_message = new SocketServer.MessageTypes.UnsolicitedMessages.AbortTransactionMessage();

                                    //Get the abort message XML
                                    string message = abort_transaction_message.GenerateRequest(terminal, pumpNumberInt, userId);

                                    //Send the message
                                    try
                                    {
                                        // After a successful send, this method records no result.
                                        // If the send throws, the terminal is logged off through
                                        // DisconnectTerminal before ErrorSendingRequestToSMA is
                                        // recorded.
                                        new SocketServer.Helpers.SocketManager().SendMessageSSL(sma.SSLStream, message);
                                    }
                                    catch (Exception ex)
                                    {
                                        DisconnectTerminal disconnectTerminal = new DisconnectTerminal(cardAcceptorID, workstationID);
                                        disconnectTerminal.LogoffTerminal();
                                        Log.Socket.Debug(string.Format("[{0}] There was an error when sending the AbortTransaction message to client: ", SocketServer.SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA.ToString()) + ex);
                                        responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                        AbortTransactionRequests.SetResult(userId, responseStatus);
                                    }
                                }
                                //Site mobile application is not found in SMA pool
                                else
                                {
                                    Log.Socket.Debug(string.Format("[{0}] The operation failed because the SMA was not found in SMA pool", SocketServer.SmaPool.ServerErrorCodes.SMANotFoundInSMAPool.ToString()));
                                    responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                    AbortTransactionRequests.SetResult(userId, responseStatus);
                                }
                            }
                            else
                            {
                                Log.Socket.Debug(string.Format("[{0}] The operation failed because the pump {1} does not exist at this terminal.", SocketServer.SmaPool.ServerErrorCodes.UnknownPumpServer.ToString(), pumpNumberInt));
                                responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.UnknownPumpServer).ToString();
                                AbortTransactionRequests.SetResult(userId, responseStatus);
                            }
                        }
                        else //Terminal not found
                        {
                            Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal does not exist in database.", SocketServer.SmaPool.ServerErrorCodes.TerminalNotFound.ToString()));
                            responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.TerminalNotFound).ToString();
                            AbortTransactionRequests.SetResult(userId, responseStatus);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception from the lookups or from building the message is
                    // recorded with the ReservePumpError code.
                    Log.Socket.Debug(string.Format("[{0}] An error has ocurred and the action could not be finalized: ", SocketServer.SmaPool.ServerErrorCodes.ReservePumpError.ToString()) + ex);
                    responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.ReservePumpError).ToString();
                    AbortTransactionRequests.SetResult(userId, responseStatus);
                }
            }
            else
            {
                Log.Socket.Debug(string.Format("[{0}] The operation failed because the parameter pump number ({1}) could not be parsed to Int32.", SocketServer.SmaPool.ServerErrorCodes.PumpNumberParsingError.ToString(), pumpNumber));
                responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.PumpNumberParsingError).ToString();
                AbortTransactionRequests.SetResult(userId, responseStatus);
            }
        }

        /// <summary>
        /// Start a Site Mobile Application abort transaction request for PSP Third Party.
        /// </summary>
        /// <param name="cardAcceptorID">Card Acceptor ID parameter</param>
        /// <param name="workstationID">Workstation ID parameter</param>
        /// <param name="pumpNumber">Pump number parameter</param>
        /// <param name="TransactionGuid">TransactionGuid parameter</param>
        public void InitiateSMARequest(string cardAcceptorID, string workstationID, string pumpNumber, string TransactionGuid, string ThirdParty, string ThirdPartyTransactionID)
        {
            // The third-party variant skips the user and card checks. Results are keyed by
            // cardAcceptorID, workstationID and the raw pumpNumber string, so they are stored
            // under those three values rather than a user ID.
            Log.Socket.Debug(string.Format("An abort transaction operation was initiated for machine with cardAcceptorID = {0}, workstationID = {1}, PumpNumber = {2}. ", cardAcceptorID, workstationID, pumpNumber));

            int pumpNumberInt = 0;
            // Starts in failure status like the user overload. Each exit path sets only Code
            // before calling the three-key SetResult.
            ResponseStatus responseStatus = new ResponseStatus() { Status = SocketServer.SmaPool.ResponseStatusEnum.failure };

            // The pump text is parsed the same way as in the user overload. The original string,
            // not the parsed int, is the one used as the result key.
            if (int.TryParse(pumpNumber, out pumpNumberInt))
            {
                try
                {
                    using (MPPAEntities db = new MPPAEntities())
                    {

                        //Terminal
                        var terminal = db.Terminals.Where(t => t.WorkstationID == workstationID && t.Station.CardAcceptorID == cardAcceptorID).Include(t => t.Station).Include(p => p.Pumps).SingleOrDefault();
                        if (terminal != null)
                        {
                            //Pump number
                            if (terminal.Pumps.Any(p => p.PumpNumber == pumpNumberInt))
                            {
                                //Terminal is logged in
                                if (!terminal.IsLoggedIn)
                                {
                                    // A logged-out terminal is rejected before the SMA pool
                                    // lookup, as in the user overload.
                                    Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal is not logged in.", SocketServer.SmaPool.ServerErrorCodes.LoggedOutServer.ToString()));
                                    responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.LoggedOutServer).ToString();
                                    AbortTransactionRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                    return;
                                }

                                //Get site mobile application instance from socket pool
                                var sma = SocketServer.SmaPool.SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workstationID);
                                if (sma != null)
                                {
                                    //Create abort transaction message
                                    SocketServer.MessageTypes.UnsolicitedMessages.AbortTransactionMessage abort_transaction_message = new SocketServer.MessageTypes.UnsolicitedMessages.AbortTransactionMessage();

                                    //Get the abort message XML
                                    string message = abort_transaction_message.GenerateRequest(terminal, pumpNumberInt, cardAcceptorID, workstationID, TransactionGuid, ThirdParty, ThirdPartyTransactionID);

                                    //Send the message
                                    try
                                    {
                                        // A successful send records no result here. A failed send
                                        // logs the terminal off before ErrorSendingRequestToSMA is
                                        // recorded under the three keys.
                                        new SocketServer.Helpers.SocketManager().SendMessageSSL(sma.SSLStream, message);
                                    }
                                    catch (Exception ex)
                                    {
                                        DisconnectTerminal disconnectTerminal = new DisconnectTerminal(cardAcceptorID, workstationID);
                                        disconnectTerminal.LogoffTerminal();
                                        Log.Socket.Debug(string.Format("[{0}] There was an error when sending the AbortTransaction message to client: ", SocketServer.SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA.ToString()) + ex);
                                        responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                        AbortTransactionRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                    }
                                }
                                //Site mobile application is not found in SMA pool
                                else
                                {
                                    Log.Socket.Debug(string.Format("[{0}] The operation failed because the SMA was not found in SMA pool", SocketServer.SmaPool.ServerErrorCodes.SMANotFoundInSMAPool.ToString()));
                                    responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                    AbortTransactionRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                }
                            }
                            else
                            {
                                Log.Socket.Debug(string.Format("[{0}] The operation failed because the pump {1} does not exist at this terminal.", SocketServer.SmaPool.ServerErrorCodes.UnknownPumpServer.ToString(), pumpNumberInt));
                                responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.UnknownPumpServer).ToString();
                                AbortTransactionRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                            }
                        }
                        else //Terminal not found
                        {
                            Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal does not exist in database.", SocketServer.SmaPool.ServerErrorCodes.TerminalNotFound.ToString()));
                            responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.TerminalNotFound).ToString();
                            AbortTransactionRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unexpected errors are recorded with the ReservePumpError code under the
                    // three keys.
                    Log.Socket.Debug(string.Format("[{0}] An error has ocurred and the action could not be finalized: ", SocketServer.SmaPool.ServerErrorCodes.ReservePumpError.ToString()) + ex);
                    responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.ReservePumpError).ToString();
                    AbortTransactionRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                }
            }
            else
            {
                // An unparseable pump number is recorded with PumpNumberParsingError under the
                // original pump string.
                Log.Socket.Debug(string.Format("[{0}] The operation failed because the parameter pump number ({1}) could not be parsed to Int32.", SocketServer.SmaPool.ServerErrorCodes.PumpNumberParsingError.ToString(), pumpNumber));
                responseStatus.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.PumpNumberParsingError).ToString();
                AbortTransactionRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
            }
        }
    }
}
