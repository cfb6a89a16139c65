/*
 * Central sale record holding the user, card, terminal, product and amounts, plus groups of fields
 * for individual payment and charging services. It links to its user through UserId and to its
 * terminal through TerminalGuid. It holds collections of payment attempts, receipt lines and three
 * kinds of status rows. Guid references without a navigation, such as HostGuid, OCHPCdrGuid and
 * ChargingPointGuid, are stored values only, and EF enforces nothing about them.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Transaction
    {
        /// <summary>
        /// Empty sets let a new transaction collect payments, receipt lines and status rows before
        /// its first save.
        /// </summary>
        public Transaction()
        {
            this.PaymentTransactions = new HashSet<PaymentTransaction>();
            this.Receipts = new HashSet<Receipt>();
            this.TransactionActiveStatus = new HashSet<TransactionActiveStatu>();
            this.TransactionCompletedStatus = new HashSet<TransactionCompletedStatu>();
            this.TransactionNotFinalizedStatus = new HashSet<TransactionNotFinalizedStatu>();
        }
    
        public System.Guid Guid { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// CardGuid stands beside the Card navigation. The context does not map this link, so it
        /// rests on EF's conventions.
        /// </summary>
        public Nullable<System.Guid> CardGuid { get; set; }
        public Nullable<int> PumpNumber { get; set; }
        public Nullable<decimal> TotalAmount { get; set; }
        public string Currency { get; set; }
        public string ProductCode { get; set; }
        public string ProductUnitMeasure { get; set; }
        public Nullable<decimal> ProductUnitPrice { get; set; }
        public string ProductVATAmount { get; set; }
        public Nullable<System.DateTime> StartDateTime { get; set; }
        public Nullable<System.DateTime> EndDateTime { get; set; }
        public string Status { get; set; }
        public Nullable<int> MobileAuthRequestID { get; set; }
        /// <summary>
        /// The navigation name Terminal plus Terminal's key name Guid gives TerminalGuid, which is
        /// how EF pairs this column with the navigation.
        /// </summary>
        public Nullable<System.Guid> TerminalGuid { get; set; }
        public string AID { get; set; }
        public string TransactionMatchCode { get; set; }
        public string ActionCode { get; set; }
        public string ProductName { get; set; }
        public string IndexNo { get; set; }
        public Nullable<long> IdSale { get; set; }
        public string ExternalCustomer { get; set; }
        public string STAN { get; set; }
        public Nullable<System.Guid> HostGuid { get; set; }
        public Nullable<System.DateTime> FleetEndDateTime { get; set; }
        /// <summary>
        /// FleetReconciliation and CeWConfirmStopSent are plain bools, so both are false on a new
        /// transaction.
        /// </summary>
        public bool FleetReconciliation { get; set; }
        public string ErrorDescription { get; set; }
        public string Correlation_ID { get; set; }
        public string CeWTransactionID { get; set; }
        public string CeWVehicleID { get; set; }
        public string CeWCardAcceptorID { get; set; }
        public bool CeWConfirmStopSent { get; set; }
        /// <summary>
        /// This Receipt string is separate from the Receipts collection of line rows, and the class
        /// keeps no link between the two.
        /// </summary>
        public string Receipt { get; set; }
        public string HubjectSessionId { get; set; }
        public string OCHPEvseId { get; set; }
        public string OCHPContractId { get; set; }
        public string OCHPDirectId { get; set; }
        public Nullable<System.Guid> OCHPCdrGuid { get; set; }
        public Nullable<decimal> ConsumedEnergy { get; set; }
        public Nullable<System.Guid> ChargingPointGuid { get; set; }
        public string TWINTOrderId { get; set; }
        public string TWINTPairingId { get; set; }
        public string PaymentToken { get; set; }
        public string GroupCode { get; set; }
        public string Information { get; set; }
        public string EncryptedPIN { get; set; }
        public string Odometer { get; set; }
        public string CardId { get; set; }
        public string FleetNetTID { get; set; }
        /// <summary>
        /// Not nullable, unlike TotalAmount, so a new transaction starts with an authorized amount
        /// of 0.
        /// </summary>
        public decimal AuthorizedAmount { get; set; }
        public string WEATSessionID { get; set; }
        public bool WEATFiscalReceipt { get; set; }
        /// <summary>
        /// A nullable bool that shares its name with the WEATPaymentSettlement entity but forms no
        /// relationship. It stores true, false or nothing.
        /// </summary>
        public Nullable<bool> WEATPaymentSettlement { get; set; }
        public string WEATProductCode { get; set; }
        public string WEATApplicationLabel { get; set; }
        public string WEATCardNumber { get; set; }
        public string WEATReceiptNumber { get; set; }
        public string WEATTerminalId { get; set; }
        public string WEATTraceNr { get; set; }
        public string WEATWalletId { get; set; }
        public string WEATWalletName { get; set; }
    
        public virtual AspNetUser AspNetUser { get; set; }
        public virtual Card Card { get; set; }
        public virtual ICollection<PaymentTransaction> PaymentTransactions { get; set; }
        public virtual ICollection<Receipt> Receipts { get; set; }
        public virtual Terminal Terminal { get; set; }
        public virtual ICollection<TransactionActiveStatu> TransactionActiveStatus { get; set; }
        public virtual ICollection<TransactionCompletedStatu> TransactionCompletedStatus { get; set; }
        public virtual ICollection<TransactionNotFinalizedStatu> TransactionNotFinalizedStatus { get; set; }
    }
}
