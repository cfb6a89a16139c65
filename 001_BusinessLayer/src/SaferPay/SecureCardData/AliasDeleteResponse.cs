using com.selvenex.services.mppa.businessLayer.Models.SaferPayModels;

namespace com.selvenex.services.mppa.businessLayer.SaferPay.SecureCardData
{
    /// <summary>
    /// Reply to an AliasDeleteRequest, carrying its own response header and the alias the request
    /// named.
    /// </summary>
    public class AliasDeleteResponse
    {

        /// <summary>
        /// Header of the alias delete response message
        /// </summary>
        public ResponseHeader ResponseHeader { get; set; }

        /// <summary>
        /// The card alias previously requested to be deleted.
        /// </summary>
        public string AliasId { get; set; }

    }
}
