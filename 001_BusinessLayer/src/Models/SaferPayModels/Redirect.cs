/*
 * Redirect URL plus a flag showing whether payment means are required.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Redirect
    {
        public string RedirectUrl { get; set; }
        public bool PaymentMeansRequired { get; set; }
    }
}
