/*
 * Grants one module permission to one role. RoleGuid is a string to match the role's key, and
 * ModulePermissionGuid is a required Guid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class RolePermission
    {
        public System.Guid Guid { get; set; }
        public string RoleGuid { get; set; }
        public System.Guid ModulePermissionGuid { get; set; }
    
        public virtual AspNetRole AspNetRole { get; set; }
        public virtual ModulePermission ModulePermission { get; set; }
    }
}
