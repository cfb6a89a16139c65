/*
 * Holds the card, credential and pump details nested as additional_data in a confirm-start
 * payload; every value is a string.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.ConfirmStartTransaction
{
    public class ConfirmStartTransactionCustomerSpecificData
    {
        public string fueling_card_id { get; set; }
        public string password { get; set; }
        public string pin { get; set; }
        public string pump_nr { get; set; }
    }
}
