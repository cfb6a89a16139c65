/*
 * Builds abort requests for an active pump transaction and processes the site's answer to them.
 * Both GenerateRequest overloads find a TransactionActiveStatu row, fill UnsolicitedRequest with a
 * new request ID and the reference of the earlier mobile-auth or reserve-pump request, and
 * serialize it to XML. They then mark the row ABORTED and store the new ID as AbortRequestID.
 * HandleResponseOperation later finds the row by matching the response's RequestID against that
 * AbortRequestID. It reports the outcome through AbortTransactionRequests.SetResult, keyed by user
 * ID or by site, workstation and pump. On success it deletes the active row and marks the linked
 * Transaction aborted, so GenerateRequest's save must complete before the response is handled.
 */
using System;
using System.Linq;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.datamodel;
using System.Net.Sockets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages
{
    public class AbortTransactionMessage : UnsolicitedMessageHandler
    {
        /// <summary>
        /// Creates both message objects. The GenerateRequest overloads write into
        /// UnsolicitedRequest without creating it, while the other constructor sets only
        /// UnsolicitedResponse.
        /// </summary>
        public AbortTransactionMessage()
        {
            UnsolicitedRequest = new UnsolicitedRequest();
            UnsolicitedResponse = new UnsolicitedResponse();
        }

        public AbortTransactionMessage(UnsolicitedResponse unsolicitedResponse)
        {
            UnsolicitedResponse = unsolicitedResponse;
        }

        /// <summary>
        /// Aborts the transaction of a mobile user. The request ID source depends on the user's
        /// mobile session: with no session, or with IsPSP null or false, the ID is derived from the
        /// user ID; otherwise it comes from the station's mandator GUID.
        /// </summary>
        public string GenerateRequest(Terminal terminal, int pumpNumber, string userId)
        {
            string fRetVal = string.Empty;
            using (var _db = new MPPAEntities())
            {
                AspNetUser user = _db.AspNetUsers.Find(userId);
                CardClass _cardClass = new CardClass(_db);
                Card card = _cardClass.GetCardForUser(user.Id);

                SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(terminal.Station.CardAcceptorID, terminal.WorkstationID);
                DateTime posTimeStamp = DateTime.UtcNow;
                int intRequestId = 0;
                SessionClass _sessionClass = new SessionClass(_db);
                Session _session = _sessionClass.GetUserMobileSession(userId);

                bool isPSP = false;
                if (_session != null)
                {
                    // IsPSP is nullable; a null value counts as not PSP.
                    isPSP = _session.IsPSP != null ? (bool)_session.IsPSP : false;
                }

                if (!isPSP)
                {
                    intRequestId = IdGenerator.GetNewRequestIdByUserId(user.Id);
                }
                else
                {
                    intRequestId = IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());
                }

                // SingleOrDefault throws InvalidOperationException if the user has more than one
                // active status row. If there is none, it returns null and the reads of taProd
                // below throw NullReferenceException.
                TransactionActiveStatu taProd = user.TransactionActiveStatus.SingleOrDefault();

                UnsolicitedRequest.RequestType = UnsolicitedRequestType.AbortRequest;
                UnsolicitedRequest.CardAcceptorID = terminal.Station.CardAcceptorID;
                UnsolicitedRequest.WorkstationID = terminal.WorkstationID;
                // Prefers the mobile-auth request ID and falls back to the reserve-pump one. For
                // example, MobileAuthRequestID null and ReservePumpRequestID 57 gives "57"; if
                // both are null, the nullable ToString yields an empty string.
                UnsolicitedRequest.ReferenceNumber = taProd.MobileAuthRequestID.HasValue ? taProd.MobileAuthRequestID.ToString() : taProd.ReservePumpRequestID.ToString();
                UnsolicitedRequest.RequestID = intRequestId.ToString();


                UnsolicitedRequestPOSData posData = new UnsolicitedRequestPOSData();
                posData.POSTimeStamp = DateTime.UtcNow;
                posData.PumpNumber = taProd.PumpNumber.ToString();
                UnsolicitedRequest.POSData = posData;

                UnsolicitedRequestTerminal reqTerminal = new UnsolicitedRequestTerminal();
                UnsolicitedRequest.Terminal = reqTerminal;
                // The XML is produced before the row is updated, so it reflects only the fields
                // set above.
                fRetVal = XmlTools.SerializeToXML(UnsolicitedRequest);

                // Storing the new request ID as AbortRequestID is what lets
                // HandleResponseOperation find this row. The status becomes ABORTED now, before
                // any response arrives.
                taProd.AbortRequestTime = DateTime.UtcNow;
                taProd.AbortRequestID = intRequestId;
                taProd.Status = TransactionStatusEnum.ABORTED.ToString();

                _db.Entry(taProd).State = System.Data.Entity.EntityState.Modified;

                _db.SaveChanges();
            }

            return fRetVal;
        }
        /// <summary>
        /// Abort initiated by site, workstation and pump rather than by user. The request ID always
        /// comes from the station's mandator GUID, and the third-party transaction ID is carried in
        /// Tender.Authorization.
        /// </summary>
        public string GenerateRequest(Terminal terminal, int pumpNumber, string cardAcceptorId, string workStationId, string TransactionGuid, string ThirdParty, string ThirdPartyTransactionID)
        {
            string fRetVal = string.Empty;
            using (var _db = new MPPAEntities())
            {
                SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(terminal.Station.CardAcceptorID, terminal.WorkstationID);
                DateTime posTimeStamp = DateTime.UtcNow;
                int intRequestId = 0;
                SessionClass _sessionClass = new SessionClass(_db);

                intRequestId = IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());

                // This object is replaced by the query result in both branches, so taProd is null
                // when no row matches.
                TransactionActiveStatu taProd = new TransactionActiveStatu();
                if (ThirdParty != null)
                {
                    // Guid.Parse throws ArgumentNullException on a null TransactionGuid and
                    // FormatException on text that is not a GUID.
                    Guid TranGuid = Guid.Parse(TransactionGuid);
                    // With a third party, the transaction GUID also narrows the match. Without it,
                    // two active rows on the same site, workstation and pump make SingleOrDefault
                    // throw.
                    taProd = _db.TransactionActiveStatus.Where(x => x.CardAcceptorID == cardAcceptorId && x.WorkstationID == workStationId && x.PumpNumber == pumpNumber &&x.TransactionGuid == TranGuid).SingleOrDefault();
                }
                else
                {
                    taProd = _db.TransactionActiveStatus.Where(x => x.CardAcceptorID == cardAcceptorId && x.WorkstationID == workStationId && x.PumpNumber == pumpNumber).SingleOrDefault();
                }

                UnsolicitedRequest.RequestType = UnsolicitedRequestType.AbortRequest;
                UnsolicitedRequest.CardAcceptorID = terminal.Station.CardAcceptorID;
                UnsolicitedRequest.WorkstationID = terminal.WorkstationID;
                // Same reference choice as the other overload: the mobile-auth request ID first,
                // then the reserve-pump request ID.
                UnsolicitedRequest.ReferenceNumber = taProd.MobileAuthRequestID.HasValue ? taProd.MobileAuthRequestID.ToString() : taProd.ReservePumpRequestID.ToString();
                UnsolicitedRequest.RequestID = intRequestId.ToString();


                UnsolicitedRequestPOSData posData = new UnsolicitedRequestPOSData();
                posData.POSTimeStamp = DateTime.UtcNow;
                posData.PumpNumber = taProd.PumpNumber.ToString();
                UnsolicitedRequest.POSData = posData;

                UnsolicitedRequestTerminal reqTerminal = new UnsolicitedRequestTerminal();
                UnsolicitedRequest.Terminal = reqTerminal;

                UnsolicitedRequestTender reqTender = new UnsolicitedRequestTender();
                reqTender.Authorization = new UnsolicitedRequestTenderAuthorization();
                reqTender.Authorization.ThirdPartyTransactionID = ThirdPartyTransactionID;
                UnsolicitedRequest.Tender = reqTender;

                fRetVal = XmlTools.SerializeToXML(UnsolicitedRequest);

                // As in the other overload, AbortRequestID links the later response back to this
                // row.
                taProd.AbortRequestTime = DateTime.UtcNow;
                taProd.AbortRequestID = intRequestId;
                taProd.Status = TransactionStatusEnum.ABORTED.ToString();

                _db.Entry(taProd).State = System.Data.Entity.EntityState.Modified;

                _db.SaveChanges();
            }

            return fRetVal;
        }

        /// <summary>
        /// Processes the site's answer to an abort request. Early exits for a missing
        /// CardAcceptorID, an unparsable RequestID, an unknown or logged-out terminal, or a foreign
        /// socket save no result. After the matching row is found, each other path calls SetResult.
        /// </summary>
        public override void HandleResponseOperation(Socket socket)
        {
            Log.Socket.Debug("Started processing Abort response message.");

            // Starts as success; each failure branch switches it to failure and sets a code.
            ResponseStatus responseStatus = new ResponseStatus { Status = ResponseStatusEnum.success };

            // A missing CardAcceptorID is recorded only on Result; no database lookup follows.
            if (UnsolicitedResponse.CardAcceptorID == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing.";
            }
            else if (!int.TryParse(UnsolicitedResponse.RequestID, out int requestID))
            {
                // An unparsable RequestID is only logged, and no result is saved for the waiting
                // caller.
                Log.Socket.Error($"RequestID {UnsolicitedResponse.RequestID} can not be parsed into int.");
            }
            else
            {
                using (var _db = new MPPAEntities())
                {
                    // The terminal must match both the workstation and the card acceptor of its
                    // station.
                    Terminal terminal = _db.Terminals.FirstOrDefault(t => t.WorkstationID == UnsolicitedResponse.WorkstationID && t.Station.CardAcceptorID == UnsolicitedResponse.CardAcceptorID);

                    if (terminal == null)
                    {
                        Log.Socket.Debug($"There is no terminal with WorkstationID = {UnsolicitedResponse.WorkstationID} " +
                            $"belonging to station with CardAcceptorID = {UnsolicitedResponse.CardAcceptorID} in database.");

                        return;
                    }

                    if (!terminal.IsLoggedIn)
                    {
                        Log.Socket.Debug($"The terminal with WorkStationID = {UnsolicitedResponse.WorkstationID} and CardAcceptorID = " +
                            $"{UnsolicitedResponse.CardAcceptorID} is not logged in.");

                        return;
                    }

                    SessionClass _sessionClass = new SessionClass(_db);
                    // Matches the AbortRequestID stored by GenerateRequest and skips rows already
                    // at RECEIPT_RECEIVED. FirstOrDefault takes the first match if several rows
                    // share the ID.
                    var activeTransaction = _db.TransactionActiveStatus.FirstOrDefault(a => a.AbortRequestID == requestID && a.Status != TransactionStatusEnum.RECEIPT_RECEIVED.ToString());
                    if (activeTransaction != null)
                    {
                        SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(UnsolicitedResponse.CardAcceptorID, UnsolicitedResponse.WorkstationID);
                        if (sma == null)
                        {
                            Log.Socket.Debug($"[{ServerErrorCodes.SMANotFoundInSMAPool.ToString()}] The operation failed because the SMA was not found in SMA pool");
                            responseStatus.Status = ResponseStatusEnum.failure;
                            // The code is the numeric enum value written as text.
                            responseStatus.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();

                            //Save the result in the database
                            if (activeTransaction.UserId != null)
                            {
                                AbortTransactionRequests.SetResult(activeTransaction.UserId, responseStatus);
                            }
                            else
                            {
                                AbortTransactionRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString(), responseStatus);
                            }

                            return;
                        }
                        else
                        {
                            //check if the sma is logged in on another socket or instance
                            if (sma.Socket != socket)
                            {
                                Log.Socket.Debug($"SMA with WorkstationID { UnsolicitedResponse.WorkstationID } and CardAcceptorID = { UnsolicitedResponse.CardAcceptorID } is already logged in on another socket.");
                                return;
                            }
                        }

                        if (UnsolicitedResponse.OverallResult == RequestResultType.Success)
                        {
                            try
                            {
                                Log.Socket.Debug("AbortTransaction response message was processed succesfully.");

                                if (activeTransaction.UserId != null)
                                {
                                    AbortTransactionRequests.SetResult(activeTransaction.UserId, responseStatus);
                                    // Only user-keyed transactions also drop their OPT
                                    // reserve-pump timer; the site-keyed branch removes no timer.
                                    OPTReservePumpTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                }
                                else
                                {
                                    AbortTransactionRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString(), responseStatus);
                                }

                                // TransactionGuid links to the Transactions row, which is marked
                                // ABORTED with an end time.
                                if (activeTransaction.TransactionGuid != null)
                                {
                                    var tran = _db.Transactions.Where(t => t.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                                    if (tran != null)
                                    {
                                        tran.Status = TransactionStatusEnum.ABORTED.ToString();
                                        tran.EndDateTime = DateTime.UtcNow;
                                    }
                                }
                                // A single SaveChanges stores both the Transaction update and the
                                // removal of the active row.
                                _db.TransactionActiveStatus.Remove(activeTransaction);
                                _db.SaveChanges();
                            }
                            catch (Exception ex)
                            {
                                // Any exception in the try block, including one thrown after
                                // SetResult already reported success, leads to SetResult being
                                // called again with the failure status and
                                // ErrorSavingResponseFromSMA.
                                Log.Socket.Error($"[{ServerErrorCodes.ErrorSavingResponseFromSMA.ToString()}] Could not save AbortTransaction Response: " + ex);

                                responseStatus.Status = ResponseStatusEnum.failure;
                                responseStatus.Code = ((int)ServerErrorCodes.ErrorSavingResponseFromSMA).ToString();
                                if (activeTransaction.UserId != null)
                                {
                                    AbortTransactionRequests.SetResult(activeTransaction.UserId, responseStatus);
                                }
                                else
                                {
                                    AbortTransactionRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString(), responseStatus);
                                }
                            }
                        }
                        else
                        {
                            responseStatus.Status = ResponseStatusEnum.failure;
                            // Uses the site's UnsolicitedActionCode when POSData and the code are
                            // present, otherwise the fixed code "1026". The active row is left in
                            // place on this path.
                            responseStatus.Code = (UnsolicitedResponse.POSData?.UnsolicitedActionCode != null ? UnsolicitedResponse.POSData.UnsolicitedActionCode : "1026");

                            //Save the result in the database
                            if (activeTransaction.UserId != null)
                            {
                                AbortTransactionRequests.SetResult(activeTransaction.UserId, responseStatus);
                            }
                            else
                            {
                                AbortTransactionRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString(), responseStatus);
                            }

                            Log.Socket.Debug("Overall result of Abort transaction response is 'Failure'");
                            Log.Socket.Debug("Transaction canceled.");
                        }
                    }
                    else
                    {
                        // No row holds this AbortRequestID, or the row is already at
                        // RECEIPT_RECEIVED; nothing is reported.
                        Log.Socket.Debug("The requestID is not associated with any current transaction.");
                    }
                }
            }
        }
    }
}
