/*
 * Looks up an active-transaction record for a user or a pump, checks the matching terminal and the
 * Site Mobile Application (SMA) connection held in the SSL pool, builds a MobileAuth message and
 * writes it over that connection's SSL stream. The three AbortTransaction overloads each delete at
 * most one TransactionActiveStatus row. They match it by user, by site, workstation and pump, or
 * by site, pump and third party. The three InitiateSMARequest overloads each open their own
 * MPPAEntities context and start from a response whose Status is failure. Each failure they detect
 * is posted through a ClientRequestsHelpers registry, keyed by user or by site and pump; a
 * successful send posts nothing from here. When the send itself fails, DisconnectTerminal logs the
 * terminal off before the failure is reported, and the user-based overload also drops the user's
 * entries from three timeout timer pools once its checks finish.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models.WEATModels;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer;
using SmaPool = com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using System.Data.Entity;

namespace com.selvenex.services.mppa.core.WCFServices
{
    /// <summary>
    /// Sends MobileAuth requests to the Site Mobile Application and clears active transactions.
    /// </summary>
    public class MobileAuthService
    {

        /// <summary>
        /// Abort transaction for a session
        /// </summary>
        /// <param name="userId">the parameter need to be checked!</param>
        public void AbortTransaction(string userId)
        {
            // Each call opens and disposes its own context, so the delete is committed before the
            // method returns and shares no tracked entities with the other methods here.
            using (var db = new MPPAEntities())
            {
                // SingleOrDefault returns null when the user has no row and throws when several
                // rows match; there is no catch here, so that exception reaches the caller and
                // nothing is deleted.
                TransactionActiveStatu activeTransaction = db.TransactionActiveStatus.SingleOrDefault(t => t.UserId == userId);
                // A missing row is not treated as an error: the call simply returns without
                // touching the database.
                if (activeTransaction != null)
                {
                    // Remove only marks the tracked entity as deleted; the row leaves the table
                    // when SaveChanges runs on the next line.
                    db.TransactionActiveStatus.Remove(activeTransaction);
                    // Saved inside the using block, before the context is disposed; disposing
                    // without this call would discard the pending delete.
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Abort transaction for a site, workstation and pump 
        /// </summary>
        /// <param name="CardAcceptorId">the parameter need to be checked!</param>
        /// <param name="WorkStationId">the parameter need to be checked!</param>
        /// <param name="PumpNumber">the parameter need to be checked!</param>
        public void AbortTransaction(string CardAcceptorId, string WorkStationId, string PumpNumber)
        {
            // Same delete-if-present pattern as the user overload, but the row is identified by
            // site, workstation and pump number instead of by user.
            using (var db = new MPPAEntities())
            {
                // Parsed before the query because the pump column is compared as an int; a
                // non-numeric value such as "A1" throws FormatException here, before any query
                // runs, and the exception propagates to the caller uncaught.
                int pump = int.Parse(PumpNumber);
                // All three keys must match; if two rows share the same site, workstation and
                // pump, SingleOrDefault throws and neither row is deleted.
                TransactionActiveStatu activeTransaction = db.TransactionActiveStatus.SingleOrDefault(t => t.CardAcceptorID == CardAcceptorId && t.WorkstationID == WorkStationId && t.PumpNumber == pump);
                if (activeTransaction != null)
                {
                    // Reached only when exactly one row matched, so at most one row is removed per
                    // call.
                    db.TransactionActiveStatus.Remove(activeTransaction);
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Abort transaction for a site, pump and third party
        /// </summary>
        /// <param name="cardAcceptorId">the parameter need to be checked!</param>
        /// <param name="pumpNumber">the parameter need to be checked!</param>
        /// <param name="thirdParty">the parameter need to be checked!</param>
        public void AbortTransaction(string cardAcceptorId, int pumpNumber, string thirdParty)
        {
            // Here the pump arrives already as an int and the workstation is not part of the
            // match, so the row is found by site, pump and third-party name alone.
            using (var db = new MPPAEntities())
            {
                // Two active rows on the same site and pump for the same third party make
                // SingleOrDefault throw, and that exception is not caught in this method.
                TransactionActiveStatu activeTransaction = db.TransactionActiveStatus.SingleOrDefault(t => t.CardAcceptorID == cardAcceptorId && t.PumpNumber == pumpNumber && t.ThirdParty == thirdParty);
                if (activeTransaction != null)
                {
                    db.TransactionActiveStatus.Remove(activeTransaction);
                    // Commits the single removal; when no row matched, no SaveChanges call is made
                    // at all.
                    db.SaveChanges();
                }
            }
        }


        /// <summary>
        /// Mobileauth user card for a pump
        /// </summary>
        /// <param name="userId">the id of the user</param>
        /// <param name="PIN">the pin of the user, empty string or null if no pin is required</param>
        /// <param name="mileage">the mileage , -1 if no mileage is required</param>
        /// <param name="productGuid">the product user would like to get , empty if any product is ok to user </param>
        public void InitiateSMARequest(String userId, string PIN, int mileage, String productGuid)
        {
            // Runs a chain of checks: active transaction, user record, PSP session, card, mileage
            // and VIN rules, post-payment flag, terminal login and SMA availability. When the
            // chain passes, it sends a MobileAuth request built from the terminal and the user's
            // PIN, mileage and product inputs; each failure is posted under userId to both
            // CardAuthorizationRequests and CarEWalletAuthCardRequest.
            Log.Socket.Debug(String.Format("A card authorization operation was initiated for userId = {0}. ", userId));
            // One response instance serves every failure path in this method: Status stays failure
            // and only Code is filled in just before the instance is posted.
            ResponseStatus response = new ResponseStatus()
            {
                Status = SmaPool.ResponseStatusEnum.failure
            };
            // The outer catch turns any exception raised inside, including multiple-match errors
            // from SingleOrDefault or a failing helper call, into a MobileAuthError result for
            // both registries.
            try
            {
                using (var db = new MPPAEntities())
                {
                    // The user's active-transaction row supplies the site (CardAcceptorID) and
                    // workstation used for every later terminal and SMA lookup in this method.
                    TransactionActiveStatu activeTransaction = db.TransactionActiveStatus.SingleOrDefault(a => a.UserId == userId);
                    if (activeTransaction == null)
                    {
                        Log.Socket.Debug(String.Format("[{0}] User with ID = {1} does not have an active transaction. ", SmaPool.ServerErrorCodes.UserHasNoActiveTransaction, userId));
                        // Codes are posted as the enum's integer value in string form, so the
                        // result carries the numeric value of UserHasNoActiveTransaction, not its
                        // name.
                        response.Code = ((int)SmaPool.ServerErrorCodes.UserHasNoActiveTransaction).ToString();
                        // The same failure is posted to both registries under the same userId.
                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                        // This early return leaves the method before the timer-pool removals at
                        // the end of the try block.
                        return;
                    }
                    // The user record is looked up only after an active transaction was found for
                    // the same id.
                    AspNetUser user = db.AspNetUsers.SingleOrDefault(u => u.Id == userId);
                    if (user == null)
                    {
                        // This path posts the failure without assigning any Code, unlike every
                        // other failure path in the method, and it does not return early, so the
                        // timer removals still run.
                        Log.Socket.Debug(String.Format("User with Id {0} was not found.", userId));
                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                    }
                    else
                    {
                        // Both helpers are built on this same context, so their queries share the
                        // connection and tracked state used by the lookups in this method.
                        SessionClass sessionServices = new SessionClass(db);
                        CardClass _cardServices = new CardClass(db);
                        // The card is fetched before the PSP check but only read on the non-PSP
                        // branch; on the PSP branch a null card causes no failure.
                        Card card = _cardServices.GetCardForUser(user.Id);

                        // Non-PSP sessions go through the card and mileage rules; PSP sessions
                        // skip them and go straight to the terminal checks in the last else
                        // branch.
                        if (!sessionServices.IsPSPSession(userId))
                        {
                            if (card == null)
                            {
                                Log.Socket.Debug(String.Format("[{0}] User with Id {1} has no card assigned.", SmaPool.ServerErrorCodes.UserHasNoCard, userId));
                                // UserHasNoCard can only be reported for non-PSP sessions, since
                                // the PSP branch never looks at the card.
                                response.Code = ((int)SmaPool.ServerErrorCodes.UserHasNoCard).ToString();
                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                            }
                            else if (card.RequestMileage && mileage == -1)
                            {
                                // Reached when the card requires mileage but the caller passed the
                                // -1 sentinel for no mileage; this combination proceeds only when
                                // the active transaction is marked post-payment.
                                if(activeTransaction.IsPostPayment == null)
                                {
                                    // A null IsPostPayment is reported with the same not-started
                                    // code as an explicit false.
                                    Log.Socket.Debug(String.Format("[{0}] The transaction of User with Id {1} has not started.", SmaPool.ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted, userId));
                                    response.Code = ((int)SmaPool.ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted).ToString();
                                    ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                    ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                }
                                else
                                {
                                    // IsPostPayment is known to be non-null here, so negating the
                                    // nullable bool and casting it cannot fail: a stored false
                                    // becomes true and takes this failure branch, a stored true
                                    // goes on to the send.
                                    if ((bool)!activeTransaction.IsPostPayment)
                                    {
                                        Log.Socket.Debug(String.Format("[{0}] The transaction of User with Id {1} has not started.", SmaPool.ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted, userId));
                                        response.Code = ((int)SmaPool.ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted).ToString();
                                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                    }
                                    else
                                    {
                                        // Include loads the Station and Pumps with the terminal in
                                        // the same query; the terminal is matched by the active
                                        // transaction's workstation and by its station's site id.
                                        Terminal terminal = db.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).SingleOrDefault();
                                        // The pool is keyed by site and workstation; null means no
                                        // SMA connection is currently registered for that pair.
                                        SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                        if (sma != null)
                                        {
                                            // Building and sending sit in separate try blocks so a
                                            // build failure reports MobileAuthError and returns,
                                            // while a send failure logs the terminal off and
                                            // reports ErrorSendingRequestToSMA.
                                            string message = string.Empty;

                                            try
                                            {
                                                // This GenerateRequest overload receives the
                                                // terminal entity itself together with the user id,
                                                // PIN, mileage and product guid passed in by the
                                                // caller.
                                                message = new MobileAuthMessage().GenerateRequest(terminal, userId, PIN, mileage, productGuid);

                                            }
                                            catch (Exception error)
                                            {
                                                Log.Socket.Error(String.Format("[{0}] There was en error while generating MobileAuth request message: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                                                response.Code = ((int)SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                                // Returning here also skips the timer-pool removals,
                                                // whereas the send-failure path below does not
                                                // return and falls through to them.
                                                return;
                                            }

                                            try
                                            {
                                                // The message is written to the SSL stream held by
                                                // the pooled SMA; when the write succeeds, no result
                                                // is posted from this method.
                                                new SocketManager().SendMessageSSL(sma.SSLStream, message);
                                            }
                                            catch (Exception error)
                                            {
                                                // The terminal for the transaction's site and
                                                // workstation is logged off first; only then is the
                                                // error logged and the failure posted.
                                                DisconnectTerminal disconnectTerminal = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                                disconnectTerminal.LogoffTerminal();
                                                Log.Socket.Error(String.Format("[{0}] There was en error when sending the MobileAuth message to client: ", SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA) + error);
                                                response.Code = ((int)SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                            }
                                        }
                                        else
                                        {
                                            // Reported when the pool has no entry for the site and
                                            // workstation; no message is built in this case.
                                            Log.Socket.Debug(String.Format("[{0}] The operation failed because the SMA was not found in the SMA Pool.", SmaPool.ServerErrorCodes.SMANotFoundInSMAPool));
                                            response.Code = ((int)SmaPool.ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                            ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                            ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // In this branch the card does not require mileage or a mileage
                                // value was passed. A mileage value sent for a card that does not
                                // request it is decided by VIN presence. Every other combination
                                // goes to the final else with the standard terminal checks, e.g.
                                // RequestMileage true with 12000, or RequestMileage false with -1.
                                if (!card.RequestMileage && mileage != -1)
                                {
                                    // Without a VIN the request passes through the same
                                    // post-payment gate as the mileage-required branch above; with
                                    // a VIN it goes through the terminal existence and login
                                    // checks instead.
                                    if(card.VINGuid == null)
                                    {
                                        // As in the mileage-required branch, an unset post-payment
                                        // flag fails with the not-started code.
                                        if (activeTransaction.IsPostPayment == null)
                                        {
                                            Log.Socket.Debug(String.Format("[{0}] The transaction of User with Id {1} has not started.", SmaPool.ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted, userId));
                                            response.Code = ((int)SmaPool.ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted).ToString();
                                            ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                            ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                        }
                                        else
                                        {
                                            // Same nullable negation as above: only a stored true
                                            // lets the request continue to the terminal and SMA
                                            // lookups.
                                            if ((bool)!activeTransaction.IsPostPayment)
                                            {
                                                Log.Socket.Debug(String.Format("[{0}] The transaction of User with Id {1} has not started.", SmaPool.ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted, userId));
                                                response.Code = ((int)SmaPool.ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted).ToString();
                                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                            }
                                            else
                                            {
                                                // Same terminal query as the other branches, loading
                                                // Station and Pumps and matching on the active
                                                // transaction's site and workstation.
                                                Terminal terminal = db.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).SingleOrDefault();
                                                // The SMA connection is fetched with the same site
                                                // and workstation pair that located the terminal.
                                                SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                                if (sma != null)
                                                {
                                                    string message = string.Empty;

                                                    try
                                                    {
                                                        // Built from the terminal, the user id and the
                                                        // caller's PIN, mileage and product guid, exactly as
                                                        // in the mileage-required branch.
                                                        message = new MobileAuthMessage().GenerateRequest(terminal, userId, PIN, mileage, productGuid);

                                                    }
                                                    catch (Exception error)
                                                    {
                                                        Log.Socket.Error(String.Format("[{0}] There was en error while generating MobileAuth request message: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                                                        response.Code = ((int)SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                                                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                                        // Return skips the timer removals, as on the other
                                                        // build-failure paths.
                                                        return;
                                                    }

                                                    try
                                                    {
                                                        // A successful write posts nothing here; only
                                                        // failures produce a result from this method.
                                                        new SocketManager().SendMessageSSL(sma.SSLStream, message);
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        // A failed write logs the terminal off before the
                                                        // error is logged and posted.
                                                        DisconnectTerminal disconnectTerminal = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                                        disconnectTerminal.LogoffTerminal();
                                                        Log.Socket.Error(String.Format("[{0}] There was en error when sending the MobileAuth message to client: ", SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA) + error);
                                                        response.Code = ((int)SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                                    }
                                                }
                                                else
                                                {
                                                    // Missing pool entry is posted as
                                                    // SMANotFoundInSMAPool without building a message.
                                                    Log.Socket.Debug(String.Format("[{0}] The operation failed because the SMA was not found in the SMA Pool.", SmaPool.ServerErrorCodes.SMANotFoundInSMAPool));
                                                    response.Code = ((int)SmaPool.ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                                    ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                    ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // VIN present: the terminal must exist and be logged in
                                        // before the SMA is looked up.
                                        Terminal terminal = db.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).SingleOrDefault();
                                        if (terminal != null)
                                        {
                                            // A terminal row that exists but is not logged in
                                            // fails with LoggedOutServer before the pool is
                                            // consulted.
                                            if (!terminal.IsLoggedIn)
                                            {
                                                Log.Socket.Debug(String.Format("[{0}] The operation failed because the terminal is not logged in.", SmaPool.ServerErrorCodes.LoggedOutServer));
                                                response.Code = ((int)SmaPool.ServerErrorCodes.LoggedOutServer).ToString();
                                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                            }
                                            else
                                            {
                                                //Fetch SMA that hosts the requested workstation
                                                SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                                if (sma != null)
                                                {
                                                    string message = string.Empty;

                                                    try
                                                    {
                                                        // The message is built only after the terminal
                                                        // passed both the existence and the login check.
                                                        message = new MobileAuthMessage().GenerateRequest(terminal, userId, PIN, mileage, productGuid);

                                                    }
                                                    catch (Exception error)
                                                    {
                                                        Log.Socket.Error(String.Format("[{0}] There was en error while generating MobileAuth request message: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                                                        response.Code = ((int)SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                                                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                                        // Returns before the timer removals, like every
                                                        // other message-build failure in this method.
                                                        return;
                                                    }

                                                    try
                                                    {
                                                        // Writes over the pooled SMA's SSL stream; success
                                                        // leaves the registries untouched.
                                                        new SocketManager().SendMessageSSL(sma.SSLStream, message);
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        // Logs the terminal off for the transaction's site
                                                        // and workstation, then logs and posts the send
                                                        // error.
                                                        DisconnectTerminal disconnectTerminal = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                                        disconnectTerminal.LogoffTerminal();
                                                        Log.Socket.Error(String.Format("[{0}] There was en error when sending the MobileAuth message to client: ", SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA) + error);
                                                        response.Code = ((int)SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                                    }
                                                }
                                                else
                                                {
                                                    // No pooled SMA for the pair, so the request is
                                                    // rejected without building a message.
                                                    Log.Socket.Debug(String.Format("[{0}] The operation failed because the SMA was not found in the SMA Pool.", SmaPool.ServerErrorCodes.SMANotFoundInSMAPool));
                                                    response.Code = ((int)SmaPool.ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                                    ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                    ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // No terminal row matches the transaction's site and
                                            // workstation.
                                            Log.Socket.Debug(String.Format("[{0}] The operation failed because the terminal does not exist in database.", SmaPool.ServerErrorCodes.TerminalNotFound));
                                            response.Code = ((int)SmaPool.ServerErrorCodes.TerminalNotFound).ToString();
                                            ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                            ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                        }
                                    }
                                    

                                }
                                else
                                {
                                    // Final non-PSP case, covering the mileage combinations not
                                    // handled above: the terminal must exist and be logged in.
                                    Terminal terminal = db.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).SingleOrDefault();
                                    if (terminal != null)
                                    {
                                        // A logged-out terminal is rejected before any SMA lookup
                                        // or message build.
                                        if (!terminal.IsLoggedIn)
                                        {
                                            Log.Socket.Debug(String.Format("[{0}] The operation failed because the terminal is not logged in.", SmaPool.ServerErrorCodes.LoggedOutServer));
                                            response.Code = ((int)SmaPool.ServerErrorCodes.LoggedOutServer).ToString();
                                            ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                            ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                        }
                                        else
                                        {
                                            //Fetch SMA that hosts the requested workstation
                                            SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                            if (sma != null)
                                            {
                                                string message = string.Empty;

                                                try
                                                {
                                                    // Built from the verified terminal and the caller's
                                                    // PIN, mileage and product guid.
                                                    message = new MobileAuthMessage().GenerateRequest(terminal, userId, PIN, mileage, productGuid);

                                                }
                                                catch (Exception error)
                                                {
                                                    Log.Socket.Error(String.Format("[{0}] There was en error while generating MobileAuth request message: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                                                    response.Code = ((int)SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                                                    ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                    ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                                    // Return skips the timer removals that the other
                                                    // failure paths still reach.
                                                    return;
                                                }

                                                try
                                                {
                                                    // Success posts nothing from here.
                                                    new SocketManager().SendMessageSSL(sma.SSLStream, message);
                                                }
                                                catch (Exception error)
                                                {
                                                    // Send failure: the terminal is logged off before
                                                    // the error is logged and posted.
                                                    DisconnectTerminal disconnectTerminal = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                                    disconnectTerminal.LogoffTerminal();
                                                    Log.Socket.Error(String.Format("[{0}] There was en error when sending the MobileAuth message to client: ", SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA) + error);
                                                    response.Code = ((int)SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                                    ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                    ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                                }
                                            }
                                            else
                                            {
                                                // Posted as SMANotFoundInSMAPool when the pool
                                                // lookup returns null.
                                                Log.Socket.Debug(String.Format("[{0}] The operation failed because the SMA was not found in the SMA Pool.", SmaPool.ServerErrorCodes.SMANotFoundInSMAPool));
                                                response.Code = ((int)SmaPool.ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Posted as TerminalNotFound when the terminal query
                                        // returns null.
                                        Log.Socket.Debug(String.Format("[{0}] The operation failed because the terminal does not exist in database.", SmaPool.ServerErrorCodes.TerminalNotFound));
                                        response.Code = ((int)SmaPool.ServerErrorCodes.TerminalNotFound).ToString();
                                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // PSP sessions ignore card, mileage, VIN and post-payment rules and
                            // only need an existing, logged-in terminal and a pooled SMA.
                            Terminal terminal = db.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).SingleOrDefault();
                            if (terminal != null)
                            {
                                // Login is checked before the pool so a logged-out terminal is
                                // reported as LoggedOutServer rather than as a missing SMA.
                                if (!terminal.IsLoggedIn)
                                {
                                    Log.Socket.Debug(String.Format("[{0}] The operation failed because the terminal is not logged in.", SmaPool.ServerErrorCodes.LoggedOutServer));
                                    response.Code = ((int)SmaPool.ServerErrorCodes.LoggedOutServer).ToString();
                                    ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                    ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                }
                                else
                                {
                                    //Fetch SMA that hosts the requested workstation
                                    SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                    if (sma != null)
                                    {
                                        string message = string.Empty;

                                        try
                                        {
                                            // The card is not consulted on this branch; the
                                            // message is built from the terminal and the caller's
                                            // values.
                                            message = new MobileAuthMessage().GenerateRequest(terminal, userId, PIN, mileage, productGuid);

                                        }
                                        catch (Exception error)
                                        {
                                            Log.Socket.Error(String.Format("[{0}] There was en error while generating MobileAuth request message: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                                            response.Code = ((int)SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                                            ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                            ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                            // Return skips the timer removals below.
                                            return;
                                        }

                                        try
                                        {
                                            // Success posts nothing from here.
                                            new SocketManager().SendMessageSSL(sma.SSLStream, message);
                                        }
                                        catch (Exception error)
                                        {
                                            // Logs the terminal off, then logs and posts the send
                                            // error for both registries.
                                            DisconnectTerminal disconnectTerminal = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                            disconnectTerminal.LogoffTerminal();
                                            Log.Socket.Error(String.Format("[{0}] There was en error when sending the MobileAuth message to client: ", SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA) + error);
                                            response.Code = ((int)SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                            ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                            ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                        }
                                    }
                                    else
                                    {
                                        // No pooled SMA for this site and workstation.
                                        Log.Socket.Debug(String.Format("[{0}] The operation failed because the SMA was not found in the SMA Pool.", SmaPool.ServerErrorCodes.SMANotFoundInSMAPool));
                                        response.Code = ((int)SmaPool.ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                                    }
                                }
                            }
                            else
                            {
                                // No terminal row for this site and workstation.
                                Log.Socket.Debug(String.Format("[{0}] The operation failed because the terminal does not exist in database.", SmaPool.ServerErrorCodes.TerminalNotFound));
                                response.Code = ((int)SmaPool.ServerErrorCodes.TerminalNotFound).ToString();
                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
                            }
                        }
                    }
                }
                // Reached after every branch that did not return early, whether it sent the
                // message or posted a failure such as no card, not started, SMA not found,
                // terminal not found or a send error. The early returns for a missing active
                // transaction and for a build failure leave the user's timer entries in place.
                AuthorizeMileageTimeoutTimerPool.RemoveElement(userId);
                // Each pool is keyed by userId, so all three removals affect only this user's
                // entries.
                AuthorizeCardTimeoutTimerPool.RemoveElement(userId);
                CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(userId);
            }
            catch (Exception error)
            {
                // Any exception from the lookups, helpers, timer removals or SetResult calls
                // inside the try ends here and is posted as MobileAuthError under userId.
                Log.Socket.Debug(String.Format("[{0}] An error has ocurred and the action could not be finalized: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                response.Code = ((int)SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, response);
                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, response);
            }
        }


        /// <summary>
        /// Mobileauth for a pump of a site and workstation
        /// </summary>
        /// <param name="cardAcceptorID">the site</param>
        /// <param name="workstationID">the workstation</param>
        /// <param name="pumpNumber">the pump number</param>
        /// <param name="PIN">the pin, empty string or null if no pin is required</param>
        /// <param name="mileage">the mileage , -1 if no mileage is required</param>
        /// <param name="ThirdParty">the third party, null if none</param>
        /// <param name="TransactionGuid">the transaction guid used with a third party</param>
        /// <param name="payment">the payment data</param>
        /// <param name="allowedProd">the allowed products</param>
        /// <param name="correlationId">the correlation id, empty if none</param>
        /// <param name="ThirdPartyTransactionID">the transaction id of the third party</param>
        /// <param name="StationQR">whether the station QR code was used</param>
        public void InitiateSMARequest(string cardAcceptorID, string workstationID, string pumpNumber, string PIN, int mileage, string ThirdParty, string TransactionGuid,  PaymentModel payment, List<AllowedProducts> allowedProd, string correlationId, string ThirdPartyTransactionID, bool? StationQR)
        {
            // Pump-based MobileAuth: picks the active transaction by third party and transaction
            // GUID, by correlation id, or by site, workstation and pump alone, then requires a
            // logged-in terminal and a pooled SMA before sending. Each failure is posted to
            // AcquirePumpRequests under the caller's site, workstation and pump string.
            ResponseStatus response = new ResponseStatus()
            {
                Status = SmaPool.ResponseStatusEnum.failure
            };
            // Parse errors, invalid GUIDs and multiple-match errors all land in the outer catch
            // and are posted as MobileAuthError.
            try
            {
                using (var db = new MPPAEntities())
                {
                    // Parsed inside the try, so a non-numeric pumpNumber ends as MobileAuthError.
                    // The parsed value drives the queries, while results are keyed by the original
                    // string: "07" matches pump 7 but is posted under "07".
                    int PumpNumber = int.Parse(pumpNumber);
                    // Each of the three branches below assigns this variable, so this constructed
                    // instance is never the one checked for null.
                    TransactionActiveStatu activeTransaction = new TransactionActiveStatu();
                    // A third party takes precedence over a correlation id: when ThirdParty is
                    // set, correlationId is not used.
                    if (ThirdParty != null)
                    {
                        // TransactionGuid must be a valid GUID whenever ThirdParty is set; a null
                        // or malformed value throws here and is reported as MobileAuthError.
                        var guid = Guid.Parse(TransactionGuid);
                        // Five keys must match, so several active rows on one pump can coexist
                        // when they differ by third party or transaction GUID.
                        activeTransaction = db.TransactionActiveStatus.SingleOrDefault(a => a.CardAcceptorID == cardAcceptorID && a.WorkstationID == workstationID && a.PumpNumber == PumpNumber && a.ThirdParty == ThirdParty && a.TransactionGuid == guid);
                        // For TWINT the pending reserve-pump timer is removed, keyed by the row's
                        // Guid column rather than the TransactionGuid parameter, before the
                        // terminal checks run.
                        if (activeTransaction != null && activeTransaction.ThirdParty == "TWINT")
                        {
                            TWINTReservePumpTimeoutTimerPool.RemoveElement(activeTransaction.Guid);
                        }
                    }
                    else if (!string.IsNullOrEmpty(correlationId))
                    {
                        // Used only with no third party and a non-empty correlationId; an empty
                        // string falls through to the plain site, workstation and pump lookup.
                        activeTransaction = db.TransactionActiveStatus.SingleOrDefault(a => a.CardAcceptorID == cardAcceptorID && a.WorkstationID == workstationID && a.PumpNumber == PumpNumber && a.Correlation_ID == correlationId);
                    }
                    else
                    {
                        // With neither third party nor correlation id, more than one active row on
                        // the pump makes SingleOrDefault throw, which the outer catch posts as
                        // MobileAuthError.
                        activeTransaction = db.TransactionActiveStatus.SingleOrDefault(a => a.CardAcceptorID == cardAcceptorID && a.WorkstationID == workstationID && a.PumpNumber == PumpNumber);
                    }
                    // Unlike the user-based overload, nothing is logged for a missing transaction;
                    // the code is posted directly.
                    if (activeTransaction == null)
                    {
                        response.Code = ((int)SmaPool.ServerErrorCodes.UserHasNoActiveTransaction).ToString();
                        ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, response);
                        return;
                    }
                    // The row was filtered on cardAcceptorID and workstationID, so its own site
                    // and workstation equal the parameters used here.
                    Terminal terminal = db.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).SingleOrDefault();
                    if (terminal != null)
                    {
                        // A logged-out terminal returns at once with LoggedOutServer.
                        if (!terminal.IsLoggedIn)
                        {
                            Log.Socket.Debug(String.Format("[{0}] The operation failed because the terminal is not logged in.", SmaPool.ServerErrorCodes.LoggedOutServer));
                            response.Code = ((int)SmaPool.ServerErrorCodes.LoggedOutServer).ToString();
                            ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, response);
                            return;
                        }

                        //Fetch SMA that hosts the requested workstation
                        SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                        // The SMA lookup uses the same site and workstation pair as the terminal
                        // query.
                        if (sma != null)
                        {
                            string message = string.Empty;

                            try
                            {
                                // This GenerateRequest overload takes the raw site, workstation
                                // and pump strings plus PIN, mileage, third-party, payment and
                                // product details instead of the terminal entity.
                                message = new MobileAuthMessage().GenerateRequest(cardAcceptorID, workstationID, pumpNumber, PIN, mileage, ThirdParty, TransactionGuid, payment, allowedProd, ThirdPartyTransactionID, StationQR);

                            }
                            catch (Exception error)
                            {
                                Log.Socket.Error(String.Format("[{0}] There was en error while generating MobileAuth request message: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                                response.Code = ((int)SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                                ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, response);
                                // Nothing follows the try blocks, so this return and falling out
                                // of the send block both end the method.
                                return;
                            }

                            try
                            {
                                // Writes to the pooled SMA's SSL stream; success posts nothing to
                                // AcquirePumpRequests here.
                                new SocketManager().SendMessageSSL(sma.SSLStream, message);
                            }
                            catch (Exception error)
                            {
                                // On a failed write the terminal for this site and workstation is
                                // logged off before the error is logged and posted.
                                DisconnectTerminal disconnectTerminal = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                disconnectTerminal.LogoffTerminal();
                                Log.Socket.Error(String.Format("[{0}] There was en error when sending the MobileAuth message to client: ", SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA) + error);
                                response.Code = ((int)SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, response);
                            }
                        }
                        else
                        {
                            // No pooled SMA for this site and workstation; the message is never
                            // built.
                            Log.Socket.Debug(String.Format("[{0}] The operation failed because the SMA was not found in the SMA Pool.", SmaPool.ServerErrorCodes.SMANotFoundInSMAPool));
                            response.Code = ((int)SmaPool.ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                            ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, response);
                        }
                    }
                    else
                    {
                        // No terminal row for this site and workstation.
                        Log.Socket.Debug(String.Format("[{0}] The operation failed because the terminal does not exist in database.", SmaPool.ServerErrorCodes.TerminalNotFound));
                        response.Code = ((int)SmaPool.ServerErrorCodes.TerminalNotFound).ToString();
                        ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, response);
                    }
                }                
            }
            catch (Exception error)
            {
                // Any exception inside, including parse failures, invalid GUIDs and multiple-match
                // errors, is posted as MobileAuthError under the caller's key.
                Log.Socket.Debug(String.Format("[{0}] An error has ocurred and the action could not be finalized: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                response.Code = ((int)SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, response);
            }
        }

        /// <summary>
        /// Mobileauth user card for a WEAT pump
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        /// <param name="pumpNumber"></param>
        /// <param name="cardValuesModel"></param>
        /// <param name="totalAmountModel"></param>
        /// <param name="weatGoodsGroupRestrictions"></param>
        /// <param name="thirdParty"></param>
        public void InitiateSMARequest(string cardAcceptorID, string pumpNumber, WEATCardValuesModel cardValuesModel, WEATTotalAmountModel totalAmountModel, WEATGoodsGroupRestrictionsModel weatGoodsGroupRestrictions, string thirdParty)
        {
            // WEAT reservation variant: finds the active transaction by site, pump and third
            // party, takes the workstation from that row, and sends a MobileAuth built from the
            // WEAT card values, total amount and goods-group restrictions. Failures go to
            // WEATReservePumpRequests under the site and pump string, posted with WEAT codes or
            // literal numbers rather than the server codes shown in the log lines.
            ResponseStatus response = new ResponseStatus()
            {
                Status = SmaPool.ResponseStatusEnum.failure
            };

            // TryParse keeps a bad pump number out of the database work: "A1" fails and is posted
            // in the else branch at the end, while "3" sets pumpNumberInt to 3 and continues.
            int pumpNumberInt = 0;
            if (Int32.TryParse(pumpNumber, out pumpNumberInt))
            {
                try
                {
                    using (var db = new MPPAEntities())
                    {
                        // Remains this newly constructed record unless the third-party lookup
                        // below runs and replaces it.
                        TransactionActiveStatu activeTransaction = new TransactionActiveStatu();

                        // Only a non-null thirdParty triggers a lookup; with null, the constructed
                        // record is not null, passes the check below, and its WorkstationID and
                        // CardAcceptorID values feed the terminal query.
                        if (thirdParty != null)
                        {
                            activeTransaction = db.TransactionActiveStatus.SingleOrDefault(a => a.CardAcceptorID == cardAcceptorID && a.PumpNumber == pumpNumberInt && a.ThirdParty == thirdParty);
                        }

                        // Null here only when the third-party lookup ran and matched no row; the
                        // result uses WEATSiteIDHasNoActiveTransaction.
                        if (activeTransaction == null)
                        {
                            Log.Socket.Debug(String.Format("[{0}] WEAT-  Couldn't find any active transaction for the cardAcceptorId {1} and pumpNumber {2}", SmaPool.WEATFailureCodes.WEATSiteIDHasNoActiveTransaction, cardAcceptorID, pumpNumber));
                            response.Code = ((int)SmaPool.WEATFailureCodes.WEATSiteIDHasNoActiveTransaction).ToString();
                            ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber, response);
                            return;
                        }

                        // The caller supplies no workstation, so the terminal is found through the
                        // workstation and site stored on the active transaction.
                        Terminal terminal = db.Terminals
                                                  .Include(t => t.Station)
                                                  .Include(p => p.Pumps)
                                                  .Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID)
                                                  .SingleOrDefault();
                        
                        if (terminal != null)
                        {
                            // Login is checked before the pool lookup, as in the other overloads.
                            if (!terminal.IsLoggedIn)
                            {
                                Log.Socket.Debug(String.Format("[{0}] The operation failed because the terminal is not logged in.", SmaPool.ServerErrorCodes.LoggedOutServer));
                                // Posted as the literal code 973, while the log line shows
                                // LoggedOutServer.
                                response.Code = 973.ToString();
                                ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber, response);
                                return;
                            }

                            //Fetch SMA that hosts the requested workstation
                            SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                            // Kept for GenerateRequest, which needs the workstation that this
                            // overload's caller does not pass in.
                            string workstationId = activeTransaction.WorkstationID;
                            if (sma != null)
                            {
                                string message = string.Empty;

                                try
                                {
                                    // Takes the pump as the parsed int, unlike the other
                                    // overloads, which pass a string or the terminal.
                                    message = new MobileAuthMessage().GenerateRequest(cardAcceptorID, workstationId, pumpNumberInt, cardValuesModel, totalAmountModel, weatGoodsGroupRestrictions, thirdParty);

                                }
                                catch (Exception error)
                                {
                                    // Logged under the MobileAuthError server code, but posted
                                    // below with a WEAT code.
                                    Log.Socket.Error(String.Format("WEAT - [{0}] There was en error while generating MobileAuth request message: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                                    response.Code = ((int)SmaPool.WEATFailureCodes.WEATErrorGeneratingMobileAuthMessage).ToString();
                                    ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber, response);
                                    // Returns after posting, so the send is never attempted with
                                    // an empty message.
                                    return;
                                }

                                try
                                {
                                    // Writes to the pooled SMA's SSL stream; success posts nothing
                                    // to WEATReservePumpRequests here.
                                    new SocketManager().SendMessageSSL(sma.SSLStream, message);
                                }
                                catch (Exception error)
                                {
                                    // A failed write logs the terminal off first, then the error
                                    // is logged and posted.
                                    DisconnectTerminal disconnectTerminal = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                    disconnectTerminal.LogoffTerminal();
                                    Log.Socket.Error(String.Format("WEAT - [{0}] There was en error when sending the MobileAuth message to client: ", SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA) + error);
                                    // Posted as literal 909, the same code used below for a
                                    // missing SMA and for an unparsable pump number.
                                    response.Code = 909.ToString();
                                    ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber, response);
                                }
                            }
                            else
                            {
                                Log.Socket.Debug(String.Format("WEAT - [{0}] The operation failed because the SMA was not found in the SMA Pool.", SmaPool.ServerErrorCodes.SMANotFoundInSMAPool));
                                // Missing pool entry is posted as literal 909, although the log
                                // shows SMANotFoundInSMAPool.
                                response.Code = 909.ToString();
                                ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber, response);
                            }
                        }
                        else
                        {
                            Log.Socket.Debug(String.Format("WEAT - [{0}] The operation failed because the terminal does not exist in database.", SmaPool.ServerErrorCodes.TerminalNotFound));
                            // Posted as WEATTerminalWorkStationIDNotFound, while the log shows
                            // TerminalNotFound.
                            response.Code = ((int)SmaPool.WEATFailureCodes.WEATTerminalWorkStationIDNotFound).ToString();
                            ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber, response);
                        }
                    }
                }
                catch (Exception error)
                {
                    // Every exception inside the try, database errors included, is posted as
                    // WEATErrorGeneratingMobileAuthMessage.
                    Log.Socket.Debug(String.Format("WEAT - [{0}] An error has ocurred and the action could not be finalized: ", SmaPool.ServerErrorCodes.MobileAuthError) + error.ToString());
                    response.Code = ((int)SmaPool.WEATFailureCodes.WEATErrorGeneratingMobileAuthMessage).ToString();
                    ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber, response);
                }
            }
            else
            {
                // Reached only when TryParse fails; no database context is opened on this path.
                Log.Socket.Debug(String.Format("WEAT - [{0}] The operation failed because the parameter pump number ({1}) could not be parsed to Int32.", SmaPool.ServerErrorCodes.PumpNumberParsingError, pumpNumber));
                response.Status = ResponseStatusEnum.failure;
                response.Code = 909.ToString();
                // The unparsed string is still used as the result key, so the caller's exact pump
                // text identifies the failed request.
                ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber, response);
            }
        }


    }
}
