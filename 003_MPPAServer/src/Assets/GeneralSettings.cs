/*
 * Holds the server's runtime configuration as process-wide static values: ports, per-operation
 * timeouts, timer settings, payment and charging endpoints, certificate names and credentials for
 * several external services. Every member is a static property over a private static field, so all
 * threads and callers share one copy, with no locking and no validation on set. Nothing here loads
 * the values; they keep their defaults (0 for ints, null for most strings, empty for the
 * authentication database name, false for the bool) until a caller assigns them. Readers such as
 * ApplicationDbContext and the ping loop in SendPingMessage read a property at the moment they
 * need it, so they always see the value last assigned.
 */
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using log4net;

namespace com.selvenex.services.mppa.core.Assets
{
    /// <summary>
    /// Declared as an ordinary class rather than a static one, so it can be instantiated, but an
    /// instance carries no state of its own because every member is static.
    /// </summary>
    public class GeneralSettings
    {
        /// <summary>
        /// Ports start at 0 and keep that value until the property is assigned; nothing here
        /// rejects 0, negative or out-of-range port numbers.
        /// </summary>
        private static int _socketServerPort = 0;
        private static int _webServerPort = 0;

        /// <summary>
        /// These timeouts are explicitly set to 0, which is also the int default; the unit comes
        /// only from each name, and no setter checks that a value is positive.
        /// </summary>
        private static int _reservePumpTimeoutInSeconds = 0;
        private static int _authorizeCardTimeoutInSeconds = 0;
        private static int _authorizeCardPSPTimeoutInSeconds = 0;
        private static int _cardFinancialAdviceTimeoutInSeconds = 0;
        private static int _receiptTimeoutInSeconds = 0;
        private static int _optReservePumpTimeoutInSeconds = 0;
        private static int _authorizeMileageTimeoutInSeconds = 0;
        private static int _abortTransactionTimeoutInSeconds = 0;
        // URLs
        private static string _initializePaymentPageUrl;
        /// <summary>
        /// URL fields start as null, and nothing in this class checks that an assigned value is a
        /// well-formed URI, so a malformed value reaches its reader unchanged.
        /// </summary>
        private static string _initializeUrl;
        private static string _assertUrl;
        private static string _assertPaymentPageUrl;
        private static string _captureUrl;
        private static string _cancelUrl;
        private static string _refundUrl;
        private static string _aliasInsertUrl;
        private static string _aliasAssertInsertUrl;
        private static string _aliasUpdateUrl;
        private static string _aliasDeleteUrl;
        /// <summary>
        /// Kept as free text next to the URLs; its format is whatever the assigning code supplies.
        /// </summary>
        private static string _saferPayApiVersion;

        /// <summary>
        /// Stored exactly as assigned, with no trailing-slash or scheme normalisation, so code that
        /// joins it with a path gets the raw text.
        /// </summary>
        private static string _siteRoot;
        
        //OCHP endpoint
        private static string _OCHPListImportTime;
        /// <summary>
        /// Although it is a timer, it is stored as a string, so each reader must parse it and only
        /// finds a null or non-numeric value at that point.
        /// </summary>
        private static string _UpdateChargePointTimer;
        /// <summary>
        /// Defaults to false, so the upload flag stays off until some caller sets it to true.
        /// </summary>
        private static bool _DoOCHPEndpointUpload;


        /// <summary>
        /// Starts as an empty string rather than null. ApplicationDbContext passes the current
        /// value to the Identity base constructor each time it is built, so it must be assigned
        /// before the first context is created, and a later change affects only contexts created
        /// afterwards.
        /// </summary>
        private static string _authenticationDatabaseName = "";

        // TLS certificate
        private static string _TLSCertificatePassword;
        /// <summary>
        /// Only the certificate name and its password are kept here as two separate strings; this
        /// class neither loads nor checks the certificate.
        /// </summary>
        private static string _TLSCertificateName;

