/*
 * Product with a code, an optional unit price and measure, and extra codes. It is linked to pumps
 * through ProductPumpLink rows and to vehicles through VehicleProductMapping rows.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Product
    {
        public Product()
        {
            this.ProductPumpLinks = new HashSet<ProductPumpLink>();
            this.VehicleProductMappings = new HashSet<VehicleProductMapping>();
        }
    
        public System.Guid Guid { get; set; }
        public string ProductCode { get; set; }
        public Nullable<decimal> UnitPrice { get; set; }
        public string UnitMeasure { get; set; }
        /// <summary>
        /// This is a nullable long, unlike the string ProductCode, so leading zeros cannot be kept.
        /// </summary>
        public Nullable<long> AdditionalProductCode { get; set; }
        public string AdditionalProductInfo { get; set; }
        public string WEATProductCode { get; set; }
        public string WEATProductInfo { get; set; }
    
        public virtual ICollection<ProductPumpLink> ProductPumpLinks { get; set; }
        public virtual ICollection<VehicleProductMapping> VehicleProductMappings { get; set; }
    }
}
