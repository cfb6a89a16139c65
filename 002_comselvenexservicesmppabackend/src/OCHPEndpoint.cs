/*
 * Row describing one endpoint by name, URL, token, whitelist text and type. ValidTo is only
 * stored, and nothing here compares it with the current time.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class OCHPEndpoint
    {
        public System.Guid Guid { get; set; }
        public string EndpointName { get; set; }
        public string EndpointURL { get; set; }
        public string AccessToken { get; set; }
        public string Whitelist { get; set; }
        public Nullable<System.DateTime> ValidTo { get; set; }
        public string EndpointType { get; set; }
    }
}
