/*
 * Shapes the start request, which names provider_id, ppoi_id, vehicle_id, pump_nr and fuel_type.
 * It also shapes the response that start and stop calls share, keyed by correlation_id.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.StartTransaction
{
    public class CarEWalletStartTransactionModel
    {
        public string provider_id { get; set; }

        public string ppoi_id { get; set; }

        public string vehicle_id { get; set; }

        public string pump_nr { get; set; }

        public string fuel_type { get; set; }
    }

    /// <summary>
    /// value is paired with value_type, so its meaning depends on that type string. Both are kept
    /// as text.
    /// </summary>
    public class CarEWalletStartStopTransactionResponse
    {
        public string correlation_id { get; set; }

        public string status { get; set; }

        public string value { get; set; }

        public string value_type { get; set; }

        public string description { get; set; }

        public string execution_time { get; set; }
    }
}
