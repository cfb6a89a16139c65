using com.selvenex.services.mppa.core.Assets;
using System.Configuration;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Xml.Serialization;

namespace com.selvenex.services.mppa.core.TWINT
{
    /// <summary>
    /// Connection settings of the TWINT Merchant-Service for TWINTMerchantPortClient:
    /// binding, service address, client certificate and the XML form of the messages for the log.
    /// </summary>
    public class TwintIntegration
    {
        private const string ENDPOINT_CONFIGURATION_NAME = "TWINTMerchantIntPort";
        /// <summary>
        /// Single shared instance created on first use of the type, so the certificate cached in it
        /// is shared by every caller.
        /// </summary>
        private static readonly TwintIntegration _instance = new TwintIntegration();
        private X509Certificate2 _certificate;

        public static TwintIntegration Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Address of the TWINT Merchant-Service: the address of the client endpoint "TWINTMerchantIntPort" in the configuration.
        /// </summary>
        public string externalServicePath
        {
            get
            {
                // The client section is read again on every access. The result is null when no
                // client endpoint has the name "TWINTMerchantIntPort".
                ClientSection client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
                foreach (ChannelEndpointElement endpoint in client.Endpoints)
                {
                    if (endpoint.Name == ENDPOINT_CONFIGURATION_NAME)
                        return endpoint.Address.ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// HTTPS binding authenticating the merchant by its client certificate.
        /// </summary>
        public BasicHttpsBinding CreateBasicHttpsBinding()
        {
            // In Transport mode TLS protects the traffic, and the merchant is identified by its
            // client certificate during the handshake.
            BasicHttpsBinding binding = new BasicHttpsBinding(BasicHttpsSecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
            return binding;
        }

        /// <summary>
        /// Sets the merchant client certificate on the endpoint.
        /// </summary>
        public void ConfigureEndpoint(ServiceEndpoint endpoint)
        {
            // The certificate is loaded first; otherwise the field would still be null on the
            // first call.
            this.addCertificate();
            endpoint.Behaviors.Find<ClientCredentials>().ClientCertificate.Certificate = _certificate;
        }

        /// <summary>
        /// Loads the merchant client certificate (GeneralSettings.TWINTCertificate) if it is not loaded yet.
        /// </summary>
        public void addCertificate()
        {
            // The certificate is loaded only once per process, so a changed certificate file or
            // password takes effect only after a restart.
            if (_certificate == null)
                _certificate = new X509Certificate2(GeneralSettings.TWINTCertificate, GeneralSettings.TWINTCertificatePassword);
        }

        /// <summary>
        /// StringWriter reports UTF-16 as its encoding, so the XML declaration in the result names
        /// utf-16 whatever encoding is used later.
        /// </summary>
        public static string Serialize<T>(T value)
        {
            StringWriter sw = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(sw, value);
            return sw.ToString();
        }
    }
}
