/*
 * Describes a charging facility by power type, voltage, amperage, power, charging modes and
 * provider, each numeric value nullable. Charging points reach it through
 * ChargingPointChargingFacility link rows, whose set starts empty.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class ChargingFacility
    {
        public ChargingFacility()
        {
            this.ChargingPointChargingFacilities = new HashSet<ChargingPointChargingFacility>();
        }
    
        public System.Guid Guid { get; set; }
        public string PowerType { get; set; }
        public Nullable<int> Voltage { get; set; }
        public Nullable<int> Amperage { get; set; }
        /// <summary>
        /// Power is a double while ChargingPoint.maximumPower is a decimal, so comparing the two
        /// needs a conversion.
        /// </summary>
        public Nullable<double> Power { get; set; }
        public string ChargingModes { get; set; }
        public string ProviderName { get; set; }
    
        public virtual ICollection<ChargingPointChargingFacility> ChargingPointChargingFacilities { get; set; }
    }
}
