/*
 * Exposes only a Guid for each transaction view row.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class TransactionView
    {
        public System.Guid Guid { get; set; }
    }
}
