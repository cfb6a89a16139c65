/*
 * A pair of error name and error message.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Error
    {
        public string ErrorName { get; set; }
        public string ErrorMessage { get; set; }
    }
}
