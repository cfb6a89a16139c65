/*
 * Describes the means used to pay: brand, display text, card details and alias, each settable.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class PaymentMeans
    {
        public Brand Brand { get; set; }
        public string DisplayText { get; set; }
        public Card Card { get; set; }
        public Alias Alias { get; set; }
    }
}
