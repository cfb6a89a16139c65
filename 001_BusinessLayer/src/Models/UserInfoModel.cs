/*
 * Request and view models for account handling: adding an external login, registering with a user
 * name, removing a login, setting a password, account info with queryable login lists, user login
 * credentials, and a user's mandator with an admin flag.
 */
using System;
using System.Linq;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class AddExternalLoginBindingModel
    {
        public string ExternalAccessToken { get; set; }
    }

    public class RegisterExternalBindingModel
    {
        public string UserName { get; set; }
    }

    public class RemoveLoginBindingModel
    {
        public string LoginProvider { get; set; }

        public string ProviderKey { get; set; }
    }

    public class SetPasswordBindingModel
    {
        public string NewPassword { get; set; }

        public string ConfirmPassword { get; set; }
    }

    public class ManageInfoViewModel
    {
        public string LocalLoginProvider { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// These are IQueryable, so each enumeration runs the underlying query again.
        /// </summary>
        public IQueryable<UserLoginInfoViewModel> Logins { get; set; }

        public IQueryable<ExternalLoginViewModel> ExternalLoginProviders { get; set; }
    }

    public class UserLoginInfoViewModel
    {
        public string LoginProvider { get; set; }

        public string ProviderKey { get; set; }
    }

    public class UserLoginModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Defaults to false when the caller does not send it.
        /// </summary>
        public bool ComesFromWebsite { get; set; }
    }

    public class UserMandatorModel
    {
        public Guid MandatorGuid { get; set; }
        public bool IsGlobalAdmin { get; set; }
    }
}
