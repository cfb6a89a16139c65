/*
 * Groups a payment's amount, order id, description and options; Amount and Options are nested
 * types.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Payment
    {
        public Amount Amount { get; set; }
        public string OrderId { get; set; }
        public string Description { get; set; }
        public Options Options { get; set; }
    }
}
