/*
 * Weekly opening period for one weekday, linked to operating times through
 * RegularHoursOperatingTime rows. ChargingPointGuid is only a stored value.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class RegularHour
    {
        public RegularHour()
        {
            this.RegularHoursOperatingTimes = new HashSet<RegularHoursOperatingTime>();
        }
    
        public System.Guid Guid { get; set; }
        public Nullable<int> weekday { get; set; }
        /// <summary>
        /// Both bounds are strings, so database queries compare them as text, not as times.
        /// </summary>
        public string periodBegin { get; set; }
        public string periodEnd { get; set; }
        public string WeekDaysAvailability { get; set; }
        public Nullable<System.Guid> ChargingPointGuid { get; set; }
        public string ProviderName { get; set; }
        public Nullable<bool> Is24Hours { get; set; }
    
        public virtual ICollection<RegularHoursOperatingTime> RegularHoursOperatingTimes { get; set; }
    }
}
