/*
 * Stores one reading for an IMEIID: GPS latitude and longitude, mileage, tank volume, operating
 * hours and a timestamp, all nullable.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class IMEI
    {
        public System.Guid Guid { get; set; }
        public string IMEIID { get; set; }
        public Nullable<decimal> GPSLat { get; set; }
        public Nullable<decimal> GPSLong { get; set; }
        public Nullable<decimal> Mileage { get; set; }
        public Nullable<decimal> TankVolume { get; set; }
        public Nullable<System.DateTime> Timestamp { get; set; }
        public Nullable<decimal> OperatingHours { get; set; }
    }
}
