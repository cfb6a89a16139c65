/*
 * Represents one charging point at a station, identified by EvseId, with major, minor and plain
 * status strings, a TTL time, and provider, operator, authentication and payment option text.
 * Connectors and charging facilities hang off it through link rows, both sets starting empty, and
 * OpeningTimesGuid optionally points to an OperatingTime.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class ChargingPoint
    {
        public ChargingPoint()
        {
            this.ChargePointConnectors = new HashSet<ChargePointConnector>();
            this.ChargingPointChargingFacilities = new HashSet<ChargingPointChargingFacility>();
        }
    
        public System.Guid Guid { get; set; }
        public string EvseId { get; set; }
        public string MajorStatus { get; set; }
        public string MinorStatus { get; set; }
        public Nullable<System.DateTime> TTL { get; set; }
        /// <summary>
        /// Unlike OpeningTimesGuid, StationGuid is not nullable, so every charging point carries a
        /// station value.
        /// </summary>
        public System.Guid StationGuid { get; set; }
        public string Status { get; set; }
        public Nullable<System.Guid> OpeningTimesGuid { get; set; }
        /// <summary>
        /// Nullable decimal, so a point without a known maximum keeps null rather than zero.
        /// </summary>
        public Nullable<decimal> maximumPower { get; set; }
        public string ProviderName { get; set; }
        public string AuthenticationModes { get; set; }
        public string PaymentOptions { get; set; }
        public string OperatorID { get; set; }
        public string OperatorName { get; set; }
    
        public virtual ICollection<ChargePointConnector> ChargePointConnectors { get; set; }
        public virtual ICollection<ChargingPointChargingFacility> ChargingPointChargingFacilities { get; set; }
        public virtual OperatingTime OperatingTime { get; set; }
        public virtual Station Station { get; set; }
    }
}
