/*
 * A user's name and role, with a flat list of module and permission name pairs.
 */
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class UserPermissionModel
    {
        public string UserName { get; set; }
        public string UserRole { get; set; }
        public List<PermissionModel> PermissionModelList { get; set; }
    }

    public class PermissionModel
    {
        public string ModuleName { get; set; }
        public string PermissionName { get; set; }
    }
}
