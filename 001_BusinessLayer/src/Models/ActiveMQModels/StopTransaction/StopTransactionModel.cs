/*
 * Envelope of a stop-transaction message: id, chaincode and transaction ids wrapping a
 * StopTransactionPayloadItem.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.StopTransaction
{
    public class StopTransactionModel
    {
        public Guid id { get; set; }
        public string chaincode_id { get; set; }
        public string transaction_id { get; set; }
        public StopTransactionPayloadItem payload { get; set; }
    }
}
