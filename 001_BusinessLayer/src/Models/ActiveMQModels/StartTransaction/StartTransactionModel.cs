/*
 * Envelope of a start-transaction message: an id Guid, chaincode and transaction ids, and a
 * StartTransactionPayloadItem payload.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.StartTransaction
{
    public class StartTransactionModel
    {
        public Guid id { get; set; }
        public string chaincode_id { get; set; }
        public string transaction_id { get; set; }
        public StartTransactionPayloadItem payload { get; set; }
    }
}
