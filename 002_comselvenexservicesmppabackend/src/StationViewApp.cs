/*
 * Like the station view but without the info text: Guid, status and products as strings.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class StationViewApp
    {
        public System.Guid Guid { get; set; }
        public string StationStatus { get; set; }
        public string Products { get; set; }
    }
}
