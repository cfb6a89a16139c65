/*
 * Response to alias insert: a header, a token, the token's expiration time and the URL to redirect
 * the user to.
 */
using com.selvenex.services.mppa.businessLayer.Models.SaferPayModels;
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPay.SecureCardData
{
    public class AliasInsertResponse
    {
        public ResponseHeader ResponseHeader { get; set; }
        public string Token { get; set; }
        public DateTime Expiration { get; set; }
        public string RedirectUrl { get; set; }
    }
}
