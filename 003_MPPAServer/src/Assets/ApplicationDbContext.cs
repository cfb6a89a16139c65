/*
 * Entity Framework Identity context for ApplicationUser that reads
 * GeneralSettings.AuthenticationDatabaseName each time it is constructed; Create returns a fresh
 * instance on every call.
 */
using Microsoft.AspNet.Identity.EntityFramework;

namespace com.selvenex.services.mppa.core.Assets
{
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext()
            : base(GeneralSettings.AuthenticationDatabaseName)
        {
        }

        public static ApplicationDbContext Create()
        {
            return new ApplicationDbContext();
        }
    }
}
