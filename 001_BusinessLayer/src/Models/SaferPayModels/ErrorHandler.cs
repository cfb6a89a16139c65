/*
 * Holds an error's name and message plus a behavior string, all plain settable text.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class ErrorHandler
    {
        public string Behavior { get; set; }
        public string ErrorName { get; set; }
        public string ErrorMessage { get; set; }
    }
}
