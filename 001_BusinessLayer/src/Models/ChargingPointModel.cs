/*
 * Describes one charging point by Guid and EvseId, with major, minor and overall status strings,
 * an optional TTL and an optional owning station.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class ChargingPointModel
    {
        public Guid Guid { get; set; }
        public string EvseId { get; set; }
        public string MajorStatus { get; set; }
        public string MinorStatus { get; set; }
        /// <summary>
        /// TTL and StationGuid are nullable, so a point may have no expiry time and no station
        /// link.
        /// </summary>
        public DateTime? TTL { get; set; }        
        public Guid? StationGuid { get; set; }
        public string Status { get; set; }
    }
}
