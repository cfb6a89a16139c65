/*
 * Stores a user name, password, application id and API URL for an outside service, keyed by Guid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ThirdParty
    {
        public System.Guid Guid { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string MobileApplicationId { get; set; }
        public string APIUrl { get; set; }
    }
}
