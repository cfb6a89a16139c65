/*
 * Stored card alias for a user and mandator: the alias id and lifetime, brand data, masked number,
 * expiry, holder, country and a default flag.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class CardAliasModel
    {
        public Guid Guid { get; set; }
        public string AliasId { get; set; }
        public int Lifetime { get; set; }
        public string PaymentMethod { get; set; }
        public string Name { get; set; }
        public string DisplayText { get; set; }
        public string MaskedNumber { get; set; }
        /// <summary>
        /// Expiry is split into integer year and month fields, and both read 0 when unset.
        /// </summary>
        public int ExpYear { get; set; }
        public int ExpMonth { get; set; }
        public string HolderName { get; set; }
        public string CountryCode { get; set; }
        public Guid UserId { get; set; }
        public Guid MandatorGuid { get; set; }
        public bool IsDefault { get; set; }
    }
}
