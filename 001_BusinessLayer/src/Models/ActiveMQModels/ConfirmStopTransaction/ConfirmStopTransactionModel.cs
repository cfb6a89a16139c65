/*
 * Top-level envelope of a confirm-stop message, with the same shape as the confirm-start envelope
 * but wrapping a ConfirmStopTransactionPayloadModel.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.ConfirmStopTransaction
{
    public class ConfirmStopTransactionModel
    {
        public Guid id { get; set; }
        public string chaincode_id { get; set; }
        public string transaction_id { get; set; }
        public ConfirmStopTransactionPayloadModel payload { get; set; }
    }
}
