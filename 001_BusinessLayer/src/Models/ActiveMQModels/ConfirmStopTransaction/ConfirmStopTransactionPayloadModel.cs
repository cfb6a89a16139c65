/*
 * Payload of a confirm-stop message: the confirm-start fields plus an issuer_cn string, giving the
 * final matching status, amounts, fuel type and engine times of a transaction.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.ConfirmStopTransaction
{
    public class ConfirmStopTransactionPayloadModel
    {
        public string transaction_id { get; set; }
        public string provider_id { get; set; }
        public string fleet_id { get; set; }
        public string vehicle_id { get; set; }
        public string station_id { get; set; }
        /// <summary>
        /// fueling_amount and fleet_amount are strings; parse them before any calculation.
        /// </summary>
        public string fueling_amount { get; set; }
        public string fuel_type { get; set; }
        public string matching_status { get; set; }
        public string issuer_cn { get; set; }
        public string status { get; set; }
        public string fleet_amount { get; set; }
        public string transaction_type { get; set; }
        public string provider_issuer_cn { get; set; }
        public string fleet_issuer_cn { get; set; }
        /// <summary>
        /// These are non-nullable DateTimes, so an engine stop that was never set reads as
        /// DateTime.MinValue, not null.
        /// </summary>
        public DateTime engine_start { get; set; }
        public DateTime engine_stop { get; set; }
        public DateTime matching_time { get; set; }
        public ConfirmStopTransactionCustomerSpecificData additional_data { get; set; }
    }
}
