/*
 * Records an external login as a provider name and key pair for the user given by UserId.
 */
namespace com.selvenex.services.mppa.datamodel
{
    public partial class AspNetUserLogin
    {
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
        public string UserId { get; set; }
    
        public virtual AspNetUser AspNetUser { get; set; }
    }
}
