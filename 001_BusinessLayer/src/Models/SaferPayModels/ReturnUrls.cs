/*
 * Holds three return URLs as strings, one each for success, failure and abort.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class ReturnUrls
    {
        public string Success { get; set; }
        public string Fail { get; set; }
        public string Abort { get; set; }
    }
}
