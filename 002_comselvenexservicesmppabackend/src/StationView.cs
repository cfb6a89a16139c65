/*
 * Maps a station Guid to its status, info and products, each stored as one string.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class StationView
    {
        public System.Guid StationGuid { get; set; }
        public string StationStatus { get; set; }
        public string StationInfo { get; set; }
        public string Products { get; set; }
    }
}
