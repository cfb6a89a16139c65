/*
 * Goes through every row of the active transaction status table and decides, row by row, whether
 * to delete it, leave it, restart a timeout timer for the time still left, or move it into the
 * not-finalized status table. Rows still at the pump reservation stage are deleted. Started or
 * trigger-pulled rows are measured against the card financial advice timeout, counted from the
 * mobile auth response time. Completed rows are measured against the receipt timeout, counted from
 * the card financial advice response time. Both checks use the single database context opened by
 * the cleanup method, and removals and inserts are saved through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;

namespace com.selvenex.services.mppa.core.SocketServer.Helpers
{
    public class TransactionStatusManager
    {
        /// <summary>
        /// Errors are only logged, never rethrown. A failure on one record is caught inside the
        /// loop and the next record is processed. A failure opening the context or loading the
        /// table ends the run.
        /// </summary>
        public void CleanupTransactionActiveStatus()
        {
            Log.Socket.Debug("Started the TransactionStatusActive cleanup process.");
            try
            {
                using (var db = new MPPAEntities())
                {
                    // ToList loads every row up front, so removing rows and calling SaveChanges
                    // inside the loop changes the tracked set, not the list being iterated.
                    List<TransactionActiveStatu> activeTransactionsList = db.TransactionActiveStatus.ToList();
                    Log.Socket.Debug(string.Format("Found {0} records in TransactionActiveStatus tabe to be processed.", activeTransactionsList.Count));

                    foreach (var activeT in activeTransactionsList)
                    {
                        Log.Socket.Debug(string.Format("Started processing status for transaction with guid = '{0}'.", activeT.TransactionGuid));

                        try
                        {
                            // Enum.Parse throws for an unknown name, and the per-record catch logs
                            // it. A numeric string such as "99" parses without error to an
                            // undefined value; IsDefined rejects it, so the else branch throws
                            // instead.
                            TransactionStatusEnum tStatus = (TransactionStatusEnum)Enum.Parse(typeof(TransactionStatusEnum), activeT.Status);
                            if (Enum.IsDefined(typeof(TransactionStatusEnum), tStatus))
                            {
                                // Statuses not listed here, and the two cases that only break,
                                // leave the row untouched for this run.
                                switch (tStatus)
                                {
                                    case TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE:
                                    case TransactionStatusEnum.PUMP_RESERVED:
                                        // Deleting a reservation-stage row is saved at once, so
                                        // each removal is committed on its own rather than at the
                                        // end of the loop.
                                        db.TransactionActiveStatus.Remove(activeT);
                                        db.SaveChanges();
                                        break;
                                    case TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE:
                                        break;
                                    case TransactionStatusEnum.STARTED:
                                    case TransactionStatusEnum.TRIGGER_PULLED:
                                        CheckTransactionWithStatusStarted(activeT, db);
                                        break;
                                    case TransactionStatusEnum.COMPLETED:
                                        CheckTransactionWithStatusCompleted(activeT, db);
                                        break;
                                    case TransactionStatusEnum.RECEIPT_RECEIVED:
                                        break;
                                }
                            }
                            else
                                throw new Exception(string.Format("Could not parse the Status with value = {0} to TransactionStatusEnum.", activeT.Status));
                        }
                        catch (Exception ex)
                        {
                            Log.Socket.Error("Error while processing the TransactionActiveStatus record: " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("Error at cleanup: " + ex.ToString());
            }

            Log.Socket.Debug("Finished the TransactionStatusActive cleanup process.");
        }


        private void CheckTransactionWithStatusStarted(TransactionActiveStatu activeT, MPPAEntities db)
        {
            if (activeT.MobileAuthResponseTime != null)
            {
                var CardFinancialAdviceTimeout = GeneralSettings.CardFinancialAdviceTimeoutInSeconds;
                // Remaining time is the response time plus the timeout minus the current UTC time,
                // so the stored time is read as UTC. For example, a response at 10:00:00 with a
                // 300 s timeout, checked at 10:03:20, leaves 100 s; checked at 10:06:00 it gives
                // -60 and the row is moved. Convert.ToInt32 rounds to the nearest second, so under
                // half a second left becomes 0 and counts as expired.
                var SecondsToCardFinancialAdviceTimeout = Convert.ToInt32((((DateTime)activeT.MobileAuthResponseTime).AddSeconds((int)CardFinancialAdviceTimeout) - DateTime.UtcNow).TotalSeconds);
                if (SecondsToCardFinancialAdviceTimeout > 0)
                {
                    Log.Socket.Debug("CARD_FINANCIAL_ADVICE timer has not expired. Initializing the timer with the remaining time...");
                    // A null TransactionGuid is passed as Guid.Empty. The timer gets only the
                    // seconds still left, not the full timeout.
                    TransactionTimeoutTimerPool.AddElement(activeT.TransactionGuid ?? Guid.Empty, SecondsToCardFinancialAdviceTimeout, TransactionMessages.CARD_FINANCIAL_ADVICE);
                }
                else
                {
                    Log.Socket.Debug("CARD_FINANCIAL_ADVICE timer expired. Moving status to TransactionNotFinalizedStatus table.");
                    // The copy is added and the original removed in the same context, and a single
                    // SaveChanges writes both.
                    var tnn = CopyActiveTransactionToTransactionNotFinalized(activeT);

                    db.TransactionNotFinalizedStatus.Add(tnn);
                    db.TransactionActiveStatus.Remove(activeT);
                    db.SaveChanges();

                    Log.Socket.Debug("The status was moved to TransactionNotFinalizedStatus table.");
                }
            }
            else
                Log.Socket.Debug(string.Format("Transaction '{0}' is started but the MobileAuthResponseTime is null in database.", activeT.Guid));
        }


        /// <summary>
        /// Same pattern as the started check, but measured from CardFinancialAdviceResponseTime
        /// against the receipt timeout, and restarting a RECEIPT timer. A row without that time is
        /// only logged.
        /// </summary>
        private void CheckTransactionWithStatusCompleted(TransactionActiveStatu activeT, MPPAEntities db)
        {
            if (activeT.CardFinancialAdviceResponseTime != null)
            {
                var ReceiptTimout = GeneralSettings.ReceiptTimeoutInSeconds;
                // For example, an advice response at 12:00:00 with a 600 s receipt timeout,
                // checked at 12:04:00, leaves 360 s for the timer; checked at 12:11:00 it gives
                // -60 and the row is moved.
                var SecondsToReceiptTimeout = Convert.ToInt32((((DateTime)activeT.CardFinancialAdviceResponseTime).AddSeconds((int)ReceiptTimout) - DateTime.UtcNow).TotalSeconds);
                if (SecondsToReceiptTimeout > 0)
                {
                    Log.Socket.Debug("RECEIPT timer has not expired. Initializing the timer with the remaining time...");
                    TransactionTimeoutTimerPool.AddElement(activeT.TransactionGuid ?? Guid.Empty, SecondsToReceiptTimeout, TransactionMessages.RECEIPT);
                }
                else
                {
                    Log.Socket.Debug("RECEIPT timer expired. Moving status to TransactionNotFinalizedStatus table.");
                    var tnn = CopyActiveTransactionToTransactionNotFinalized(activeT);

                    db.TransactionNotFinalizedStatus.Add(tnn);
                    db.TransactionActiveStatus.Remove(activeT);
                    db.SaveChanges();

                    Log.Socket.Debug("The status was moved to TransactionNotFinalizedStatus table.");
                }
            }
            else
                Log.Socket.Debug(string.Format("Transaction '{0}' was finalized but the CardFinancialAdviceResponseTime is null in database.", activeT.Guid));
        }


        /// <summary>
        /// Copy the values from TransactionActiveStatus (activeTransaction) to a new TransactionNotFinalizedStatus object.
        /// </summary>
        /// <param name="activeTransaction"></param>
        /// <returns></returns>
        private TransactionNotFinalizedStatu CopyActiveTransactionToTransactionNotFinalized(TransactionActiveStatu activeTransaction)
        {
            // The new object gets a fresh Guid of its own but keeps the original TransactionGuid,
            // so the moved row can still be matched to its transaction.
            var tnn = new TransactionNotFinalizedStatu();

            tnn.Guid = Guid.NewGuid();
            tnn.ReservePumpRequestID = activeTransaction.ReservePumpRequestID;
            tnn.MobileAuthRequestID = activeTransaction.MobileAuthRequestID;
            tnn.Status = activeTransaction.Status;
            tnn.PumpNumber = activeTransaction.PumpNumber;
            tnn.CardAcceptorID = activeTransaction.CardAcceptorID;
            tnn.WorkstationID = activeTransaction.WorkstationID;
            tnn.ReservePumpRequestTime = activeTransaction.ReservePumpRequestTime;
            tnn.ReservePumpResponseTime = activeTransaction.ReservePumpResponseTime;
            tnn.MobileAuthRequestTime = activeTransaction.MobileAuthRequestTime;
            tnn.MobileAuthResponseTime = activeTransaction.MobileAuthResponseTime;
            tnn.TriggerPullRequestTime = activeTransaction.TriggerPullRequestTime;
            tnn.TriggerPullResponseTime = activeTransaction.TriggerPullResponseTime;
            tnn.CardFinancialAdviceRequestTime = activeTransaction.CardFinancialAdviceRequestTime;
            tnn.CardFinancialAdviceResponseTime = activeTransaction.CardFinancialAdviceResponseTime;
            tnn.OutputRequestTime = activeTransaction.OutputRequestTime;
            tnn.OutputResponseTime = activeTransaction.OutputResponseTime;
            tnn.LastMessageTime = activeTransaction.LastMessageTime;
            tnn.UserId = activeTransaction.UserId;
            tnn.TransactionGuid = activeTransaction.TransactionGuid;
            tnn.ThirdParty = activeTransaction.ThirdParty;
            // The CeW fields are copied, and ExternalCustomer is set, only when CeWTransactionID
            // is present; otherwise they keep their defaults.
            if (activeTransaction.CeWTransactionID != null)
            {
                tnn.CeWTransactionID = activeTransaction.CeWTransactionID;
                tnn.ExternalCustomer = "CarEWallet";
                tnn.CeWVehicleID = activeTransaction.CeWVehicleID;
                tnn.CeWFuelType = activeTransaction.CeWFuelType;
            }
            return tnn;
        }
    }
}
