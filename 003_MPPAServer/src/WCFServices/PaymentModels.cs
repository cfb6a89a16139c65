using System;

namespace com.selvenex.services.mppa.core.WCFServices
{
    /// <summary>
    /// PaymentModel is used to to transport information about 
    /// multiple payment methodes in a FUNC Advice and FUNC Request message to the PAS
    /// (<cardData><subset id="PaymentCombinedAccount"> )
    /// </summary>
    public class PaymentModel
    {
        /// <summary>
        /// (50161 external card identifier) 
        /// </summary>
        public string PaymentMethodID { get; set; }

        /// <summary>
        /// card token (50164 Mag-stripe content)
        /// </summary>
        public string PaymentToken { get; set; }
        
        /// <summary>
        /// (Date of Check/Cas)
        /// </summary>
        public DateTime PaymentTimeStamp { get; set; }

        /// <summary>
        /// (maxAmount)
        /// </summary>
        public decimal MaxAmount { get; set; }

        /// <summary>
        /// (ISO 4217 e.g. €, $, £) 
        /// </summary>
        public string Currency { get; set; }
    }
}
