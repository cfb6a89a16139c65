/*
 * Records one pump state entry: pump, hose and group numbers, state and mode text, index,
 * timestamp, service type, and amount, quantity, unit price and unit. It optionally belongs to a
 * Terminal through TerminalGuid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class HuthPump
    {
        public System.Guid Guid { get; set; }
        public Nullable<int> PumpNo { get; set; }
        public string State { get; set; }
        public Nullable<int> StateNo { get; set; }
        public string Mode { get; set; }
        public string FastlaneMode { get; set; }
        public string IndexNo { get; set; }
        public Nullable<System.DateTime> Timestamp { get; set; }
        public Nullable<int> ServiceType { get; set; }
        public Nullable<int> HoseNo { get; set; }
        public Nullable<int> CommGroupNo { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Amount, Quantity and UnitPrice are separate nullable decimals; nothing here derives one
        /// from the others, so 10 times 1.5 giving 15 is not checked.
        /// </summary>
        public Nullable<decimal> Amount { get; set; }
        public Nullable<decimal> Quantity { get; set; }
        public Nullable<decimal> UnitPrice { get; set; }
        public string Unit { get; set; }
        public Nullable<System.Guid> TerminalGuid { get; set; }
    
        public virtual Terminal Terminal { get; set; }
    }
}
