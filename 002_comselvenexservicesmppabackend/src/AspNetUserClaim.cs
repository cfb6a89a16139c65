/*
 * Stores one claim type and value for the user whose Id matches UserId, reachable through
 * AspNetUser.
 */
namespace com.selvenex.services.mppa.datamodel
{
    public partial class AspNetUserClaim
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }
    
        public virtual AspNetUser AspNetUser { get; set; }
    }
}
