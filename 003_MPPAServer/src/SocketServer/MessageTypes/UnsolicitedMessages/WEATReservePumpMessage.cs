/*
 * Drives a ReservePump request sent from the server to a workstation for a WEAT session, and
 * processes the workstation's reply. GenerateRequest clears finished TransactionActiveStatus rows
 * for the same station, workstation, pump and third party. It then stores a new row keyed by a
 * fresh request ID and returns the ReservePump request as XML. HandleResponseOperation finds that
 * row again by the RequestID in the reply and checks the terminal and its SMA pool binding. On
 * success it marks the row PUMP_RESERVED; on failure it reports to WEATReservePumpRequests and
 * deletes the row. The two methods share state only through the database row and the request ID.
 */
using com.selvenex.services.mppa.businessLayer.Models.Models.WEATModels;
using com.selvenex.services.mppa.core.Assets;
using System;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.datamodel;
using System.Linq;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using System.Collections.Generic;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages
{
    public class WEATReservePumpMessage : UnsolicitedMessageHandler
    {
        /// <summary>
        /// The constructor creates empty request and response objects for GenerateRequest to fill.
        /// </summary>
        public WEATReservePumpMessage()
        {
            UnsolicitedRequest = new UnsolicitedRequest();
            UnsolicitedResponse = new UnsolicitedResponse();
        }

        /// <summary>
        /// The terminal must have its Station loaded, since the CardAcceptorID and MandatorGuid are
        /// read from it.
        /// </summary>
        public string GenerateRequest(Terminal terminal, string sessionID, int pumpNumber, WEATCardValuesModel cardValuesModel, string thirdParty, WEATTotalAmountModel totalAmountModel)
        {
            var cardAcceptorID = terminal.Station.CardAcceptorID;
            var workStationID = terminal.WorkstationID;

            using (var context = new MPPAEntities())
            {
                var sma = SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workStationID);
                var now = DateTime.UtcNow;
                var requestId = 0;

                // The request ID comes from IdGenerator per mandator. It is stored in the row and
                // sent as RequestID, and it is the only key the response handler uses to find the
                // row.
                requestId = IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());

                // The query is lazy: it runs when the foreach below enumerates it.
                var oldTranasctions = context.TransactionActiveStatus.Where(t =>
                                                                t.CardAcceptorID == cardAcceptorID &&
                                                                t.WorkstationID == workStationID &&
                                                                t.PumpNumber == pumpNumber &&
                                                                t.ThirdParty == thirdParty);

                //Delete old entries in TransactionActiveStatus table for the same workstation & cardacceptor & pump & thirdparty
                foreach(var oldTransaction in oldTranasctions)
                {
                    // Only rows without a UserId whose status is RECEIPT_RECEIVED or ABORTED are
                    // removed. Rows in any other state, or with a UserId, stay alongside the new
                    // one.
                    if(String.IsNullOrEmpty(oldTransaction.UserId))
                    {
                        //We don't have weatsessionID for comparison
                        //Doar daca sunt de statusul mentionat le stergem
                        if(oldTransaction.Status == TransactionStatusEnum.RECEIPT_RECEIVED.ToString() || oldTransaction.Status == TransactionStatusEnum.ABORTED.ToString())
                            context.TransactionActiveStatus.Remove(oldTransaction);
                    } 
                }

                // Deletions are saved before the new row is added, so they are kept even if the
                // later save fails.
                context.SaveChanges();
                

                // The new row starts in WAITING_FOR_RESERVEPUMP_RESPONSE, with the request time
                // and last message time both set to the same UTC instant.
                var transaction = new TransactionActiveStatu
                {
                    ReservePumpRequestID = requestId,
                    PumpNumber = pumpNumber,
                    Guid = Guid.NewGuid(),
                    ReservePumpRequestTime = now,
                    LastMessageTime = now,
                    CardAcceptorID = cardAcceptorID,
                    WorkstationID = workStationID,
                    Status = TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE.ToString(),
                    ThirdParty = thirdParty,
                    WEATSessionID = sessionID,
                    PaymentToken = cardValuesModel.paymentToken,                    
                    WEATInformation = cardValuesModel.applicationLabel
                };

                // Set TransactionActiveStatus.WEATGroupCode
                var groupCodeMapping = context.GroupCodeMappings.Where(g => g.PaymentMethod == cardValuesModel.walletIdentifier).FirstOrDefault();
                // The group code is looked up by the card's walletIdentifier. With no mapping,
                // WEATGroupCode is left unset.
                if (groupCodeMapping != null)
                {
                    transaction.WEATGroupCode = groupCodeMapping.GroupCode;
                }

                // Set TransactionActiveStatus.WEATFiscalReceipt
                if (totalAmountModel != null && totalAmountModel.fiscalReceipt != null && totalAmountModel.fiscalReceipt.Equals("true"))
                {
                    transaction.WEATFiscalReceipt = true;
                }
                else
                {
                    transaction.WEATFiscalReceipt = false;
                }

                context.TransactionActiveStatus.Add(transaction);

                // A failed save is only logged. The XML request is still built and returned, but
                // no row will then match its RequestID.
                try
                {
                    context.SaveChanges();
                }
                catch (Exception exc)
                {
                    Log.Socket.Error("WEAT - Error saving the active transaction. " + exc.Message);
                }

                UnsolicitedRequest.RequestType = UnsolicitedRequestType.ReservePump;
                UnsolicitedRequest.CardAcceptorID = cardAcceptorID;
                UnsolicitedRequest.WorkstationID = workStationID;
                UnsolicitedRequest.RequestID = requestId.ToString();
                var posData = new UnsolicitedRequestPOSData();
                posData.POSTimeStamp = DateTime.UtcNow;
                posData.PumpNumber = pumpNumber.ToString();               

                UnsolicitedRequest.POSData = posData;
            }

            // Serialization happens after the context is disposed and uses only the fields filled
            // above.
            var request = XmlTools.SerializeToXML(UnsolicitedRequest);

            return request;
        }

        public override void HandleResponseOperation(System.Net.Sockets.Socket socket)
        {
            Log.Socket.Debug("WEAT - Started processing ReservePump response message.");
            var response = new ResponseStatus();
            // The response starts as success, but this method hands it to WEATReservePumpRequests
            // only after setting it to failure.
            response.Status = ResponseStatusEnum.success;
            // A missing CardAcceptorID writes a failure into Result and returns before any
            // database access.
            if (UnsolicitedResponse.CardAcceptorID == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing";
                return;
            }

            int requestID;

            // A RequestID that is not an int is logged, and the method returns without touching
            // Result or any transaction row.
            if (!Int32.TryParse(UnsolicitedResponse.RequestID, out requestID))
            {
                Log.Socket.Error(String.Format("RequestID {0} can not be parsed into int.", UnsolicitedResponse.RequestID));
                return;
            }

            using (var context = new MPPAEntities())
            {
                var terminalInfo = context.Terminals.Where(t => t.Station.CardAcceptorID == UnsolicitedResponse.CardAcceptorID && t.WorkstationID == UnsolicitedResponse.WorkstationID).FirstOrDefault();

                if (terminalInfo == null)
                {
                    Log.Socket.Debug(String.Format("There is no terminal with WorkstationID = {0} belonging to station with CardAcceptorID = {1} in database.", UnsolicitedResponse.WorkstationID, UnsolicitedResponse.CardAcceptorID));
                    return;
                }

                // Replies from terminals that are not marked as logged in are ignored, and nothing
                // is reported.
                if (!terminalInfo.IsLoggedIn)
                {
                    Log.Socket.Debug(String.Format("The terminal with WorkStationID = {0} and CardAcceptorID = {1} is not logged in.", UnsolicitedResponse.WorkstationID, UnsolicitedResponse.CardAcceptorID));
                    return;
                }

                // SingleOrDefault throws if more than one row carries this request ID, so the ID
                // must be unique among active rows.
                var transaction = context.TransactionActiveStatus.Where(a => a.ReservePumpRequestID == requestID).SingleOrDefault();

                if (transaction != null)
                {
                    // A missing pool entry is reported as failure, keyed by the transaction's
                    // CardAcceptorID and pump number, and the row is left as it is.
                    var sma = SiteMobileApplicationPoolSSL.Get(UnsolicitedResponse.CardAcceptorID, UnsolicitedResponse.WorkstationID);
                    if (sma == null)
                    {
                        Log.Socket.Debug(String.Format("[{0}] The operation failed because the SMA was not found in SMA pool", ServerErrorCodes.SMANotFoundInSMAPool.ToString()));
                        response.Status = ResponseStatusEnum.failure;
                        response.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                        WEATReservePumpRequests.SetResult(transaction.CardAcceptorID, transaction.PumpNumber.ToString(), response);
                        return;
                    }

                    // A reply arriving on a socket other than the pooled one is ignored without
                    // reporting any result.
                    if (sma.Socket != socket)
                    {
                        Log.Socket.Debug(string.Format("SMA with WorkstationID {0} and CardAcceptorID = {1} is already logged in on another socket.", UnsolicitedResponse.WorkstationID, UnsolicitedResponse.CardAcceptorID));
                        return;
                    }

                    if (UnsolicitedResponse.OverallResult == RequestResultType.Success)
                    {
                        try
                        {
                            Log.Socket.Debug("WEAT - ReservePump response message was processed succesfully.");
                            // The response time also becomes LastMessageTime, and the row moves to
                            // PUMP_RESERVED.
                            transaction.ReservePumpResponseTime = DateTime.UtcNow;
                            transaction.LastMessageTime = transaction.ReservePumpResponseTime;
                            transaction.Status = TransactionStatusEnum.PUMP_RESERVED.ToString();                            
                            // Marking the whole entity as Modified makes the context update all of
                            // its columns when it saves.
                            context.Entry(transaction).State = System.Data.Entity.EntityState.Modified;
                            context.SaveChanges();
                            Log.Socket.Debug("WEAT - Save reserve pump details in active transaction!");
                        }
                        catch (Exception e)
                        {
                            // A failed save is reported with the ErrorSavingResponseFromSMA code.
                            // The row keeps whatever state the save did not change.
                            Log.Socket.Error(string.Format("[{0}] Could not save ReservePump Response: ", ServerErrorCodes.ErrorSavingResponseFromSMA.ToString()) + e);
                            response.Status = ResponseStatusEnum.failure;
                            response.Code = ((int)ServerErrorCodes.ErrorSavingResponseFromSMA).ToString();
                            WEATReservePumpRequests.SetResult(transaction.CardAcceptorID, transaction.PumpNumber.ToString(), response);
                        }
                    }
                    else
                    {
                        response.Status = ResponseStatusEnum.failure;
                        // The workstation's action code is passed through as the failure code. It
                        // is null when the reply has no POSData.
                        response.Code = UnsolicitedResponse.POSData?.UnsolicitedActionCode;
                        WEATReservePumpRequests.SetResult(transaction.CardAcceptorID, transaction.PumpNumber.ToString(), response);

                        // A rejected reservation deletes its row, so the same request ID cannot be
                        // matched again.
                        context.TransactionActiveStatus.Remove(transaction);                        
                        context.SaveChanges();

                        Log.Socket.Debug("WEAT - Overall result of Reserve Pump response is 'Failure'");
                        Log.Socket.Debug("WEAT - Transaction canceled.");
                    }
                }
                else
                {
                    Log.Socket.Debug("WEAT - The requestID is not associated with any current transaction.");
                }
            }
        }
    }
}
