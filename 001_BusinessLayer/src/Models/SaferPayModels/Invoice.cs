/*
 * Invoice wrapping only the payee, which in turn holds an IBAN.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Invoice
    {
        public Payee Payee { get; set; }
    }
}
