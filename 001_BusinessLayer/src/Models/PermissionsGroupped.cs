/*
 * One permission row under a module permission, flagging whether the permission is granted.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class PermissionsGroupped
    {
        public Guid PermissionGuid { get; set; }
        public string PermissionName { get; set; }
        public bool HasPermission { get; set; }
        public Guid ModulePermissionGuid { get; set; }
    }
}
