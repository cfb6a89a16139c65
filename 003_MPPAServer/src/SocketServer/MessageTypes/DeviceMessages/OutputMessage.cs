/*
 * Handles an Output request, which carries receipt text lines for a transaction identified by the
 * request's ReferenceNumber. HandleRequestOperation validates the identifiers, confirms the
 * terminal is logged in and that its pool entry uses this socket, then searches in three stages:
 * TransactionActiveStatus by reference number, then TransactionActiveStatus by terminal with an
 * unfinished status and a match code, then TransactionNotFinalizedStatus. For a match, its timers
 * are cancelled, the receipt text is saved on the Transaction, its status and output times are
 * set, and a copy is written to TransactionCompletedStatus. The outcome goes into Result, which
 * CreateResponse turns into the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using System.Net.Sockets;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.SocketServer.Helpers;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.DeviceMessages
{
    public class OutputMessage : DeviceMessageHandler
    {
        public OutputMessage(DeviceRequest deviceRequest)
        {
            DeviceRequest = deviceRequest;
        }

        public override DeviceResponse CreateResponse()
        {
            DeviceResponse response = new DeviceResponse();

            response.RequestType = DeviceRequestType.Output;
            response.RequestID = DeviceRequest.RequestID;
            response.CardAcceptorID = DeviceRequest.CardAcceptorID;
            response.WorkstationID = DeviceRequest.WorkstationID;
            response.OverallResult = Result.OverallResult;

            if (Result.OverallResult == RequestResultType.Failure)
            {
                // On failure the reply carries a single output entry that echoes the target of the
                // request's first output, plus the action code and text left in Result.
                response.Output = new DeviceResponseOutput[1];
                response.Output[0] = new DeviceResponseOutput();
                response.Output[0].OutDeviceTarget = DeviceRequest.Output[0].OutDeviceTarget;
                response.Output[0].OutActionCode = Result.ActionCode;
                response.Output[0].OutActionCodeText = Result.ActionCodeText;
            }

            if (!response.OverallResult.ToString().Equals("Success"))
                Log.Socket.Debug($"The OverallResult of the response message is set to '{response.OverallResult.ToString()}'.");

            return response;
        }

        public override void HandleRequestOperation(Socket socket)
        {
            Log.Socket.Debug($"Started processing Receipt request message.");

            Result = new Result();

            // Each early return leaves Result set to Failure with a reason, and the final
            // OverallResult assignment at the end of the method is not reached.
            if (DeviceRequest.CardAcceptorID == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing.";
                return;
            }

            // RequestID must parse as an int; for example, "17" passes and "A1" fails with a
            // Failure result.
            if (!Int32.TryParse(DeviceRequest.RequestID, out int intRequestID))
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = $"RequestID {DeviceRequest.RequestID} can not be parsed into int";
                Log.Socket.Error($"RequestID {DeviceRequest.RequestID} can not be parsed into int");
                return;
            }

            // ValidateReferenceNumber fills Result itself on failure. The parsed value keys the
            // reference-number lookups in TransactionActiveStatus and
            // TransactionNotFinalizedStatus.
            if (!ValidateReferenceNumber(DeviceRequest.ReferenceNumber, out int referenceNumber))
                return;

            Terminal terminal = null;

            // success starts true and is changed only by the branches below; it becomes
            // OverallResult at the end, so the already-processed-receipt path reports Success.
            bool success = true;
            string message;
            using (MPPAEntities db = new MPPAEntities())
            {
                // By the design the only center that should receive the Receipt is the center where the terminal which sent is currently logged in.
                terminal = CheckTerminal(DeviceRequest.WorkstationID, DeviceRequest.CardAcceptorID, db);
                // CheckTerminal has already written the failure reason into Result.
                if (terminal == null) return;

                #region CheckSma

                // Beyond the database login flag, the terminal must also be registered in the SSL
                // pool on this very socket.
                if (!CheckSMA(socket)) return;

                #endregion
                
                SessionClass session = new SessionClass(db);
                // First lookup: the active transaction whose MobileAuthRequestID equals the
                // reference number at this station and workstation. SingleOrDefault expects at
                // most one such row and throws if several match.
                var tas = db.TransactionActiveStatus.SingleOrDefault(a => a.MobileAuthRequestID == referenceNumber
                                                                    && a.CardAcceptorID == DeviceRequest.CardAcceptorID
                                                                    && a.WorkstationID == DeviceRequest.WorkstationID);
                if (tas != null)
                {
                    // The transaction timeout timer is cancelled before the database work, so it
                    // stays cancelled even if the updates below fail. A null TransactionGuid is
                    // mapped to Guid.Empty for the removal.
                    TransactionTimeoutTimerPool.RemoveElement(tas.TransactionGuid ?? Guid.Empty);
                    try
                    {
                        tas.OutputRequestTime = DateTime.UtcNow;
                        tas.LastMessageTime = tas.OutputRequestTime;
                        // The request time is saved on its own first, so it is kept even if a
                        // later step throws.
                        db.SaveChanges();

                        // The cast throws if TransactionGuid is null, and the generic catch below
                        // turns that into a Failure.
                        RegisterReceipt(db, (Guid)tas.TransactionGuid);

                        // A BLIK-succeeded transaction is closed out: the workstation's indoor
                        // BLIK timer is cancelled, the row is copied to TransactionCompletedStatus
                        // with its BLIK_SUCCEEDED status kept, and the active row is deleted. Any
                        // other status becomes RECEIPT_RECEIVED, and the active row stays in
                        // place.
                        if(tas.Status == TransactionStatusEnum.BLIK_SUCCEEDED.ToString())
                        {
                            BlikAuthIndoorTimeoutTimerPool.RemoveElement(tas.WorkstationID);

                            tas.OutputResponseTime = DateTime.UtcNow;
                            tas.LastMessageTime = tas.OutputResponseTime;

                            // The copy method re-queries by Guid, and Entity Framework returns
                            // this same tracked instance. The copy therefore sees the output times
                            // set above even though they are not yet saved, and its own
                            // SaveChanges persists them as well.
                            CopyActiveToTransactionCompletedStatus((Guid)tas.Guid, db);
                            db.TransactionActiveStatus.Remove(tas);
                            db.SaveChanges();
                        }
                        else
                        {
                            tas.Status = TransactionStatusEnum.RECEIPT_RECEIVED.ToString();
                            tas.OutputResponseTime = DateTime.UtcNow;
                            tas.LastMessageTime = tas.OutputResponseTime;

                            CopyActiveToTransactionCompletedStatus((Guid)tas.Guid, db);
                            db.SaveChanges();
                        }

                     
                        success = true;

                        // The per-user timers are keyed by UserId, so they are cancelled only when
                        // a UserId is recorded.
                        if (!string.IsNullOrEmpty(tas.UserId))
                        {
                            CardTransactionTimeoutTimerPool.RemoveElement(tas.UserId);
                            OPTReservePumpTimeoutTimerPool.RemoveElement(tas.UserId);
                            AuthorizeCardTimeoutTimerPool.RemoveElement(tas.UserId);
                            CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(tas.UserId);
                        }

                        Log.Socket.Debug($"The Receipt request was processed successfully.");
                    }
                    catch (DbEntityValidationException e)
                    {
                        // Any exception in the database steps turns the result into Failure, but
                        // changes already saved before the exception stay saved.
                        success = false;
                        Log.Socket.Error("There was an error when updating the database: " + e.ToString());
                        ExceptionHelper.LogDbEntityValidationException(e);
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        Log.Socket.Error("There was an error when updating the database: " + ex.ToString());
                    }
                }
                else
                {
                    // Second lookup, used when no active row matches the reference number: the
                    // single active transaction at this station and workstation that is neither
                    // RECEIPT_RECEIVED nor ABORTED and has a TransactionMatchCode. The reference
                    // number is not checked in this lookup.
                    var ns = db.TransactionActiveStatus.SingleOrDefault(a => a.CardAcceptorID == DeviceRequest.CardAcceptorID
                                          && a.WorkstationID == DeviceRequest.WorkstationID && a.Status != "RECEIPT_RECEIVED" && 
                                             a.Status != "ABORTED" && !string.IsNullOrEmpty(a.TransactionMatchCode));

                    if(ns != null)
                    {
                        TransactionTimeoutTimerPool.RemoveElement(ns.TransactionGuid ?? Guid.Empty);
                        try
                        {
                            ns.OutputRequestTime = DateTime.UtcNow;
                            ns.LastMessageTime = ns.OutputRequestTime;
                            db.SaveChanges();

                            RegisterReceipt(db, (Guid)ns.TransactionGuid);

                            ns.Status = TransactionStatusEnum.RECEIPT_RECEIVED.ToString();
                            ns.OutputResponseTime = DateTime.UtcNow;
                            ns.LastMessageTime = ns.OutputResponseTime;

                            // The PIN block, odometer and card id gathered on the status row are
                            // copied onto the linked Transaction only when present, so a null
                            // never overwrites a stored value.
                            if (ns.EncryptedPIN != null)
                            {
                                ns.Transaction.EncryptedPIN = ns.EncryptedPIN;
                            }

                            if (ns.Odometer != null)
                            {
                                ns.Transaction.Odometer = ns.Odometer;
                            }

                            if (ns.CardId != null)
                            {
                                ns.Transaction.CardId = ns.CardId;
                            }

                            // In this branch the status is set to RECEIPT_RECEIVED and the active
                            // row is kept, with no BLIK special case.
                            CopyActiveToTransactionCompletedStatus((Guid)ns.Guid, db);
                            db.SaveChanges();

                            success = true;
                        
                            if (!string.IsNullOrEmpty(ns.UserId))
                            {
                                CardTransactionTimeoutTimerPool.RemoveElement(ns.UserId);
                                OPTReservePumpTimeoutTimerPool.RemoveElement(ns.UserId);
                                AuthorizeCardTimeoutTimerPool.RemoveElement(ns.UserId);
                            }
                            
                            Log.Socket.Debug($"The Receipt request was processed successfully.");
                        }
                        catch (DbEntityValidationException e)
                        {
                            success = false;
                            Log.Socket.Error("There was an error when updating the database: " + e.ToString());
                            ExceptionHelper.LogDbEntityValidationException(e);
                        }
                        catch (Exception ex)
                        {
                            success = false;
                            Log.Socket.Error("There was an error when updating the database: " + ex.ToString());
                        }
                    }
                    else
                    {
                        // Third lookup, used when no active row fits: the not-finalized
                        // transaction with this reference number at this station and workstation.
                        var transactionNotFinalized = db.TransactionNotFinalizedStatus.SingleOrDefault(a => a.MobileAuthRequestID == referenceNumber
                                                                    && a.CardAcceptorID == DeviceRequest.CardAcceptorID
                                                                    && a.WorkstationID == DeviceRequest.WorkstationID);
                        if (transactionNotFinalized == null)
                        {
                            // With no status row found anywhere, the Transactions table decides
                            // whether this request repeats a receipt that this terminal already
                            // delivered.
                            Transaction trasaction = db.Transactions.FirstOrDefault(x => x.MobileAuthRequestID == referenceNumber 
                            && x.TerminalGuid == terminal.Guid);
                            // This evaluates as: a transaction was found and its status is
                            // RECEIPT_RECEIVED or SUCCEEDED. In that case the repeat is
                            // acknowledged as success; otherwise the request fails with the reason
                            // text placed in Result.
                            if (trasaction != null && trasaction.Status == TransactionStatusEnum.RECEIPT_RECEIVED.ToString() || (trasaction != null && trasaction.Status == TransactionStatusEnum.SUCCEEDED.ToString()))
                            {
                                success = true;
                                message = "The receipt is already processed.";
                                Log.Socket.Debug(message);
                            }
                            else
                            {  
                                success = false;
                                message = "The ReferenceNumber could not associated with any message within currently active transactions.";
                                Log.Socket.Debug(message);
                                Result.ActionCodeText = message;
                            }
                        }
                        else
                        {
                            try
                            {
                                transactionNotFinalized.OutputRequestTime = DateTime.UtcNow;
                                transactionNotFinalized.LastMessageTime = transactionNotFinalized.OutputRequestTime;
                                db.SaveChanges();

                                RegisterReceipt(db, (Guid)transactionNotFinalized.TransactionGuid);

                                transactionNotFinalized.Status = TransactionStatusEnum.RECEIPT_RECEIVED.ToString();
                                transactionNotFinalized.OutputResponseTime = DateTime.UtcNow;
                                transactionNotFinalized.LastMessageTime = transactionNotFinalized.OutputResponseTime;

                                // The copy takes the RECEIPT_RECEIVED status and output times from
                                // the tracked entity. Only after that is the not-finalized row
                                // deleted, so the completed record exists before its source is
                                // removed.
                                CopyNotFinalizedToTransactionCompletedStatus((Guid)transactionNotFinalized.Guid, db);

                                OPTReservePumpTimeoutTimerPool.RemoveElement(transactionNotFinalized.UserId);
                                AuthorizeCardTimeoutTimerPool.RemoveElement(transactionNotFinalized.UserId);
                                CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(transactionNotFinalized.UserId);

                                db.TransactionNotFinalizedStatus.Remove(transactionNotFinalized);
                                db.SaveChanges();

                                Log.Socket.Debug($"The Receipt request was processed successfully.");
                            }
                            catch (DbEntityValidationException e)
                            {
                                success = false;
                                Log.Socket.Error("There was an error when updating the database: " + e);
                                ExceptionHelper.LogDbEntityValidationException(e);
                            }
                            catch (Exception ex)
                            {
                                success = false;
                                Log.Socket.Error("There was an error when updating the database: " + ex);
                            }
                        }
                    }
                }
            }

            Log.Socket.Debug($"Finished processing Receipt request message.");
            // This line is reached only when no early return happened, and success decides the
            // final outcome for all three lookup paths.
            Result.OverallResult = success ? RequestResultType.Success : RequestResultType.Failure;
        }

        /// <summary>
        /// Inserts a new TransactionCompletedStatus row with a fresh Guid, copying the request IDs,
        /// status, pump, station identifiers, every step's timestamps, UserId and TransactionGuid
        /// from the not-finalized row found by Guid. The source row is left in place, and removing
        /// it is the caller's job. It saves immediately, which also commits any pending changes on
        /// db. A Guid with no matching row is only logged.
        /// </summary>
        private void CopyNotFinalizedToTransactionCompletedStatus(Guid transactionNotFinalizedStatusGuid, MPPAEntities db)
        {
            var transactionNotFinalizedStatus = db.TransactionNotFinalizedStatus.Where(t => t.Guid == transactionNotFinalizedStatusGuid).SingleOrDefault();
            if (transactionNotFinalizedStatus != null)
            {
                //Kreiranje TransactionCompletedStatus-a i ubacivanje u bazu
                TransactionCompletedStatu newTransactionCompletedStatus = new TransactionCompletedStatu();
                newTransactionCompletedStatus.Guid = Guid.NewGuid();
                newTransactionCompletedStatus.ReservePumpRequestID = transactionNotFinalizedStatus.ReservePumpRequestID;
                newTransactionCompletedStatus.MobileAuthRequestID = transactionNotFinalizedStatus.MobileAuthRequestID;
                newTransactionCompletedStatus.Status = transactionNotFinalizedStatus.Status;
                newTransactionCompletedStatus.PumpNumber = transactionNotFinalizedStatus.PumpNumber;
                newTransactionCompletedStatus.CardAcceptorID = transactionNotFinalizedStatus.CardAcceptorID;
                newTransactionCompletedStatus.WorkstationID = transactionNotFinalizedStatus.WorkstationID;
                newTransactionCompletedStatus.ReservePumpRequestTime = transactionNotFinalizedStatus.ReservePumpRequestTime;
                newTransactionCompletedStatus.ReservePumpResponseTime = transactionNotFinalizedStatus.ReservePumpResponseTime;
                newTransactionCompletedStatus.MobileAuthRequestTime = transactionNotFinalizedStatus.MobileAuthRequestTime;
                newTransactionCompletedStatus.MobileAuthResponseTime = transactionNotFinalizedStatus.MobileAuthResponseTime;
                newTransactionCompletedStatus.TriggerPullRequestTime = transactionNotFinalizedStatus.TriggerPullRequestTime;
                newTransactionCompletedStatus.TriggerPullResponseTime = transactionNotFinalizedStatus.TriggerPullResponseTime;
                newTransactionCompletedStatus.CardFinancialAdviceRequestTime = transactionNotFinalizedStatus.CardFinancialAdviceRequestTime;
                newTransactionCompletedStatus.CardFinancialAdviceResponseTime = transactionNotFinalizedStatus.CardFinancialAdviceResponseTime;
                newTransactionCompletedStatus.OutputRequestTime = transactionNotFinalizedStatus.OutputRequestTime;
                newTransactionCompletedStatus.OutputResponseTime = transactionNotFinalizedStatus.OutputResponseTime;
                newTransactionCompletedStatus.LastMessageTime = transactionNotFinalizedStatus.LastMessageTime;
                newTransactionCompletedStatus.UserId = transactionNotFinalizedStatus.UserId;
                newTransactionCompletedStatus.TransactionGuid = transactionNotFinalizedStatus.TransactionGuid;

                // A CeWTransactionID marks a CarEWallet transaction; in that case ExternalCustomer
                // is set and the CarEWallet vehicle and fuel fields are copied as well.
                if (transactionNotFinalizedStatus.CeWTransactionID != null)
                {
                    newTransactionCompletedStatus.ExternalCustomer = "CarEWallet";
                    newTransactionCompletedStatus.CeWTransactionID = transactionNotFinalizedStatus.CeWTransactionID;
                    newTransactionCompletedStatus.CeWFuelType = transactionNotFinalizedStatus.CeWFuelType;
                    newTransactionCompletedStatus.CeWVehicleID = transactionNotFinalizedStatus.CeWVehicleID;
                }

                db.TransactionCompletedStatus.Add(newTransactionCompletedStatus);
                db.SaveChanges();
                Log.Socket.Debug($"TransactionNotFinalizedStatus was copied to TransactionCompletedStatus table.");
            }
            else
            {
                Log.Socket.Debug($"Transaction could not be found TransactionNotFinalizedTable table.");
            }
        }
        
        /// <summary>
        /// Performs the same copy as CopyNotFinalizedToTransactionCompletedStatus, but reads from
        /// TransactionActiveStatus. The active row is not removed here; callers delete it when
        /// needed.
        /// </summary>
        private void CopyActiveToTransactionCompletedStatus(Guid transactionActiveStatusGuid, MPPAEntities db)
        {
            var transactionActiveStatus = db.TransactionActiveStatus.Where(t => t.Guid == transactionActiveStatusGuid).SingleOrDefault();
            if (transactionActiveStatus != null)
            {
                //Kreiranje TransactionCompletedStatus-a i ubacivanje u bazu
                TransactionCompletedStatu newTransactionCompletedStatus = new TransactionCompletedStatu();
                newTransactionCompletedStatus.Guid = Guid.NewGuid();
                newTransactionCompletedStatus.ReservePumpRequestID = transactionActiveStatus.ReservePumpRequestID;
                newTransactionCompletedStatus.MobileAuthRequestID = transactionActiveStatus.MobileAuthRequestID;
                newTransactionCompletedStatus.Status = transactionActiveStatus.Status;
                newTransactionCompletedStatus.PumpNumber = transactionActiveStatus.PumpNumber;
                newTransactionCompletedStatus.CardAcceptorID = transactionActiveStatus.CardAcceptorID;
                newTransactionCompletedStatus.WorkstationID = transactionActiveStatus.WorkstationID;
                newTransactionCompletedStatus.ReservePumpRequestTime = transactionActiveStatus.ReservePumpRequestTime;
                newTransactionCompletedStatus.ReservePumpResponseTime = transactionActiveStatus.ReservePumpResponseTime;
                newTransactionCompletedStatus.MobileAuthRequestTime = transactionActiveStatus.MobileAuthRequestTime;
                newTransactionCompletedStatus.MobileAuthResponseTime = transactionActiveStatus.MobileAuthResponseTime;
                newTransactionCompletedStatus.TriggerPullRequestTime = transactionActiveStatus.TriggerPullRequestTime;
                newTransactionCompletedStatus.TriggerPullResponseTime = transactionActiveStatus.TriggerPullResponseTime;
                newTransactionCompletedStatus.CardFinancialAdviceRequestTime = transactionActiveStatus.CardFinancialAdviceRequestTime;
                newTransactionCompletedStatus.CardFinancialAdviceResponseTime = transactionActiveStatus.CardFinancialAdviceResponseTime;
                newTransactionCompletedStatus.OutputRequestTime = transactionActiveStatus.OutputRequestTime;
                newTransactionCompletedStatus.OutputResponseTime = transactionActiveStatus.OutputResponseTime;
                newTransactionCompletedStatus.LastMessageTime = transactionActiveStatus.LastMessageTime;
                newTransactionCompletedStatus.UserId = transactionActiveStatus.UserId;
                newTransactionCompletedStatus.TransactionGuid = transactionActiveStatus.TransactionGuid;

                if (transactionActiveStatus.CeWTransactionID != null)
                {
                    newTransactionCompletedStatus.ExternalCustomer = "CarEWallet";
                    newTransactionCompletedStatus.CeWTransactionID = transactionActiveStatus.CeWTransactionID;
                    newTransactionCompletedStatus.CeWVehicleID = transactionActiveStatus.CeWVehicleID;
                    newTransactionCompletedStatus.CeWFuelType = transactionActiveStatus.CeWFuelType;
                }


                db.TransactionCompletedStatus.Add(newTransactionCompletedStatus);
                db.SaveChanges();
                Log.Socket.Debug($"TransactionActiveStatus was copied to TransactionCompletedStatus table.");
            }
            else
            {
                Log.Socket.Debug($"Transaction could not be found in TransactionActiveStatus table.");
            }
        }

        /// <summary>
        /// Returns true only when the SSL pool has an entry for this CardAcceptorID and
        /// WorkstationID and that entry holds the same socket object this request arrived on.
        /// </summary>
        private bool CheckSMA(Socket socket)
        {
            var sma = SiteMobileApplicationPoolSSL.Get(DeviceRequest.CardAcceptorID, DeviceRequest.WorkstationID);

            if (sma != null)
            {
                // A different socket for the same terminal means another session already holds it,
                // and the request fails without an action code.
                if (sma.Socket != socket)
                {
                    Log.Socket.Debug($"SMA with WorkstationID {DeviceRequest.WorkstationID} and CardAcceptorID = {DeviceRequest.CardAcceptorID} is already logged in on another socket.");
                    Result.OverallResult = RequestResultType.Failure;
                    return false;
                }
            }
            else
            {
                // A missing pool entry is treated as a logged-out terminal, using the same 949
                // code that CheckTerminal uses.
                Log.Socket.Debug($"The terminal with WorkStatioID = {DeviceRequest.WorkstationID} is not logged in.");
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCode = "949";
                Result.ActionCodeText = "Terminal is not logged in.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins the text lines of every output entry, each followed by a newline, and stores the
        /// result as the Transaction's Receipt; for example, lines "TOTAL" and "12.50" give
        /// "TOTAL\n12.50\n". Outputs without lines are skipped, and if there are no lines at all,
        /// Receipt is set to null. It saves at once, which also commits other pending changes on
        /// db, and an unknown transaction Guid leaves everything unchanged.
        /// </summary>
        private void RegisterReceipt(MPPAEntities db, Guid transactionGuid)
        {
            string completeMessage = null;
            foreach (DeviceRequestOutput output in DeviceRequest.Output)
            {
                if (output.TextLine != null)
                {
                    foreach(DeviceRequestOutputTextLine textLine in output.TextLine)
                    {
                        completeMessage += $"{textLine.Value}\n";
                    }
                }
            }
            
            var transaction = db.Transactions.Where(t => t.Guid == transactionGuid).FirstOrDefault();
            if (transaction != null)
            {
                transaction.Receipt = completeMessage;
                db.SaveChanges();
            }
        }
    }
}
