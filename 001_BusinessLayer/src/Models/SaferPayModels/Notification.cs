/*
 * Twint data holding only a certificate expiration date, which stays at DateTime.MinValue if
 * unset.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Twint
    {
        public DateTime CertificateExpirationDate { get; set; }
    }
}
