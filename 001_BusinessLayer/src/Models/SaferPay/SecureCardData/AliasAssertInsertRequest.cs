/*
 * Request carrying a token together with the shared RequestHeader for the alias assert-insert
 * call.
 */
using com.selvenex.services.mppa.businessLayer.Models.SaferPayModels;

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPay.SecureCardData
{
    public class AliasAssertInsertRequest
    {
        public RequestHeader RequestHeader { get; set; }
        public string Token { get; set; }
    }
}
