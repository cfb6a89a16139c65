/*
 * Card id and PIN carried as additional_data of a start-transaction payload.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.StartTransaction
{
	public class StartTransactionCustomerSpecificData
	{
		public string fueling_card_id { get; set; }
		public string pin { get; set; }
	}
}
