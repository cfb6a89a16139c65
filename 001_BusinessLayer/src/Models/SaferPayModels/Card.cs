/*
 * Describes a payment card: masked number, holder, country, and expiry as separate integer year
 * and month.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Card
    {
        public string MaskedNumber { get; set; }
        public int ExpYear { get; set; }
        public int ExpMonth { get; set; }
        public string HolderName { get; set; }
        public string CountryCode { get; set; }
    }
}
