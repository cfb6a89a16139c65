/*
 * A named country listing the mandators whose CountryGuid points to it; the Mandators set starts
 * empty on construction.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Country
    {
        public Country()
        {
            this.Mandators = new HashSet<Mandator>();
        }
    
        public System.Guid Guid { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<Mandator> Mandators { get; set; }
    }
}
