// Replacement for CERTENROLLLib (the Windows CertEnroll COM interop, not served on NuGet): the
// enumeration values this program passes, with the values CertEnroll gives them.
namespace CERTENROLLLib
{
    public enum X500NameFlags
    {
        XCN_CERT_NAME_STR_NONE = 0,
    }

    public enum X509KeySpec
    {
        XCN_AT_SIGNATURE = 2,
    }

    public enum X509PrivateKeyExportFlags
    {
        XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG = 2,
    }

    public enum ObjectIdGroupId
    {
        XCN_CRYPT_HASH_ALG_OID_GROUP_ID = 1,
    }

    public enum ObjectIdPublicKeyFlags
    {
        XCN_CRYPT_OID_INFO_PUBKEY_ANY = 0,
    }

    public enum AlgorithmFlags
    {
        AlgorithmFlagsNone = 0,
    }

    public enum X509CertificateEnrollmentContext
    {
        ContextMachine = 2,
    }

    public enum EncodingType
    {
        XCN_CRYPT_STRING_BASE64 = 1,
    }

    public enum InstallResponseRestrictionFlags
    {
        AllowUntrustedCertificate = 2,
    }

    public enum PFXExportOptions
    {
        PFXExportChainWithRoot = 2,
    }
}
