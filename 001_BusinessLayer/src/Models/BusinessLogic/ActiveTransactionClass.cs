/*
 * Reads and updates rows of the active transaction status table, plus one lookup in the
 * transaction table. Rows can be found by user, by card acceptor, workstation and pump, or by
 * transaction Guid and third party. The class builds its own UnitOfWork over a new MPPAEntities
 * context, so it does not share a context with the classes that take one in their constructor. The
 * two save methods catch and log errors to the socket logger and do not rethrow them.
 */
using System;
using System.Linq;
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;

namespace com.selvenex.services.mppa.businessLayer.Models.BusinessLogic
{
    public class ActiveTransactionClass
    {
        private UnitOfWork _unitOfWork;
        /// <summary>
        /// Each instance opens its own context; entities from other contexts are not shared with
        /// it.
        /// </summary>
        public ActiveTransactionClass()
        {
            _unitOfWork = new UnitOfWork(new MPPAEntities());
        }

        public TransactionActiveStatu GetActiveTransactionByUserId(string userId)
        {            
            // SingleOrDefault returns null when the user has no row and throws if the user has
            // more than one.
            TransactionActiveStatu transaction = _unitOfWork.ActiveTransactionStatus.GetAll().Where(x => x.UserId == userId).SingleOrDefault();
            return transaction;
        }

        public TransactionActiveStatu GetActiveTransactionByPopInfo(string CardAcceptorId, string worksStationId, string pumpNumber)
        {
            // The pump number arrives as text; int.Parse turns "07" into 7 and throws
            // FormatException on text that is not a number.
            int PumpNumber = int.Parse(pumpNumber);
            TransactionActiveStatu transaction = _unitOfWork.ActiveTransactionStatus.GetAll().Where(x => x.CardAcceptorID == CardAcceptorId && x.WorkstationID == worksStationId && x.PumpNumber == PumpNumber).SingleOrDefault();
            return transaction;
        }

        public TransactionActiveStatu SaveMobileRequestId(TransactionActiveStatu activeTransaction)
        {
            try
            {
                // The row is matched on both user and reserve-pump request id; if none matches,
                // the assignment below throws on null, and that error is caught and logged like a
                // failed save.
                TransactionActiveStatu transaction = _unitOfWork.ActiveTransactionStatus.GetAll().Where(x => x.UserId == activeTransaction.UserId && x.ReservePumpRequestID == activeTransaction.ReservePumpRequestID).SingleOrDefault();
                transaction.MobileAuthRequestID = activeTransaction.MobileAuthRequestID;
                _unitOfWork.Save();
            }
            catch (Exception ex)
            {
                Log.Socket.Error(ex.Message);
            }
            // The input object is returned whether or not the save worked, so callers cannot use
            // the return value to detect failure.
            return activeTransaction;
        }

        /// <summary>
        /// Save the details of the transaction
        /// </summary>
        public void SaveDetails(TransactionActiveStatu activeTrans, string STAN, string ApprovalCode)
        {
            try
            {
                // The values are set on the passed entity itself, and Save then commits the
                // context's pending changes; a failed save is only logged.
                activeTrans.STAN = STAN;
                activeTrans.ApprovalCode = ApprovalCode;
                _unitOfWork.Save();
            }
            catch (Exception ex)
            {
                Log.Socket.Error(ex.Message);
            }
            
        }

        /// <summary>
        /// Get the transaction for user in active transaction table
        /// </summary>
        public TransactionActiveStatu GetActiveTransactionForUser(string userId)
        {
            // Unlike GetActiveTransactionByUserId, this returns the first match instead of
            // throwing when a user has several rows.
            var transaction = _unitOfWork.ActiveTransactionStatus.GetAll().Where(x => x.UserId == userId).FirstOrDefault();
            return transaction;
        }

        /// <summary>
        /// Get the transaction details fromt the Transaction table based on the GUID
        /// </summary>
        public Transaction GetTransactionByGuid(Guid TransactionGuid)
        {
            var transaction = _unitOfWork.TransactionRepository.GetAll().Where(t => t.Guid == TransactionGuid).FirstOrDefault();
            return transaction;
        }

        /// <summary>
        /// Check whether the current user request is valid
        /// </summary>
        public TransactionActiveStatu GetActiveTransactionForThirdParty(string cardAcceptorId, string transactionGuid, string mobileapplicationId)
        {
            // Guid.Parse throws FormatException when transactionGuid is not a valid Guid string,
            // before any query runs.
            Guid transactionId = Guid.Parse(transactionGuid);
            TransactionActiveStatu transaction = _unitOfWork.ActiveTransactionStatus.GetAll().Where(x => x.TransactionGuid == transactionId && x.CardAcceptorID == cardAcceptorId && x.ThirdParty == mobileapplicationId).SingleOrDefault();
            return transaction;
        }

    }
}
