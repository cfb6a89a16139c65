/*
 * Holds a closing period whose begin and end are strings, not DateTimes, so comparing periods
 * needs parsing; operating times link to it through a set that starts empty.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class ExceptionalClosing
    {
        public ExceptionalClosing()
        {
            this.ExceptionalClosingOperatingTimes = new HashSet<ExceptionalClosingOperatingTime>();
        }
    
        public System.Guid Guid { get; set; }
        public string periodBegin { get; set; }
        public string periodEnd { get; set; }
    
        public virtual ICollection<ExceptionalClosingOperatingTime> ExceptionalClosingOperatingTimes { get; set; }
    }
}
