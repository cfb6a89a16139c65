/*
 * Payee identified by an IBAN; Invoice nests it.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Payee
    {
        public string IBAN { get; set; }
    }
}
