using System;
using CERTENROLLLib;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Globalization;
using System.Linq;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.businessLayer.Assets;

namespace com.selvenex.services.mppa.core.SocketServer.Helpers
{
    /// <summary>
    /// Class that help with certificate management!
    /// </summary>
    class TLSCertificateHelper
    {

        /// <summary>
        /// The local machine's personal store. RenewCertificate opens it ReadWrite, which needs
        /// rights to change the machine store.
        /// </summary>
        private X509Store computerStore = new X509Store("my", StoreLocation.LocalMachine);
        private X509Certificate2Collection collection = new X509Certificate2Collection();

        /// <summary>
        /// Opens the Certificate from the local computer
        /// </summary>
        /// <param name="CertificateName"></param>
        /// <returns></returns>
        public X509Certificate2 OpenCertificate(string CertificateName)
        {

            // Open the store
            computerStore.Open(OpenFlags.ReadOnly);

            // Get the Certificate Collection
            collection = computerStore.Certificates;

            X509Certificate2 certificate = null;

            // Loop on each certificate
            foreach (var item in collection)
            {
                // Exact, case-sensitive match on FriendlyName. If several certificates share the
                // name, the last one enumerated is used.
                if (item.FriendlyName == CertificateName)
                {
                    certificate = item;
                }
            }

            if (certificate == null)
            {
                // With no certificate of this name, one is created and installed, then the search
                // runs again. The recursion ends only once the store holds a certificate with this
                // friendly name.
                RenewCertificate(CertificateName);
                certificate = OpenCertificate(CertificateName);
            }

            return certificate;

        }

        /// <summary>
        /// Create a new Certificate and installs it on this computer
        /// </summary>
        /// <param name="CertificateName"></param>
        /// <returns></returns>
        public string RenewCertificate(string CertificateName)
        {

            // Open the store
            computerStore.Open(OpenFlags.ReadWrite);

            // Get the Certificate Collection
            collection = new X509Certificate2Collection(computerStore.Certificates);


            X509Certificate2 AdminCertificate = new X509Certificate2();
            string name = CertificateName;
            // The subject is always CN=Selvenex. The requested name is used only as the friendly
            // name that OpenCertificate searches for.
            string subjectName = "Selvenex";





            CX500DistinguishedName dn = new CX500DistinguishedName();
            dn.Encode("CN=" + subjectName, X500NameFlags.XCN_CERT_NAME_STR_NONE);
            CX509PrivateKey privateKey = new CX509PrivateKey();
            privateKey.ProviderName = "Microsoft Base Cryptographic Provider v1.0";
            privateKey.MachineContext = true;
            privateKey.Length = 4096;
            privateKey.KeySpec = X509KeySpec.XCN_AT_SIGNATURE;
            // The private key must be exportable so that CreatePFX below can include it.
            privateKey.ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG;
            privateKey.Create();
            // Use the SHA256 hashing algorithm
            var hashobj = new CObjectId();

            hashobj.InitializeFromAlgorithmName(
                ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID,
                ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY,
                AlgorithmFlags.AlgorithmFlagsNone, "SHA256");

            // add extended key usage
            var oid = new CObjectId();

            oid.InitializeFromValue("1.3.6.1.5.5.7.3.1"); // SSL server

            var oidlist = new CObjectIds();

            oidlist.Add(oid);

            var eku = new CX509ExtensionEnhancedKeyUsage();

            eku.InitializeEncode(oidlist);

            // Create the self signing request
            var cert = new CX509CertificateRequestCertificate();

            cert.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextMachine, privateKey, "");

            cert.Subject = dn;
            // Issuer equals subject, so the certificate is self-signed.
            cert.Issuer = dn;
            cert.NotBefore = DateTime.Now;

            // this cert is valid for 30 years
            cert.NotAfter = DateTime.Now.AddYears(30);

            cert.X509Extensions.Add((CX509Extension)eku);
            cert.HashAlgorithm = hashobj;

            cert.Encode();
            CX509Enrollment enroll = new CX509Enrollment();

            enroll.InitializeFromRequest(cert);

