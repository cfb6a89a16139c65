/*
 * Handles a trigger-pull request from a device. It checks the acceptor ID, the request ID and the
 * reference number, resolves the terminal, and finds the matching active transaction. If that
 * transaction has no financial advice time yet and the pooled mobile-app entry for the terminal is
 * bound to this same socket, the transaction is marked as trigger-pulled and given timestamps. The
 * outcome goes only into Result, and an early return leaves Result as it stands at that moment.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Sockets;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.DeviceMessages
{
    public class TriggerPullMessage : EventMessage
    {
        public TriggerPullMessage(DeviceRequest deviceRequest)
            : base(deviceRequest)
        {
        }

        public override void HandleRequestOperation(Socket socket)
        {
            Log.Socket.Debug("Started processing TrigerPull request message.");

            // A new Result on each call keeps values from an earlier request out of this reply,
            // and every exit path below writes into this object.
            Result = new Result();

            if (DeviceRequest.CardAcceptorID == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing.";
                return;
            }

            int requestID;
            // A non-numeric RequestID such as "abc" fails the request before any database work
            // starts.
            if (!int.TryParse(DeviceRequest.RequestID, out requestID))
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = $"RequestID {DeviceRequest.RequestID} can not be parsed into int";
                Log.Socket.Error($"RequestID {DeviceRequest.RequestID} can not be parsed into int");
                return;
            }

            int referenceNumber;
            if (!ValidateReferenceNumber(DeviceRequest.ReferenceNumber, out referenceNumber))
                return;

            bool success = true;
            Terminal terminal;
            // One context serves both the terminal lookup and the transaction update, so
            // SaveChanges persists changes to the tracked transaction entity; the context is
            // disposed even on the early returns inside this block.
            using (MPPAEntities context = new MPPAEntities())
            {
                terminal = CheckTerminal(DeviceRequest.WorkstationID, DeviceRequest.CardAcceptorID, context);
                if (terminal == null)
                    return;

                SessionClass session = new SessionClass(context);
                // A row matches only if all three conditions hold, and the workstation and
                // acceptor values come from the resolved terminal, not from the raw request; if
                // several rows match, FirstOrDefault takes one of them.
                var transAct = context.TransactionActiveStatus
                    .Where(a => a.MobileAuthRequestID == referenceNumber
                        && a.WorkstationID == terminal.WorkstationID
                        && a.CardAcceptorID == terminal.Station.CardAcceptorID).FirstOrDefault();

                if (transAct == null)
                {
                    success = false;
                    var msg = $"The ReferenceNumber could not associated with any message within currently active transactions.";
                    Log.Socket.Debug(msg);
                    Result.ActionCodeText = msg;
                }
                else if (transAct.CardFinancialAdviceRequestTime != null)
                {
                    // Once a financial advice time is recorded, the trigger pull is refused and
                    // the transaction row is left unchanged.
                    success = false;
                    Result.ActionCodeText = $"TriggerPull request not permited. Transaction with Guid {transAct.Guid} has already received a CardFinancialRequest.";
                    Log.Socket.Debug($"TriggerPull request not permited. Transaction with Guid {transAct.Guid} has already received a CardFinancialRequest.");
                }
                else
                {
                    //Check if terminal is logged in on another socket
                    var siteMobileApp = SiteMobileApplicationPoolSSL.Get(DeviceRequest.CardAcceptorID, DeviceRequest.WorkstationID);
                    if (siteMobileApp != null)
                    {
                        // This is a reference comparison, so a live entry on a different socket
                        // fails the request with no ActionCodeText, and the response time is not
                        // stamped.
                        if (siteMobileApp.Socket != socket)
                        {
                            Result.OverallResult = RequestResultType.Failure;
                            Log.Socket.Debug($"SMA with WorkstationID {DeviceRequest.WorkstationID} and CardAcceptorID = {DeviceRequest.CardAcceptorID} is already logged in on another socket.");
                            return;
                        }

                        // LastMessageTime takes the request time, and this first SaveChanges
                        // persists the new status before the response timestamp is written.
                        transAct.TriggerPullRequestTime = DateTime.UtcNow;
                        transAct.LastMessageTime = transAct.TriggerPullRequestTime;
                        transAct.Status = TransactionStatusEnum.TRIGGER_PULLED.ToString();
                        context.SaveChanges();
                        success = true;
                        Log.Socket.Debug("The status of the current transaction has been succesfully updated.");
                        Log.Socket.Debug("The TriggerPull request was successfull.");
                    }
                    else
                    {
                        success = false;
                        // Action code 949 is set only in this branch, which covers a terminal that
                        // has no pooled mobile-app entry.
                        Result.ActionCode = "949";
                        Result.ActionCodeText = "Terminal is not logged in.";
                        Log.Socket.Debug($"The terminal with WorkStatioID = {DeviceRequest.WorkstationID} is not logged in.");
                    }

                    // Runs after a successful update and also after the not-logged-in branch, so
                    // LastMessageTime ends up as the response time in both cases.
                    transAct.TriggerPullResponseTime = DateTime.UtcNow;
                    transAct.LastMessageTime = transAct.TriggerPullResponseTime;
                    context.SaveChanges();
                }
            }

            Log.Socket.Debug("Finished processing TrigerPull request message.");

            // The early returns skip this line, so it maps the flag only for the paths that reach
            // the end of the method.
            Result.OverallResult = success ? RequestResultType.Success : RequestResultType.Failure;
        }
    }
}
