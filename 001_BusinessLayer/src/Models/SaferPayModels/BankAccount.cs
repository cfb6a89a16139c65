/*
 * Bank account identified only by its IBAN.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class BankAccount
    {
        public string IBAN { get; set; }
    }
}
