/*
 * Fee amount as a string value with its currency code.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Fee
    {
        public string Value { get; set; }
        public string CurrencyCode { get; set; }
    }
}
