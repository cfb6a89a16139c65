/*
 * Joins an exceptional closing to an operating time; both Guids are nullable, so either navigation
 * property can be missing.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ExceptionalClosingOperatingTime
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.Guid> ExceptionalClosingGuid { get; set; }
        public Nullable<System.Guid> OperatingTimesGuid { get; set; }
    
        public virtual ExceptionalClosing ExceptionalClosing { get; set; }
        public virtual OperatingTime OperatingTime { get; set; }
    }
}
