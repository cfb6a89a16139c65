/*
 * A currency row holding a value string and a code, keyed by Guid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class Currency
    {
        public System.Guid Guid { get; set; }
        public string Value { get; set; }
        public string Code { get; set; }
    }
}
