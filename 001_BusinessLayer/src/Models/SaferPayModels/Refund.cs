/*
 * Refund body: an amount and an order id.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Refund
    {
        public Amount Amount { get; set; }
        public string OrderId { get; set; }
    }
}
