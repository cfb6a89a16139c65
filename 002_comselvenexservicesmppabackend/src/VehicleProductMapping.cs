/*
 * Links a mapping row to a product through ProductGuid and its virtual Product navigation.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class VehicleProductMapping
    {
        public System.Guid Guid { get; set; }
        public System.Guid ProductGuid { get; set; }
    
        public virtual Product Product { get; set; }
    }
}
