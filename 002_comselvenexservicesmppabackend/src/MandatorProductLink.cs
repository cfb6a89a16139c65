/*
 * Links a mandator to a product host by nullable Guids, with a MandatorCode string and no
 * navigation properties.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class MandatorProductLink
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.Guid> ProductHostGuid { get; set; }
        public Nullable<System.Guid> MandatorGuid { get; set; }
        public string MandatorCode { get; set; }
    }
}