        /// <summary>
        /// These have no initialiser, so they start at the int default of 0, the same value the
        /// fields above get explicitly.
        /// </summary>
        private static int _cardTransactionTimeoutInSeconds;
        private static int _indoorReceiptTimeoutInSeconds;
        private static int _requestToOPTTimeoutInSeconds;
        private static int _mobileAuthToOPTTimeoutInSeconds;
        /// <summary>
        /// SendPingMessage reads this as whole seconds before each sleep; for example, 30 makes the
        /// loop wait 30 seconds after it finishes each pass over the pooled clients.
        /// </summary>
        private static int _sendPingToClientsTimer;
        private static int _receiveTimeout;
        private static int _refreshSocketMinutes;
        private static int _cdrTimerMinutes;
        // Blik
        private static string _blikSale;
        /// <summary>
        /// Blik endpoint strings are only stored here; how they are used is left to the code that
        /// reads them.
        /// </summary>
        private static string _blikRefunds;

        // Contract Parking        
        private static string _parkingMandator;
        /// <summary>
        /// The customer name and email sit beside the parking mandator field but are exposed
        /// through the Blik properties region.
        /// </summary>
        private static string _blikCustomerName;
        private static string _blikCustomerEmail;

        //CeW
        private static string _ceWFacade;
        private static string _ceWKeyStore;
        /// <summary>
        /// Host and port are both strings; the port is not parsed here, so a caller that needs a
        /// number must convert it and deal with a bad value.
        /// </summary>
        private static string _ceWHost;
        private static string _ceWPort;
        private static string _ceWMSP;
        /// <summary>
        /// Passwords and secrets in this class are plain strings kept for the life of the process
        /// and returned unchanged by their public getters.
        /// </summary>
        private static string _ceWKeyStorePassword;
        private static string _ceWQueueName;

        // CeW Open Authorization
        private static string _ceWClientID;
        /// <summary>
        /// Client ID, secret, scope and token URL are stored side by side; nothing here requests or
        /// caches a token, so the values only pass to whoever reads them.
        /// </summary>
        private static string _ceWClientSecret;
        private static string _ceWScope;
        private static string _ceWConfirmStartURL;
        private static string _ceWConfirmStopURL;
        private static string _ceWTokenURL;


        //IxdeVik
        private static int _ixdeVikAuthorizeTimeoutInSeconds;

        // Finalization
        private static string _cewStartURL;
        /// <summary>
        /// These start and stop URLs are separate from CeWConfirmStartURL and CeWConfirmStopURL
        /// above; each has its own field, so assigning one pair leaves the other unchanged.
        /// </summary>
        private static string _cewStopURL;
        /// <summary>
        /// Only a path string; nothing checks that the directory or file exists.
        /// </summary>
        private static string _exportedStationsPath;
        private static string _cewGetTransactionDetails;
        private static string _cewConnectionQueue;
        private static string _cewCertificatePassword;
        private static string _supportEmailSubject;

        // TWINT
        private static string _twintCertificate;
        private static string _twintCertificatePassword;
        /// <summary>
        /// Both TWINT monitor timers are strings, unlike the int TWINT authorisation timeout, so
        /// readers must parse them; their properties add the word Request to the names.
        /// </summary>
        private static string _twintMonitorOrderPoolingTimer;
        private static string _twintMonitorOrderTimer;
        private static int _authorizeCardTWINTTimeoutInSeconds;

