/*
 * Manages indoor pump reservations, each stored as a TransactionActiveStatus row, and opens a
 * fresh MPPAEntities context on every call. App users are keyed by userId, and third parties by
 * the ThirdParty and CardAcceptorId pair. The create methods first require a station with a
 * logged-in "Indoor" terminal. They then either hand back a reservation made within the last
 * minute and register a timeout timer, or write a new INDOOR_RESERVED row with a request ID and a
 * random 15-character match code. The third-party flow also writes a STARTED Transaction linked
 * through TransactionGuid, and the abort methods undo the reservation and the linked transaction.
 * Errors are logged through Log.Socket and become failure codes or are swallowed.
 */
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.datamodel;
using log4net.Core;
using System;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.Assets;

namespace com.selvenex.services.mppa.core.WCFServices
{
    /// <summary>
    /// Holds no instance state, so calls share data only through the database and the timer pools,
    /// which are reached through their type names.
    /// </summary>
    public class ReserveIndoorService
    {

        /// <summary>
        /// Removes the user's reservation and marks the transaction that shares its match code as
        /// ABORTED, clearing its TotalAmount. Both changes commit in one SaveChanges. The method
        /// returns nothing, so the caller cannot tell whether a row was found or whether saving
        /// failed.
        /// </summary>
        public void AbortTransaction(string userId)
        {
            using (var mppaEntities = new MPPAEntities())
            {
                try
                {
                    // If more than one reservation row has this UserId, SingleOrDefault throws and
                    // the catch below only logs it, so nothing is removed.
                    TransactionActiveStatu activeTransaction = mppaEntities.TransactionActiveStatus.SingleOrDefault(t => t.UserId == userId);
                    if (activeTransaction != null)
                    {
                        mppaEntities.TransactionActiveStatus.Remove(activeTransaction);
                        // The reservation and its Transaction are linked here by
                        // TransactionMatchCode. If several transactions share the code, only the
                        // first is aborted.
                        var transaction = mppaEntities.Transactions.Where(x => x.TransactionMatchCode == activeTransaction.TransactionMatchCode).FirstOrDefault();
                        if (transaction != null)
                        {
                            transaction.TotalAmount = null;
                            transaction.Status = TransactionStatusEnum.ABORTED.ToString();
                        }
                    }
                    // When no reservation matched, there are no pending changes and this saves
                    // nothing.
                    mppaEntities.SaveChanges();

                }
                catch (Exception ex)
                {
                    Log.Socket.Error("There was an error. " + ex.Message);
                }
            }
        }
        /// <summary>
        /// The third-party counterpart deletes the linked Transaction instead of marking it
        /// ABORTED. It does so only while that transaction is still STARTED, so transactions that
        /// have moved further are left untouched.
        /// </summary>
        public void AbortTransactionForThirdParty(string ThirdParty, string CardAcceptorId)
        {
            using (var mppaEntities = new MPPAEntities())
            {
                try
                {
                    TransactionActiveStatu activeTransaction = mppaEntities.TransactionActiveStatus.
                        SingleOrDefault(t => t.ThirdParty == ThirdParty && t.CardAcceptorID == CardAcceptorId);
                    if (activeTransaction != null)
                    {
                        // The link here is the reservation's TransactionGuid rather than the match
                        // code used in AbortTransaction.
                        var transaction = mppaEntities.Transactions.Where(x => x.Guid == activeTransaction.TransactionGuid
                        && x.Status == "STARTED").FirstOrDefault();
                        if (transaction != null)
                        {
                            mppaEntities.Transactions.Remove(transaction);
                        }
                        // The reservation is removed whether or not a STARTED transaction was
                        // found.
                        mppaEntities.TransactionActiveStatus.Remove(activeTransaction);
                    }
                    mppaEntities.SaveChanges();
                }
                catch (Exception ex)
                {
                    Log.Socket.Error("There was an error. " + ex.Message);
                }
            }
        }
        /// <summary>
        /// On success this returns Code "000" with the reservation's match code. It returns
        /// INDOOR_RESERVATION_STATION_FULL when no eligible station matches, and
        /// INDOOR_RESERVATION_DEFAULT when saving fails or any exception reaches the outer catch.
        /// </summary>
        public IndoorResponseStatus CreateIndoorTransaction(string userId, string CardAcceptorId, string stationGuid)
        {
            IndoorResponseStatus response = new IndoorResponseStatus();
            response.Status = ResponseStatusEnum.failure;
            try
            {
                using (var mppaEntities = new MPPAEntities())
                {
                    // Find returns null for an unknown userId, and the later user.Id and
                    // user.Sessions accesses would then throw into the outer catch, giving the
                    // DEFAULT code.
                    var user = mppaEntities.AspNetUsers.Find(userId);
                    // The station must match both CardAcceptorId and stationGuid and have at least
                    // one terminal that is logged in with EnviromentInUse "Indoor". Failing that,
                    // the else branch reports the station as full.
                    var station = mppaEntities.Stations.Where(x => x.Terminals.Any(y => y.IsLoggedIn && y.EnviromentInUse == "Indoor") && x.CardAcceptorID == CardAcceptorId && x.Guid == new Guid(stationGuid)).FirstOrDefault();
                    if (station != null)
                    {
                        // Any reservation of this user that is not RECEIPT_RECEIVED or COMPLETED
                        // counts as open, whatever station it was made at.
                        TransactionActiveStatu activeTransaction = mppaEntities.TransactionActiveStatus.Where(x => x.Status != "RECEIPT_RECEIVED" && x.Status != "COMPLETED" &&
                        x.UserId == userId).FirstOrDefault();
                        if (activeTransaction != null)
                        {
                            //checkeamos si esta antigua la transaccion y hay que cpnsiderarla abortada
                            if ((DateTime.UtcNow - activeTransaction.ReservePumpRequestTime.Value).TotalMinutes <= 1 && activeTransaction.Status != "ABORTED")
                            {
                                response.Status = ResponseStatusEnum.success;
                                // The user id is registered in CardTransactionTimeoutTimerPool
                                // with the configured timeout. The response carries the existing
                                // match code, so the client keeps the same code it already had.
                                CardTransactionTimeoutTimerPool.AddElement(user.Id, GeneralSettings.CardTransactionTimeoutInSeconds);
                                return new IndoorResponseStatus() { Status = ResponseStatusEnum.success, Code = "000", TransactionMatchCode = activeTransaction.TransactionMatchCode };
                            }
                            else
                            {
                                //Borramos la anterior transaccion de reserva.
                                mppaEntities.TransactionActiveStatus.Remove(activeTransaction);
                                // The stale row's removal is only staged, so it commits in the
                                // same SaveChanges as the new row. If saving fails, the old
                                // reservation stays.
                                DateTime dateTime = DateTime.UtcNow;
                                int requestID = 0;
                                // Users with a non-empty MandatorGuid get a request ID generated
                                // per user. Otherwise the ID comes from the mandator of the first
                                // station with this CardAcceptorID, looked up without the terminal
                                // filter.
                                if (user.MandatorGuid != Guid.Empty)
                                {
                                    requestID = IdGenerator.GetNewRequestIdByUserId(user.Id);
                                }
                                else
                                {
                                    var station1 = mppaEntities.Stations.Where(x => x.CardAcceptorID == CardAcceptorId).FirstOrDefault();

                                    requestID = IdGenerator.GetNewRequestIdByMandatorGuid(station1.MandatorGuid.ToString());
                                }
                                // The new reservation starts as INDOOR_RESERVED with both
                                // timestamps equal. Its AID comes from the user's first session
                                // not flagged ComesFromWebsite. A user with no such session makes
                                // FirstOrDefault return null and .AID throw into the outer catch.
                                var ActiveTransaction = new TransactionActiveStatu()
                                {
                                    UserId = user.Id,
                                    ReservePumpRequestID = requestID,
                                    Guid = Guid.NewGuid(),
                                    ReservePumpRequestTime = dateTime,
                                    LastMessageTime = dateTime,
                                    CardAcceptorID = CardAcceptorId,
                                    Status = TransactionStatusEnum.INDOOR_RESERVED.ToString(),
                                    TransactionMatchCode = RandomSTACString(),
                                    AID = user.Sessions.Where(x => x.ComesFromWebsite == false).FirstOrDefault().AID
                                };
                                mppaEntities.TransactionActiveStatus.Add(ActiveTransaction);
                                try
                                {
                                    // A save failure in this replacement branch reports
                                    // ResponseStatusEnum.error. The branch for a user with no open
                                    // reservation reports failure with the same code.
                                    mppaEntities.SaveChanges();
                                    return new IndoorResponseStatus() { Status = ResponseStatusEnum.success, Code = "000", TransactionMatchCode = ActiveTransaction.TransactionMatchCode };
                                }
                                catch (Exception ex)
                                {
                                    Log.Socket.Error("Error saving the active transaction. " + ex.Message);
                                    return new IndoorResponseStatus() { Code = ((int)WSCodeEnum.INDOOR_RESERVATION_DEFAULT).ToString(), Status = ResponseStatusEnum.error };
                                }
                            }
                        }
                        else
                        {
                            // With no open reservation, the same request-ID and row-building steps
                            // run, but nothing is removed first.
                            DateTime dateTime = DateTime.UtcNow;
                            int requestID = 0;
                            if (user.MandatorGuid != Guid.Empty)
                            {
                                requestID = IdGenerator.GetNewRequestIdByUserId(user.Id);
                            }
                            else
                            {
                                var station1 = mppaEntities.Stations.Where(x => x.CardAcceptorID == CardAcceptorId).FirstOrDefault();

                                requestID = IdGenerator.GetNewRequestIdByMandatorGuid(station1.MandatorGuid.ToString());
                            }
                            var ActiveTransaction = new TransactionActiveStatu()
                            {
                                UserId = user.Id,
                                ReservePumpRequestID = requestID,
                                Guid = Guid.NewGuid(),
                                ReservePumpRequestTime = dateTime,
                                LastMessageTime = dateTime,
                                CardAcceptorID = CardAcceptorId,
                                Status = TransactionStatusEnum.INDOOR_RESERVED.ToString(),
                                TransactionMatchCode = RandomSTACString(),
                                AID = user.Sessions.Where(x => x.ComesFromWebsite == false).FirstOrDefault().AID
                            };
                            mppaEntities.TransactionActiveStatus.Add(ActiveTransaction);
                            try
                            {
                                mppaEntities.SaveChanges();
                                return new IndoorResponseStatus() { Status = ResponseStatusEnum.success, Code = "000", TransactionMatchCode = ActiveTransaction.TransactionMatchCode };
                            }
                            catch (Exception ex)
                            {
                                Log.Socket.Error("Error saving the active transaction. " + ex.Message);
                                return new IndoorResponseStatus() { Code = ((int)WSCodeEnum.INDOOR_RESERVATION_DEFAULT).ToString(), Status = ResponseStatusEnum.failure };
                            }
                        }
                    }
                    else
                        return new IndoorResponseStatus() { Code = ((int)WSCodeEnum.INDOOR_RESERVATION_STATION_FULL).ToString(), Status = ResponseStatusEnum.failure };
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error(ex.Message);
                return new IndoorResponseStatus() { Code = ((int)WSCodeEnum.INDOOR_RESERVATION_DEFAULT).ToString(), Status = ResponseStatusEnum.failure };
            }
        }
        /// <summary>
        /// This mirrors CreateIndoorTransaction for a third party identified by ThirdParty and
        /// CardAcceptorId, with no user. The request ID always comes from the station's mandator.
        /// Each new reservation is paired with a new Transaction in STARTED, linked by
        /// TransactionGuid and the shared match code.
        /// </summary>
        public IndoorResponseStatus CreateIndoorTransactionForThirdParty(string ThirdParty, string CardAcceptorId, string stationGuid)
        {
            IndoorResponseStatus response = new IndoorResponseStatus();
            response.Status = ResponseStatusEnum.failure;
            try
            {
                using (var mppaEntities = new MPPAEntities())
                {
                    var station = mppaEntities.Stations.Where(x => x.Terminals.Any(y => y.IsLoggedIn && y.EnviromentInUse == "Indoor") && x.CardAcceptorID == CardAcceptorId && x.Guid == new Guid(stationGuid)).FirstOrDefault();
                    if (station != null)
                    {
                        // An open reservation is looked up per ThirdParty at this CardAcceptorID,
                        // so one third party can hold separate reservations at different
                        // acceptors.
                        TransactionActiveStatu activeTransaction = mppaEntities.TransactionActiveStatus.Where(x => x.Status != "RECEIPT_RECEIVED" && x.Status != "COMPLETED" &&
                        x.CardAcceptorID == CardAcceptorId && x.ThirdParty == ThirdParty).FirstOrDefault();
                        if (activeTransaction != null)
                        {


                            //checkeamos si esta antigua la transaccion y hay que cpnsiderarla abortada
                            if ((DateTime.UtcNow - activeTransaction.ReservePumpRequestTime.Value).TotalMinutes <= 1 && activeTransaction.Status != "ABORTED")
                            {
                                response.Status = ResponseStatusEnum.success;
                                // The timeout timer is keyed by the acceptor and third-party pair,
                                // since there is no user id.
                                CardTransactionThirdPartyTimeoutTimerPool.AddElement(CardAcceptorId,
                                    ThirdParty, GeneralSettings.CardTransactionTimeoutInSeconds);
                                return new IndoorResponseStatus() { Status = ResponseStatusEnum.success, Code = "000", TransactionMatchCode = activeTransaction.TransactionMatchCode };
                            }
                            else
                            {
                                // Before the stale reservation is replaced, its transaction is
                                // deleted if it is still STARTED. This keeps a replaced
                                // reservation from leaving an open Transaction behind.
                                // Transactions in other states stay.
                                if (activeTransaction.TransactionGuid.HasValue)
                                {
                                    var transaction = mppaEntities.Transactions.Where(t => t.Guid == activeTransaction.TransactionGuid
                                && t.Status == "STARTED").FirstOrDefault();
                                    if (transaction != null)
                                    {
                                        mppaEntities.Transactions.Remove(transaction);
                                    }
                                }
                                //Borramos la anterior transaccion de reserva.
                                mppaEntities.TransactionActiveStatus.Remove(activeTransaction);
                                DateTime dateTime = DateTime.UtcNow;
                                var requestID = 0;
                                // This lookup repeats the CardAcceptorID match without the
                                // logged-in-terminal filter. Because the station above already
                                // matched this CardAcceptorID, a row is found here.
                                var station1 = mppaEntities.Stations.Where(x => x.CardAcceptorID == CardAcceptorId).FirstOrDefault();
                                requestID = IdGenerator.GetNewRequestIdByMandatorGuid(station1.MandatorGuid.ToString());
                                var ActiveTransaction = new TransactionActiveStatu()
                                {
                                    ReservePumpRequestID = requestID,
                                    Guid = Guid.NewGuid(),
                                    ReservePumpRequestTime = dateTime,
                                    LastMessageTime = dateTime,
                                    CardAcceptorID = CardAcceptorId,
                                    Status = TransactionStatusEnum.INDOOR_RESERVED.ToString(),
                                    TransactionMatchCode = RandomSTACString(),
                                    ThirdParty = ThirdParty,
                                };
                                // The companion transaction records the third party as
                                // ExternalCustomer and shares the reservation's match code.
                                // Encrypted PIN, odometer and card id are carried over from the
                                // replaced reservation when it had them.
                                var transaction2 = new Transaction();
                                transaction2.Guid = Guid.NewGuid();
                                transaction2.StartDateTime = DateTime.UtcNow;
                                transaction2.Status = "STARTED";
                                transaction2.ExternalCustomer = ThirdParty;
                                transaction2.TransactionMatchCode = ActiveTransaction.TransactionMatchCode;
                                transaction2.AuthorizedAmount = ActiveTransaction.AuthorizedAmount;
                                if (activeTransaction.EncryptedPIN != null)
                                    transaction2.EncryptedPIN = activeTransaction.EncryptedPIN;
                                if (activeTransaction.Odometer != null)
                                    transaction2.Odometer = activeTransaction.Odometer;
                                if (activeTransaction.CardId != null)
                                    transaction2.CardId = activeTransaction.CardId;
                                // This link is what AbortTransactionForThirdParty and the
                                // stale-replacement step above use to find the STARTED
                                // transaction.
                                ActiveTransaction.TransactionGuid = transaction2.Guid;

                                // Both rows are only added to the context, so the transaction and
                                // the reservation commit together or not at all.
                                mppaEntities.Transactions.Add(transaction2);
                                mppaEntities.TransactionActiveStatus.Add(ActiveTransaction);
                                try
                                {
                                    mppaEntities.SaveChanges();
                                    return new IndoorResponseStatus() { Status = ResponseStatusEnum.success, Code = "000", TransactionMatchCode = ActiveTransaction.TransactionMatchCode };
                                }
                                catch (Exception ex)
                                {
                                    Log.Socket.Error("Error saving the active transaction. " + ex.Message);
                                    return new IndoorResponseStatus() { Code = ((int)WSCodeEnum.INDOOR_RESERVATION_DEFAULT).ToString(), Status = ResponseStatusEnum.error };
                                }
                            }
                        }
                        else
                        {
                            // With no open reservation, a fresh reservation and its STARTED
                            // companion transaction are built in the same way, but nothing is
                            // deleted first.
                            DateTime dateTime = DateTime.UtcNow;
                            var requestID = 0;
                            var station1 = mppaEntities.Stations.Where(x => x.CardAcceptorID == CardAcceptorId).FirstOrDefault();
                            requestID = IdGenerator.GetNewRequestIdByMandatorGuid(station1.MandatorGuid.ToString());
                            var ActiveTransaction = new TransactionActiveStatu()
                            {
                                ReservePumpRequestID = requestID,
                                Guid = Guid.NewGuid(),
                                ReservePumpRequestTime = dateTime,
                                LastMessageTime = dateTime,
                                CardAcceptorID = CardAcceptorId,
                                Status = TransactionStatusEnum.INDOOR_RESERVED.ToString(),
                                TransactionMatchCode = RandomSTACString(),
                                ThirdParty = ThirdParty,
                            };
                            // The companion transaction gets its own Guid, which is stored on the
                            // reservation as TransactionGuid before saving.
                            var transaction2 = new Transaction();
                            transaction2.Guid = Guid.NewGuid();
                            transaction2.StartDateTime = DateTime.UtcNow;
                            transaction2.Status = "STARTED";
                            transaction2.ExternalCustomer = ThirdParty;
                            transaction2.TransactionMatchCode = ActiveTransaction.TransactionMatchCode;
                            if (activeTransaction?.EncryptedPIN != null)
                                transaction2.EncryptedPIN = activeTransaction.EncryptedPIN;
                            if (activeTransaction?.Odometer != null)
                                transaction2.Odometer = activeTransaction.Odometer;
                            if (activeTransaction?.CardId != null)
                                transaction2.CardId = activeTransaction.CardId;
                            ActiveTransaction.TransactionGuid = transaction2.Guid;

                            mppaEntities.Transactions.Add(transaction2);
                            // Saving here commits the new reservation and its transaction in one
                            // call. A failure is logged and reported with the DEFAULT code and
                            // status failure.
                            mppaEntities.TransactionActiveStatus.Add(ActiveTransaction);
                            try
                            {
                                mppaEntities.SaveChanges();
                                return new IndoorResponseStatus() { Status = ResponseStatusEnum.success, Code = "000", TransactionMatchCode = ActiveTransaction.TransactionMatchCode };
                            }
                            catch (Exception ex)
                            {
                                Log.Socket.Error("Error saving the active transaction. " + ex.Message);
                                return new IndoorResponseStatus() { Code = ((int)WSCodeEnum.INDOOR_RESERVATION_DEFAULT).ToString(), Status = ResponseStatusEnum.failure };
                            }
                        }
                    }
                    else
                        return new IndoorResponseStatus() { Code = ((int)WSCodeEnum.INDOOR_RESERVATION_STATION_FULL).ToString(), Status = ResponseStatusEnum.failure };
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error(ex.Message);
                return new IndoorResponseStatus() { Code = ((int)WSCodeEnum.INDOOR_RESERVATION_DEFAULT).ToString(), Status = ResponseStatusEnum.failure };
            }
        }
        /// <summary>
        /// Builds a 15-character match code from a 36-symbol alphabet of capital letters and
        /// digits, using a cryptographic generator. Existing codes are not checked for collisions;
        /// there are 36^15 possible codes.
        /// </summary>
        private static string RandomSTACString()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var result = new char[15];
            using (var rng = new RNGCryptoServiceProvider())
            {
                var buffer = new byte[4];
                for (int i = 0; i < result.Length; i++)
                {
                    rng.GetBytes(buffer);
                    // Four fresh random bytes are read as an unsigned integer and reduced modulo
                    // 36 to pick each character. For example, a value of 100 gives 100 % 36 = 28,
                    // which is chars[28], the digit '2'.
                    result[i] = chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)];
                }
            }
            return new string(result);
        }

    }
}
