/*
 * Reports a registration's success flag together with the resulting alias and an error object.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class RegistrationResult
    {
        public bool Success { get; set; }
        public Alias Alias { get; set; }
        public Error Error { get; set; }
    }
}
