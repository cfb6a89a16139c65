/*
 * A flat read row covering several transaction kinds, told apart by the TransactionType string,
 * with time, station, total amount, currency, pump number, customer, user, product code, quantity,
 * environment, status, action code, error text and terminal.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class MixedTransactionsView
    {
        public System.Guid Guid { get; set; }
        public string TransactionType { get; set; }
        public Nullable<System.DateTime> StartDateTime { get; set; }
        public string Name { get; set; }
        public Nullable<System.Guid> StationGuid { get; set; }
        public Nullable<decimal> TotalAmount { get; set; }
        public string Currency { get; set; }
        public Nullable<int> PumpNumber { get; set; }
        public string Customer { get; set; }
        public string UserId { get; set; }
        public string ExternalCustomer { get; set; }
        /// <summary>
        /// MandatorGuid and UserMandator are distinct nullable Guids, and StationGuid is nullable
        /// here although ElectricalTransactionsView keeps it required.
        /// </summary>
        public Nullable<System.Guid> MandatorGuid { get; set; }
        public Nullable<bool> IsPSP { get; set; }
        public Nullable<System.Guid> UserMandator { get; set; }
        public string ProductCode { get; set; }
        public Nullable<decimal> Quantity { get; set; }
        public string Environment { get; set; }
        public string Status { get; set; }
        public string ActionCode { get; set; }
        public string ErrorDescription { get; set; }
        public Nullable<System.Guid> TerminalGuid { get; set; }
    }
}
