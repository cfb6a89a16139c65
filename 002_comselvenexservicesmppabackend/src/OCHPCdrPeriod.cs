/*
 * One billing period of a charge-detail record. CdrGuid holds the record's Guid as a plain value,
 * so EF neither loads that record nor checks that it exists.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class OCHPCdrPeriod
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.Guid> CdrGuid { get; set; }
        public Nullable<System.DateTime> StartDateTime { get; set; }
        public Nullable<System.DateTime> EndDateTime { get; set; }
        public string BillingItem { get; set; }
        public Nullable<double> BillingValueField { get; set; }
        public string Currency { get; set; }
        public Nullable<double> ItemPrice { get; set; }
        public Nullable<double> PeriodCost { get; set; }
        public Nullable<bool> PeriodCostSpecified { get; set; }
    }
}
