/*
 * Assigns a named service to a station, whose Guid StationGuid must hold. The link comes from
 * convention.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ServiceStationMapping
    {
        public System.Guid Guid { get; set; }
        public string ServiceName { get; set; }
        public System.Guid StationGuid { get; set; }

        public virtual Station Station { get; set; }
    }
}
