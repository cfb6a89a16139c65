/*
 * Opening-time record shared by charging points and joined to regular hours and to exceptional
 * openings and closings. These joins go through link rows whose foreign keys the context maps
 * explicitly.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class OperatingTime
    {
        /// <summary>
        /// Empty sets let code add links to a new object before saving without a null check.
        /// </summary>
        public OperatingTime()
        {
            this.ChargingPoints = new HashSet<ChargingPoint>();
            this.ExceptionalClosingOperatingTimes = new HashSet<ExceptionalClosingOperatingTime>();
            this.ExceptionalOpeningOperatingTimes = new HashSet<ExceptionalOpeningOperatingTime>();
            this.RegularHoursOperatingTimes = new HashSet<RegularHoursOperatingTime>();
        }
    
        public System.Guid Guid { get; set; }
        public Nullable<bool> twentyforseven { get; set; }
    
        public virtual ICollection<ChargingPoint> ChargingPoints { get; set; }
        public virtual ICollection<ExceptionalClosingOperatingTime> ExceptionalClosingOperatingTimes { get; set; }
        public virtual ICollection<ExceptionalOpeningOperatingTime> ExceptionalOpeningOperatingTimes { get; set; }
        public virtual ICollection<RegularHoursOperatingTime> RegularHoursOperatingTimes { get; set; }
    }
}
