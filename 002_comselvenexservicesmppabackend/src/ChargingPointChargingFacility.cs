/*
 * Links a charging point to a charging facility; either nullable Guid may be null, leaving that
 * navigation property unset.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ChargingPointChargingFacility
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.Guid> ChargingPointGuid { get; set; }
        public Nullable<System.Guid> ChargingFacilitiesGuid { get; set; }
    
        public virtual ChargingFacility ChargingFacility { get; set; }
        public virtual ChargingPoint ChargingPoint { get; set; }
    }
}
