/*
 * A stop request names only the business transaction to end.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.StopTransaction
{
    public class CarEWalletStopTransactionModel
    {
        public string business_transaction_id { get; set; }
    }
}
