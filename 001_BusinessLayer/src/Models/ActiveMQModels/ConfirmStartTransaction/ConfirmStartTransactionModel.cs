/*
 * Top-level envelope of a confirm-start message: an id Guid, chaincode and transaction
 * identifiers, and the nested ConfirmStartTransactionPayloadModel payload.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.ConfirmStartTransaction
{
    public class ConfirmStartTransactionModel
    {
        public Guid id { get; set; }
        public string chaincode_id { get; set; }
        public string transaction_id { get; set; }
        public ConfirmStartTransactionPayloadModel payload { get; set; }
    }
}
