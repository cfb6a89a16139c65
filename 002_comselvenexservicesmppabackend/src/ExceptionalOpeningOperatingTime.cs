/*
 * Joins an exceptional opening to an operating time; both Guids are nullable, so either navigation
 * property can be missing.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ExceptionalOpeningOperatingTime
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.Guid> ExceptionalOpeningGuid { get; set; }
        public Nullable<System.Guid> OperatingTimesGuid { get; set; }
    
        public virtual ExceptionalOpening ExceptionalOpening { get; set; }
        public virtual OperatingTime OperatingTime { get; set; }
    }
}
