using com.selvenex.services.mppa.businessLayer.Models.SaferPayModels;

namespace com.selvenex.services.mppa.businessLayer.SaferPay.SecureCardData
{
    /// <summary>
    /// Request body for removing a stored card alias; both the header and AliasId are sent
    /// together.
    /// </summary>
    public class AliasDeleteRequest
    {
        /// <summary>
        /// Information about the request message.
        /// </summary>
        public RequestHeader RequestHeader { get; set; }

        /// <summary>
        /// Identifies the card alias, aka. payment mean identifies
        /// </summary>
        public string AliasId { get; set; }

    }
}
