/*
 * An array of payment method names; it is null until assigned.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class PaymentMethods
    {
        public string[] PaymentMethod { get; set; }
    }
}
