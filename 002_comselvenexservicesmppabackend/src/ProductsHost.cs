/*
 * Host code and description keyed by Guid. HostGuid is a plain value without a navigation.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ProductsHost
    {
        public System.Guid Guid { get; set; }
        public string Description { get; set; }
        public string HostCode { get; set; }
        public Nullable<System.Guid> HostGuid { get; set; }
    }
}
