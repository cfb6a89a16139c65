// Replacement for CERTENROLLLib (the Windows CertEnroll COM interop, not served on NuGet), holding
// only the types and members this program calls to create a self-signed certificate and install it.
// The key pair, certificate and PKCS#12 are made with BouncyCastle. "Installing" puts the
// certificate in the X509Store named "my" (as this program opens it; Mono's folder stores are
// case-sensitive) of the local machine (machine context) and persists the private key where Mono's
// store looks for it: a key container named after the certificate hash (the hex of the hash of the
// to-be-signed part, with the signature's hash algorithm), in the machine key store. Mono keeps no
// FriendlyName in its stores: the friendly name is only written into the PKCS#12 that CreatePFX makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using BcX509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace CERTENROLLLib
{
    internal static class EncodedText
    {
        internal static string ToText(byte[] data, EncodingType encoding)
        {
            if (encoding != EncodingType.XCN_CRYPT_STRING_BASE64)
            {
                throw new ArgumentException("Unsupported encoding: " + encoding, nameof(encoding));
            }
            return Convert.ToBase64String(data);
        }

        internal static byte[] FromText(string text, EncodingType encoding)
        {
            if (encoding != EncodingType.XCN_CRYPT_STRING_BASE64)
            {
                throw new ArgumentException("Unsupported encoding: " + encoding, nameof(encoding));
            }
            return Convert.FromBase64String(text);
        }
    }

    public class CX500DistinguishedName
    {
        internal X509Name Name { get; private set; }

        public void Encode(string strName, X500NameFlags NameFlags)
        {
            Name = new X509Name(strName);
        }
    }

    public class CX509PrivateKey
    {
        public string ProviderName { get; set; }

        public bool MachineContext { get; set; }

        public int Length { get; set; }

        public X509KeySpec KeySpec { get; set; }

        public X509PrivateKeyExportFlags ExportPolicy { get; set; }

        internal AsymmetricCipherKeyPair KeyPair { get; private set; }

        /// <summary>
        /// Generates the RSA key pair of <see cref="Length"/> bits. Mono hands a certificate's private key to its TLS (BoringSSL) with
        /// D padded with zero bytes to the modulus length and DP, DQ and QInv to half of it; BoringSSL refuses such an integer, and the
        /// certificate would be served without its key: a pair with a shorter one of these is made again.
        /// </summary>
        public void Create()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), Length));
            RsaPrivateCrtKeyParameters key;
            do
            {
                KeyPair = generator.GenerateKeyPair();
                key = (RsaPrivateCrtKeyParameters)KeyPair.Private;
            }
            while (key.Exponent.BitLength <= Length - 8 || key.DP.BitLength <= Length / 2 - 8 || key.DQ.BitLength <= Length / 2 - 8 || key.QInv.BitLength <= Length / 2 - 8);
        }
    }

    public class CObjectId
    {
        internal DerObjectIdentifier Oid { get; private set; }

        public void InitializeFromAlgorithmName(ObjectIdGroupId GroupId, ObjectIdPublicKeyFlags KeyFlags, AlgorithmFlags AlgFlags, string strAlgorithmName)
        {
            DerObjectIdentifier oid = DigestUtilities.GetObjectIdentifier(strAlgorithmName);
            if (oid == null)
            {
                throw new ArgumentException("Unknown hash algorithm: " + strAlgorithmName, nameof(strAlgorithmName));
            }
            Oid = oid;
        }

        public void InitializeFromValue(string strValue)
        {
            Oid = new DerObjectIdentifier(strValue);
        }
    }

    public class CObjectIds
    {
        internal List<CObjectId> Items { get; } = new List<CObjectId>();

        public void Add(CObjectId pVal)
        {
            Items.Add(pVal);
        }
    }

    public class CX509Extension
    {
        internal DerObjectIdentifier Oid { get; set; }

        internal bool Critical { get; set; }

        internal Asn1Encodable Value { get; set; }
    }

    public class CX509ExtensionEnhancedKeyUsage : CX509Extension
    {
        public void InitializeEncode(CObjectIds pValue)
        {
            var usages = new List<DerObjectIdentifier>();
            foreach (CObjectId id in pValue.Items)
            {
                usages.Add(id.Oid);
            }
            Oid = X509Extensions.ExtendedKeyUsage;
            Critical = false;
            Value = new ExtendedKeyUsage(usages);
        }
    }

    public class CX509Extensions
    {
        internal List<CX509Extension> Items { get; } = new List<CX509Extension>();

        public void Add(CX509Extension pVal)
        {
            Items.Add(pVal);
        }
    }

    /// <summary>A self-signed certificate request: Encode() makes and signs the certificate.</summary>
    public class CX509CertificateRequestCertificate
    {
        public CX500DistinguishedName Subject { get; set; }

        public CX500DistinguishedName Issuer { get; set; }

        public DateTime NotBefore { get; set; }

        public DateTime NotAfter { get; set; }

        public CX509Extensions X509Extensions { get; } = new CX509Extensions();

        public CObjectId HashAlgorithm { get; set; }

        internal X509CertificateEnrollmentContext Context { get; private set; }

        internal CX509PrivateKey PrivateKey { get; private set; }

        internal BcX509Certificate Certificate { get; private set; }

        public void InitializeFromPrivateKey(X509CertificateEnrollmentContext Context, CX509PrivateKey pPrivateKey, string strTemplateName)
        {
            this.Context = Context;
            PrivateKey = pPrivateKey;
        }

        public void Encode()
        {
            var random = new SecureRandom();
            AsymmetricKeyParameter publicKey = PrivateKey.KeyPair.Public;

            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(128, random));
            generator.SetSubjectDN(Subject.Name);
            generator.SetIssuerDN(Issuer.Name);
            generator.SetNotBefore(NotBefore);
            generator.SetNotAfter(NotAfter);
            generator.SetPublicKey(publicKey);
            // CertEnroll adds the subject key identifier to the extensions the caller gives.
            generator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(publicKey));
            foreach (CX509Extension extension in X509Extensions.Items)
            {
                generator.AddExtension(extension.Oid, extension.Critical, extension.Value);
            }

            string digestName = DigestUtilities.GetAlgorithmName(HashAlgorithm.Oid).Replace("-", "");
            var signer = new Asn1SignatureFactory(digestName + "WITHRSA", PrivateKey.KeyPair.Private, random);
            Certificate = generator.Generate(signer);
        }
    }

    public class CX509Enrollment
    {
        private const string StoreNameMy = "my";

        private CX509CertificateRequestCertificate request;
        private BcX509Certificate installed;

        public string CertificateFriendlyName { get; set; }

        public void InitializeFromRequest(CX509CertificateRequestCertificate pRequest)
        {
            request = pRequest;
        }

        /// <summary>The request as text: for a self-signed request, the certificate itself.</summary>
        public string CreateRequest(EncodingType Encoding)
        {
            if (request.Certificate == null)
            {
                request.Encode();
            }
            return EncodedText.ToText(request.Certificate.GetEncoded(), Encoding);
        }

        /// <summary>Installs the certificate given in the response, with the request's private key.</summary>
        public void InstallResponse(InstallResponseRestrictionFlags Restrictions, string strResponse, EncodingType Encoding, string strPassword)
        {
            BcX509Certificate certificate = new X509CertificateParser().ReadCertificate(EncodedText.FromText(strResponse, Encoding));
            if (!certificate.GetPublicKey().Equals(request.PrivateKey.KeyPair.Public))
            {
                throw new CryptographicException("The response does not match the private key of the request.");
            }

            bool machine = request.Context == X509CertificateEnrollmentContext.ContextMachine;
            PersistPrivateKey(certificate, machine);

            var store = new X509Store(StoreNameMy, machine ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(new X509Certificate2(certificate.GetEncoded()));
            }
            finally
            {
                store.Close();
            }
            installed = certificate;
        }

        /// <summary>The installed certificate and its private key as PKCS#12 (3DES, SHA-1 MAC, as Mono reads it).</summary>
        public string CreatePFX(string strPassword, PFXExportOptions ExportOptions, EncodingType Encoding)
        {
            Pkcs12Store pkcs12 = new Pkcs12StoreBuilder()
                .SetUseDerEncoding(true)
                .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .Build();
            string alias = CertificateFriendlyName ?? string.Empty;
            // A self-signed certificate is its own root: the chain is the certificate alone.
            pkcs12.SetKeyEntry(alias, new AsymmetricKeyEntry(request.PrivateKey.KeyPair.Private), new[] { new X509CertificateEntry(installed) });
            using (var stream = new MemoryStream())
            {
                pkcs12.Save(stream, (strPassword ?? string.Empty).ToCharArray(), new SecureRandom());
                return EncodedText.ToText(stream.ToArray(), Encoding);
            }
        }

        private void PersistPrivateKey(BcX509Certificate certificate, bool machine)
        {
            // Mono's store names the key container after the hash of the to-be-signed certificate.
            byte[] hash = DigestUtilities.CalculateDigest(DigestUtilities.GetAlgorithmName(request.HashAlgorithm.Oid), certificate.GetTbsCertificate());
            var parameters = new CspParameters
            {
                KeyContainerName = BitConverter.ToString(hash).Replace("-", string.Empty),
                Flags = machine ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags,
            };
            using (var rsa = new RSACryptoServiceProvider(parameters))
            {
                rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)request.PrivateKey.KeyPair.Private));
                rsa.PersistKeyInCsp = true;
            }
        }
    }
}
