/*
 * Request to begin alias insertion: a header, the alias id generator, a type string and return
 * URLs.
 */
using com.selvenex.services.mppa.businessLayer.Models.SaferPayModels;
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPay.SecureCardData
{
    public class AliasInsertRequest
    {
        public RequestHeader RequestHeader { get; set; }
        public RegisterAlias RegisterAlias { get; set; }
        public string Type { get; set; }
        public ReturnUrls ReturnUrls { get; set; }
    }
}
