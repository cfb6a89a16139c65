/*
 * Transaction result: type, status, id, date, amount, order id and references. Amount reuses the
 * string-valued Amount model, and Date stays at DateTime.MinValue if unset.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Transaction
    {
        public string Type { get; set; }
        public string Status { get; set; }
        public string Id { get; set; }
        public DateTime Date { get; set; }
        public Amount Amount { get; set; }
        public string OrderId { get; set; }
        public string SixTransactionReference { get; set; }
        public string AcquirerReference { get; set; }
        public string ApprovalCode { get; set; }
    }
}