        // WEAT
        private static string _weatWebSocketUri;
        private static string _weatVersion;
        private static string _weatSender;
        private static string _weatTimeFormat;
        private static string _weatHost;
        /// <summary>
        /// The reconciliation timer is a string, while the hour, minute, second and millisecond
        /// below are separate ints; all are independent fields, and nothing keeps them consistent
        /// with each other.
        /// </summary>
        private static string _weatReconciliationTimerHours;
        private static string _weatStationPasswordWord;
        /// <summary>
        /// Password number and password word are two unrelated fields: an int that defaults to 0
        /// and a string that defaults to null.
        /// </summary>
        private static int _weatStationPasswordNo;
        /// <summary>
        /// None of the four reconciliation time parts has a range check; each property returns
        /// exactly the int last stored.
        /// </summary>
        private static int _weatReconciliationHour;
        private static int _weatReconciliationMinute;
        private static int _weatReconciliationSecond;
        private static int _weatReconciliationMillisecond;
        /// <summary>
        /// Exposed as WEATRetryPaymentSettlementIntervalMillisecond, a property name that differs
        /// from this field's name.
        /// </summary>
        private static int _weatRetryPaymentSettlementMilliseconds;
        /// <summary>
        /// Declared among the WEAT fields but exposed as ResendTWINTConfirmOrderTimer; it is an
        /// int, unlike the string-typed TWINT monitor timers.
        /// </summary>
        private static int _resendTWINTConfirmOrderTimer;

        #region BlikProperties
        /// <summary>
        /// Every property in this class is a plain pass-through: the getter returns the field, and
        /// the setter overwrites it with no check, event or lock, so when threads race the last
        /// writer wins.
        /// </summary>
        public static string BlikCustomerName
        {
            get { return _blikCustomerName; }
            set { _blikCustomerName = value; }
        }
        public static string BlikCustomerEmail
        {
            get { return _blikCustomerEmail; }
            set { _blikCustomerEmail = value; }
        }
        public static string ParkingMandator
        {
            get { return _parkingMandator; }
            set { _parkingMandator = value; }
        }

        #endregion

        #region Blik
        public static string BlikSale
        {
            get { return _blikSale; }
            set { _blikSale = value; }
        }
        public static string BlikRefunds
        {
            get { return _blikRefunds; }
            set { _blikRefunds = value; }
        }
        #endregion

        /// <summary>
        /// Int timer settings return exactly what was stored; a 0 stays 0, because nothing
        /// substitutes a fallback.
        /// </summary>
        public static int CdrTimerMinutes
        {
            get { return _cdrTimerMinutes; }
            set { _cdrTimerMinutes = value; }
        }
        public static int RefreshSocketMinutes
        {
            get { return _refreshSocketMinutes; }
            set { _refreshSocketMinutes = value; }
        }
        /// <summary>
        /// SendPingMessageMethod rereads this on every pass, so a new value takes effect at the
        /// next sleep without restarting the loop; a value of 0 leaves no pause between passes.
        /// </summary>
        public static int SendPingToClientsTimer
        {
            get { return _sendPingToClientsTimer; }
            set { _sendPingToClientsTimer = value; }
        }
        public static int ReceiveTimeout
        {
            get { return _receiveTimeout; }
            set { _receiveTimeout = value; }
        }
        public static int RequestToOPTTimeoutInSeconds
        {
            get { return _requestToOPTTimeoutInSeconds; }
            set { _requestToOPTTimeoutInSeconds = value; }
        }
        public static int MobileAuthToOPTTimeoutInSeconds
        {
            get { return _mobileAuthToOPTTimeoutInSeconds; }
            set { _mobileAuthToOPTTimeoutInSeconds = value; }
        }
        public static int ReceiptTimeoutInSeconds
        {
            get { return _receiptTimeoutInSeconds; }
            set { _receiptTimeoutInSeconds = value; }
        }

        public static int IndoorReceiptTimeoutInSeconds
        {
            get { return _indoorReceiptTimeoutInSeconds; }
            set { _indoorReceiptTimeoutInSeconds = value; }
        }

        public static int CardFinancialAdviceTimeoutInSeconds
        {
            get { return _cardFinancialAdviceTimeoutInSeconds; }
            set { _cardFinancialAdviceTimeoutInSeconds = value; }
        }

        public static int ReservePumpTimeoutInSeconds
        {
            get { return _reservePumpTimeoutInSeconds; }
            set { _reservePumpTimeoutInSeconds = value; }
        }

