/*
 * Role permission data from the front end: a role id, a global admin flag and the chosen module
 * and permission Guid pairs.
 */
using System;
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class RolePermissionFrontModel
    {
        /// <summary>
        /// RoleGuid is typed as a string, not a Guid, so any text binds to it without format
        /// checks.
        /// </summary>
        public string RoleGuid { get; set; }
        public bool IsGlobalAdmin { get; set; }
        public List<RolePermissionFrontModelItem> RolePermissions { get; set; }
    }

    public class RolePermissionFrontModelItem
    {
        public Guid ModulePermissionGuid { get; set; }
        public Guid PermissionGuid { get; set; }
    }
}
