/*
 * Carries a user's account data: login name and password, personal and contact details, the
 * mandator and role each by id and name, and flags for active state, global admin, mobile access
 * and mileage requests.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class UserModel
    {
        public string id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public Guid MandatorGuid { get; set; }
        public string MandatorName { get; set; }
        public string RoleGuid { get; set; }
        public string RoleName { get; set; }
        public bool IsActive { get; set; }
        public bool IsGlobalAdmin { get; set; }
        public bool HasMobileAccess { get; set; }
        public bool RequestMileage { get; set; }
    }
}
