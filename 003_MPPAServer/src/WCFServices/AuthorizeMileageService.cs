/*
 * Runs the server-side checks for a user's mileage authorization and can also clear the user's
 * active-transaction record. InitiateSMARequest checks, in order, that the user has an active
 * transaction, that the user exists, that the user has a card or a PSP session, and that the
 * transaction's terminal exists and is logged in. Each failed check sets a failure status and
 * usually an error code, then posts the response through
 * CardMileageAuthorizationRequests.SetResult, keyed by user id. The active-transaction row and the
 * mileage timeout timer pool are both looked up by that same user id.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer;
using SmaPool = com.selvenex.services.mppa.core.SocketServer.SmaPool;
using TransactionTimers = com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Data.Entity;
using System.Linq;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public class AuthorizeMileageService
    {
        /// <summary>
        /// Deletes the user's active-transaction row if one exists and does nothing when none
        /// matches. SingleOrDefault throws if more than one row has this user id, and nothing here
        /// catches it.
        /// </summary>
        public void AbortTransaction(string userId)
        {
            using (MPPAEntities db = new MPPAEntities())
            {
                TransactionActiveStatu dbItem = db.TransactionActiveStatus.SingleOrDefault(t => t.UserId == userId);
                if (dbItem != null)
                {
                    db.TransactionActiveStatus.Remove(dbItem);
                    db.SaveChanges();
                }
            }
        }

        public ResponseStatus InitiateSMARequest(string userId)
        {
            Log.Socket.Debug($"A mileage authorization operation was initiated for userId = {userId}. ");
            // Starts as success and stays so unless a check fails. Only the failure paths post a
            // result through SetResult.
            var returnValue = new ResponseStatus
            {
                Status = SmaPool.ResponseStatusEnum.success
            };

            try
            {
                using (MPPAEntities db = new MPPAEntities())
                {
                    TransactionActiveStatu activeTransaction = db.TransactionActiveStatus.SingleOrDefault(a => a.UserId == userId);

                    // This branch returns early, so it skips the timer removal at the end of the
                    // method.
                    if (activeTransaction == null)
                    {
                        Log.Socket.Debug($"[{SmaPool.ServerErrorCodes.UserHasNoActiveTransaction.ToString()}] User with ID = {userId} does not have an active transaction. ");
                        returnValue.Status = SmaPool.ResponseStatusEnum.failure;
                        returnValue.Code = ((int)SmaPool.ServerErrorCodes.UserHasNoActiveTransaction).ToString();
                        ClientRequestsHelpers.CardMileageAuthorizationRequests.SetResult(userId, returnValue);
                        return returnValue;
                    }

                    var userRecord = db.AspNetUsers.SingleOrDefault(u => u.Id == userId);
                    if (userRecord == null)
                    {
                        Log.Socket.Debug($"User with Id {userId} was not found.");
                        // No Code is set on this path, so the response carries only the failure
                        // status.
                        returnValue.Status = SmaPool.ResponseStatusEnum.failure;
                        ClientRequestsHelpers.CardMileageAuthorizationRequests.SetResult(userId, returnValue);
                    }
                    else
                    {
                        var cardClass = new CardClass(db);
                        var card = cardClass.GetCardForUser(userId);
                        var sessionClass = new SessionClass(db);
                        // A missing card is accepted when the user is in a PSP session, so such
                        // users go on to the terminal checks.
                        if (card == null && !sessionClass.IsPSPSession(userId))
                        {
                            Log.Socket.Debug($"[{SmaPool.ServerErrorCodes.UserHasNoCard.ToString()}] User with Id {userId} has no card assigned.");
                            returnValue.Status = SmaPool.ResponseStatusEnum.failure;
                            returnValue.Code = ((int)SmaPool.ServerErrorCodes.UserHasNoCard).ToString();
                            ClientRequestsHelpers.CardMileageAuthorizationRequests.SetResult(userId, returnValue);
                        }
                        else
                        {
                            // The terminal must match both the workstation id and the station's
                            // card acceptor id stored on the active transaction. If several match,
                            // SingleOrDefault throws, and the outer catch reports that as
                            // MobileAuthError.
                            var terminal = db.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).SingleOrDefault();
                            if (terminal != null)
                            {
                                if (!terminal.IsLoggedIn)
                                {
                                    Log.Socket.Debug($"[{SmaPool.ServerErrorCodes.LoggedOutServer.ToString()}] The operation failed because the terminal is not logged in.");
                                    returnValue.Status = SmaPool.ResponseStatusEnum.failure;
                                    returnValue.Code = ((int)SmaPool.ServerErrorCodes.LoggedOutServer).ToString();
                                    ClientRequestsHelpers.CardMileageAuthorizationRequests.SetResult(userId, returnValue);
                                }
                                else
                                {
                                    try
                                    {
                                       // On the success path, the only action is dropping the
                                       // user's pending mileage timeout timer. The response stays
                                       // success and no result is posted here.
                                       TransactionTimers.AuthorizeMileageTimeoutTimerPool.RemoveElement(userId);
                                    }
                                    catch (Exception ex)
                                    {
                                        // If removing the timer throws, the terminal named in the
                                        // active transaction is logged off and the failure is
                                        // reported as ErrorSendingRequestToSMA.
                                        DisconnectTerminal disconnectClass = new DisconnectTerminal(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                        disconnectClass.LogoffTerminal();
                                        Log.Socket.Error($"[{SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA.ToString()}] There was en error when sending the MobileAuth message to client: " + ex);
                                        returnValue.Status = SmaPool.ResponseStatusEnum.failure;
                                        returnValue.Code = ((int)SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                        ClientRequestsHelpers.CardMileageAuthorizationRequests.SetResult(userId, returnValue);
                                    }
                                }
                            }
                            else
                            {
                                Log.Socket.Debug($"[{SmaPool.ServerErrorCodes.TerminalNotFound.ToString()}] The operation failed because the terminal does not exist in database.");
                                returnValue.Status = SmaPool.ResponseStatusEnum.failure;
                                returnValue.Code = ((int)SmaPool.ServerErrorCodes.TerminalNotFound).ToString();
                                ClientRequestsHelpers.CardMileageAuthorizationRequests.SetResult(userId, returnValue);
                            }
                        }
                    }
                }            
            }
            catch (Exception ex)
            {
                // Any exception from the database lookups or helper classes above ends up here and
                // is reported as MobileAuthError with its code.
                Log.Socket.Debug($"[{SmaPool.ServerErrorCodes.MobileAuthError.ToString()}] An error has ocurred and the action could not be finalized: " + ex.ToString());
                returnValue.Status = SmaPool.ResponseStatusEnum.failure;
                returnValue.Code = ((int)SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                ClientRequestsHelpers.CardMileageAuthorizationRequests.SetResult(userId, returnValue);
            }
           
            // Runs after every path except the early no-active-transaction return, so on success
            // the timer removal is attempted a second time. This call sits outside the try, so an
            // exception from it reaches the caller instead of becoming a failure response.
            TransactionTimers.AuthorizeMileageTimeoutTimerPool.RemoveElement(userId);

            // On failure paths, this is the same object already handed to SetResult.
            return returnValue;
        }
    }
}
