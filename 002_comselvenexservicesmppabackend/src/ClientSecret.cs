/*
 * Stores a client id with its ClientSecret1 string and a client type, keyed by Guid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ClientSecret
    {
        public System.Guid Guid { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret1 { get; set; }
        public string ClientType { get; set; }
    }
}
