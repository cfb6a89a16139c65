// Types of the TWINT Merchant-Service v8.4 used by TWINTMerchantPort, in the form svcutil generates them.
// Only the members the program uses, plus the response elements that come before them on the wire
// (Mono's XmlSerializer stops reading an object at the first element it does not know).
// The operations the program does not call have empty message classes.
namespace com.selvenex.services.mppa.core.TWINT {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Xml.Serialization;

    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/fault/types/v8_4")]
    public partial class BaseFault {
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
    // DataContract/DataMember: Mono's WCF writes message headers with the DataContractSerializer, also under XmlSerializerFormat
    [DataContractAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
    public partial class RequestHeaderType {
        
        private string messageIdField;
        
        private string clientSoftwareNameField;
        
        private string clientSoftwareVersionField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        [DataMemberAttribute(Order=0)]
        public string MessageId {
            get {
                return this.messageIdField;
            }
            set {
                this.messageIdField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=1)]
        [DataMemberAttribute(Order=1)]
        public string ClientSoftwareName {
            get {
                return this.clientSoftwareNameField;
            }
            set {
                this.clientSoftwareNameField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=2)]
        [DataMemberAttribute(Order=2)]
        public string ClientSoftwareVersion {
            get {
                return this.clientSoftwareVersionField;
            }
            set {
                this.clientSoftwareVersionField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/base/types/v8_4")]
    public partial class MerchantInformationType {
        
        private string itemField;
        
        private ItemChoiceType itemElementNameField;
        
        private string cashRegisterIdField;
        
        private string serviceAgentUuidField;
        
        /// <remarks/>
        [XmlElementAttribute("MerchantUuid", typeof(string), Order=0)]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        [XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=2)]
        public string CashRegisterId {
            get {
                return this.cashRegisterIdField;
            }
            set {
                this.cashRegisterIdField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=3)]
        public string ServiceAgentUuid {
            get {
                return this.serviceAgentUuidField;
            }
            set {
                this.serviceAgentUuidField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/base/types/v8_4", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        /// <remarks/>
        MerchantUuid,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/base/types/v8_4")]
    public partial class CurrencyAmountType {
        
        private decimal amountField;
        
        private string currencyField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public decimal Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=1)]
        public string Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/base/types/v8_4")]
    public enum PaymentAuthorizationType {
        
        /// <remarks/>
        FINAL_AUTH,
        
        /// <remarks/>
        PRE_AUTH,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class RequestCheckInRequestType {
        
        private MerchantInformationType merchantInformationField;
        
        private object itemField;
        
        private ItemChoiceType1 itemElementNameField;
        
        private LoyaltyType loyaltyInformationField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("CustomerRelationUuid", typeof(string), Order=1)]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        [XmlIgnoreAttribute()]
        public ItemChoiceType1 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=3)]
        public LoyaltyType LoyaltyInformation {
            get {
                return this.loyaltyInformationField;
            }
            set {
                this.loyaltyInformationField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", IncludeInSchema=false)]
    public enum ItemChoiceType1 {
        
        /// <remarks/>
        CustomerRelationUuid,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class RequestCheckInResponseType {
        
        private CheckInNotificationType checkInNotificationField;
        
        private int tokenField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public CheckInNotificationType CheckInNotification {
            get {
                return this.checkInNotificationField;
            }
            set {
                this.checkInNotificationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public int Token {
            get {
                return this.tokenField;
            }
            set {
                this.tokenField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class MonitorCheckInRequestType {
        
        private MerchantInformationType merchantInformationField;
        
        private string itemField;
        
        private ItemChoiceType2 itemElementNameField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("CustomerRelationUuid", typeof(string), Order=1)]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        [XmlIgnoreAttribute()]
        public ItemChoiceType2 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", IncludeInSchema=false)]
    public enum ItemChoiceType2 {
        
        /// <remarks/>
        CustomerRelationUuid,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class MonitorCheckInResponseType {
        
        private CheckInNotificationType checkInNotificationField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public CheckInNotificationType CheckInNotification {
            get {
                return this.checkInNotificationField;
            }
            set {
                this.checkInNotificationField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class CancelCheckInRequestType {
        
        private MerchantInformationType merchantInformationField;
        
        private CancelCheckinReason reasonField;
        
        private string itemField;
        
        private ItemChoiceType3 itemElementNameField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public CancelCheckinReason Reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("CustomerRelationUuid", typeof(string), Order=2)]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=3)]
        [XmlIgnoreAttribute()]
        public ItemChoiceType3 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", IncludeInSchema=false)]
    public enum ItemChoiceType3 {
        
        /// <remarks/>
        CustomerRelationUuid,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class CancelCheckInResponseType {
        
        private OperationResultType statusField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public OperationResultType Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class StartOrderRequestType {
        
        private MerchantInformationType merchantInformationField;
        
        private OrderRequestType orderField;
        
        private object itemField;
        
        private ItemChoiceType5 itemElementNameField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public OrderRequestType Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("UnidentifiedCustomer", typeof(bool), Order=3)]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=4)]
        [XmlIgnoreAttribute()]
        public ItemChoiceType5 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", IncludeInSchema=false)]
    public enum ItemChoiceType5 {
        
        /// <remarks/>
        UnidentifiedCustomer,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class StartOrderResponseType {
        
        private string orderUuidField;
        
        private OrderStatusType orderStatusField;
        
        private int tokenField;
        
        private string qRCodeField;
        
        private string twintURLField;
        
        private CustomerInformationType customerInformationField;
        
        private PairingStatusType pairingStatusField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public string OrderUuid {
            get {
                return this.orderUuidField;
            }
            set {
                this.orderUuidField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public OrderStatusType OrderStatus {
            get {
                return this.orderStatusField;
            }
            set {
                this.orderStatusField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        public int Token {
            get {
                return this.tokenField;
            }
            set {
                this.tokenField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=3)]
        public string QRCode {
            get {
                return this.qRCodeField;
            }
            set {
                this.qRCodeField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=4)]
        public string TwintURL {
            get {
                return this.twintURLField;
            }
            set {
                this.twintURLField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=5)]
        public CustomerInformationType CustomerInformation {
            get {
                return this.customerInformationField;
            }
            set {
                this.customerInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=6)]
        public PairingStatusType PairingStatus {
            get {
                return this.pairingStatusField;
            }
            set {
                this.pairingStatusField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class MonitorOrderRequestType {
        
        private MerchantInformationType merchantInformationField;
        
        private string itemField;
        
        private ItemChoiceType7 itemElementNameField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("OrderUuid", typeof(string), Order=1)]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        [XmlIgnoreAttribute()]
        public ItemChoiceType7 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", IncludeInSchema=false)]
    public enum ItemChoiceType7 {
        
        /// <remarks/>
        OrderUuid,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class MonitorOrderResponseType {
        
        private MerchantInformationType merchantInformationField;
        
        private OrderType orderField;
        
        private PairingStatusType pairingStatusField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public OrderType Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        public PairingStatusType PairingStatus {
            get {
                return this.pairingStatusField;
            }
            set {
                this.pairingStatusField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class ConfirmOrderRequestType {
        
        private MerchantInformationType merchantInformationField;
        
        private string itemField;
        
        private ItemChoiceType9 itemElementNameField;
        
        private CurrencyAmountType requestedAmountField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("OrderUuid", typeof(string), Order=1)]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        [XmlIgnoreAttribute()]
        public ItemChoiceType9 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=3)]
        public CurrencyAmountType RequestedAmount {
            get {
                return this.requestedAmountField;
            }
            set {
                this.requestedAmountField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", IncludeInSchema=false)]
    public enum ItemChoiceType9 {
        
        /// <remarks/>
        OrderUuid,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class ConfirmOrderResponseType {
        
        private MerchantInformationType merchantInformationField;
        
        private OrderType orderField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public OrderType Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class CancelOrderRequestType {
        
        private MerchantInformationType merchantInformationField;
        
        private string itemField;
        
        private ItemChoiceType10 itemElementNameField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("OrderUuid", typeof(string), Order=1)]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        [XmlIgnoreAttribute()]
        public ItemChoiceType10 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", IncludeInSchema=false)]
    public enum ItemChoiceType10 {
        
        /// <remarks/>
        OrderUuid,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class CancelOrderResponseType {
        
        private OrderType orderField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public OrderType Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class EnrollCashRegisterRequestType {
        
        private MerchantInformationType merchantInformationField;
        
        private CashRegisterType cashRegisterTypeField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public CashRegisterType CashRegisterType {
            get {
                return this.cashRegisterTypeField;
            }
            set {
                this.cashRegisterTypeField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class EnrollCashRegisterResponseType {
        
        private BeaconSecurityType beaconSecurityField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public BeaconSecurityType BeaconSecurity {
            get {
                return this.beaconSecurityField;
            }
            set {
                this.beaconSecurityField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class CustomerInformationType {
        
        private LoyaltyType[] loyaltyField;
        
        private CouponType[] couponField;
        
        private string customerRelationUuidField;
        
        private KeyValueType[] addendumField;
        
        /// <remarks/>
        [XmlElementAttribute("Loyalty", Order=0)]
        public LoyaltyType[] Loyalty {
            get {
                return this.loyaltyField;
            }
            set {
                this.loyaltyField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("Coupon", Order=1)]
        public CouponType[] Coupon {
            get {
                return this.couponField;
            }
            set {
                this.couponField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        public string CustomerRelationUuid {
            get {
                return this.customerRelationUuidField;
            }
            set {
                this.customerRelationUuidField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("Addendum", Order=3)]
        public KeyValueType[] Addendum {
            get {
                return this.addendumField;
            }
            set {
                this.addendumField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class KeyValueType {
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class CouponType {
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class LoyaltyType {
        
        private string programField;
        
        private string referenceField;
        
        private string extendedReferenceDescriptionField;
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=0)]
        public string Program {
            get {
                return this.programField;
            }
            set {
                this.programField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=1)]
        public string Reference {
            get {
                return this.referenceField;
            }
            set {
                this.referenceField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=2)]
        public string ExtendedReferenceDescription {
            get {
                return this.extendedReferenceDescriptionField;
            }
            set {
                this.extendedReferenceDescriptionField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class CheckInNotificationType {
        
        private MerchantInformationType merchantInformationField;
        
        private CustomerInformationType customerInformationField;
        
        private string pairingUuidField;
        
        private PairingStatusType pairingStatusField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public MerchantInformationType MerchantInformation {
            get {
                return this.merchantInformationField;
            }
            set {
                this.merchantInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public CustomerInformationType CustomerInformation {
            get {
                return this.customerInformationField;
            }
            set {
                this.customerInformationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        public string PairingUuid {
            get {
                return this.pairingUuidField;
            }
            set {
                this.pairingUuidField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=3)]
        public PairingStatusType PairingStatus {
            get {
                return this.pairingStatusField;
            }
            set {
                this.pairingStatusField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class OrderStatusType {
        
        private CodeValueType statusField;
        
        private CodeValueType reasonField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public CodeValueType Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public CodeValueType Reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class CodeValueType {
        
        private string valueField;
        
        /// <remarks/>
        [XmlTextAttribute(DataType="token")]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlIncludeAttribute(typeof(OrderType))]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class OrderRequestType {
        
        private PostingType postingTypeField;
        
        private CurrencyAmountType requestedAmountField;
        
        private string merchantTransactionReferenceField;
        
        private CurrencyAmountType customerBenefitField;
        
        private string eReceiptUrlField;
        
        private OrderLinkType linkField;
        
        private string orderDetailsUrlField;
        
        private TimeBasedDataType timeBasedDataField;
        
        private PaymentAuthorizationType paymentAuthorizationTypeField;
        
        private bool paymentAuthorizationTypeSpecifiedField;
        
        private string confirmationButtonIdField;
        
        private OrderKindType typeField;
        
        private bool confirmationNeededField;
        
        public OrderRequestType() {
            this.confirmationNeededField = false;
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public PostingType PostingType {
            get {
                return this.postingTypeField;
            }
            set {
                this.postingTypeField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public CurrencyAmountType RequestedAmount {
            get {
                return this.requestedAmountField;
            }
            set {
                this.requestedAmountField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=2)]
        public string MerchantTransactionReference {
            get {
                return this.merchantTransactionReferenceField;
            }
            set {
                this.merchantTransactionReferenceField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=3)]
        public CurrencyAmountType CustomerBenefit {
            get {
                return this.customerBenefitField;
            }
            set {
                this.customerBenefitField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=4)]
        public string EReceiptUrl {
            get {
                return this.eReceiptUrlField;
            }
            set {
                this.eReceiptUrlField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=5)]
        public OrderLinkType Link {
            get {
                return this.linkField;
            }
            set {
                this.linkField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=6)]
        public string OrderDetailsUrl {
            get {
                return this.orderDetailsUrlField;
            }
            set {
                this.orderDetailsUrlField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=7)]
        public TimeBasedDataType TimeBasedData {
            get {
                return this.timeBasedDataField;
            }
            set {
                this.timeBasedDataField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=8)]
        public PaymentAuthorizationType PaymentAuthorizationType {
            get {
                return this.paymentAuthorizationTypeField;
            }
            set {
                this.paymentAuthorizationTypeField = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool PaymentAuthorizationTypeSpecified {
            get {
                return this.paymentAuthorizationTypeSpecifiedField;
            }
            set {
                this.paymentAuthorizationTypeSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(DataType="token", Order=9)]
        public string ConfirmationButtonId {
            get {
                return this.confirmationButtonIdField;
            }
            set {
                this.confirmationButtonIdField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute()]
        public OrderKindType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool confirmationNeeded {
            get {
                return this.confirmationNeededField;
            }
            set {
                this.confirmationNeededField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class OrderType : OrderRequestType {
        
        private string uuidField;
        
        private OrderStatusType statusField;
        
        private System.DateTime creationTimestampField;
        
        private CurrencyAmountType authorizedAmountField;
        
        private CurrencyAmountType feeField;
        
        private System.DateTime processingTimestampField;
        
        private bool processingTimestampSpecifiedField;
        
        private PaymentAmountType[] paymentAmountField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=10)]
        public string Uuid {
            get {
                return this.uuidField;
            }
            set {
                this.uuidField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=11)]
        public OrderStatusType Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=12)]
        public System.DateTime CreationTimestamp {
            get {
                return this.creationTimestampField;
            }
            set {
                this.creationTimestampField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=13)]
        public CurrencyAmountType AuthorizedAmount {
            get {
                return this.authorizedAmountField;
            }
            set {
                this.authorizedAmountField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=14)]
        public CurrencyAmountType Fee {
            get {
                return this.feeField;
            }
            set {
                this.feeField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=15)]
        public System.DateTime ProcessingTimestamp {
            get {
                return this.processingTimestampField;
            }
            set {
                this.processingTimestampField = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ProcessingTimestampSpecified {
            get {
                return this.processingTimestampSpecifiedField;
            }
            set {
                this.processingTimestampSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("PaymentAmount", Order=16)]
        public PaymentAmountType[] PaymentAmount {
            get {
                return this.paymentAmountField;
            }
            set {
                this.paymentAmountField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class TimeBasedDataType {
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class PaymentAmountType {
        
        private string paymentMethodField;
        
        private CurrencyAmountType amountField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public string PaymentMethod {
            get {
                return this.paymentMethodField;
            }
            set {
                this.paymentMethodField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public CurrencyAmountType Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class OrderLinkType {
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public partial class BeaconSecurityType {
        
        private string beaconUuidField;
        
        private int majorIdField;
        
        private int minorIdField;
        
        private string beaconInitStringField;
        
        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public string BeaconUuid {
            get {
                return this.beaconUuidField;
            }
            set {
                this.beaconUuidField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=1)]
        public int MajorId {
            get {
                return this.majorIdField;
            }
            set {
                this.majorIdField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=2)]
        public int MinorId {
            get {
                return this.minorIdField;
            }
            set {
                this.minorIdField = value;
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(Order=3)]
        public string BeaconInitString {
            get {
                return this.beaconInitStringField;
            }
            set {
                this.beaconInitStringField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public enum OrderKindType {
        
        /// <remarks/>
        PAYMENT_IMMEDIATE,
        
        /// <remarks/>
        PAYMENT_DEFERRED,
        
        /// <remarks/>
        PAYMENT_RECURRING,
        
        /// <remarks/>
        REVERSAL,
        
        /// <remarks/>
        CREDIT,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public enum PostingType {
        
        /// <remarks/>
        GOODS,
        
        /// <remarks/>
        MONEY,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public enum PairingStatusType {
        
        /// <remarks/>
        NO_PAIRING,
        
        /// <remarks/>
        PAIRING_IN_PROGRESS,
        
        /// <remarks/>
        PAIRING_ACTIVE,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public enum OperationResultType {
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        ERROR,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public enum CashRegisterType {
        
        /// <remarks/>
        [XmlEnumAttribute("POS-Selfservice")]
        POSSelfservice,
    }
    
    [GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
    public enum CancelCheckinReason {
        
        /// <remarks/>
        PAYMENT_ABORT,
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class RequestCheckInRequest {
        
        [MessageHeaderAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
        public RequestHeaderType RequestHeaderElement;
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public RequestCheckInRequestType RequestCheckInRequestElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class RequestCheckInResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public RequestCheckInResponseType RequestCheckInResponseElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class MonitorCheckInRequest {
        
        [MessageHeaderAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
        public RequestHeaderType RequestHeaderElement;
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public MonitorCheckInRequestType MonitorCheckInRequestElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class MonitorCheckInResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public MonitorCheckInResponseType MonitorCheckInResponseElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class CancelCheckInRequest {
        
        [MessageHeaderAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
        public RequestHeaderType RequestHeaderElement;
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public CancelCheckInRequestType CancelCheckInRequestElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class CancelCheckInResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public CancelCheckInResponseType CancelCheckInResponseElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class StartOrderRequest {
        
        [MessageHeaderAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
        public RequestHeaderType RequestHeaderElement;
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public StartOrderRequestType StartOrderRequestElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class StartOrderResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public StartOrderResponseType StartOrderResponseElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class MonitorOrderRequest {
        
        [MessageHeaderAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
        public RequestHeaderType RequestHeaderElement;
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public MonitorOrderRequestType MonitorOrderRequestElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class MonitorOrderResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public MonitorOrderResponseType MonitorOrderResponseElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class IsUofConnectionActiveRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class IsUofConnectionActiveResponse {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class ConfirmOrderRequest {
        
        [MessageHeaderAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
        public RequestHeaderType RequestHeaderElement;
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public ConfirmOrderRequestType ConfirmOrderRequestElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class ConfirmOrderResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public ConfirmOrderResponseType ConfirmOrderResponseElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class CancelOrderRequest {
        
        [MessageHeaderAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
        public RequestHeaderType RequestHeaderElement;
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public CancelOrderRequestType CancelOrderRequestElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class CancelOrderResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public CancelOrderResponseType CancelOrderResponseElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class FindOrderRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class FindOrderResponse {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class EnrollCashRegisterRequest {
        
        [MessageHeaderAttribute(Namespace="http://service.twint.ch/header/types/v8_4")]
        public RequestHeaderType RequestHeaderElement;
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public EnrollCashRegisterRequestType EnrollCashRegisterRequestElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class EnrollCashRegisterResponse {
        
        [MessageBodyMemberAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4", Order=0)]
        [XmlElementAttribute(Namespace="http://service.twint.ch/merchant/types/v8_4")]
        public EnrollCashRegisterResponseType EnrollCashRegisterResponseElement;
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class CheckSystemStatusRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class CheckSystemStatusResponse {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class GetCertificateValidityRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class GetCertificateValidityResponse {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class RenewCertificateRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class RenewCertificateResponse {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class GetOrderRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class GetOrderResponse {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class StartOrderAndUofRegistrationRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class StartOrderAndUofRegistrationResponse {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class MonitorOrderAndUofRegistrationRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class MonitorOrderAndUofRegistrationResponse {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class ConfirmOrderAndUofRegistrationRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class ConfirmOrderAndUofRegistrationResponse {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class CancelOrderAndUofRegistrationRequest {
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class CancelOrderAndUofRegistrationResponse {
    }
}
