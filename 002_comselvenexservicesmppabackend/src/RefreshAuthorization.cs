/*
 * Stored refresh token with client data and issue and expiry times. UserId here is a nullable
 * Guid, not the string user id other entities use, and it has no navigation.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class RefreshAuthorization
    {
        public System.Guid Guid { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public Nullable<System.DateTime> IssuedUTC { get; set; }
        public Nullable<System.DateTime> ExpirationUTC { get; set; }
        public string RefreshToken { get; set; }
        public Nullable<System.Guid> UserId { get; set; }
    }
}
