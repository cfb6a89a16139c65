/*
 * Carries a product code with an additional code and text, each a plain settable string.
 */
namespace com.selvenex.services.mppa.core.WCFServices
{
    public class AllowedProducts
    {
        public string ProductCode { get; set; }

        public string AdditionalProductCode { get; set; }

        public string AdditionalProductText { get; set; }
    }
}
