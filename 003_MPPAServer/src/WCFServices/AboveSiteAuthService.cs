/*
 * Starts and cancels card authorization for a user's active fuelling transaction. The abort
 * overloads delete a TransactionActiveStatus row, found either by user id or by card acceptor,
 * workstation and pump number together. InitiateSMARequest checks the active transaction, the
 * user, the card's mileage rule and the terminal's login state. It then builds a MobileAuth
 * message and sends it over the SSL stream of the site application that the SMA pool holds for
 * that card acceptor and workstation. Failures are reported by storing a ResponseStatus under the
 * user id in both the card-authorization and the car-e-wallet request helpers, since the method
 * returns nothing.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.FleetNetHandler;
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public class AboveSiteAuthService
    {
        /// <summary>
        /// Deletes the active-transaction row keyed by user id, and does nothing when no row
        /// exists. SingleOrDefault throws if more than one row matches the user, so the code
        /// assumes at most one active transaction per user.
        /// </summary>
        public void AbortTransaction(String userId)
        {//Remove TransactionActiveStatus in DB for user
            using (MPPAEntities dc = new MPPAEntities())
            {
                TransactionActiveStatu TAU = dc.TransactionActiveStatus.SingleOrDefault(t => t.UserId == userId);
                if (TAU != null)
                {
                    dc.TransactionActiveStatus.Remove(TAU);
                    // SaveChanges is what writes the deletion to the database; Remove alone only
                    // marks the tracked entity as deleted.
                    dc.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Deletes the active-transaction row that matches card acceptor, workstation and pump
        /// number together, for callers that know the terminal and pump rather than the user.
        /// </summary>
        public void AbortTransaction(String CardAcceptorId, String WorkStationId, String PumpNumber)
        {//Remove TransactionActiveStatus in DB for terminal and pump
            using (MPPAEntities dc = new MPPAEntities())
            {
                // Parsed into a local before the query, which keeps int.Parse out of the LINQ to
                // Entities expression that Entity Framework would not translate. A non-numeric
                // PumpNumber throws FormatException here, and nothing is removed.
                int pumpNumberInt = int.Parse(PumpNumber);
                TransactionActiveStatu TAU = dc.TransactionActiveStatus.SingleOrDefault(t => t.CardAcceptorID == CardAcceptorId && t.WorkstationID == WorkStationId && t.PumpNumber == pumpNumberInt);
                if (TAU != null)
                {
                    dc.TransactionActiveStatus.Remove(TAU);
                    dc.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Validates the request and sends a MobileAuth message to the site application. On a
        /// successful send no result is stored here; only the failure paths call SetResult. A
        /// mileage of -1 means no reading was supplied. The response argument is passed to the
        /// message builder only for non-PSP sessions.
        /// </summary>
        public void InitiateSMARequest(String userId, string PIN, int mileage, AuthResponse response, string productGuid)
        {
            Log.Socket.Debug($"A card authorization operation was initiated for userId = {userId}. ");
            
            // Every failure path reuses this object and sets only Code, so Status is failure in
            // every result reported from this method.
            var result = new ResponseStatus
            {
                Status = ResponseStatusEnum.failure
            };

            try
            {
                using (MPPAEntities dc = new MPPAEntities())
                {
                    // The active transaction supplies the card acceptor and workstation used later
                    // to find both the terminal row and the pooled SMA connection.
                    TransactionActiveStatu activeTransaction = dc.TransactionActiveStatus.SingleOrDefault(a => a.UserId == userId);
                    if (activeTransaction == null)
                    {
                        Log.Socket.Debug($"[{ServerErrorCodes.UserHasNoActiveTransaction.ToString()}] User with ID = {userId} does not have an active transaction. ");
                        result.Code = ((int)ServerErrorCodes.UserHasNoActiveTransaction).ToString();
                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                        // Returning here, inside the try, means the timer removals at the end of
                        // the try are not reached for this case.
                        return;
                    }

                    AspNetUser user = dc.AspNetUsers.SingleOrDefault(u => u.Id == userId);
                    if (user == null)
                    {
                        // A missing user is reported before any Code has been assigned, so the
                        // stored result carries only the failure status.
                        Log.Socket.Debug($"User with Id {userId} was not found.");
                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                    }
                    else
                    {
                        SessionClass session = new SessionClass(dc);
                        CardClass cardClass = new CardClass(dc);
                        // The card is fetched for both branches, but it is only examined when the
                        // session is not a PSP session.
                        Card card = cardClass.GetCardForUser(user.Id);

                        // PSP sessions skip the card and mileage checks and use the
                        // GenerateRequest overload without the AuthResponse. Apart from that, the
                        // two branches perform the same terminal, login and pool steps.
                        if (!session.IsPSPSession(userId))
                        {
                            if (card == null)
                            {
                                Log.Socket.Debug($"[{ServerErrorCodes.UserHasNoCard.ToString()}] User with Id {userId} has no card assigned.");
                                result.Code = ((int)ServerErrorCodes.UserHasNoCard).ToString();
                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                            }
                            else if (card.RequestMileage && mileage == -1)
                            {
                                // A card that requests mileage must come with a reading. For
                                // example, RequestMileage true with mileage -1 lands here, while
                                // the same card with a reading of 52000 passes on to the terminal
                                // lookup.
                                Log.Socket.Debug($"[{ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted.ToString()}] The transaction of User with Id {userId} has not started.");
                                result.Code = ((int)ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted).ToString();
                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                            }
                            else if (!card.RequestMileage && mileage != -1)
                            {
                                // This is the reverse case. A card without RequestMileage must
                                // receive -1, so any supplied reading, whether 0 or 52000, is
                                // rejected with the same code.
                                Log.Socket.Debug($"[{ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted.ToString()}] The transaction of User with Id {userId} has not started.");
                                result.Code = ((int)ServerErrorCodes.DatabaseActiveTransactionStatusNotStarted).ToString();
                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                            }
                            else
                            {
                                // Include loads Station and Pumps along with the terminal. The
                                // match uses the workstation and the station's card acceptor.
                                // SingleOrDefault throws if two terminals match, and the outer
                                // catch then reports MobileAuthError.
                                Terminal terminal = dc.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).SingleOrDefault();
                                if (terminal != null)
                                {
                                    // The stored login flag is checked before the pool lookup, so
                                    // a terminal marked logged out is refused even if a connection
                                    // is still pooled for it.
                                    if (!terminal.IsLoggedIn)
                                    {
                                        Log.Socket.Debug($"[{ServerErrorCodes.LoggedOutServer.ToString()}] The operation failed because the terminal is not logged in.");
                                        result.Code = ((int)ServerErrorCodes.LoggedOutServer).ToString();
                                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                                    }
                                    else
                                    {
                                        // The pool is keyed by the same card acceptor and
                                        // workstation pair. Null means no SSL connection is
                                        // registered for that terminal.
                                        SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                        if (sma != null)
                                        {
                                            string request = string.Empty;
                                            try
                                            {
                                                // Builder errors have their own catch. They are
                                                // reported as MobileAuthError and the method returns
                                                // at once, before any send is attempted and before
                                                // the timers are removed.
                                                request = new MobileAuthMessage().GenerateRequest(terminal, userId, PIN, mileage, response, productGuid);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Socket.Error($"[{ServerErrorCodes.MobileAuthError.ToString()}] There was en error while generating MobileAuth request message: " + ex.ToString());
                                                result.Code = ((int)ServerErrorCodes.MobileAuthError).ToString();
                                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                                                return;
                                            }

                                            try
                                            {
                                                // A new SocketManager writes the request onto the
                                                // pooled SSL stream. A successful write sets no
                                                // result here.
                                                new SocketManager().SendMessageSSL(sma.SSLStream, request);
                                            }
                                            catch (Exception e)
                                            {
                                                // A failed write logs the terminal off through
                                                // DisconnectTerminal for this card acceptor and
                                                // workstation, then reports
                                                // ErrorSendingRequestToSMA. Unlike the builder
                                                // catch, this catch does not return, so the timers
                                                // below are still removed.
                                                DisconnectTerminal disconnectTerminal = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                                disconnectTerminal.LogoffTerminal();

                                                Log.Socket.Error($"[{ServerErrorCodes.ErrorSendingRequestToSMA.ToString()}] There was en error when sending the MobileAuth message to client: " + e);
                                                
                                                result.Code = ((int)ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                                            }
                                            
                                        }
                                        else
                                        {
                                            Log.Socket.Debug($"[{ServerErrorCodes.SMANotFoundInSMAPool.ToString()}] The operation failed because the SMA was not found in the SMA Pool.");
                                            result.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                            ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                            ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                                        }
                                    }
                                }
                                else
                                {
                                    Log.Socket.Debug($"[{ServerErrorCodes.TerminalNotFound.ToString()}] The operation failed because the terminal does not exist in database.");
                                    result.Code = ((int)ServerErrorCodes.TerminalNotFound).ToString();
                                    ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                    ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                                }
                            }
                        }
                        else
                        {
                            // Same terminal lookup, login check and pool lookup as the non-PSP
                            // branch, with the same error codes.
                            Terminal terminal = dc.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).SingleOrDefault();
                            if (terminal != null)
                            {
                                if (!terminal.IsLoggedIn)
                                {
                                    Log.Socket.Debug($"[{ServerErrorCodes.LoggedOutServer.ToString()}] The operation failed because the terminal is not logged in.");
                                    result.Code = ((int)ServerErrorCodes.LoggedOutServer).ToString();
                                    ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                    ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                                }
                                else
                                {
                                    SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                    if (sma != null)
                                    {
                                        string request = string.Empty;
                                        try
                                        {
                                            // This overload omits the AuthResponse argument;
                                            // everything else passed is the same as in the non-PSP
                                            // branch.
                                            request = new MobileAuthMessage().GenerateRequest(terminal, userId, PIN, mileage, productGuid);
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Socket.Error($"[{ServerErrorCodes.MobileAuthError.ToString()}] There was en error while generating MobileAuth request message: " + ex.ToString());
                                            result.Code = ((int)ServerErrorCodes.MobileAuthError).ToString();
                                            ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                            ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                                            return;
                                        }

                                        try
                                        {
                                            new SocketManager().SendMessageSSL(sma.SSLStream, request);
                                        }
                                        catch (Exception e)
                                        {
                                            // The same logoff and error report as in the non-PSP
                                            // branch, so a broken stream leaves the terminal
                                            // logged off on either path.
                                            DisconnectTerminal disconnectTerminal = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                            disconnectTerminal.LogoffTerminal();

                                            Log.Socket.Error($"[{ServerErrorCodes.ErrorSendingRequestToSMA.ToString()}] There was en error when sending the MobileAuth message to client: " + e);
                                            
                                            result.Code = ((int)ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                            ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                            ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                                        }
                                        
                                    }
                                    else
                                    {
                                        Log.Socket.Debug($"[{ServerErrorCodes.SMANotFoundInSMAPool.ToString()}] The operation failed because the SMA was not found in the SMA Pool.");
                                        result.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                        ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                        ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                                    }
                                }
                            }
                            else
                            {
                                Log.Socket.Debug($"[{ServerErrorCodes.TerminalNotFound.ToString()}] The operation failed because the terminal does not exist in database.");
                                result.Code = ((int)ServerErrorCodes.TerminalNotFound).ToString();
                                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
                            }
                        }
                    }
                }

                // Reached after a successful send and after most reported failures. It clears any
                // mileage, card and car-e-wallet authorization timeout timers held for the user.
                // The returns for a missing active transaction or a builder failure skip these
                // calls, as does any exception caught below.
                AuthorizeMileageTimeoutTimerPool.RemoveElement(userId);
                AuthorizeCardTimeoutTimerPool.RemoveElement(userId);
                CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(userId);
            }
            catch (Exception e)
            {
                // Catches database and lookup errors from anywhere in the try, including
                // SingleOrDefault finding duplicate rows. These are reported as MobileAuthError
                // and logged at Debug level rather than Error.
                Log.Socket.Debug($"[{ServerErrorCodes.MobileAuthError.ToString()}] An error has ocurred and the action could not be finalized: " + e.ToString());
                result.Code = ((int)ServerErrorCodes.MobileAuthError).ToString();
                ClientRequestsHelpers.CardAuthorizationRequests.SetResult(userId, result);
                ClientRequestsHelpers.CarEWalletAuthCardRequest.SetResult(userId, result);
            }
        }
    }
}
