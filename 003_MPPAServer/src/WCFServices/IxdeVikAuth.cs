/*
 * Starts a mobile authorization exchange for one card at one workstation. It looks up the card's
 * open transaction and its terminal in the database, finds the workstation's live SSL connection
 * in the pool, builds an authorization request message and writes it to that stream. Each failure
 * path sets a failure status and a numeric error code on a shared response and passes it to
 * IxdeVikRequest.SetResult, keyed by card acceptor, workstation and card GUID. A successful send
 * stores no result here; only the message goes out.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Security;
using Newtonsoft.Json;
using System.Xml.Serialization;
using com.selvenex.services.mppa.datamodel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public class IxdeVikAuthService
    {
        /// <summary>
        /// Returns nothing. The outcome reaches IxdeVikRequest.SetResult only when a step fails,
        /// and each failure path stores exactly one result.
        /// </summary>
        public void InitiateSMARequest(string cardAcceptorId, string workstationId, System.Guid cardGuid)
        {
            // Starts as success, but this value is never passed to SetResult. Each failure branch
            // overwrites Code with the enum's integer value as a string and sets Status to failure
            // before storing it.
            var response = new ResponseStatus()
            {
                Status = SocketServer.SmaPool.ResponseStatusEnum.success
            };

            try
            {
                using (MPPAEntities ctx = new MPPAEntities())
                {
                    // Only transactions with no ReservePumpRequestID qualify. If more than one row
                    // matches, SingleOrDefault throws, and the outer catch reports
                    // MobileAuthError.
                    TransactionActiveStatu activeTransaction = ctx.TransactionActiveStatus.SingleOrDefault(a => a.CardAcceptorID == cardAcceptorId &&
                                                                                                                  a.WorkstationID == workstationId && a.ReservePumpRequestID == null &&
                                                                                                                  a.CardGuid == cardGuid);
                    // No matching transaction is reported as UserHasNoActiveTransaction, before
                    // any terminal or pool lookup.
                    if (activeTransaction == null)
                    {
                        Log.Socket.Debug($"[{SocketServer.SmaPool.ServerErrorCodes.UserHasNoActiveTransaction.ToString()}] User does not have an active transaction. ");
                        response.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.UserHasNoActiveTransaction).ToString();
                        response.Status = SocketServer.SmaPool.ResponseStatusEnum.failure;
                        IxdeVikRequest.SetResult(cardAcceptorId, workstationId, cardGuid, response);
                        return;
                    }

                    // The keys come from the found transaction, and they equal the method's
                    // arguments because the query matched on them. Duplicate terminal rows make
                    // SingleOrDefault throw into the outer catch.
                    var terminal = ctx.Terminals.Where(t => t.Station.CardAcceptorID == activeTransaction.CardAcceptorID && t.WorkstationID == activeTransaction.WorkstationID).SingleOrDefault();
                    if (terminal != null)
                    {
                        // A terminal that exists but is logged out is rejected before the
                        // connection pool is consulted.
                        if (!terminal.IsLoggedIn)
                        {
                            Log.Socket.Debug($"[{SocketServer.SmaPool.ServerErrorCodes.LoggedOutServer.ToString()}] The operation failed because the terminal is not logged in.");
                            response.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.LoggedOutServer).ToString();
                            response.Status = SocketServer.SmaPool.ResponseStatusEnum.failure;
                            IxdeVikRequest.SetResult(cardAcceptorId, workstationId, cardGuid, response);
                            return;
                        }

                        // A null result means the pool holds no connection for this card acceptor
                        // and workstation, which the else branch reports as SMANotFoundInSMAPool.
                        SocketServer.SmaPool.SiteMobileApplicationSSL itterSMA = SocketServer.SmaPool.SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                        if (itterSMA != null)
                        {
                            string messageToSend = string.Empty;
                            // Message building is guarded on its own so its failures return
                            // MobileAuthError before anything is written to the stream.
                            try
                            {
                                SocketServer.MessageTypes.UnsolicitedMessages.IxdeVikAuthMessage messsageToGenerate = new SocketServer.MessageTypes.UnsolicitedMessages.IxdeVikAuthMessage();
                                // The message depends on the terminal row and the card GUID.
                                // messageToSend stays empty only if this call throws, and that
                                // path returns.
                                messageToSend = messsageToGenerate.GenerateRequest(terminal, cardGuid);
                            }
                            catch (Exception e)
                            {
                                Log.Socket.Error($"[{SocketServer.SmaPool.ServerErrorCodes.MobileAuthError.ToString()}] There was en error while generating MobileAuth request message: " + e.ToString());
                                response.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                                response.Status = SocketServer.SmaPool.ResponseStatusEnum.failure;
                                IxdeVikRequest.SetResult(cardAcceptorId, workstationId, cardGuid, response);
                                return;
                            }

                            // A successful write ends the method with no result stored.
                            try
                            {
                                SocketServer.Helpers.SocketManager sendingManager = new SocketServer.Helpers.SocketManager();
                                sendingManager.SendMessageSSL(itterSMA.SSLStream, messageToSend);
                            }
                            catch (Exception e)
                            {
                                // On a failed write, the pooled connection for this workstation is
                                // dropped before the error is reported.
                                SocketServer.SmaPool.SiteMobileApplicationPoolSSL.Disconnect(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                                Log.Socket.Error($"[{SocketServer.SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA.ToString()}] There was en error when sending the MobileAuth message to client: " + e);
                                response.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                response.Status = SocketServer.SmaPool.ResponseStatusEnum.failure;
                                // No return is needed here because nothing runs after this branch.
                                IxdeVikRequest.SetResult(cardAcceptorId, workstationId, cardGuid, response);
                            }
                        }
                        else
                        {
                            Log.Socket.Debug($"[{SocketServer.SmaPool.ServerErrorCodes.SMANotFoundInSMAPool.ToString()}] The operation failed because the SMA was not found in the SMA Pool.");
                            response.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                            response.Status = SocketServer.SmaPool.ResponseStatusEnum.failure;
                            IxdeVikRequest.SetResult(cardAcceptorId, workstationId, cardGuid, response);
                        }
                    }
                    else
                    {
                        // Reached when the transaction exists but no terminal row has its
                        // station's card acceptor and workstation.
                        Log.Socket.Debug($"[{SocketServer.SmaPool.ServerErrorCodes.TerminalNotFound.ToString()}] The operation failed because the terminal does not exist in database.");
                        response.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.TerminalNotFound).ToString();
                        response.Status = SocketServer.SmaPool.ResponseStatusEnum.failure;
                        IxdeVikRequest.SetResult(cardAcceptorId, workstationId, cardGuid, response);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Catches database errors and duplicate-row exceptions from the lookups above. It
                // logs at Debug level and reports them with the same MobileAuthError code used for
                // message-building failures.
                Log.Socket.Debug($"[{SocketServer.SmaPool.ServerErrorCodes.MobileAuthError.ToString()}] An error has ocurred and the action could not be finalized: " + e.ToString());
                response.Code = ((int)SocketServer.SmaPool.ServerErrorCodes.MobileAuthError).ToString();
                response.Status = SocketServer.SmaPool.ResponseStatusEnum.failure;
                IxdeVikRequest.SetResult(cardAcceptorId, workstationId, cardGuid, response);
            }
        }
    }
}
