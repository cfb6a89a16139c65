/*
 * Refers to a transaction by its transaction id and order id.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class TransactionReference
    {
        public string TransactionId { get; set; }
        public string OrderId { get; set; }
    }
}
