/*
 * Request to update a stored alias, carrying the header, the alias to change and the new payment
 * means.
 */
using com.selvenex.services.mppa.businessLayer.Models.SaferPayModels;

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPay.SecureCardData
{
    public class AliasUpdateRequest
    {
        public RequestHeader RequestHeader { get; set; }
        public Alias UpdateAlias { get; set; }
        public PaymentMeans UpdatePaymentMeans { get; set; }
    }
}