        /// <summary>
        /// Backed by _authorizeCardTimeoutInSeconds, whose name lacks the word Value, so search by
        /// both names when tracing where it is used.
        /// </summary>
        public static int AuthorizeCardValueTimeoutInSeconds
        {
            get { return _authorizeCardTimeoutInSeconds; }
            set { _authorizeCardTimeoutInSeconds = value; }
        }
        public static int AuthorizeCardPSPTimeoutInSeconds
        {
            get { return _authorizeCardPSPTimeoutInSeconds; }
            set { _authorizeCardPSPTimeoutInSeconds = value; }
        }

        public static int OPTReservePumpTimeoutInSeconds
        {
            get { return _optReservePumpTimeoutInSeconds; }
            set { _optReservePumpTimeoutInSeconds = value; }
        }

        public static int AuthorizeMileageTimeoutInSeconds
        {
            get { return _authorizeMileageTimeoutInSeconds; }
            set { _authorizeMileageTimeoutInSeconds = value; }
        }
        /// <summary>
        /// Read inside the ApplicationDbContext constructor; assign it before the first
        /// ApplicationDbContext.Create call, or that context is built with the initial empty
        /// string.
        /// </summary>
        public static string AuthenticationDatabaseName
        {
            get { return _authenticationDatabaseName; }
            set { _authenticationDatabaseName = value; }
        }
        
        public static int SocketServerPort
        {
            get { return _socketServerPort; }
            set { _socketServerPort = value; }
        }
        public static int WebServerPort
        {
            get { return _webServerPort; }
            set { _webServerPort = value; }
        }
        public static int AbortTransactionTimeoutInSeconds
        {
            get { return _abortTransactionTimeoutInSeconds; }
            set { _abortTransactionTimeoutInSeconds = value; }
        }

        public static int CardTransactionTimeoutInSeconds
        {
            get { return _cardTransactionTimeoutInSeconds; }
            set { _cardTransactionTimeoutInSeconds = value; }
        }

        // TLS certificate
        public static string TLSCertificatePassword
        {
            get { return _TLSCertificatePassword; }
            set { _TLSCertificatePassword = value; }
        }
        /// <summary>
        /// Paired with TLSCertificatePassword above; the two are set independently, and nothing
        /// ties one to the other.
        /// </summary>
        public static string TLSCertificateName
        {
            get { return _TLSCertificateName; }
            set { _TLSCertificateName = value; }
        }

        // URLs
        public static string SaferPayApiVersion
        {
            get { return _saferPayApiVersion; }
            set { _saferPayApiVersion = value; }
        }
        /// <summary>
        /// Each URL property below returns its own field only; none of them combines its value with
        /// SiteRoot or SaferPayApiVersion.
        /// </summary>
        public static string InitializePaymentPageUrl
        {
            get { return _initializePaymentPageUrl; }
            set { _initializePaymentPageUrl = value; }
        }
        public static string InitializeUrl
        {
            get { return _initializeUrl; }
            set { _initializeUrl = value; }
        }
        public static string AssertPaymentPageUrl
        {
            get { return _assertPaymentPageUrl; }
            set { _assertPaymentPageUrl = value; }
        }
        public static string AssertUrl
        {
            get { return _assertUrl; }
            set { _assertUrl = value; }
        }
        public static string CaptureUrl
        {
            get { return _captureUrl; }
            set { _captureUrl = value; }
        }
        public static string CancelUrl
        {
            get { return _cancelUrl; }
            set { _cancelUrl = value; }
        }
        public static string RefundUrl
        {
            get { return _refundUrl; }
            set { _refundUrl = value; }
        }
        public static string AliasInsertUrl
        {
            get { return _aliasInsertUrl; }
            set { _aliasInsertUrl = value; }
        }
        public static string AliasAssertInsertUrl
        {
            get { return _aliasAssertInsertUrl; }
            set { _aliasAssertInsertUrl = value; }
        }
        public static string AliasUpdateUrl
        {
            get { return _aliasUpdateUrl; }
            set { _aliasUpdateUrl = value; }
        }
        public static string AliasDeleteUrl
        {
            get { return _aliasDeleteUrl; }
            set { _aliasDeleteUrl = value; }
        }
        public static string SiteRoot
        {
            get { return _siteRoot; }
            set { _siteRoot = value; }
        }

