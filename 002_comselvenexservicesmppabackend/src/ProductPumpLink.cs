/*
 * Link row between a product and a pump, with both links coming from the navigation-plus-Guid
 * convention. EF applies no ordering by Sequence.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ProductPumpLink
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.Guid> ProductGuid { get; set; }
        public Nullable<System.Guid> PumpGuid { get; set; }
        public Nullable<int> Sequence { get; set; }

        public virtual Product Product { get; set; }
        public virtual Pump Pump { get; set; }
    }
}
