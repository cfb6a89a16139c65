/*
 * Links a role, held as a string id, to one module permission Guid.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class RolePermissionModel
    {
        public string RoleGuid { get; set; }
        public Guid ModulePermissionGuid { get; set; }
    }
}
