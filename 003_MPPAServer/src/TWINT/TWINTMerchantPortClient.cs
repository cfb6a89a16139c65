namespace com.selvenex.services.mppa.core.TWINT {
    using log4net;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading.Tasks;


    /// <summary>
    /// A client proxy for communicating with the TWINT Merchant-Service.
    /// Lets a merchant, e.g. a web shop, register orders with TWINT and
    /// monitor and modify the state of payment initiated by such orders.
    /// Also provides basic maintenance functions to supervise the status
    /// of the connection between merchant and TWINT.
    /// </summary>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TWINTMerchantPortClient : ClientBase<TWINTMerchantPort>, TWINTMerchantPort {

        private static readonly ILog _log = LogHandler.Instance.GetLogger();

        public TWINTMerchantPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public TWINTMerchantPortClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Factory method to create a new client proxy for talking to
        /// TWINT
        /// </summary>
        /// <returns>a new client</returns>
        public static TWINTMerchantPortClient CreateClient() {
            BasicHttpsBinding httpsBinding = TwintIntegration.Instance.CreateBasicHttpsBinding();
            EndpointAddress endpointAddress = new EndpointAddress(TwintIntegration.Instance.externalServicePath);
            TWINTMerchantPortClient client = new TWINTMerchantPortClient(httpsBinding, endpointAddress);

            TwintIntegration.Instance.ConfigureEndpoint(client.Endpoint);
            return client;
        }

        [DebuggerStepThrough]
        RequestCheckInResponse TWINTMerchantPort.RequestCheckIn(RequestCheckInRequest request) {
            return base.Channel.RequestCheckIn(request);
        }

        /// <summary>
        /// Request pairing with a customer. Can be used to request
        /// the customer's unique pairing token and to determine
        /// whether OC functions are available.
        /// </summary>
        public Task<RequestCheckInResponse> RequestCheckInAsync(RequestCheckInRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<RequestCheckInRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.RequestCheckIn(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<RequestCheckInResponse>(response.Result)}");
            }

            return response;
        }

        public Task<RequestCheckInResponse> RequestCheckInAsync(RequestHeaderType RequestHeaderElement, RequestCheckInRequestType RequestCheckInRequestElement) {
            RequestCheckInRequest inValue = new RequestCheckInRequest();
            inValue.RequestHeaderElement = RequestHeaderElement;
            inValue.RequestCheckInRequestElement = RequestCheckInRequestElement;
            return this.RequestCheckInAsync(inValue);
        }

        [DebuggerStepThrough]
        MonitorCheckInResponse TWINTMerchantPort.MonitorCheckIn(MonitorCheckInRequest request) {
            return base.Channel.MonitorCheckIn(request);
        }
        
        /// <summary>
        /// Monitor the state of a ceck-in
        /// </summary>
        public Task<MonitorCheckInResponse> MonitorCheckInAsync(MonitorCheckInRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<MonitorCheckInRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.MonitorCheckIn(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<MonitorCheckInResponse>(response.Result)}");
            }

            return response;
        }

        public Task<MonitorCheckInResponse> MonitorCheckInAsync(RequestHeaderType RequestHeaderElement, MonitorCheckInRequestType MonitorCheckInRequestElement) {
            MonitorCheckInRequest inValue = new MonitorCheckInRequest();
            inValue.RequestHeaderElement = RequestHeaderElement;
            inValue.MonitorCheckInRequestElement = MonitorCheckInRequestElement;
            return this.MonitorCheckInAsync(inValue);
        }
        
        [DebuggerStepThrough]
        CancelCheckInResponse TWINTMerchantPort.CancelCheckIn(CancelCheckInRequest request) {
            return base.Channel.CancelCheckIn(request);
        }
        
        /// <summary>
        /// Cancels the request for pairing with a customer
        /// </summary>
        public Task<CancelCheckInResponse> CancelCheckInAsync(CancelCheckInRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<CancelCheckInRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.CancelCheckIn(request));


            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<CancelCheckInResponse>(response.Result)}");
            }

            return response;
        }

        public Task<CancelCheckInResponse> CancelCheckInAsync(RequestHeaderType RequestHeaderElement, CancelCheckInRequestType CancelCheckInRequestElement) {
            CancelCheckInRequest inValue = new CancelCheckInRequest();
            inValue.RequestHeaderElement = RequestHeaderElement;
            inValue.CancelCheckInRequestElement = CancelCheckInRequestElement;
            return this.CancelCheckInAsync(inValue);
        }
        
        [DebuggerStepThrough]
        StartOrderResponse TWINTMerchantPort.StartOrder(StartOrderRequest request) {
            return base.Channel.StartOrder(request);
        }
        
        /// <summary>
        /// Start an order with TWINT. Parameters are gathered by 
        /// the merchant during check-out process and relayed to 
        /// TWINT. Confirmation of checksum correctness is provided 
        /// by TWINT.
        /// </summary>
        public Task<StartOrderResponse> StartOrderAsync(StartOrderRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<StartOrderRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.StartOrder(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<StartOrderResponse>(response.Result)}");
            }

            return response;
        }

        public Task<StartOrderResponse> StartOrderAsync(RequestHeaderType RequestHeaderElement, StartOrderRequestType StartOrderRequestElement) {
            StartOrderRequest inValue = new StartOrderRequest();
            inValue.RequestHeaderElement = RequestHeaderElement;
            inValue.StartOrderRequestElement = StartOrderRequestElement;
            return this.StartOrderAsync(inValue);
        }
        
        [DebuggerStepThrough]
        MonitorOrderResponse TWINTMerchantPort.MonitorOrder(MonitorOrderRequest request) {
            return base.Channel.MonitorOrder(request);
        }
        
        /// <summary>
        /// Monitor the state of an order
        /// </summary>
        public Task<MonitorOrderResponse> MonitorOrderAsync(MonitorOrderRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<MonitorOrderRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.MonitorOrder(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<MonitorOrderResponse>(response.Result)}");
            }

            return response;
        }

        public Task<MonitorOrderResponse> MonitorOrderAsync(RequestHeaderType RequestHeaderElement, MonitorOrderRequestType MonitorOrderRequestElement) {
            MonitorOrderRequest inValue = new MonitorOrderRequest();
            inValue.RequestHeaderElement = RequestHeaderElement;
            inValue.MonitorOrderRequestElement = MonitorOrderRequestElement;
            return this.MonitorOrderAsync(inValue);
        }

        [DebuggerStepThrough]
        IsUofConnectionActiveResponse TWINTMerchantPort.IsUofConnectionActive(IsUofConnectionActiveRequest request) {
            return base.Channel.IsUofConnectionActive(request);
        }
        
        /// <summary>
        /// Request whether OA or OC functions are currently permitted 
        /// for a customer
        /// </summary>
        public Task<IsUofConnectionActiveResponse> IsUofConnectionActiveAsync(IsUofConnectionActiveRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<IsUofConnectionActiveRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.IsUofConnectionActive(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<IsUofConnectionActiveResponse>(response.Result)}");
            }

            return response;
        }

        [DebuggerStepThrough]
        ConfirmOrderResponse TWINTMerchantPort.ConfirmOrder(ConfirmOrderRequest request) {
            return base.Channel.ConfirmOrder(request);
        }
        
        /// <summary>
        /// Confirm an offline-OA order
        /// </summary>
        public Task<ConfirmOrderResponse> ConfirmOrderAsync(ConfirmOrderRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<ConfirmOrderRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.ConfirmOrder(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<ConfirmOrderResponse>(response.Result)}");
            }

            return response;
        }

        public Task<ConfirmOrderResponse> ConfirmOrderAsync(RequestHeaderType RequestHeaderElement, ConfirmOrderRequestType ConfirmOrderRequestElement) {
            ConfirmOrderRequest inValue = new ConfirmOrderRequest();
            inValue.RequestHeaderElement = RequestHeaderElement;
            inValue.ConfirmOrderRequestElement = ConfirmOrderRequestElement;
            return this.ConfirmOrderAsync(inValue);
        }
        
        [DebuggerStepThrough]
        CancelOrderResponse TWINTMerchantPort.CancelOrder(CancelOrderRequest request) {
            return base.Channel.CancelOrder(request);
        }

        /// <summary>
        /// Cancel an OA order
        /// </summary>
        public Task<CancelOrderResponse> CancelOrderAsync(CancelOrderRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<CancelOrderRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.CancelOrder(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<CancelOrderResponse>(response.Result)}");
            }

            return response;
        }

        public Task<CancelOrderResponse> CancelOrderAsync(RequestHeaderType RequestHeaderElement, CancelOrderRequestType CancelOrderRequestElement) {
            CancelOrderRequest inValue = new CancelOrderRequest();
            inValue.RequestHeaderElement = RequestHeaderElement;
            inValue.CancelOrderRequestElement = CancelOrderRequestElement;
            return this.CancelOrderAsync(inValue);
        }

        [DebuggerStepThrough]
        FindOrderResponse TWINTMerchantPort.FindOrder(FindOrderRequest request) {
            return base.Channel.FindOrder(request);
        }
        
        /// <summary>
        /// Retrieves a list of order ids containing the given 
        /// show ticket code
        /// </summary>
        public Task<FindOrderResponse> FindOrderAsync(FindOrderRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<FindOrderRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.FindOrder(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<FindOrderResponse>(response.Result)}");
            }

            return response;
        }

        [DebuggerStepThrough]
        EnrollCashRegisterResponse TWINTMerchantPort.EnrollCashRegister(EnrollCashRegisterRequest request) {
            return base.Channel.EnrollCashRegister(request);
        }
        
        /// <summary>
        /// Register a cash-register
        /// </summary>
        public Task<EnrollCashRegisterResponse> EnrollCashRegisterAsync(EnrollCashRegisterRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<EnrollCashRegisterRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.EnrollCashRegister(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<EnrollCashRegisterResponse>(response.Result)}");
            }

            return response;
        }

        public Task<EnrollCashRegisterResponse> EnrollCashRegisterAsync(RequestHeaderType RequestHeaderElement, EnrollCashRegisterRequestType EnrollCashRegisterRequestElement) {
            EnrollCashRegisterRequest inValue = new EnrollCashRegisterRequest();
            inValue.RequestHeaderElement = RequestHeaderElement;
            inValue.EnrollCashRegisterRequestElement = EnrollCashRegisterRequestElement;
            return this.EnrollCashRegisterAsync(inValue);
        }
        
        [DebuggerStepThrough]
        CheckSystemStatusResponse TWINTMerchantPort.CheckSystemStatus(CheckSystemStatusRequest request) {
            return base.Channel.CheckSystemStatus(request);
        }

        /// <summary>
        /// Verify operational status of the service
        /// </summary>
        public Task<CheckSystemStatusResponse> CheckSystemStatusAsync(CheckSystemStatusRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<CheckSystemStatusRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.CheckSystemStatus(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<CheckSystemStatusResponse>(response.Result)}");
            }

            return response;
        }

        [DebuggerStepThrough]
        GetCertificateValidityResponse TWINTMerchantPort.GetCertificateValidity(GetCertificateValidityRequest request) {
            return base.Channel.GetCertificateValidity(request);
        }
        
        /// <summary>
        /// Retrieves the validity period of the currently active certificate
        /// </summary>
        public Task<GetCertificateValidityResponse> GetCertificateValidityAsync(GetCertificateValidityRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<GetCertificateValidityRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.GetCertificateValidity(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<GetCertificateValidityResponse>(response.Result)}");
            }

            return response;
        }
        
        [DebuggerStepThrough]
        RenewCertificateResponse TWINTMerchantPort.RenewCertificate(RenewCertificateRequest request) {
            return base.Channel.RenewCertificate(request);
        }
        
        /// <summary>
        /// Requests a new certificate from TWINT. CSR has 
        /// to be provided by merchant. Received certificate 
        /// has a duration of 10 years.
        /// </summary>
        public Task<RenewCertificateResponse> RenewCertificateAsync(RenewCertificateRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<RenewCertificateRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.RenewCertificate(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<RenewCertificateResponse>(response.Result)}");
            }

            return response;
        }

        [DebuggerStepThrough]
        GetOrderResponse TWINTMerchantPort.GetOrder(GetOrderRequest request) {
            return base.Channel.GetOrder(request);
        }

        /// <summary>
        /// Retrieves order-data of a given order
        /// </summary>
        public Task<GetOrderResponse> GetOrderAsync(GetOrderRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<GetOrderRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.GetOrder(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<GetOrderResponse>(response.Result)}");
            }

            return response;
        }
        
        [DebuggerStepThrough]
        StartOrderAndUofRegistrationResponse TWINTMerchantPort.StartOrderAndUofRegistration(StartOrderAndUofRegistrationRequest request) {
            return base.Channel.StartOrderAndUofRegistration(request);
        }

        /// <summary>
        /// Start OC order and request OA-functions for a customer
        /// </summary>
        public Task<StartOrderAndUofRegistrationResponse> StartOrderAndUofRegistrationAsync(StartOrderAndUofRegistrationRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<StartOrderAndUofRegistrationRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.StartOrderAndUofRegistration(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<StartOrderAndUofRegistrationResponse>(response.Result)}");
            }

            return response;
        }
        
        [DebuggerStepThrough]
        MonitorOrderAndUofRegistrationResponse TWINTMerchantPort.MonitorOrderAndUofRegistration(MonitorOrderAndUofRegistrationRequest request) {
            return base.Channel.MonitorOrderAndUofRegistration(request);
        }
        
        /// <summary>
        /// Monitor the state of a combined order and OA registration
        /// </summary>
        public Task<MonitorOrderAndUofRegistrationResponse> MonitorOrderAndUofRegistrationAsync(MonitorOrderAndUofRegistrationRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<MonitorOrderAndUofRegistrationRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.MonitorOrderAndUofRegistration(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<MonitorOrderAndUofRegistrationResponse>(response.Result)}");
            }

            return response;
        }
        
        [DebuggerStepThrough]
        ConfirmOrderAndUofRegistrationResponse TWINTMerchantPort.ConfirmOrderAndUofRegistration(ConfirmOrderAndUofRegistrationRequest request) {
            return base.Channel.ConfirmOrderAndUofRegistration(request);
        }
        
        /// <summary>
        /// Confirm an offline combined OC order and OA pairing
        /// </summary>
        public Task<ConfirmOrderAndUofRegistrationResponse> ConfirmOrderAndUofRegistrationAsync(ConfirmOrderAndUofRegistrationRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<ConfirmOrderAndUofRegistrationRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.ConfirmOrderAndUofRegistration(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<ConfirmOrderAndUofRegistrationResponse>(response.Result)}");
            }

            return response;
        }
        
        [DebuggerStepThrough]
        CancelOrderAndUofRegistrationResponse TWINTMerchantPort.CancelOrderAndUofRegistration(CancelOrderAndUofRegistrationRequest request) {
            return base.Channel.CancelOrderAndUofRegistration(request);
        }
        
        /// <summary>
        /// Cancel an OC order and OA registration
        /// </summary>
        public Task<CancelOrderAndUofRegistrationResponse> CancelOrderAndUofRegistrationAsync(CancelOrderAndUofRegistrationRequest request) {
            TwintIntegration.Instance.addCertificate();

            _log.Debug($"TWINT-Request-XML: {TwintIntegration.Serialize<CancelOrderAndUofRegistrationRequest>(request)}");
            
            var response = Task.FromResult(base.Channel.CancelOrderAndUofRegistration(request));

            if (response != null && response.Result != null)
            {
                _log.Debug($"TWINT-Response-XML: {TwintIntegration.Serialize<CancelOrderAndUofRegistrationResponse>(response.Result)}");
            }

            return response;
        }
    }
}
