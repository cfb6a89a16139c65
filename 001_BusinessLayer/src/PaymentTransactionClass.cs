/*
 * Records payment transactions and card aliases through the unit of work, and looks up the latest
 * transaction for a user or an active transaction by its status. Each lookup filters on a status
 * string, sorts by ExpirationDate descending and takes the first row, so the one that expires last
 * wins, or null comes back if none matches. Updates depend on entities fetched through this same
 * instance, because UpdatePaymentTransaction only calls Save on the shared unit of work.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.businessLayer.Models.SaferPayModels;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using System;
using System.Device.Location;
using System.Linq;
using System.Timers;

namespace com.selvenex.services.mppa.businessLayer
{
    public class PaymentTransactionClass
    {
        private UnitOfWork _unitOfWork;
        public PaymentTransactionClass(MPPAEntities _context)
        {
            this._unitOfWork = new UnitOfWork(_context);
        }

        /// <summary>
        /// Copies the model into a new entity with a fresh Guid. The model's ActiveTransactionGuid
        /// is stored as TransactionActiveGuid, which the lookups below filter on.
        /// </summary>
        public ResponseObject AddPaymentTransaction(PaymentTransactionModel paymentTransactionModel)
        {
            PaymentTransaction paymentTransaction = new PaymentTransaction();

            paymentTransaction.Guid = Guid.NewGuid();
            paymentTransaction.Token = paymentTransactionModel.Token;
            paymentTransaction.Amount = paymentTransactionModel.Amount;
            paymentTransaction.CurrencyCode = paymentTransactionModel.CurrencyCode;
            paymentTransaction.ExpirationDate = paymentTransactionModel.ExpirationDate;
            paymentTransaction.MaskedNumber = paymentTransactionModel.MaskedNumber;
            paymentTransaction.OrderId = paymentTransactionModel.OrderId;
            paymentTransaction.PaymentDate = paymentTransactionModel.PaymentDate;
            paymentTransaction.PaymentMeans = paymentTransactionModel.PaymentMeans;
            // Reads through Redirect, so the model must carry a Redirect object.
            paymentTransaction.RedirectUrl = paymentTransactionModel.Redirect.RedirectUrl;
            paymentTransaction.TerminalId = paymentTransactionModel.TerminalId;
            paymentTransaction.TransactionGuid = paymentTransactionModel.TransactionGuid;
            paymentTransaction.TransactionId = paymentTransactionModel.TransactionId;
            paymentTransaction.TransactionStatus = paymentTransactionModel.TransactionStatus;
            paymentTransaction.UserId = paymentTransactionModel.UserId;
            paymentTransaction.TransactionActiveGuid = paymentTransactionModel.ActiveTransactionGuid;

            this._unitOfWork.PaymentTransactionRepository.Add(paymentTransaction);
            try
            {
                this._unitOfWork.Save();

                var responseOject = new ResponseObject()
                {
                    Success = true,
                    Message = "The payment tranasaction was successfully added",
                    Exception = string.Empty
                };

                return responseOject;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException exception)
            {
                var responseOject = new ResponseObject()
                {
                    Success = false,
                    Message = "paymenttransaction.add.failed",
                    Exception = exception.InnerException.ToString()
                };

                Log.WebAPI.Error("-----------------------------------------------");
                Log.WebAPI.Error("PaymentTransaction/AddPaymentTransaction");
                Log.WebAPI.Error(responseOject.Message);
                Log.WebAPI.Error("Message:" + exception.Message);
                Log.WebAPI.Error("Inner Exception:" + exception.InnerException.ToString());

                return responseOject;
            }
        }
        /// <summary>
        /// Latest INITIALIZED transaction for this user under the given active transaction. If two
        /// rows match, the one with the later ExpirationDate is returned.
        /// </summary>
        public PaymentTransaction GetPaymentTransactionByUser(string userId, Guid activeTransactionGuid)
        {
            var paymentTransaction = this._unitOfWork.PaymentTransactionRepository.GetAll().Where(x => x.UserId == userId && x.TransactionStatus == "INITIALIZED" && x.TransactionActiveGuid == activeTransactionGuid).OrderByDescending(y => y.ExpirationDate).FirstOrDefault();
            return paymentTransaction;
        }
        /// <summary>
        /// Same ordering, but with no user or status filter, so a transaction in any status can be
        /// returned.
        /// </summary>
        public PaymentTransaction GetPaymentTransactionByActiveTransaction(Guid activeTransactionGuid)
        {
            var paymentTransaction = this._unitOfWork.PaymentTransactionRepository.GetAll().Where(x => x.TransactionActiveGuid == activeTransactionGuid).OrderByDescending(y => y.ExpirationDate).FirstOrDefault();
            return paymentTransaction;
        }
        /// <summary>
        /// Latest CAPTURED transaction for the user, across all active transactions.
        /// </summary>
        public PaymentTransaction GetPaymentForRefund(string userId)
        {
            var paymentTransaction = this._unitOfWork.PaymentTransactionRepository.GetAll().Where(x => x.UserId == userId && x.TransactionStatus == "CAPTURED").OrderByDescending(y => y.ExpirationDate).FirstOrDefault();
            return paymentTransaction;
        }
        /// <summary>
        /// Latest AUTHORIZED transaction for the user, with no filter on active transaction.
        /// </summary>
        public PaymentTransaction GetPaymentAssertedTransactionByUser(string userId)
        {
            var paymentTransaction = this._unitOfWork.PaymentTransactionRepository.GetAll().Where(x => x.UserId == userId && x.TransactionStatus == "AUTHORIZED").OrderByDescending(y => y.ExpirationDate).FirstOrDefault();
            return paymentTransaction;
        }

        /// <summary>
        /// Persists whatever the unit of work is tracking, so the edited entity should come from
        /// one of this instance's getters. An entity from another context is not saved by this
        /// call.
        /// </summary>
        public void UpdatePaymentTransaction(PaymentTransaction paymentTransactionEdited)
        {
            this._unitOfWork.Save();
        }

        /// <summary>
        /// Builds a CardAlia row from the model. Guid, MandatorGuid and IsDefault come from the
        /// model, and the stored UserId is the model's UserId as a string.
        /// </summary>
        public void AddAliasForUser(Guid UserId, CardAliasModel aliasModel)
        {
            var alias = new CardAlia
            {
                Guid = aliasModel.Guid,
                AliasId = aliasModel.AliasId,
                Lifetime = aliasModel.Lifetime,
                PaymentMethod = aliasModel.PaymentMethod,
                Name = aliasModel.Name,
                DisplayText = aliasModel.DisplayText,
                MaskedNumber = aliasModel.MaskedNumber,
                ExpYear = aliasModel.ExpYear,
                ExpMonth = aliasModel.ExpMonth,
                HolderName = aliasModel.HolderName,
                CountryCode = aliasModel.CountryCode,
                UserId = aliasModel.UserId.ToString(),
                MandatorGuid = aliasModel.MandatorGuid,
                IsDefault = aliasModel.IsDefault
            };

            // Both Add and Save are inside the try, so a failure at either step is caught here.
            try 
            { 
                this._unitOfWork.CardAliasRepository.Add(alias);
                this._unitOfWork.Save();
            }
            catch (Exception ex)
            {
                // The error is only logged and written to the console. The method returns
                // normally, so the caller cannot tell whether the alias was stored.
                Log.Socket.Error("Error inserting alias in database. " + ex.Message);
                Console.WriteLine("Error inserting alias in database. " + ex.Message);
            }
        }
    }
}
