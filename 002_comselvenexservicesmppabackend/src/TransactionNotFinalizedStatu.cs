/*
 * Holds a transaction that was not finalized, with the same step request and response times as the
 * active and completed rows. Beyond the completed row's fields it keeps the third party, the STAN,
 * the approval code and whether the CeW confirm-stop was sent, so such a transaction still carries
 * its authorization references.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class TransactionNotFinalizedStatu
    {
        public System.Guid Guid { get; set; }
        public Nullable<int> ReservePumpRequestID { get; set; }
        public Nullable<int> MobileAuthRequestID { get; set; }
        public string Status { get; set; }
        public Nullable<int> PumpNumber { get; set; }
        public string CardAcceptorID { get; set; }
        public string WorkstationID { get; set; }
        public Nullable<System.DateTime> ReservePumpRequestTime { get; set; }
        public Nullable<System.DateTime> ReservePumpResponseTime { get; set; }
        public Nullable<System.DateTime> MobileAuthRequestTime { get; set; }
        public Nullable<System.DateTime> MobileAuthResponseTime { get; set; }
        public Nullable<System.DateTime> TriggerPullRequestTime { get; set; }
        public Nullable<System.DateTime> TriggerPullResponseTime { get; set; }
        public Nullable<System.DateTime> CardFinancialAdviceRequestTime { get; set; }
        public Nullable<System.DateTime> CardFinancialAdviceResponseTime { get; set; }
        public Nullable<System.DateTime> OutputRequestTime { get; set; }
        public Nullable<System.DateTime> OutputResponseTime { get; set; }
        public Nullable<System.DateTime> LastMessageTime { get; set; }
        public string UserId { get; set; }
        public Nullable<System.Guid> TransactionGuid { get; set; }
        public string ThirdParty { get; set; }
        public string STAN { get; set; }
        public string ApprovalCode { get; set; }
        public string ExternalCustomer { get; set; }
        public string CeWTransactionID { get; set; }
        public string CeWVehicleID { get; set; }
        public string CeWFuelType { get; set; }
        /// <summary>
        /// A non-nullable bool, so it reads false until the stop is recorded as sent.
        /// </summary>
        public bool CeWConfirmStopSent { get; set; }
    
        /// <summary>
        /// Virtual navigations let Entity Framework lazy-load the user and transaction behind
        /// UserId and TransactionGuid.
        /// </summary>
        public virtual AspNetUser AspNetUser { get; set; }
        public virtual Transaction Transaction { get; set; }
    }
}
