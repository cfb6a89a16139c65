/*
 * Numbered pump on a terminal, reached through TerminalGuid by convention. The products it serves
 * are held as ProductPumpLink rows.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Pump
    {
        public Pump()
        {
            this.ProductPumpLinks = new HashSet<ProductPumpLink>();
        }
    
        public System.Guid Guid { get; set; }
        /// <summary>
        /// Not nullable, so an unset pump number is saved as 0.
        /// </summary>
        public int PumpNumber { get; set; }
        public string PumpIdentifier { get; set; }
        public Nullable<System.Guid> TerminalGuid { get; set; }
        public string TwintPumpQRCode { get; set; }

        public virtual ICollection<ProductPumpLink> ProductPumpLinks { get; set; }
        public virtual Terminal Terminal { get; set; }
    }
}
