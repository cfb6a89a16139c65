/*
 * Login session for a device or website, with a token and creation and expiry times, linked to a
 * user through UserGuid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class Session
    {
        public System.Guid Guid { get; set; }
        /// <summary>
        /// Not nullable, so an expiry that is never assigned holds DateTime.MinValue, not null.
        /// </summary>
        public System.DateTime ExpirationTime { get; set; }
        public string DeviceIMEI { get; set; }
        public System.DateTime CreationTime { get; set; }
        public string UserGuid { get; set; }
        public string Token { get; set; }
        public bool ComesFromWebsite { get; set; }
        public string HostName { get; set; }
        public Nullable<bool> IsPSP { get; set; }
        public string AID { get; set; }
    
        public virtual AspNetUser AspNetUser { get; set; }
    }
}
