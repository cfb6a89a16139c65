/*
 * Pairs one module with one permission by two required Guids and lists the RolePermission rows
 * that refer to it, starting with an empty set.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class ModulePermission
    {
        public ModulePermission()
        {
            this.RolePermissions = new HashSet<RolePermission>();
        }
    
        public System.Guid Guid { get; set; }
        public System.Guid ModuleGuid { get; set; }
        public System.Guid PermissionGuid { get; set; }
    
        public virtual Module Module { get; set; }
        public virtual Permission Permission { get; set; }
        public virtual ICollection<RolePermission> RolePermissions { get; set; }
    }
}
