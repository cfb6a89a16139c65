/*
 * Request and response models for five SaferPay payment operations: initialize, assert, capture,
 * cancel and refund. Each class only holds auto-properties and has no logic. Nested parts such as
 * headers, transaction references and amounts are types from businessLayer.Models.SaferPayModels.
 * Several models share property names, such as Token and TransactionReference, which lets a value
 * read from one response be copied into a later request.
 */
namespace com.selvenex.services.mppa.api.SaferPay
{
    /// <summary>
    /// Groups a wallet type string with the payment methods allowed for it, as used by
    /// PaymentInitializeRequest.Wallet.
    /// </summary>
    public class Wallet
    {
        public string Type { get; set; }
        public string[] PaymentMethods { get; set; }
    }

    /******************Models for PaymentAssert EndPoint***********************/

    public class PaymentAssertRequest
    {
        /// <summary>
        /// The header properties here are spelled requestHeader and responseHeader, while the other
        /// models use RequestHeader and ResponseHeader; keep this spelling when renaming, since any
        /// mapping that goes by property name treats the two forms differently.
        /// </summary>
        public businessLayer.Models.SaferPayModels.RequestHeader requestHeader { get; set; }
        /// <summary>
        /// A plain string with the same name as PaymentInitializeRsponse.Token.
        /// </summary>
        public string Token { get; set; }
        public businessLayer.Models.SaferPayModels.RegisterAlias RegisterAlias { get; set; }
    }

    public class PaymentAssertResponse
    {
        public businessLayer.Models.SaferPayModels.ResponseHeader responseHeader { get; set; }
        public businessLayer.Models.SaferPayModels.Transaction Transaction { get; set; }
        public businessLayer.Models.SaferPayModels.PaymentMeans PaymentMeans { get; set; }
        public businessLayer.Models.SaferPayModels.RegistrationResult RegistrationResult { get; set; }
    }

    /// <summary>
    /// Holds only the token, unlike PaymentAssertRequest, which also carries a header and an alias
    /// registration.
    /// </summary>
    public class AssertRequestToken
    {
        public string Token { get; set; }
    }

    /******************Models for PaymentCancel EndPoint***********************/

    public class PaymentCancelRequest
    {
        public businessLayer.Models.SaferPayModels.RequestHeader RequestHeader { get; set; }
        public businessLayer.Models.SaferPayModels.TransactionReference TransactionReference { get; set; }
    }

    public class PaymentCancelResponse
    {
        public businessLayer.Models.SaferPayModels.ResponseHeader ResponseHeader { get; set; }
        public string TransactionId { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so when no value is set it keeps default(DateTime), the minimum
        /// date, rather than null.
        /// </summary>
        public System.DateTime Date { get; set; }
    }

    /******************Models for PaymentCapture EndPoint***********************/

    public class PaymentCaptureRequest
    {
        public businessLayer.Models.SaferPayModels.RequestHeader RequestHeader { get; set; }
        public businessLayer.Models.SaferPayModels.TransactionReference TransactionReference { get; set; }
        /// <summary>
        /// Optional parts such as PendingNotification and Marketplace stay null unless assigned,
        /// because these properties have no initializers.
        /// </summary>
        public businessLayer.Models.SaferPayModels.Amount Amount { get; set; }
        public businessLayer.Models.SaferPayModels.PendingNotification PendingNotification { get; set; }
        public businessLayer.Models.SaferPayModels.Marketplace Marketplace { get; set; }
    }

    public class PaymentCaptureResponse
    {
        public businessLayer.Models.SaferPayModels.ResponseHeader ResponseHeader { get; set; }
        public string CaptureId { get; set; }
        public string Status { get; set; }
        public System.DateTime Date { get; set; }
        public businessLayer.Models.SaferPayModels.Invoice Invoice { get; set; }
    }

    /******************Models for PaymentInitialize EndPoint***********************/

    /// <summary>
    /// Request model for the PaymentInitialize endpoint.
    /// </summary>
    public class PaymentInitializeRequest
    {
        public businessLayer.Models.SaferPayModels.RequestHeader RequestHeader { get; set; }
        public string TerminalId { get; set; }
        public businessLayer.Models.SaferPayModels.Payment Payment { get; set; }
        public businessLayer.Models.SaferPayModels.PaymentMeans PaymentMeans { get; set; }
        /// <summary>
        /// Payment method names are kept as plain strings, and nothing in this class checks them.
        /// </summary>
        public string[] PaymentMethods { get; set; }
        public businessLayer.Models.SaferPayModels.Payer Payer { get; set; }
        public businessLayer.Models.SaferPayModels.ReturnUrls ReturnUrls { get; set; }
        /// <summary>
        /// Both a single Wallet object and a Wallets string array exist; each is set on its own,
        /// and neither is filled from the other.
        /// </summary>
        public Wallet Wallet { get; set; }
        public string[] Wallets { get; set; }
    }

    /// <summary>
    /// Response Model for PaymentInitialize endpoint
    /// </summary>
    public class PaymentInitializeRsponse
    {
        public businessLayer.Models.SaferPayModels.ResponseHeader ResponseHeader { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Like the other dates in this file, Expiration is non-nullable and defaults to the
        /// minimum DateTime when not set.
        /// </summary>
        public System.DateTime Expiration { get; set; }
        public businessLayer.Models.SaferPayModels.Redirect Redirect { get; set; }
    }

    /******************Models for PaymentRefund EndPoint***********************/

    public class PaymentRefundRequest
    {
        public businessLayer.Models.SaferPayModels.RequestHeader RequestHeader { get; set; }
        /// <summary>
        /// The refund details sit next to TransactionReference, which names the earlier transaction
        /// being refunded.
        /// </summary>
        public businessLayer.Models.SaferPayModels.Refund Refund { get; set; }
        public businessLayer.Models.SaferPayModels.TransactionReference TransactionReference { get; set; }
    }


    public class PaymentRefundResponse
    {
        public businessLayer.Models.SaferPayModels.ResponseHeader ResponseHeader { get; set; }
        public businessLayer.Models.SaferPayModels.Transaction Transaction { get; set; }
        public businessLayer.Models.SaferPayModels.PaymentMeans PaymentMeans { get; set; }
    }
}
