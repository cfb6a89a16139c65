/*
 * Assigns a user a price for an article code: a type, a decimal value and a number, identified by
 * Guid.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class UniquePrice
    {
        public System.Guid Guid { get; set; }
        public string UserId { get; set; }
        public string ArticleCode { get; set; }
        public string Type { get; set; }
        public decimal Value { get; set; }
        public int Number { get; set; }
    }
}
