/*
 * Deletes an active pump transaction record, and starts a mobile authorization for a pump by
 * sending a generated message over the site application's pooled SSL session. InitiateSMARequest
 * checks these in order: an active transaction with no user exists for the acceptor, workstation
 * and pump; the terminal exists; the terminal is logged in; and a session is in the pool. It then
 * builds and sends the request. Before each return it hands the same ResponseStatus to
 * AcquirePumpRequests.SetResult under the acceptor, workstation and pump-number key. Status stays
 * success on every path, and only Code signals a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using com.selvenex.services.mppa.datamodel;

using com.selvenex.services.mppa.core.SocketServer;
using SmaPool = com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.core.Assets;

using System.ServiceModel;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public class AcquireAuthService
    {
        
        /// <summary>
        /// Deletes the TransactionActiveStatus row that matches acceptor, workstation and pump.
        /// With no match nothing is saved. With more than one match, SingleOrDefault throws, and
        /// nothing here catches it.
        /// </summary>
        public void AbortTransaction(string CardAcceptorId, string WorkStationId,int PumpNumber)
        {
            using (var db = new MPPAEntities())
            {
                var transactionToDelete = db.TransactionActiveStatus.SingleOrDefault(t => t.CardAcceptorID == CardAcceptorId && t.WorkstationID == WorkStationId && t.PumpNumber == PumpNumber);

                if (transactionToDelete != null)
                {
                    db.TransactionActiveStatus.Remove(transactionToDelete);

                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// The caller gets back the same object that was passed to SetResult, so both see the same
        /// Code. An exception anywhere in the block, such as duplicate rows for SingleOrDefault or
        /// a database failure, ends in the outer catch with ErrorSendingMessageToSMA.
        /// </summary>
        public ResponseStatus InitiateSMARequest(string cardAcceptorId, string workStationId,int pumpNumber)
        {
            Log.Socket.Debug(string.Format("A card authorization operation was initiated for machine with cardAcceptorID = {0}, workstationID = {1}, PumpNumber = {2}.", cardAcceptorId, workStationId, pumpNumber));

            ResponseStatus response = new ResponseStatus()
            {
                Status = ResponseStatusEnum.success
            };

            // The waiting side is keyed by pump number as a string, so the int is converted once
            // here for every SetResult call below.
            string pumpNumberString = pumpNumber.ToString();

            try
            {
                using (var db = new MPPAEntities())
                {
                    // Only rows with a null or empty UserId count. A transaction already bound to
                    // a user does not match and yields UserHasNoActiveTransaction.
                    var activeTransaction = db.TransactionActiveStatus.SingleOrDefault(a => a.CardAcceptorID == cardAcceptorId && a.WorkstationID == workStationId && a.PumpNumber == pumpNumber && string.IsNullOrEmpty(a.UserId));

                    if (activeTransaction == null)
                    {
                        Log.Socket.Debug(string.Format("[{0}] User with ID = mockuser does not have an active transaction. ", ServerErrorCodes.UserHasNoActiveTransaction.ToString()));
                        response.Code = ((int)ClientErrorCodes.UserHasNoActiveTransaction).ToString();

                        AcquirePumpRequests.SetResult(cardAcceptorId, workStationId, pumpNumberString, response);
                        return response;
                    }

                    // The terminal is matched through the transaction's workstation and its
                    // station's card acceptor id. Station and Pumps are loaded in the same query,
                    // and the whole terminal is then passed to GenerateRequest.
                    var terminal = db.Terminals.Include(t => t.Station).Include(p => p.Pumps)
                                                .Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID)
                                                .SingleOrDefault();

                    if (terminal != null)
                    {
                        if (!terminal.IsLoggedIn)
                        {
                            Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal is not logged in.", ServerErrorCodes.LoggedOutServer.ToString()));
                            response.Code = ((int)ClientErrorCodes.LoggedOutSMA).ToString();

                            AcquirePumpRequests.SetResult(cardAcceptorId, workStationId, pumpNumberString, response);
                            return response;
                        }

                        
                        // The pool is looked up by acceptor and workstation only; the pump number
                        // is not part of this key.
                        var smaSession = SmaPool.SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);

                        if (smaSession != null)
                        {
                            string request = string.Empty;

                            // Building and sending are in separate try blocks. A message that
                            // cannot be built reports ErrorSendingMessageToSMA and leaves the
                            // session alone, while a send failure reports its own code and drops
                            // the session.
                            try
                            { 
                                request = new AcquireAuthMessage().GenerateRequest(terminal, Convert.ToInt32(pumpNumber));
                            }
                            catch (Exception ex)
                            {
                                Log.Socket.Error(string.Format("[{0}] There was en error while generating MobileAuth request message: ", ServerErrorCodes.MobileAuthError.ToString()) + ex.ToString());
                                response.Code = ((int)ClientErrorCodes.ErrorSendingMessageToSMA).ToString();
                                AcquirePumpRequests.SetResult(cardAcceptorId, workStationId, pumpNumberString, response);
                                return response;
                            }

                            try
                            {
                                SocketServiceController.Listener.SendMessageSSL(smaSession.SSLStream, request, true);
                                // On a successful send, SetResult receives the initial response,
                                // whose Code is still unset.
                                AcquirePumpRequests.SetResult(cardAcceptorId, workStationId, pumpNumberString, response);
                            }
                            catch (Exception ex)
                            {
                                // Dropping the session from the pool means a later call for this
                                // acceptor and workstation gets SMANotFoundInSMAPool unless a
                                // session is added back.
                                SmaPool.SiteMobileApplicationPoolSSL.Disconnect(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                Log.Socket.Error(string.Format("[{0}] There was en error when sending the MobileAuth message to client: ", ServerErrorCodes.ErrorSendingRequestToSMA.ToString()) + ex);
                                response.Code = ((int)ClientErrorCodes.ErrorSendingRequestToSMA).ToString();
                                AcquirePumpRequests.SetResult(cardAcceptorId, workStationId, pumpNumberString, response);
                                return response;
                            }
                        }
                        else
                        {
                            Log.Socket.Debug(string.Format("[{0}] The operation failed because the SMA was not found in the SMA Pool.", ServerErrorCodes.SMANotFoundInSMAPool.ToString()));
                            response.Code = ((int)ClientErrorCodes.SMANotFoundInSMAPool).ToString();
                            AcquirePumpRequests.SetResult(cardAcceptorId, workStationId, pumpNumberString, response);
                            return response;
                        }


                    }
                    else
                    {
                        Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal does not exist in database.", ServerErrorCodes.TerminalNotFound.ToString()));
                        response.Code = ((int)ClientErrorCodes.TerminalOperationFailed).ToString();
                        AcquirePumpRequests.SetResult(cardAcceptorId, workStationId, pumpNumberString, response);
                        return response;
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Debug(string.Format("[{0}] An error has ocurred and the action could not be finalized (AcquirePump): ", ServerErrorCodes.MobileAuthError.ToString()) + ex.ToString());
                response.Code = ((int)ClientErrorCodes.ErrorSendingMessageToSMA).ToString();
                AcquirePumpRequests.SetResult(cardAcceptorId, workStationId, pumpNumberString, response);
                return response;
            }
        }
    }
}
