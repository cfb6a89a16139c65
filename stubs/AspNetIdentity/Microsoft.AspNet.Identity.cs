// Replacement for Microsoft.AspNet.Identity.Core (not served on NuGet), holding only the members
// this program calls: UserManager<TUser>.CreateIdentityAsync and DefaultAuthenticationTypes.ApplicationCookie.
// A UserManager here has no user store, so the identity holds the claims ASP.NET Identity gives
// every user (id, user name, identity provider) and no role, claim or security-stamp claims.
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public interface IUser
    {
        string Id { get; }

        string UserName { get; set; }
    }

    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
    }

    public class UserManager<TUser> where TUser : class, IUser
    {
        private const string IdentityProviderClaimType = "http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider";
        private const string DefaultIdentityProviderClaimValue = "ASP.NET Identity";

        public virtual Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            var identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id, ClaimValueTypes.String));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName, ClaimValueTypes.String));
            identity.AddClaim(new Claim(IdentityProviderClaimType, DefaultIdentityProviderClaimValue, ClaimValueTypes.String));
            return Task.FromResult(identity);
        }
    }
}
