/*
 * Holds an opening period whose begin and end are strings, not DateTimes, so comparing periods
 * needs parsing; operating times link to it through a set that starts empty.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class ExceptionalOpening
    {
        public ExceptionalOpening()
        {
            this.ExceptionalOpeningOperatingTimes = new HashSet<ExceptionalOpeningOperatingTime>();
        }
    
        public System.Guid Guid { get; set; }
        public string periodBegin { get; set; }
        public string periodEnd { get; set; }
    
        public virtual ICollection<ExceptionalOpeningOperatingTime> ExceptionalOpeningOperatingTimes { get; set; }
    }
}
