/*
 * Links a charging point to a connector; both Guids are nullable, so a row may lack either side.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ChargePointConnector
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.Guid> ChargePointGuid { get; set; }
        public Nullable<System.Guid> ConnectorsGuid { get; set; }
    
        public virtual ChargingPoint ChargingPoint { get; set; }
        public virtual Connector Connector { get; set; }
    }
}
