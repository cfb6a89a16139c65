namespace com.selvenex.services.mppa.core.TWINT {
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.Threading.Tasks;

    /// <summary>
    /// Proxy-Interface for calling methods of the TWINT Merchant-Service
    /// </summary>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://service.twint.ch/merchant/v8_4", ConfigurationName="TWINT.TWINTMerchantPort")]
    public interface TWINTMerchantPort {
        
        /// <summary>
        /// Request pairing with a customer. Can be used to request
        /// the customer's unique pairing token and to determine
        /// whether OC functions are available.
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/RequestCheckInRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/RequestCheckInRespons" +
            "e")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOfflineAuthorization", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        RequestCheckInResponse RequestCheckIn(RequestCheckInRequest request);
        
        /// <summary>
        /// Request pairing with a customer. Can be used to request
        /// the customer's unique pairing token and to determine
        /// whether OC functions are available.
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/RequestCheckInRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/RequestCheckInRespons" +
            "e")]
        System.Threading.Tasks.Task<RequestCheckInResponse> RequestCheckInAsync(RequestCheckInRequest request);
        
        /// <summary>
        /// Monitor the state of a ceck-in
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorCheckInRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorCheckInRespon" +
            "se")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCustomerRelationKey", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="UnspecifiedPairingError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        MonitorCheckInResponse MonitorCheckIn(MonitorCheckInRequest request);
        
        /// <summary>
        /// Monitor the state of a ceck-in
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorCheckInRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorCheckInRespon" +
            "se")]
        System.Threading.Tasks.Task<MonitorCheckInResponse> MonitorCheckInAsync(MonitorCheckInRequest request);
        
        /// <summary>
        /// Cancels the request for pairing with a customer
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelCheckInRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelCheckInRespons" +
            "e")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="UnspecifiedPairingError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        CancelCheckInResponse CancelCheckIn(CancelCheckInRequest request);
        
        /// <summary>
        /// Cancels the request for pairing with a customer
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelCheckInRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelCheckInRespons" +
            "e")]
        System.Threading.Tasks.Task<CancelCheckInResponse> CancelCheckInAsync(CancelCheckInRequest request);
        
        /// <summary>
        /// Start an order with TWINT. Parameters are gathered by 
        /// the merchant during check-out process and relayed to 
        /// TWINT. Confirmation of checksum correctness is provided 
        /// by TWINT.
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/StartOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/StartOrderRespo" +
            "nse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidAmount", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCurrency", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOfflineAuthorization", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCustomerRelationKey", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="ExpressConnectionCanceled", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="ExpressCheckoutCredentialsInvalid", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidPreAuthOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCombinedOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        StartOrderResponse StartOrder(StartOrderRequest request);
        
        /// <summary>
        /// Start an order with TWINT. Parameters are gathered by 
        /// the merchant during check-out process and relayed to 
        /// TWINT. Confirmation of checksum correctness is provided 
        /// by TWINT.
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/StartOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/StartOrderRespo" +
            "nse")]
        System.Threading.Tasks.Task<StartOrderResponse> StartOrderAsync(StartOrderRequest request);
        
        /// <summary>
        /// Monitor the state of an order
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorOrderRespo" +
            "nse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOperationForCombinedOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        MonitorOrderResponse MonitorOrder(MonitorOrderRequest request);
        
        /// <summary>
        /// Monitor the state of an order
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorOrderRespo" +
            "nse")]
        System.Threading.Tasks.Task<MonitorOrderResponse> MonitorOrderAsync(MonitorOrderRequest request);
        
        /// <summary>
        /// Request whether OA or OC functions are currently permitted 
        /// for a customer
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/IsUofConnectionActiveRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/IsUofConnection" +
            "ActiveResponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCustomerRelationKey", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        IsUofConnectionActiveResponse IsUofConnectionActive(IsUofConnectionActiveRequest request);
        
        /// <summary>
        /// Request whether OA or OC functions are currently permitted 
        /// for a customer
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/IsUofConnectionActiveRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/IsUofConnection" +
            "ActiveResponse")]
        System.Threading.Tasks.Task<IsUofConnectionActiveResponse> IsUofConnectionActiveAsync(IsUofConnectionActiveRequest request);
        
        /// <summary>
        /// Confirm an offline-OA order
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/ConfirmOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/ConfirmOrderRe" +
            "sponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidAmount", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCurrency", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOperationForCombinedOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        ConfirmOrderResponse ConfirmOrder(ConfirmOrderRequest request);
        
        /// <summary>
        /// Confirm an offline-OA order
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/ConfirmOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/ConfirmOrderRe" +
            "sponse")]
        System.Threading.Tasks.Task<ConfirmOrderResponse> ConfirmOrderAsync(ConfirmOrderRequest request);
        
        /// <summary>
        /// Cancel an OA order
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelOrderRe" +
            "sponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="StatusTransitionError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOperationForCombinedOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        CancelOrderResponse CancelOrder(CancelOrderRequest request);
        
        /// <summary>
        /// Cancel an OA order
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelOrderRe" +
            "sponse")]
        System.Threading.Tasks.Task<CancelOrderResponse> CancelOrderAsync(CancelOrderRequest request);
        
        /// <summary>
        /// Retrieves a list of order ids containing the given 
        /// show ticket code
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/FindOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/FindOrderRespo" +
            "nse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="CashregisterAccessError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        FindOrderResponse FindOrder(FindOrderRequest request);
        
        /// <summary>
        /// Retrieves a list of order ids containing the given 
        /// show ticket code
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/FindOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/FindOrderRespo" +
            "nse")]
        System.Threading.Tasks.Task<FindOrderResponse> FindOrderAsync(FindOrderRequest request);
        
        /// <summary>
        /// Register a cash-register
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/EnrollCashRegisterRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/EnrollCashRegi" +
            "sterResponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        EnrollCashRegisterResponse EnrollCashRegister(EnrollCashRegisterRequest request);
        
        /// <summary>
        /// Register a cash-register
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/EnrollCashRegisterRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/EnrollCashRegi" +
            "sterResponse")]
        System.Threading.Tasks.Task<EnrollCashRegisterResponse> EnrollCashRegisterAsync(EnrollCashRegisterRequest request);
        
        /// <summary>
        /// Verify operational status of the service
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CheckSystemStatusRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CheckSystemSta" +
            "tusResponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        CheckSystemStatusResponse CheckSystemStatus(CheckSystemStatusRequest request);
        
        /// <summary>
        /// Verify operational status of the service
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CheckSystemStatusRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CheckSystemSta" +
            "tusResponse")]
        System.Threading.Tasks.Task<CheckSystemStatusResponse> CheckSystemStatusAsync(CheckSystemStatusRequest request);
        
        /// <summary>
        /// Retrieves the validity period of the currently active certificate
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/GetCertificateValidityRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/GetCertificateVal" +
            "idityResponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GetCertificateValidityResponse GetCertificateValidity(GetCertificateValidityRequest request);
        
        /// <summary>
        /// Retrieves the validity period of the currently active certificate
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/GetCertificateValidityRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/GetCertificateVal" +
            "idityResponse")]
        System.Threading.Tasks.Task<GetCertificateValidityResponse> GetCertificateValidityAsync(GetCertificateValidityRequest request);
        
        /// <summary>
        /// Requests a new certificate from TWINT. CSR has 
        /// to be provided by merchant. Received certificate 
        /// has a duration of 10 years.
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/RenewCertificateRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/RenewCertificateRe" +
            "sponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="CertificateRenewalRefused", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        RenewCertificateResponse RenewCertificate(RenewCertificateRequest request);
        
        /// <summary>
        /// Requests a new certificate from TWINT. CSR has 
        /// to be provided by merchant. Received certificate 
        /// has a duration of 10 years.
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/RenewCertificateRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/RenewCertificateRe" +
            "sponse")]
        System.Threading.Tasks.Task<RenewCertificateResponse> RenewCertificateAsync(RenewCertificateRequest request);
        
        /// <summary>
        /// Retrieves order-data of a given order
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/GetOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/GetOrderRespons" +
            "e")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GetOrderResponse GetOrder(GetOrderRequest request);
        
        /// <summary>
        /// Retrieves order-data of a given order
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/GetOrderRequest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/GetOrderRespons" +
            "e")]
        System.Threading.Tasks.Task<GetOrderResponse> GetOrderAsync(GetOrderRequest request);
        
        /// <summary>
        /// Start OC order and request OA-functions for a customer
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/StartOrderAndUofRegistrationRequ" +
            "est", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/StartOrderAndUofRegistr" +
            "ationResponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidAmount", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCurrency", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCombinedOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidPreAuthOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="UofNotAllowed", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        StartOrderAndUofRegistrationResponse StartOrderAndUofRegistration(StartOrderAndUofRegistrationRequest request);
        
        /// <summary>
        /// Start OC order and request OA-functions for a customer
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/StartOrderAndUofRegistrationRequ" +
            "est", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/StartOrderAndUofRegistr" +
            "ationResponse")]
        System.Threading.Tasks.Task<StartOrderAndUofRegistrationResponse> StartOrderAndUofRegistrationAsync(StartOrderAndUofRegistrationRequest request);
        
        /// <summary>
        /// Monitor the state of a combined order and OA registration
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorOrderAndUofRegistrationR" +
            "equest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorOrderAndUofReg" +
            "istrationResponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="UofNotAllowed", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOperationForCombinedOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        MonitorOrderAndUofRegistrationResponse MonitorOrderAndUofRegistration(MonitorOrderAndUofRegistrationRequest request);
        
        /// <summary>
        /// Monitor the state of a combined order and OA registration
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorOrderAndUofRegistrationR" +
            "equest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/MonitorOrderAndUofReg" +
            "istrationResponse")]
        System.Threading.Tasks.Task<MonitorOrderAndUofRegistrationResponse> MonitorOrderAndUofRegistrationAsync(MonitorOrderAndUofRegistrationRequest request);
        
        /// <summary>
        /// Confirm an offline combined OC order and OA pairing
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/ConfirmOrderAndUofRegistrationR" +
            "equest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/ConfirmOrderAndUofReg" +
            "istrationResponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidAmount", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCurrency", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="StatusTransitionError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="UofNotAllowed", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOperationForCombinedOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        ConfirmOrderAndUofRegistrationResponse ConfirmOrderAndUofRegistration(ConfirmOrderAndUofRegistrationRequest request);
        
        /// <summary>
        /// Confirm an offline combined OC order and OA pairing
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/ConfirmOrderAndUofRegistrationR" +
            "equest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/ConfirmOrderAndUofReg" +
            "istrationResponse")]
        System.Threading.Tasks.Task<ConfirmOrderAndUofRegistrationResponse> ConfirmOrderAndUofRegistrationAsync(ConfirmOrderAndUofRegistrationRequest request);
        
        /// <summary>
        /// Cancel an OC order and OA registration
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelOrderAndUofRegistrationReq" +
            "uest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelOrderAndUofRegi" +
            "strationResponse")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidMerchant", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidParameter", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidCashRegister", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="StatusTransitionError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="UofNotAllowed", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="InvalidOperationForCombinedOrder", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [FaultContractAttribute(typeof(BaseFault), Action="http://www.w3.org/2005/08/addressing/soap/fault", Name="SystemError", Namespace="http://service.twint.ch/fault/types/v8_4")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        CancelOrderAndUofRegistrationResponse CancelOrderAndUofRegistration(CancelOrderAndUofRegistrationRequest request);
        
        /// <summary>
        /// Cancel an OC order and OA registration
        /// </summary>
        [OperationContractAttribute(Action="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelOrderAndUofRegistrationReq" +
            "uest", ReplyAction="http://service.twint.ch/merchant/v8_4/TWINTMerchantPort/CancelOrderAndUofRegi" +
            "strationResponse")]
        System.Threading.Tasks.Task<CancelOrderAndUofRegistrationResponse> CancelOrderAndUofRegistrationAsync(CancelOrderAndUofRegistrationRequest request);
    }
}
