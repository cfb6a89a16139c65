/*
 * Stores one saved payment alias for a user: alias id, lifetime, payment method, name, display
 * text, masked number, expiry month and year, holder and country code. UserId is a plain string
 * with no navigation property, and MandatorGuid may be null.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class CardAlia
    {
        public System.Guid Guid { get; set; }
        public string AliasId { get; set; }
        public int Lifetime { get; set; }
        public string PaymentMethod { get; set; }
        public string Name { get; set; }
        public string DisplayText { get; set; }
        public string MaskedNumber { get; set; }
        public int ExpYear { get; set; }
        public int ExpMonth { get; set; }
        public string HolderName { get; set; }
        public string CountryCode { get; set; }
        public string UserId { get; set; }
        public Nullable<System.Guid> MandatorGuid { get; set; }
        public bool IsDefault { get; set; }
    }
}
