/*
 * Card id and PIN carried as additional_data of a stop-transaction payload; it has the same shape
 * as the start variant.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.StopTransaction
{
	public class StopTransactionCustomerSpecificData
	{
		public string fueling_card_id { get; set; }
		public string pin { get; set; }
	}
}
