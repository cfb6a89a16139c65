/*
 * Payload of a start-transaction request. It names the business transaction, fleet, provider,
 * site, vehicle, status, fuel type and pump, with the card data nested in additional_data.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.StartTransaction
{
    public class StartTransactionPayloadItem
    {
        public string business_transaction_id { get; set; }
        public string fleet_id { get; set; }
        public string provider_id { get; set; }
        public string site_id { get; set; }
        public string vehicle_id { get; set; }
        public string status { get; set; }
        public string fuel_type { get; set; }
        /// <summary>
        /// pump_nr is a string here, while PumpModel keeps PumpNumber as an int, so any mapping
        /// between them needs a parse.
        /// </summary>
        public string pump_nr { get; set; }
        public StartTransactionCustomerSpecificData additional_data { get; set; }
    }
}
