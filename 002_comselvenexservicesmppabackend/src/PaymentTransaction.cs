/*
 * One payment request and its result, tied to a user through UserId and to a transaction through
 * TransactionGuid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class PaymentTransaction
    {
        public System.Guid Guid { get; set; }
        public string TerminalId { get; set; }
        public string Token { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public string CurrencyCode { get; set; }
        public Nullable<System.DateTime> ExpirationDate { get; set; }
        public string RedirectUrl { get; set; }
        public string TransactionId { get; set; }
        public string TransactionStatus { get; set; }
        public Nullable<System.DateTime> PaymentDate { get; set; }
        public string OrderId { get; set; }
        public string PaymentMeans { get; set; }
        public string MaskedNumber { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// TransactionGuid reaches the Transaction navigation by the navigation-name-plus-key
        /// convention. TransactionActiveGuid has no navigation and is only a stored value.
        /// </summary>
        public Nullable<System.Guid> TransactionGuid { get; set; }
        public Nullable<System.Guid> TransactionActiveGuid { get; set; }
        public string AcquirerReference { get; set; }
        public string ApprovalCode { get; set; }
    
        public virtual AspNetUser AspNetUser { get; set; }
        public virtual Transaction Transaction { get; set; }
    }
}
