/*
 * ResponseHeader with a spec version and a request id; each alias response model here carries one.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class ResponseHeader
    {
        public string SpecVersion { get; set; }
        public string RequestId { get; set; }
    }
}
