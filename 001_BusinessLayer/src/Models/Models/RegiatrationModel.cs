/*
 * Lists the kinds of value a registration can use as the username.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.Models
{
    public enum RegistrationUsernameEnum
    {
        Email,
        PAN,
        /// <summary>
        /// Card Number
        /// </summary>
        CardNumber
         
    }
}
