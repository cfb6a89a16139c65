/*
 * Holds connection settings for a host: name, IP and Port values, terminal and merchant IDs,
 * timeouts, attempt counts and a certificate thumbprint. STAN, BatchNumber and FirstConnection are
 * non-nullable values kept on the same row.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class Host
    {
        public System.Guid Guid { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        public Nullable<int> Port { get; set; }
        public string TerminalID { get; set; }
        public string MerchantID { get; set; }
        /// <summary>
        /// The timeout and attempt values are nullable ints, so a missing setting stays null rather
        /// than zero.
        /// </summary>
        public Nullable<int> ConnectionTimeOut { get; set; }
        public Nullable<int> ConnectionAttempts { get; set; }
        public Nullable<int> RequestResponseTimeOut { get; set; }
        public Nullable<int> RequestAttempts { get; set; }
        public string CertificateThumbprint { get; set; }
        public int STAN { get; set; }
        public int BatchNumber { get; set; }
        public bool FirstConnection { get; set; }
    }
}
