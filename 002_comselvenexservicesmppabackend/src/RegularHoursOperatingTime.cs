/*
 * Link row between an operating time and a regular-hours period. Both foreign keys are mapped in
 * the context because their names miss the convention.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class RegularHoursOperatingTime
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.Guid> RegularHoursGuid { get; set; }
        public Nullable<System.Guid> OperatingTimesGuid { get; set; }
    
        public virtual OperatingTime OperatingTime { get; set; }
        public virtual RegularHour RegularHour { get; set; }
    }
}
