/*
 * Carries the outcome of a start confirmation: which business transaction it belongs to, and its
 * status.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.ConfirmStartTransaction
{
    public class ConfirmStartBody
    {
        public string business_transaction_id { get; set; }
        public string status { get; set; }
    }
}
