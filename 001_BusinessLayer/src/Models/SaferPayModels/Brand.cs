/*
 * A card brand name and the payment method it belongs to.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Brand
    {
        public string Name { get; set; }
        public string PaymentMethod { get; set; }
    }
}
