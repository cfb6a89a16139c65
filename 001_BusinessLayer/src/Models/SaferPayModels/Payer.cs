/*
 * Payer details, limited to a language code string.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Payer
    {
        public string LanguageCode { get; set; }
    }
}
