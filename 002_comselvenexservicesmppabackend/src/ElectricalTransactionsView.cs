/*
 * A flat read row for electrical transactions, combining start time, charging point, station,
 * user, customer, mandator, article, quantity and status in one object with no navigation
 * properties. MandatorGuid and UserMandator are separate nullable Guids, so filtering by mandator
 * must pick which one applies.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ElectricalTransactionsView
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.DateTime> StartDateTime { get; set; }
        public Nullable<System.Guid> ChargingPointGuid { get; set; }
        public string Name { get; set; }
        public System.Guid StationGuid { get; set; }
        public string UserId { get; set; }
        public string Customer { get; set; }
        public string ExternalCustomer { get; set; }
        public Nullable<System.Guid> MandatorGuid { get; set; }
        public Nullable<System.Guid> UserMandator { get; set; }
        public string Article { get; set; }
        public Nullable<decimal> Quantity { get; set; }
        public string Status { get; set; }
    }
}
