/*
 * Handles pump reservation requests and the removal of active transaction records for the mobile
 * payment server. The AbortTransaction and WEATAbortTransaction methods each delete at most one
 * TransactionActiveStatus row. They match it on a different set of keys: the user, or acceptor,
 * workstation and pump, or acceptor, pump and third party. The three InitiateSMARequest overloads
 * follow the same chain: validate input, load the terminal, check that the pump belongs to it and
 * that it is logged in, then fetch its SSL connection from SiteMobileApplicationPoolSSL and send a
 * generated message. A failure at any step records a ResponseStatus in one of three request
 * registries (ReservePumpRequests, AcquirePumpRequests or WEATReservePumpRequests). Every method
 * opens and disposes its own MPPAEntities context, so no database state is shared between calls.
 */
namespace com.selvenex.services.mppa.core.WCFServices
{

    #region Using

    using com.selvenex.services.mppa.core.Assets;
    using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
    using com.selvenex.services.mppa.businessLayer.Models.Models.WEATModels;
    using com.selvenex.services.mppa.core.SocketServer.Helpers;
    using com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages;
    using com.selvenex.services.mppa.core.SocketServer.SmaPool;
    using com.selvenex.services.mppa.datamodel;
    using System;
    using System.Data.Entity;
    using System.Linq;
    using System.Security.Policy;

    #endregion Using