            enroll.CertificateFriendlyName = name;
            string csr = enroll.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);

            // AllowUntrustedCertificate is needed because a self-signed certificate does not chain
            // to a trusted root. This call installs the certificate and its key into the machine
            // store.
            enroll.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedCertificate, csr, EncodingType.XCN_CRYPT_STRING_BASE64, ""); // no password

            string pfx = enroll.CreatePFX("", // no password, this is for internal consumption
                PFXExportOptions.PFXExportChainWithRoot, EncodingType.XCN_CRYPT_STRING_BASE64);

            AdminCertificate = new X509Certificate2(Convert.FromBase64String(pfx), "", X509KeyStorageFlags.Exportable);

            // The certificates of that name that were there before: the new one replaces them now that it is installed
            // Loop on each certificate
            foreach (var item in collection)
            {
                if (item.FriendlyName == CertificateName)
                {
                    // Remove if exists.
                    computerStore.Remove(item);
                }
            }

            // Add into the collection
            collection.Add(AdminCertificate);

            return "The certificate was created!";
        }
      

        /// <summary>
        /// return the certificate thumbprint as a string.
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public string GetCertificateHash(X509Certificate2 certificate)
        {
            // Only the RSA modulus is hashed, not the encoded certificate. The result therefore
            // differs from the thumbprint Windows shows, and it stays the same for a reissued
            // certificate with the same key. The public key must be readable as
            // RSACryptoServiceProvider.
            using (SHA256 sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash((certificate.PublicKey.Key as RSACryptoServiceProvider).ExportParameters(false).Modulus);
                // Each byte becomes two lowercase hex digits, e.g. 0x0A becomes "0a", so the
                // 32-byte SHA-256 gives 64 characters.
                return hash.Aggregate(string.Empty, (str, hashByte) => str + hashByte.ToString("x2", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Calculate the thumbprint of the certificate of a client.
        /// </summary>
        /// <param name="remoteCertificate"></param>
        /// <returns></returns>
        public string CalculateCertificateThumbprint(X509Certificate2 remoteCertificate)
        {
            // Same computation as GetCertificateHash, so a value stored from one can be compared
            // with the other.
            SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
            var hash = sha256.ComputeHash((remoteCertificate.PublicKey.Key as RSACryptoServiceProvider).ExportParameters(false).Modulus);
            var certHash = hash.Aggregate(string.Empty, (str, hashByte) => str + hashByte.ToString("x2", CultureInfo.InvariantCulture));
            return certHash;
        }
        
        /// <summary>
        /// Checks if the thumbprint received from the application is the same with that one in the DB
        /// </summary>
        /// <param name="workstationId"></param>
        /// <param name="CardAcceptorID"></param>
        /// <param name="certificateThumbprint"></param>
        /// <returns>true if thumbprint is valid, false if not</returns>
        public bool ThumbprintIsValid(string workstationId, string CardAcceptorID, string certificateThumbprint)
        {
            using (var db = new MPPAEntities())
            {
                // SingleOrDefault requires the workstation and card acceptor pair to match at most
                // one terminal; two matches throw.
                var terminal = db.Terminals.Where(x=> x.WorkstationID == workstationId && x.Station.CardAcceptorID == CardAcceptorID).SingleOrDefault();
                if (terminal != null)
                {
                    // Both sides drop ':' and '-' and are lowercased, so "AB:CD", "ab-cd" and
                    // "abcd" compare equal.
                    string thumbprintFromDB = terminal.CertificateThumbprint.Replace(":", "").Replace("-", "").ToLower();
                    string certificateThumbprintWithoutSeparator = certificateThumbprint.Replace(":", "").Replace("-", "").ToLower();

                    if (thumbprintFromDB == certificateThumbprintWithoutSeparator)
                        return true;
                    else
                    {
                        Log.Socket.Error("The certificate thumbprint validation failed. Please check if the certificate is valid and the terminal has the correct thumbprint assigned.");
                        return false;
                    }
                }
                
                Log.Socket.Error("The terminal was not found. Certificate validation failed");
                return false;
            }
        }
    }
}