        //OCHP endpoint
        public static string OCHPListImportTime
        {
            get { return _OCHPListImportTime; }
            set { _OCHPListImportTime = value; }
        }

        /// <summary>
        /// A string-typed timer, like OCHPListImportTime above; both come back as raw text for the
        /// caller to parse.
        /// </summary>
        public static string UpdateChargePointTimer
        {
            get { return _UpdateChargePointTimer; }
            set { _UpdateChargePointTimer = value; }
        }
        /// <summary>
        /// Off by default; the getter returns false until something sets it.
        /// </summary>
        public static bool DoOCHPEndpointUpload
        {
            get { return _DoOCHPEndpointUpload; }
            set { _DoOCHPEndpointUpload = value; }
        }

        #region CeWSettings

        public static string CeWFacade
        {
            get { return _ceWFacade; }
            set { _ceWFacade = value; }
        }
        public static string CeWKeyStore
        {
            get { return _ceWKeyStore; }
            set { _ceWKeyStore = value; }
        }
        public static string CeWHost
        {
            get { return _ceWHost; }
            set { _ceWHost = value; }
        }
        /// <summary>
        /// Returned as a string; a caller that needs it as a number has to parse it.
        /// </summary>
        public static string CeWPort
        {
            get { return _ceWPort; }
            set { _ceWPort = value; }
        }
        public static string CeWMSP
        {
            get { return _ceWMSP; }
            set { _ceWMSP = value; }
        }
        public static string CeWKeyStorePassword
        {
            get { return _ceWKeyStorePassword; }
            set { _ceWKeyStorePassword = value; }
        }
        public static string CeWQueueName
        {
            get { return _ceWQueueName; }
            set { _ceWQueueName = value; }
        }


        #endregion


        #region CeW Securities
        public static string CeWClientID
        {
            get { return _ceWClientID; }
            set { _ceWClientID = value; }
        }

        /// <summary>
        /// Handed out as stored, with no masking or copying logic in the getter.
        /// </summary>
        public static string CeWClientSecret
        {
            get { return _ceWClientSecret; }
            set { _ceWClientSecret = value; }
        }

        public static string CeWScope
        {
            get { return _ceWScope; }
            set { _ceWScope = value; }
        }

        public static string CeWConfirmStartURL
        {
            get { return _ceWConfirmStartURL; }
            set { _ceWConfirmStartURL = value; }
        }

        public static string CeWConfirmStopURL
        {
            get { return _ceWConfirmStopURL; }
            set { _ceWConfirmStopURL = value; }
        }

        public static string CeWTokenURL
        {
            get { return _ceWTokenURL; }
            set { _ceWTokenURL = value; }
        }
        #endregion

        #region IxdeVik

        public static int IxdeVikAuthorizeTimeoutInSeconds
        {
            get { return _ixdeVikAuthorizeTimeoutInSeconds; }
            set { _ixdeVikAuthorizeTimeoutInSeconds = value; }
        }

        #endregion

        #region FinalizationSettings

        public static string CeWStartURL
        {
            get { return _cewStartURL; }
            set { _cewStartURL = value; }
        }
        public static string CeWStopURL
        {
            get { return _cewStopURL; }
            set { _cewStopURL = value; }
        }

        public static string ExportedStationsPath
        {
            get { return _exportedStationsPath; }
            set { _exportedStationsPath = value; }
        }

        public static string CeWGetTransactionDetails
        {
            get { return _cewGetTransactionDetails; }
            set { _cewGetTransactionDetails = value; }
        }

        public static string CeWConnectionQueue
        {
            get { return _cewConnectionQueue; }
            set { _cewConnectionQueue = value; }
        }

        public static string CeWCertificatePassword
        {
            get { return _cewCertificatePassword; }
            set { _cewCertificatePassword = value; }
        }

        public static string SupportEmailSubject
        {
            get { return _supportEmailSubject; }
            set { _supportEmailSubject = value; }
        }

