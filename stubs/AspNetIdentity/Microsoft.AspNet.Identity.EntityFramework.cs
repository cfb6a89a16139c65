// Replacement for Microsoft.AspNet.Identity.EntityFramework (not served on NuGet), holding only the
// members this program calls: IdentityUser (base of ApplicationUser) and the
// IdentityDbContext<TUser>(nameOrConnectionString) constructor (base of ApplicationDbContext).
using System;
using System.Data.Entity;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser : IUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
        }

        public virtual string Id { get; set; }

        public virtual string UserName { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }
    }
}
