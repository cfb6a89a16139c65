/*
 * Describes a role with a name, global admin and email flags, an integer access level and an
 * isAssigned flag. Two collections tie it to its permission rows and its users.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System.Collections.Generic;
    
    public partial class AspNetRole
    {
        /// <summary>
        /// Both collections start empty, so items can be added to a new role without a null check.
        /// </summary>
        public AspNetRole()
        {
            this.RolePermissions = new HashSet<RolePermission>();
            this.AspNetUsers = new HashSet<AspNetUser>();
        }
    
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsGlobalAdmin { get; set; }
        public bool IsSendEmail { get; set; }
        public int AccessLevel { get; set; }
        public bool isAssigned { get; set; }
    
        public virtual ICollection<RolePermission> RolePermissions { get; set; }
        public virtual ICollection<AspNetUser> AspNetUsers { get; set; }
    }
}
