/*
 * Builds the reserve-pump request sent to a site application over a socket and handles its reply.
 * GenerateRequest clears stale active-transaction rows for the terminal and saves a new row in
 * WAITING_FOR_RESERVEPUMP_RESPONSE status. It then serializes a ReservePump UnsolicitedRequest to
 * XML. The integer request ID stored in that row and sent as RequestID links the two methods.
 * HandleResponseOperation finds the row by that ID and checks the terminal and the pooled SMA
 * socket. It then marks the row PUMP_RESERVED and starts a timeout timer for the user, or deletes
 * the row, reporting most outcomes through ReservePumpRequests.SetResult.
 */
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;

using System;
using System.Linq;
using System.Net.Sockets;





using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.SocketServer.Helpers;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages
{
    public class AcquirePumpMessage : UnsolicitedMessageHandler
    {
        /// <summary>
        /// Creates both the request and the response object, so either GenerateRequest or
        /// HandleResponseOperation can run on this instance.
        /// </summary>
        public AcquirePumpMessage()
        {
            UnsolicitedRequest = new UnsolicitedRequest();
            UnsolicitedResponse = new UnsolicitedResponse();
        }
        /// <summary>
        /// Sets only UnsolicitedResponse, for instances used with HandleResponseOperation;
        /// UnsolicitedRequest keeps whatever the base class gives it, and GenerateRequest writes
        /// into that object.
        /// </summary>
        public AcquirePumpMessage(UnsolicitedResponse unsolicitedResponse)
        {
            UnsolicitedResponse = unsolicitedResponse;
        }
        /// <summary>
        /// Sets only UnsolicitedRequest, for instances used with GenerateRequest;
        /// HandleResponseOperation reads UnsolicitedResponse, which this constructor leaves as the
        /// base class gives it.
        /// </summary>
        public AcquirePumpMessage(UnsolicitedRequest unsolicitedRequest)
        {
            UnsolicitedRequest = unsolicitedRequest;
        }

        /// <summary>
        /// Records a pending reservation for the terminal's pump and returns the XML request to
        /// send. The pump number, correlation ID and third-party value are copied into the new
        /// active-transaction row. When a third-party value is passed, it also narrows which old
        /// rows are cleaned up.
        /// </summary>
        public string GenerateRequest(Terminal terminal, int pumpNumber, string Correlation_ID, string ThirdParty)
        {
            using (MPPAEntities databaseContext = new MPPAEntities())
            {
                var sma= SiteMobileApplicationPoolSSL.Get(terminal.Station.CardAcceptorID, terminal.WorkstationID);

                DateTime currentTime = DateTime.UtcNow;
                int reservePumpRequestId = 0;

                // The ID is both stored in the row and sent as RequestID. The response handler
                // looks the row up with SingleOrDefault on this value, so no two rows may share it
                // or that lookup throws.
                reservePumpRequestId = IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());

                // With a third party, only rows for the same terminal, pump and third party whose
                // status is RECEIPT_RECEIVED or ABORTED are candidates. For each row without a
                // user, its linked Transaction is also deleted when that transaction is still
                // STARTED.
                if (ThirdParty != null)
                {
                    IQueryable<TransactionActiveStatu> transShare = databaseContext.TransactionActiveStatus.Where(t=> t.CardAcceptorID == terminal.Station.CardAcceptorID && t.WorkstationID == terminal.WorkstationID && t.PumpNumber == pumpNumber && t.ThirdParty == ThirdParty && (t.Status == "RECEIPT_RECEIVED" || t.Status == "ABORTED"));
                    foreach (var trans in transShare)
                    {
                        // Rows that already carry a UserId are kept in both branches; only rows
                        // with a null or empty UserId are deleted.
                        if (String.IsNullOrEmpty(trans.UserId))
                        {
                            databaseContext.TransactionActiveStatus.Remove(trans);
                            if (trans.TransactionGuid != null)
                            {
                                Transaction transaction = databaseContext.Transactions.Where(t => t.Guid == trans.TransactionGuid && t.Status== "STARTED").FirstOrDefault();
                                if (transaction != null)
                                {
                                    databaseContext.Transactions.Remove(transaction);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a third party, every row for the terminal is a candidate regardless
                    // of pump or status. For example, an unowned row for pump 3 is deleted even
                    // when pump 5 is being reserved.
                    IQueryable<TransactionActiveStatu> trans = databaseContext.TransactionActiveStatus.Where(t => t.CardAcceptorID == terminal.Station.CardAcceptorID && t.WorkstationID == terminal.WorkstationID);

                    foreach (var st in trans)
                    { 
                        if (String.IsNullOrEmpty(st.UserId))
                        {
                            databaseContext.TransactionActiveStatus.Remove(st);
                        }
                    }
                }

                // Commits the deletions before the new row is added. They stay applied even if the
                // save of the new row below fails.
                databaseContext.SaveChanges();

                // Both time fields start from the same instant; LastMessageTime is moved forward
                // when the response arrives.
                TransactionActiveStatu activeTransaction = new TransactionActiveStatu()
                {
                   ReservePumpRequestID = reservePumpRequestId,
                   PumpNumber= pumpNumber,
                   Guid = Guid.NewGuid(),
                   ReservePumpRequestTime = currentTime,
                   LastMessageTime = currentTime,
                   CardAcceptorID = terminal.Station.CardAcceptorID,
                   WorkstationID =terminal.WorkstationID,
                   Status =TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE.ToString(),
                   Correlation_ID = Correlation_ID,
                   ThirdParty = ThirdParty
                };

                databaseContext.TransactionActiveStatus.Add(activeTransaction);

                // A failed save is only logged: the request is still built and returned. Its reply
                // then finds no row and ends at the "not associated" log in
                // HandleResponseOperation.
                try
                {
                    databaseContext.SaveChanges();
                }
                catch (Exception e)
                {
                    Log.Socket.Error("Error saving the active transaction. " + e.Message);
                }

                UnsolicitedRequest.RequestType = UnsolicitedRequestType.ReservePump;
                UnsolicitedRequest.CardAcceptorID = terminal.Station.CardAcceptorID;
                UnsolicitedRequest.WorkstationID = terminal.WorkstationID;
                // Sent as the decimal string of the int, which HandleResponseOperation parses back
                // with int.TryParse.
                UnsolicitedRequest.RequestID = reservePumpRequestId.ToString();

                UnsolicitedRequestPOSData posData = new UnsolicitedRequestPOSData()
                {
                    POSTimeStamp = DateTime.UtcNow,
                    PumpNumber = pumpNumber.ToString()
                };
                UnsolicitedRequest.POSData = posData;

                UnsolicitedRequestTerminal unsReqTerminal = new UnsolicitedRequestTerminal();
                SessionClass sC = new SessionClass(databaseContext);
              
                // The terminal element is sent with an empty TerminalID.
                unsReqTerminal.TerminalID = string.Empty;
                UnsolicitedRequest.Terminal = unsReqTerminal;
            }

            // Runs after the database context is disposed; it reads only the in-memory request
            // object.
            string xmlMessage = XmlTools.SerializeToXML(UnsolicitedRequest);
            return xmlMessage;

        }

        /// <summary>
        /// Draws a value from 0 to int.MaxValue - 1 and formats it as eight uppercase hex digits
        /// with leading zeros. For example, 255 becomes "000000FF".
        /// </summary>
        private static String RandomHexString()
        {
            Random x = new Random();
            String hexString = String.Empty;
            int i = x.Next(0, int.MaxValue);
            hexString += i.ToString("X8");

            return hexString;
        }




        /// <summary>
        /// Processes the site's reply to a ReservePump request received on the given socket. It
        /// updates or removes the matching active-transaction row and tells the waiting caller the
        /// result.
        /// </summary>
        public override void HandleResponseOperation(Socket socket)
        {
            int requestID;
            Log.Socket.Debug("Started processing Reserve Pump response message.");

            // Starts as success; each failure path overwrites Status and Code before reporting.
            ResponseStatus response = new ResponseStatus
            {
                Status = ResponseStatusEnum.success
            };

            // A missing CardAcceptorID or a non-numeric RequestID ends processing without calling
            // SetResult. The first sets the handler's Result; the second only logs.
            if (UnsolicitedResponse.CardAcceptorID == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing.";
            }
            else if (!int.TryParse(UnsolicitedResponse.RequestID, out requestID))
            {
                Log.Socket.Error("RequestID " + UnsolicitedResponse.RequestID + " can not be parsed into int.");
            }
            else
            {
                using (MPPAEntities databaseContext = new MPPAEntities())
                {
                    // The terminal must exist under the station with the reply's CardAcceptorID
                    // and be logged in. Otherwise the method returns without touching any row.
                    Terminal terminal = databaseContext.Terminals.FirstOrDefault(t => t.WorkstationID == UnsolicitedResponse.WorkstationID && t.Station.CardAcceptorID == UnsolicitedResponse.CardAcceptorID);
                    if (terminal == null)
                    {
                        Log.Socket.Debug(string.Format("There is no terminal with WorkstationID = {0} belonging to station with CardAcceptorID = {1} in database.", UnsolicitedResponse.WorkstationID, UnsolicitedResponse.CardAcceptorID));
                        return;
                    }
                    if (!terminal.IsLoggedIn)
                    {
                        Log.Socket.Debug(string.Format("The terminal with WorkStationID = {0} and CardAcceptorID = {1} is not logged in.", UnsolicitedResponse.WorkstationID, UnsolicitedResponse.CardAcceptorID));
                        return;
                    }

                    // Throws if more than one row carries this request ID.
                    TransactionActiveStatu activeTransaction = databaseContext.TransactionActiveStatus.SingleOrDefault(a => a.ReservePumpRequestID == requestID);
                    SessionClass sessionClass = new SessionClass(databaseContext);
                    if (activeTransaction != null)
                    {
                        //Find the SMA in SMAPool
                        SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(UnsolicitedResponse.CardAcceptorID, UnsolicitedResponse.WorkstationID);
                        // When the SMA is missing from the pool, failure is reported with the
                        // SMANotFoundInSMAPool code, and the row is left in place.
                        if (sma == null)
                        {
                            Log.Socket.Debug(string.Format("[{0}] The operation failed because the SMA was not found in SMA pool", ServerErrorCodes.SMANotFoundInSMAPool.ToString()));
                            response.Status = ResponseStatusEnum.failure;
                            response.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                            ReservePumpRequests.SetResult(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString(), response);

                        }
                        else
                        {

                            // A reply arriving on a socket other than the pooled SMA's socket is
                            // ignored. Nothing is reported and the row is unchanged.
                            if (sma.Socket != socket)
                            {
                                Log.Socket.Debug("SMA with WorkstationID " + UnsolicitedResponse.WorkstationID + " and CardAcceptorID = " + UnsolicitedResponse.CardAcceptorID + " is already logged in on another socket.");
                                return;
                            }

                            if (UnsolicitedResponse.OverallResult == RequestResultType.Success)
                            {
                                try
                                {
                                    Log.Socket.Debug("ReservePump response message was processed succesfully.");


                                    // Both timestamps are set to the same UTC instant.
                                    activeTransaction.ReservePumpResponseTime = DateTime.UtcNow;
                                    activeTransaction.LastMessageTime = activeTransaction.ReservePumpResponseTime;
                                    activeTransaction.Status = TransactionStatusEnum.PUMP_RESERVED.ToString();

                                    // Marks the entity as modified so SaveChanges writes the
                                    // status and time changes.
                                    databaseContext.Entry(activeTransaction).State = System.Data.Entity.EntityState.Modified;
                                    databaseContext.SaveChanges();

                                    Log.Socket.Debug("Save reserve pump details in active transaction!");
                                    // Success is reported before the user and card lookups. If a
                                    // later step throws, the catch calls SetResult a second time
                                    // with a failure code.
                                    ReservePumpRequests.SetResult(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString(), response);

                                    // The row may have no user; then the success already reported
                                    // stands and no timer is started.
                                    AspNetUser currentUser = databaseContext.AspNetUsers.Where(u => u.Id == activeTransaction.UserId).FirstOrDefault();
                                    if (currentUser == null)
                                    {
                                        Log.Socket.Debug("No user is associated with the active transaction.");
                                        return;
                                    }

                                    // The card and session decide which timer starts. In a PSP
                                    // session, the OPT reserve-pump timer starts. Otherwise, a
                                    // card requiring mileage starts the mileage timer. A card
                                    // needing neither mileage nor PIN starts the OPT reserve-pump
                                    // timer. The rest start the card-value timer. Each timer's
                                    // length comes from GeneralSettings.
                                    CardClass cardClass = new CardClass(databaseContext);
                                    Card card = cardClass.GetCardForUser(currentUser.Id);

                                    //If it is done through a PSP - the behavior should be determined by PSPSession
                                    if (!sessionClass.IsPSPSession(currentUser.Id))
                                    {
                                        //Check whether the pump requires the Mileage or the Gas Card Value.
                                        if (currentUser != null && card.RequestMileage)
                                        {
                                            // The driver must fill in the Mileage information.
                                            AuthorizeMileageTimeoutTimerPool.RemoveElement(currentUser.Id);
                                            // The RemoveElement call just before clears any
                                            // existing mileage entry for the user before this one
                                            // is added.
                                            AuthorizeMileageTimeoutTimerPool.AddElement(currentUser.Id, GeneralSettings.AuthorizeMileageTimeoutInSeconds);

                                        }
                                        else if (!card.RequestPIN)
                                        {
                                            //The driver doesn't have to fill in anything on the POS, everything will be done on the driver's mobile.
                                            OPTReservePumpTimeoutTimerPool.AddElement(currentUser.Id, GeneralSettings.OPTReservePumpTimeoutInSeconds);
                                        }
                                        else
                                        {
                                            //The driver needs to fill in the Gas Card Value on the POS.
                                            AuthorizeCardTimeoutTimerPool.AddElement(currentUser.Id, GeneralSettings.AuthorizeCardValueTimeoutInSeconds);

                                        }
                                    }
                                    else
                                    {
                                        //In PSP case, there is no need to wait for driver data,card will be send as well.
                                        OPTReservePumpTimeoutTimerPool.AddElement(currentUser.Id, GeneralSettings.OPTReservePumpTimeoutInSeconds);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Covers failures in the save, lookups and timer setup; the
                                    // row keeps whatever state was last saved.
                                    Log.Socket.Error("[" + ServerErrorCodes.ErrorSavingResponseFromSMA.ToString() + "] Could not save ReservePump Response: " + ex);
                                    response.Status = ResponseStatusEnum.failure;
                                    response.Code = ((int)ServerErrorCodes.ErrorSavingResponseFromSMA).ToString();
                                    ReservePumpRequests.SetResult(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString(), response);
                                }
                            }
                            else
                            {
                                // On a non-success result, the user's mileage and indoor timers
                                // are cleared. The failure code is the site's
                                // UnsolicitedActionCode, or null when POSData is absent.
                                AuthorizeMileageTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                AuthorizeIndoorTimeoutTimerPool.RemoveElement(activeTransaction.UserId);

                                response.Status = ResponseStatusEnum.failure;
                                response.Code = UnsolicitedResponse.POSData?.UnsolicitedActionCode;
                                ReservePumpRequests.SetResult(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString(), response);

                                //Clear Transaction
                                databaseContext.TransactionActiveStatus.Remove(activeTransaction);
                                // Deletes the row, so a repeated reply with this request ID ends
                                // at the "not associated" log.
                                databaseContext.SaveChanges();


                                Log.Socket.Debug("Overall result of Reserve Pump response is 'Failure'");
                                Log.Socket.Debug("Transaction canceled.");
                            }
                        }
                    }
                    else
                    {
                        // Reached when no row has this request ID, for example after the row was
                        // deleted or never saved; nothing is reported to a caller.
                        Log.Socket.Debug("The requestID is not associated with any current transaction.");
                    }
                }
            }
        }
    }
}
