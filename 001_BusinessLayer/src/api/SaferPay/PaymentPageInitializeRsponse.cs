namespace com.selvenex.services.mppa.api.SaferPay
{
    /// <summary>
    /// Response Model for PaymentPage Initialize endpoint
    /// </summary>
    public class PaymentPageInitializeRsponse
    {
        public string Token { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue when the response leaves this field out.
        /// </summary>
        public System.DateTime Expiration { get; set; }
        public string RedirectUrl { get; set; }
    }
}