    /// <summary>
    /// Implementation of the iReservePump interface
    /// </summary>
    public class ReservePumpService
    {
        /// <summary>
        /// Abort a transaction
        /// </summary>
        /// <param name="userId">User id</param>
        public void AbortTransaction(string userId)
        {
            // The context lives only for this call, so the removal is committed by the single
            // SaveChanges inside the using block.
            using (var database = new MPPAEntities())
            {
                //Get the TransactionActiveStatus table record for the current userId
                TransactionActiveStatu transactionActiveStatuCurrentUserId = database.TransactionActiveStatus.SingleOrDefault(t => t.UserId == userId);

                // SingleOrDefault returns null when the user has no active row, so a second abort
                // for the same user does nothing and saves nothing. If several rows match the
                // user, SingleOrDefault throws InvalidOperationException, and with no catch here
                // it reaches the caller.
                if (transactionActiveStatuCurrentUserId != null)
                {
                    database.TransactionActiveStatus.Remove(transactionActiveStatuCurrentUserId);
                    // Remove only marks the entity as deleted. The DELETE is issued by
                    // SaveChanges; without it the row would remain when the context is disposed.
                    database.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Abort a transaction
        /// </summary>
        /// <param name="CardAcceptorId">CardAcceptorId</param>
        /// <param name="WorkStationId">WorkStationId</param>
        /// <param name="PumpNumber">PumpNumber</param>
        public void AbortTransaction(string CardAcceptorId, string WorkStationId, int PumpNumber)
        {
            // Same removal as the user-based overload, but the row must match all three of
            // acceptor, workstation and pump number. A row that matches only two of them is left
            // in place.
            using (var database = new MPPAEntities())
            {
                //Get the TransactionActiveStatus table record for the current CardAcceptorId
                TransactionActiveStatu transactionActiveStatuCurrentCardAcceptorId = database.TransactionActiveStatus.SingleOrDefault(t => t.CardAcceptorID == CardAcceptorId
                    && t.WorkstationID == WorkStationId && t.PumpNumber == PumpNumber);

                // No match means no active transaction for that pump, and the method returns
                // without saving. More than one match makes SingleOrDefault throw, uncaught here.
                if (transactionActiveStatuCurrentCardAcceptorId != null)
                {
                    database.TransactionActiveStatus.Remove(transactionActiveStatuCurrentCardAcceptorId);
                    database.SaveChanges();
                }
            }
        }

        /// <summary>
        /// In fervent aborta una tranzactie
        /// </summary>
        /// <param name="cardAcceptorId">Id-ul CardAcceptor</param>
        public void WEATAbortTransaction(string cardAcceptorId, int pumpNumber, string thirdParty)
        {
            // The row is matched on acceptor, pump number and third party, with no workstation.
            // For example, a row for the same acceptor and pump 3 under a different third party is
            // not removed.
            using (var database = new MPPAEntities())
            {
                var transactionActiveStatus = database.TransactionActiveStatus.SingleOrDefault(t => t.CardAcceptorID == cardAcceptorId && t.PumpNumber == pumpNumber && t.ThirdParty == thirdParty);

                if (transactionActiveStatus != null)
                {
                    database.TransactionActiveStatus.Remove(transactionActiveStatus);
                    database.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Initiate the request for SMA
        /// </summary>
        /// <param name="cardAcceptorID">Card acceptor id</param>
        /// <param name="workstationID">Workstation id</param>
        /// <param name="pumpNumber">Pump number</param>
        public void InitiateSMARequest(string cardAcceptorID, string workstationID, string pumpNumber,
            string userId, string cewTransactionID, string cewVehicleID, string cewFuelType)
        {
            // The attempt is logged before any validation, so it is recorded even when the pump
            // number later fails to parse.
            Log.Socket.Info(string.Format("A refuelling operation was initiated for machine with cardAcceptorID = {0}, workstationID = {1}, PumpNumber = {2} and userId = {3}. ",
                cardAcceptorID, workstationID, pumpNumber, userId));

            int pumpNumberInt = 0;

            // Status starts as failure, and no path in this method changes it. Every
            // ResponseStatus passed to SetResult here therefore carries failure; the paths differ
            // only in Code.
            ResponseStatus responseStatus = new ResponseStatus() { Status = ResponseStatusEnum.failure };

            // TryParse accepts an optional sign and surrounding whitespace: "12" gives 12, while
            // "12a" or an empty string fail and go to the PumpNumberParsingError branch. The
            // registry calls keep the original string, so "07" and "7" are different keys there
            // even though both parse to 7.
            if (System.Int32.TryParse(pumpNumber, out pumpNumberInt))
            {
                // Any exception from the database work or from message generation ends in the
                // catch below as ReservePumpError. Only the socket send has its own narrower
                // handler.
                try
                {
                    using (var database = new MPPAEntities())
                    {
                        // SingleOrDefault throws if the id matches more than one user, and that
                        // exception lands in the outer catch.
                        AspNetUser user = database.AspNetUsers.SingleOrDefault(u =>u.Id == userId);

                        if (user == null)
                        {
                            // An unknown user is reported with the initial ResponseStatus. Code
                            // keeps its default and only the failure Status marks the outcome; the
                            // return leaves the using block and disposes the context.
                            Log.Socket.Debug(string.Format("User with Id {0} was not found.", userId));
                            ReservePumpRequests.SetResult(userId, cardAcceptorID, workstationID, pumpNumber, responseStatus);
                            return;
                        }

                        //Check the user has a card or psp
                        //Get the card for userId
                        CardClass cardClass = new CardClass(database);
                        Card cardForUser = cardClass.GetCardForUser(user.Id);
                        SessionClass sessionClass = new SessionClass(database);

                        // The user passes with either a card or a PSP session. Because &&
                        // short-circuits, the session check runs only when no card was found. Both
                        // helper classes work on this method's context.
                        if (cardForUser == null && !sessionClass.IsPSPSession(user.Id))
                        {
                            Log.Socket.Debug(string.Format("[{0}] User with Id {1} has no card assigned.",
                            ServerErrorCodes.UserHasNoCard.ToString(), userId));
                            // The enum is cast to int before ToString, so Code holds the numeric
                            // value, while the log line above formats the same enum by its name.
                            responseStatus.Code = ((int)ServerErrorCodes.UserHasNoCard).ToString();
                            ReservePumpRequests.SetResult(userId, cardAcceptorID, workstationID, pumpNumber, responseStatus);
                            return;
                        }
                        
                        // The terminal must have this WorkstationID and belong to the station with
                        // this CardAcceptorID. No match yields null and the TerminalNotFound
                        // branch. Duplicates make SingleOrDefault throw, which the outer catch
                        // reports as ReservePumpError.
                        var terminal = database.Terminals.Where(t => t.WorkstationID == workstationID
                            && t.Station.CardAcceptorID == cardAcceptorID).SingleOrDefault();

                        if (terminal != null)
                        {
                            // The pump must belong to this terminal. A pump number found only on
                            // another terminal of the same station still gives UnknownPumpServer.
                            if (terminal.Pumps.Any(p => p.PumpNumber == pumpNumberInt))
                            {
                                // A terminal that is not logged in is rejected before the
                                // connection pool is consulted.
                                if (terminal.IsLoggedIn == false)
                                {
                                    Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal is not logged in.", ServerErrorCodes.LoggedOutServer));
                                    //append response message
                                    responseStatus.Code = ((int)ServerErrorCodes.LoggedOutServer).ToString();
                                    ReservePumpRequests.SetResult(userId, cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                }
                                else
                                {
                                    //get the connection
                                    SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workstationID);

                                    // The pool is looked up with the same acceptor and workstation
                                    // pair used for the database query. Null means no SSL
                                    // connection is registered for this terminal.
                                    if (sma != null)
                                    {
                                        // The request is built from the loaded terminal entity,
                                        // the parsed pump number, the user id and the three cew
                                        // values passed in.
                                        ReservePumpMessage message = new ReservePumpMessage();
                                        //generate a request
                                        var ReservePumpRequest = new ReservePumpMessage().GenerateRequest(terminal, pumpNumberInt,userId, cewTransactionID, cewVehicleID, cewFuelType);
                                        try
                                        {
                                            // Only the send is guarded here. When it succeeds,
                                            // this method writes nothing to ReservePumpRequests
                                            // and leaves the pending entry in place.
                                            new SocketManager().SendMessageSSL(sma.SSLStream, ReservePumpRequest);
                                        }
                                        catch (Exception exception)
                                        {
                                            Log.Socket.Debug(string.Format("[{0}] There was an error when sending the ReservePump message to client: ",
                                            ServerErrorCodes.ErrorSendingRequestToSMA) + exception);

                                            try
                                            {
                                                // A failed send triggers a logoff of the terminal
                                                // through DisconnectTerminal. Any error from the
                                                // logoff is logged and swallowed, so the failure
                                                // result below is still recorded.
                                                DisconnectTerminal logOff = new DisconnectTerminal(cardAcceptorID, workstationID);
                                                logOff.LogoffTerminal();
                                            }
                                            catch (Exception exception2)
                                            {
                                                Log.Socket.Error(exception2.Message);
                                            }

                                            // The entry is then removed with the same four keys
                                            // (user, acceptor, workstation, pump string) that
                                            // SetResult used.
                                            responseStatus.Code = ((int)ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                            ReservePumpRequests.SetResult(userId, cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                            ReservePumpRequests.RemoveElement(userId, cardAcceptorID, workstationID, pumpNumber);
                                        }
                                    }
                                    else
                                    {
                                        Log.Socket.Debug(string.Format("[{0}] The operation failed because the SMA was not found in SMA pool",
                                            ServerErrorCodes.SMANotFoundInSMAPool));
                                        // Same reporting pattern as the send failure, but without
                                        // a logoff, since no connection was found to act on.
                                        responseStatus.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                        ReservePumpRequests.SetResult(userId, cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                        ReservePumpRequests.RemoveElement(userId, cardAcceptorID, workstationID, pumpNumber);
                                    }
                                }
                            }
                            else
                            {
                                Log.Socket.Debug(string.Format("[{0}] The operation failed because the pump {1} does not exist at this terminal.",
                                ServerErrorCodes.UnknownPumpServer, pumpNumberInt));
                                // The log line shows the parsed integer, while the registry keys
                                // use the pump string as received.
                                responseStatus.Code = ((int)ServerErrorCodes.UnknownPumpServer).ToString();
                                ReservePumpRequests.SetResult(userId, cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                ReservePumpRequests.RemoveElement(userId, cardAcceptorID, workstationID, pumpNumber);
                            }
                        }
                        else
                        {
                            Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal does not exist in database.",
                                ServerErrorCodes.TerminalNotFound));
                            // Reached when no terminal matches the acceptor and workstation pair.
                            responseStatus.Code = ((int)ServerErrorCodes.TerminalNotFound).ToString();
                            ReservePumpRequests.SetResult(userId, cardAcceptorID, workstationID, pumpNumber, responseStatus);
                            ReservePumpRequests.RemoveElement(userId, cardAcceptorID, workstationID, pumpNumber);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Reached for exceptions from anything in the try block other than the send.
                    // ToString logs the full exception, including the stack trace.
                    Log.Socket.Debug(string.Format("[{0}] An error has ocurred and the action could not be finalized: ",
                        ServerErrorCodes.ReservePumpError) + exception.ToString());
                    responseStatus.Code = ((int)ServerErrorCodes.ReservePumpError).ToString();
                    ReservePumpRequests.SetResult(userId, cardAcceptorID, workstationID, pumpNumber, responseStatus);
                    ReservePumpRequests.RemoveElement(userId, cardAcceptorID, workstationID, pumpNumber);
                }
            }
            else
            {
                // The unparsed string is echoed in the log. No database context is opened on this
                // path.
                Log.Socket.Debug(string.Format("[{0}] The operation failed because the parameter pump number ({1}) could not be parsed to Int32.",
                    ServerErrorCodes.PumpNumberParsingError, pumpNumber));
                responseStatus.Code = ((int)ServerErrorCodes.PumpNumberParsingError).ToString();
                ReservePumpRequests.SetResult(userId, cardAcceptorID, workstationID, pumpNumber, responseStatus);
                ReservePumpRequests.RemoveElement(userId, cardAcceptorID, workstationID, pumpNumber);
            }
        }

        /// <summary>
        /// Initiate the request for SMA
        /// </summary>
        /// <param name="cardAcceptorID">Card acceptor id</param>
        /// <param name="workstationID">Workstation id</param>
        /// <param name="pumpNumber">Pump number</param>
        public void InitiateSMARequest(string cardAcceptorID, string workstationID, string pumpNumber,
            string Correlation_ID, bool isCorrelated, string ThirdParty)
        {
            // This overload does no user or card checks. It records results in AcquirePumpRequests
            // keyed by acceptor, workstation and pump string, and sends an AcquirePumpMessage
            // carrying the correlation id and third party.
            Log.Socket.Info(string.Format("A refuelling operation was initiated for machine with cardAcceptorID = {0}, workstationID = {1}, PumpNumber = {2}. ",
                cardAcceptorID, workstationID, pumpNumber));

            int pumpNumberInt = 0;
            // Status is left at its default here and set to failure explicitly before each
            // SetResult call. Every result recorded by this method is therefore a failure.
            ResponseStatus responseStatus = new ResponseStatus();

            if (System.Int32.TryParse(pumpNumber, out pumpNumberInt))
            {
                try
                {
                    using (var database = new MPPAEntities())
                    {
                        

                        // Station and Pumps are eager loaded with Include, so the navigation reads
                        // below use data fetched by this single query.
                        var terminal = database.Terminals.Include(t => t.Station).Include(p => p.Pumps)
                            .Where(t => t.WorkstationID == workstationID
                                && t.Station.CardAcceptorID == cardAcceptorID).SingleOrDefault();

                        if (terminal != null)
                        {
                            // The pump must be one of this terminal's pumps; otherwise the request
                            // ends with UnknownPumpServer.
                            if (terminal.Pumps.Any(p => p.PumpNumber == pumpNumberInt))
                            {
                                // A logged-out terminal gets a result in AcquirePumpRequests
                                // before any connection lookup.
                                if (terminal.IsLoggedIn == false)
                                {
                                    Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal is not logged in.", ServerErrorCodes.LoggedOutServer));
                                    //append response message
                                    responseStatus.Status = ResponseStatusEnum.failure;
                                    responseStatus.Code = ((int)ServerErrorCodes.LoggedOutServer).ToString();
                                    WCFServices.ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);

                                }
                                else
                                {
                                    //get the connection
                                    SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workstationID);

                                    // Null means the pool holds no SSL connection for this
                                    // acceptor and workstation pair.
                                    if (sma != null)
                                    {
                                        // The request sent below is produced by AcquirePumpMessage
                                        // from the terminal, the parsed pump number, the
                                        // correlation id and the third party.
                                        ReservePumpMessage message = new ReservePumpMessage();

                                        //generate a request
                                        var ReservePumpRequest = new AcquirePumpMessage()
                                            .GenerateRequest(terminal, pumpNumberInt, Correlation_ID, ThirdParty);

                                        try
                                        {
                                            // When the send succeeds, nothing is written to
                                            // AcquirePumpRequests here and the pending entry
                                            // remains.
                                            new SocketManager().SendMessageSSL(sma.SSLStream, ReservePumpRequest);
                                        }
                                        catch (Exception exception)
                                        {
                                            Log.Socket.Debug(string.Format("[{0}] There was an error when sending the ReservePump message to client: ",
                                            ServerErrorCodes.ErrorSendingRequestToSMA) + exception);
                                            try
                                            {
                                                // The terminal is logged off after a send failure.
                                                // Logoff errors are logged at Error level and
                                                // swallowed, so the result below is still recorded.
                                                DisconnectTerminal logOff = new DisconnectTerminal(cardAcceptorID, workstationID);
                                                logOff.LogoffTerminal();
                                            }
                                            catch (Exception exception2)
                                            {
                                                Log.Socket.Error(exception2.Message);
                                            }
                                            responseStatus.Status = ResponseStatusEnum.failure;
                                            responseStatus.Code = ((int)ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                            // The result is stored first and the entry is then
                                            // removed, both keyed by acceptor, workstation and
                                            // pump string.
                                            WCFServices.ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                            WCFServices.ClientRequestsHelpers.AcquirePumpRequests.RemoveElement(cardAcceptorID, workstationID, pumpNumber);
                                        }
                                    }
                                    else
                                    {
                                        Log.Socket.Debug(string.Format("[{0}] The operation failed because the SMA was not found in SMA pool",
                                            ServerErrorCodes.SMANotFoundInSMAPool));
                                        responseStatus.Status = ResponseStatusEnum.failure;
                                        responseStatus.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                        WCFServices.ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                        WCFServices.ClientRequestsHelpers.AcquirePumpRequests.RemoveElement(cardAcceptorID, workstationID, pumpNumber);
                                    }
                                }
                            }
                            else
                            {
                                Log.Socket.Debug(string.Format("[{0}] The operation failed because the pump {1} does not exist at this terminal.",
                                ServerErrorCodes.UnknownPumpServer, pumpNumberInt));
                                responseStatus.Status = ResponseStatusEnum.failure;
                                // Same numeric-code convention as the first overload: the int
                                // value of the enum as text.
                                responseStatus.Code = ((int)ServerErrorCodes.UnknownPumpServer).ToString();
                                WCFServices.ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                                WCFServices.ClientRequestsHelpers.AcquirePumpRequests.RemoveElement(cardAcceptorID, workstationID, pumpNumber);
                            }
                        }
                        else
                        {
                            Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal does not exist in database.",
                                ServerErrorCodes.TerminalNotFound));
                            responseStatus.Status = ResponseStatusEnum.failure;
                            responseStatus.Code = ((int)ServerErrorCodes.TerminalNotFound).ToString();
                            WCFServices.ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                            WCFServices.ClientRequestsHelpers.AcquirePumpRequests.RemoveElement(cardAcceptorID, workstationID, pumpNumber);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Catches exceptions from the query, message generation or registry calls, but
                    // not the send, which has its own handler.
                    Log.Socket.Debug(string.Format("[{0}] An error has ocurred and the action could not be finalized: ",
                        ServerErrorCodes.ReservePumpError) + exception.ToString());
                    responseStatus.Status = ResponseStatusEnum.failure;
                    responseStatus.Code = ((int)ServerErrorCodes.ReservePumpError).ToString();
                    WCFServices.ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                    WCFServices.ClientRequestsHelpers.AcquirePumpRequests.RemoveElement(cardAcceptorID, workstationID, pumpNumber);
                }
            }
            else
            {
                // The parse failure is reported without opening a database context.
                Log.Socket.Debug(string.Format("[{0}] The operation failed because the parameter pump number ({1}) could not be parsed to Int32.",
                    ServerErrorCodes.PumpNumberParsingError, pumpNumber));
                responseStatus.Status = ResponseStatusEnum.failure;
                responseStatus.Code = ((int)ServerErrorCodes.PumpNumberParsingError).ToString();
                WCFServices.ClientRequestsHelpers.AcquirePumpRequests.SetResult(cardAcceptorID, workstationID, pumpNumber, responseStatus);
                WCFServices.ClientRequestsHelpers.AcquirePumpRequests.RemoveElement(cardAcceptorID, workstationID, pumpNumber);
            }
        }

        /// <summary>
        /// Initiate the request for SMA for WEAT
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        /// <param name="pumpNumber"></param>
        /// <param name="cardValuesModel"></param>
        public void InitiateSMARequest(string cardAcceptorID, string sessionID, int pumpNumber, WEATCardValuesModel cardValuesModel, string thirdParty, WEATTotalAmountModel totalAmountModel)
        {
            // No workstation id is passed in, so the terminal is found by pump number within the
            // station. Results go to WEATReservePumpRequests, keyed by acceptor and the pump
            // number as text; for example, pump 4 becomes "4".
            Log.Socket.Info(string.Format("WEAT - A refuelling operation was initiated for machine with cardAcceptorID = {0}, PumpNumber = {1}. ",
                cardAcceptorID, pumpNumber));

            // Status stays at its default until a failure path sets it to failure. Every SetResult
            // call in this method follows such an assignment.
            ResponseStatus responseStatus = new ResponseStatus();

            try
            {
                using (MPPAEntities database = new MPPAEntities())
                {
                    // FirstOrDefault takes the first station with this acceptor id and does not
                    // throw when there are duplicates.
                    var station = database.Stations.FirstOrDefault(s => s.CardAcceptorID == cardAcceptorID);
                    // Only that station's terminals are queried, with Pumps eager loaded for the
                    // loop below. The query runs when the foreach enumerates it.
                    var terminals = database.Terminals.Include(t => t.Pumps).Where(t => t.StationGuid == station.Guid);


                    Terminal terminal = null;
                    // Every terminal is examined and the last one owning the pump wins. For
                    // example, if T1 and T2 both list pump 4, the one enumerated later is chosen.
                    // If none matches, terminal stays null and the result is TerminalNotFound.
                    foreach (var ter in terminals)
                    {
                        if (ter.Pumps != null && ter.Pumps.Any(p => p.PumpNumber == pumpNumber))
                        {
                            terminal = ter;
                        }
                    }


                    if (terminal != null)
                    {
                        if (terminal.Pumps.Any(p => p.PumpNumber == pumpNumber))
                        {
                            // A logged-out terminal is reported before any connection lookup.
                            if (terminal.IsLoggedIn == false)
                            {
                                Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal is not logged in.", ServerErrorCodes.LoggedOutServer));
                                //append response message
                                responseStatus.Status = ResponseStatusEnum.failure;
                                responseStatus.Code = ((int)ServerErrorCodes.LoggedOutServer).ToString();
                                WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber.ToString(), responseStatus);
                            }
                            else
                            {
                                //get the connection
                                SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(cardAcceptorID, terminal.WorkstationID);

                                // The workstation id for the pool lookup and for any logoff comes
                                // from the chosen terminal, not from the caller.
                                if (sma != null)
                                {
                                    // The session id, card values, third party and total amount
                                    // model are all handed to WEATReservePumpMessage to build the
                                    // request.
                                    WEATReservePumpMessage message = new WEATReservePumpMessage();

                                    //generate a request
                                    var ReservePumpRequest = message.GenerateRequest(terminal, sessionID, pumpNumber, cardValuesModel, thirdParty, totalAmountModel);

                                    try
                                    {
                                        // When the send succeeds, nothing is written to
                                        // WEATReservePumpRequests here and the pending entry
                                        // remains.
                                        new SocketManager().SendMessageSSL(sma.SSLStream, ReservePumpRequest);
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.Socket.Debug(string.Format("WEAT - [{0}] There was an error when sending the WEAT ReservePump message to client: ",
                                        ServerErrorCodes.ErrorSendingRequestToSMA) + exception);
                                        try
                                        {
                                            // On a send failure the chosen terminal is logged off.
                                            // Logoff errors are logged with a WEAT prefix and
                                            // swallowed, so the result is still recorded.
                                            DisconnectTerminal logOff = new DisconnectTerminal(cardAcceptorID, terminal.WorkstationID);
                                            logOff.LogoffTerminal();
                                        }
                                        catch (Exception exception2)
                                        {
                                            Log.Socket.Error("WEAT - " + exception2.Message);
                                        }
                                        responseStatus.Status = ResponseStatusEnum.failure;
                                        responseStatus.Code = ((int)ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                        // The result is stored, then the entry is removed, both
                                        // keyed by acceptor and pump text.
                                        WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber.ToString(), responseStatus);
                                        WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.RemoveElement(cardAcceptorID, pumpNumber.ToString());
                                    }
                                }
                                else
                                {
                                    Log.Socket.Debug(string.Format("[{0}] The operation failed because the SMA was not found in SMA pool",
                                        ServerErrorCodes.SMANotFoundInSMAPool));
                                    responseStatus.Status = ResponseStatusEnum.failure;
                                    responseStatus.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                    // No logoff on this path, since no pooled connection exists
                                    // for the terminal.
                                    WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID,  pumpNumber.ToString(), responseStatus);
                                    WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.RemoveElement(cardAcceptorID, pumpNumber.ToString());
                                }
                            }
                        }
                        else
                        {
                            Log.Socket.Debug(string.Format("[{0}] The operation failed because the pump {1} does not exist at this terminal.",
                            ServerErrorCodes.UnknownPumpServer, pumpNumber));
                            responseStatus.Status = ResponseStatusEnum.failure;
                            responseStatus.Code = ((int)ServerErrorCodes.UnknownPumpServer).ToString();
                            WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber.ToString(), responseStatus);
                            WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.RemoveElement(cardAcceptorID, pumpNumber.ToString());
                        }
                    }
                    else
                    {
                        // Reached when no terminal of the station lists this pump number.
                        Log.Socket.Debug(string.Format("[{0}] The operation failed because the terminal does not exist in database.",
                            ServerErrorCodes.TerminalNotFound));
                        responseStatus.Status = ResponseStatusEnum.failure;
                        responseStatus.Code = ((int)ServerErrorCodes.TerminalNotFound).ToString();
                        WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber.ToString(), responseStatus);
                        WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.RemoveElement(cardAcceptorID, pumpNumber.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches failures from the station or terminal queries, message generation or
                // registry calls, and reports them as ReservePumpError.
                Log.Socket.Debug(string.Format("[{0}] An error has ocurred and the action could not be finalized: ",
                    ServerErrorCodes.ReservePumpError) + exception.ToString());
                responseStatus.Status = ResponseStatusEnum.failure;
                responseStatus.Code = ((int)ServerErrorCodes.ReservePumpError).ToString();
                WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.SetResult(cardAcceptorID, pumpNumber.ToString(), responseStatus);
                WCFServices.ClientRequestsHelpers.WEATReservePumpRequests.RemoveElement(cardAcceptorID, pumpNumber.ToString());
            }
        }
    }

    /// <summary>
    /// Result record stored in the request registries. Status marks success or failure, Code holds
    /// a numeric server error code as text, and the remaining fields travel alongside. The
    /// InitiateSMARequest overloads in this file set only Status and Code.
    /// </summary>
    public class ResponseStatus
    {

        /// <summary>
        /// The status of the response
        /// </summary>
        public ResponseStatusEnum Status { get; set; }

        /// <summary>
        /// Defaults to "000" and is overwritten only on failure paths in this file, so a result
        /// whose Code is never assigned reads "000".
        /// </summary>
        public string Code = "000";

        /// <summary>
        /// URL to which the application will be redirected after cancelling the authorization
        /// </summary>
        public string RedirectUrl { get; set;}

        public string Token { get; set; }

        public string TransactionGuid { get; set; }

        public bool IsPostPayment { get; set; }
    }


}
