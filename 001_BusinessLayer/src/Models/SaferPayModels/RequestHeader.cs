/*
 * Alias, with an id and a lifetime, and the RequestHeader that every alias request model here
 * carries.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Alias
    {
        public string Id { get; set; }
        public int Lifetime { get; set; }
    }

    public class RequestHeader
    {
        public string SpecVersion { get; set; }
        public string CustomerId { get; set; }
        public string RequestId { get; set; }
        /// <summary>
        /// RetryIndicator is an int and stays 0 unless it is set.
        /// </summary>
        public int RetryIndicator { get; set; }
    }
}
