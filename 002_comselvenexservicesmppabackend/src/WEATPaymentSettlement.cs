/*
 * Stores a WEAT payment settlement as JSON text with the WEAT card acceptor and session ids.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class WEATPaymentSettlement
    {
        public System.Guid Guid { get; set; }
        public string WEATCardAcceptorId { get; set; }
        public string WEATSessionId { get; set; }
        public string WEATJsonPS { get; set; }
    }
}
