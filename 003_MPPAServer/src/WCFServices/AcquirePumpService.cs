/*
 * Starts a pump acquisition by sending an AcquirePump message to a terminal's site application
 * over SSL, and can cancel a pending reservation. InitiateSMARequest parses the pump number, loads
 * the terminal with its station and pumps, and checks that the pump belongs to the terminal and
 * that the terminal is logged in. It then looks up the SSL connection in the SMA pool by card
 * acceptor and workstation. Outcomes come back as a ResponseStatus whose Code holds the numeric
 * ServerErrorCodes value on most failures.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public class AcquirePumpService
    {
        /// <summary>
        /// Removes the terminal's active-transaction row only while its status is
        /// WAITING_FOR_RESERVEPUMP_RESPONSE; rows in any other status are left in place.
        /// SingleOrDefault throws if several waiting rows match.
        /// </summary>
        public void AbortTransaction(String cardAcceptorId, String workStationId)
        {
            using (MPPAEntities dc = new MPPAEntities())
            {
                TransactionActiveStatu TAU = dc.TransactionActiveStatus.SingleOrDefault(t => t.CardAcceptorID == cardAcceptorId && t.WorkstationID == workStationId && t.Status == "WAITING_FOR_RESERVEPUMP_RESPONSE");
                if (TAU != null)
                {
                    dc.TransactionActiveStatus.Remove(TAU);
                    dc.SaveChanges();
                }
            }
        }

        public ResponseStatus InitiateSMARequest(String cardAcceptorID, String workstationID, String pumpNumber, String Correlation_ID)
        {
            Log.Socket.Info($"A refuelling operation was initiated for machine with cardAcceptorID = {cardAcceptorID}, workstationID = {workstationID}, PumpNumber = {pumpNumber}. ");

            int pumpNumberInt = 0;
            // Status starts as success and is not changed on the coded failure paths below, so
            // callers tell failure from success by Code. Only the outer catch builds a separate
            // result with Status error.
            ResponseStatus result = new ResponseStatus
            {
                Status = ResponseStatusEnum.success
            };

            // TryParse keeps a non-numeric pump number from throwing. Such input skips the
            // database entirely and is reported as UnknownPumpServer, and the log then shows
            // pumpNumberInt as 0.
            if (int.TryParse(pumpNumber, out pumpNumberInt))
            {
                try
                {
                    using (MPPAEntities dc = new MPPAEntities())
                    {
                        Terminal terminal = dc.Terminals.Include(t => t.Station).Include(p => p.Pumps).Where(t => t.WorkstationID == workstationID && t.Station.CardAcceptorID == cardAcceptorID).SingleOrDefault();
                        if (terminal != null)
                        {
                            // The pump must be one of the terminal's loaded Pumps. For example,
                            // pump 3 on a terminal with pumps 1 and 2 falls through to
                            // UnknownPumpServer.
                            if (terminal.Pumps.Any(p => p.PumpNumber == pumpNumberInt))
                            {
                                if (!terminal.IsLoggedIn)
                                {
                                    Log.Socket.Debug($"[{ServerErrorCodes.LoggedOutServer.ToString()}] The operation failed because the terminal is not logged in.");
                                    result.Code = ((int)ServerErrorCodes.LoggedOutServer).ToString();
                                    return result;
                                }

                                SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workstationID);
                                if (sma != null)
                                {
                                    ReservePumpMessage res = new ReservePumpMessage();

                                    // The request is built outside the inner try, so an exception
                                    // from the builder reaches the outer catch and becomes
                                    // AcquirePumpError.
                                    string request = new AcquirePumpMessage().GenerateRequest(terminal, pumpNumberInt, Correlation_ID, null);
                                    try
                                    {
                                        new SocketManager().SendMessageSSL(sma.SSLStream, request);
                                    }
                                    catch (Exception e)
                                    {
                                        // On a failed send, the pool entry for this card acceptor
                                        // and workstation is disconnected before
                                        // ErrorSendingRequestToSMA is returned. If disconnecting
                                        // itself throws, the result is returned without that code.
                                        Log.Socket.Debug($"[{ServerErrorCodes.ErrorSendingRequestToSMA.ToString()}] There was an error when sending the ReservePump message to client: " + e);
                                        try
                                        {
                                            SiteMobileApplicationPoolSSL.Disconnect(cardAcceptorID, workstationID);
                                        }
                                        catch (Exception f)
                                        {
                                            Log.Socket.Error(f.Message);
                                            return result;
                                        }
                                        result.Code = ((int)ServerErrorCodes.ErrorSendingRequestToSMA).ToString();
                                        return result;
                                    }
                                    // A successful send returns the initial result with no Code
                                    // set.
                                    return result;
                                }
                                else
                                {
                                    Log.Socket.Debug($"[{ServerErrorCodes.SMANotFoundInSMAPool.ToString()}] The operation failed because the SMA was not found in SMA pool");
                                    result.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                                    return result;
                                }
                            }
                            Log.Socket.Debug($"[{ServerErrorCodes.UnknownPumpServer.ToString()}] The operation failed because the pump {pumpNumberInt} does not exist at this terminal.");
                            result.Code = ((int)ServerErrorCodes.UnknownPumpServer).ToString();
                            return result;
                        }
                        else
                        {
                            Log.Socket.Debug($"[{ServerErrorCodes.TerminalNotFound.ToString()}] The operation failed because the terminal does not exist in database.");
                            result.Code = ((int)ServerErrorCodes.TerminalNotFound).ToString();
                            return result;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Socket.Error(e.Message);
                    // Database and builder exceptions produce a fresh result with Status error.
                    // Here Code holds the enum member's name, whereas the other paths store its
                    // number.
                    return new ResponseStatus() { Code = ServerErrorCodes.AcquirePumpError.ToString(), Status = ResponseStatusEnum.error };
                }
            }
            else
            {
                Log.Socket.Debug($"[{ServerErrorCodes.UnknownPumpServer.ToString()}] The operation failed because the pump {pumpNumberInt} does not exist at this terminal.");
                result.Code = ((int)ServerErrorCodes.UnknownPumpServer).ToString();
                return result;
            }
        }
    }
}
