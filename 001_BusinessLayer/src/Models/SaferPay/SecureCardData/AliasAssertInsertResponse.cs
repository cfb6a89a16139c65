/*
 * Response to alias assert-insert, returning the response header, the stored alias and its payment
 * means.
 */
using com.selvenex.services.mppa.businessLayer.Models.SaferPayModels;

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPay.SecureCardData
{
    public class AliasAssertInsertResponse
    {
        public ResponseHeader ResponseHeader { get; set; }
        public Alias Alias { get; set; }
        public PaymentMeans PaymentMeans { get; set; }
    }
}
