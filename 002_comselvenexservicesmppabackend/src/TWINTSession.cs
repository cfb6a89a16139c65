/*
 * Stores one TWINT session's Guid and the time its web-shop session expires.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class TWINTSession
    {
        public System.Guid Guid { get; set; }
        public System.DateTime ExpirationWebShopTime { get; set; }
    }
}
