/*
 * Ties a token to the user given by UserGuid, which is a string here, not a Guid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class Device
    {
        public System.Guid Guid { get; set; }
        public string UserGuid { get; set; }
        public string Token { get; set; }
        public string OS { get; set; }
    }
}
