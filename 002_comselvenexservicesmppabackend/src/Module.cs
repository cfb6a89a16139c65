/*
 * A named module that lists its permission links through ModulePermissions, a set that starts
 * empty on construction.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Module
    {
        public Module()
        {
            this.ModulePermissions = new HashSet<ModulePermission>();
        }
    
        public System.Guid Guid { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<ModulePermission> ModulePermissions { get; set; }
    }
}
