/*
 * Holds an alias-insert result as four strings; note Success is a string, not a bool.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPay.SecureCardData
{
    public class AliasInsertResponseStatus
    {
        public string Success { get; set; }
        public string Message { get; set; }
        public string Token { get; set; }
        public string RedirectUrl { get; set; }
    }
}
