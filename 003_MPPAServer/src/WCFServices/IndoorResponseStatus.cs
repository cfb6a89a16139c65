/*
 * Defines three response shapes, each with a ResponseStatusEnum status and a public Code field
 * that defaults to a fixed string. HuthResponseStatus starts with the four-character "0000", and
 * the other two start with the three-character "000".
 */
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using System;

namespace com.selvenex.services.mppa.core.WCFServices {

    public class HuthResponseStatus
    {
        public ResponseStatusEnum Status { get; set; }
        public Guid transactionGuid { get; set; }
        public string Code = "0000";
    }
     public class IndoorResponseStatus
    {
        public ResponseStatusEnum Status { get; set; }
                public string TransactionMatchCode { get; set; }
        public string Code = "000";
    }

    public class GetCertificateResponse
    {
        public ResponseStatusEnum Status { get; set; }
        public string CertificateName { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string HashedThumbprint { get; set; }
        public string Code = "000";
    }
}
