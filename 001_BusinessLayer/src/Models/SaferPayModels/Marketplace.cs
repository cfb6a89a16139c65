/*
 * A submerchant id together with the fee charged and the fee refunded.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Marketplace
    {
        public string SubmerchantId { get; set; }
        public Fee Fee { get; set; }
        public FeeRefund FeeRefund { get; set; }
    }
}