        #endregion


        #region TWINTSettings

        public static string TWINTCertificate
        {
            get { return _twintCertificate; }
            set { _twintCertificate = value; }
        }
        public static string TWINTCertificatePassword
        {
            get { return _twintCertificatePassword; }
            set { _twintCertificatePassword = value; }
        }
        /// <summary>
        /// The property names here add Request; their fields are _twintMonitorOrderPoolingTimer and
        /// _twintMonitorOrderTimer.
        /// </summary>
        public static string TWINTMonitorOrderRequestPoolingTimer
        {
            get { return _twintMonitorOrderPoolingTimer; }
            set { _twintMonitorOrderPoolingTimer = value; }
        }
        public static string TWINTMonitorOrderRequestTimer
        {
            get { return _twintMonitorOrderTimer; }
            set { _twintMonitorOrderTimer = value; }
        }
        public static int AuthorizeCardTWINTTimeoutInSeconds
        {
            get { return _authorizeCardTWINTTimeoutInSeconds; }
            set { _authorizeCardTWINTTimeoutInSeconds = value; }
        }
        #endregion

        /// <summary>
        /// The only auto-implemented property in the class: it has no named backing field, starts
        /// null and sits just before the WEAT region.
        /// </summary>
        public static string HuthWebSocketUri { get; set; }
        #region WEATSettings

        public static string WEATWebSocketUri
        {
            get { return _weatWebSocketUri; }
            set { _weatWebSocketUri = value; }
        }
        public static string WEATVersion
        {
            get { return _weatVersion; }
            set { _weatVersion = value; }
        }
        public static string WEATSender
        {
            get { return _weatSender; }
            set { _weatSender = value; }
        }
        public static string WEATTimeFormat
        {
            get { return _weatTimeFormat; }
            set { _weatTimeFormat = value; }
        }
        public static string WEATHost
        {
            get { return _weatHost; }
            set { _weatHost = value; }
        }
        public static string WEATReconciliationTimerHours
        {
            get { return _weatReconciliationTimerHours; }
            set { _weatReconciliationTimerHours = value; }
        }
        public static string WEATStationPasswordWord
        {
            get { return _weatStationPasswordWord; }
            set { _weatStationPasswordWord = value; }
        }
        public static int WEATStationPasswordNo
        {
            get { return _weatStationPasswordNo; }
            set { _weatStationPasswordNo = value; }
        }
        /// <summary>
        /// Hour, minute, second and millisecond are four independent settable ints; code that
        /// combines them has to apply its own range rules.
        /// </summary>
        public static int WEATReconciliationHour
        {
            get { return _weatReconciliationHour; }
            set { _weatReconciliationHour = value; }
        }
        public static int WEATReconciliationMinute
        {
            get { return _weatReconciliationMinute; }
            set { _weatReconciliationMinute = value; }
        }

        public static int WEATReconciliationSecond
        {
            get { return _weatReconciliationSecond; }
            set { _weatReconciliationSecond = value; }
        }
        public static int WEATReconciliationMillisecond
        {
            get { return _weatReconciliationMillisecond; }
            set { _weatReconciliationMillisecond = value; }
        }
        /// <summary>
        /// Written out over several lines, but it behaves like the one-line properties: a direct
        /// read and write of _weatRetryPaymentSettlementMilliseconds.
        /// </summary>
        public static int WEATRetryPaymentSettlementIntervalMillisecond
        {
            get
            {
                return _weatRetryPaymentSettlementMilliseconds;
            }
            set
            {
                _weatRetryPaymentSettlementMilliseconds = value;
            }
        }
        /// <summary>
        /// Its name is TWINT, yet it is declared inside the WEAT region; its backing field is
        /// _resendTWINTConfirmOrderTimer.
        /// </summary>
        public static int ResendTWINTConfirmOrderTimer
        {
            get
            {
                return _resendTWINTConfirmOrderTimer;
            }
            set
            {
                _resendTWINTConfirmOrderTimer = value;
            }
        }

        #endregion
    }
}
