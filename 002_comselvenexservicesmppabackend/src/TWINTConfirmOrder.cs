/*
 * Records the identifiers used to confirm a TWINT order: service agent, cash register, merchant
 * and order ids, an optional amount, and the terminal's Guid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class TWINTConfirmOrder
    {
        public System.Guid Guid { get; set; }
        public string ServiceAgentUuid { get; set; }
        public string CashRegisterId { get; set; }
        public string MerchantId { get; set; }
        public string OrderId { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public System.Guid TerminalGuid { get; set; }
    }
}
