/*
 * Holds a success flag with a message and exception text, all settable.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.Models
{
    public class ResponseObject
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
    }
}
