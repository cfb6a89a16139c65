/*
 * Payment transaction record: the terminal, amount and currency, expiry, redirect data,
 * transaction id and status, payment date, order, means, masked number, user, token and references
 * to related transactions.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class PaymentTransactionModel
    {
        public Guid Guid { get; set; }
        public string TerminalId { get; set; }
        /// <summary>
        /// Amount, the dates and the linked Guids are nullable, so each can be absent rather than
        /// reading as zero, DateTime.MinValue or Guid.Empty.
        /// </summary>
        public decimal? Amount { get; set; }
        public string CurrencyCode { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public Redirect Redirect { get; set; }
        public string TransactionId { get; set; }
        public string TransactionStatus { get; set; }
        public DateTime? PaymentDate { get; set; }
        public string OrderId { get; set; }
        public string PaymentMeans { get; set; }
        public string MaskedNumber { get; set; }
        public string UserId { get; set; }
        public Guid? TransactionGuid { get; set; }
        public string Token { get; set; }
        public Guid? ActiveTransactionGuid { get; set; }
        public string AcquirerReference { get; set; }
        public string ApprovalCode { get; set; }
    }
}
