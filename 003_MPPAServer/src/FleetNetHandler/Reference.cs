namespace com.selvenex.services.mppa.core.FleetNetHandler {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ConnectionResponse", Namespace="http://schemas.datacontract.org/2004/07/FleetNetModels")]
    public partial class ConnectionResponse : object {
        
        private string CodeField;
        
        private string MessageField;
        
        private com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum StatusField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                this.CodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                this.MessageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AuthResponse", Namespace="http://schemas.datacontract.org/2004/07/FleetNetModels")]
    public partial class AuthResponse : object {
        
        private string ApprovalCodeField;
        
        private string CodeField;
        
        private string MerchantIdField;
        
        private string RestrictionCodeField;
        
        private string STANField;
        
        private com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum StatusField;
        
        private string TerminalBatchField;
        
        private string TerminalIdField;
        
        private string TimeStampField;
        
        private string TotalAmountField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApprovalCode {
            get {
                return this.ApprovalCodeField;
            }
            set {
                this.ApprovalCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                this.CodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MerchantId {
            get {
                return this.MerchantIdField;
            }
            set {
                this.MerchantIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RestrictionCode {
            get {
                return this.RestrictionCodeField;
            }
            set {
                this.RestrictionCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string STAN {
            get {
                return this.STANField;
            }
            set {
                this.STANField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TerminalBatch {
            get {
                return this.TerminalBatchField;
            }
            set {
                this.TerminalBatchField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TerminalId {
            get {
                return this.TerminalIdField;
            }
            set {
                this.TerminalIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TimeStamp {
            get {
                return this.TimeStampField;
            }
            set {
                this.TimeStampField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TotalAmount {
            get {
                return this.TotalAmountField;
            }
            set {
                this.TotalAmountField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FinancialResponse", Namespace="http://schemas.datacontract.org/2004/07/FleetNetModels")]
    public partial class FinancialResponse : object {
        
        private string CodeField;
        
        private string STANField;
        
        private com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum StatusField;
        
        private string TerminalBatchField;
        
        private string TerminalIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                this.CodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string STAN {
            get {
                return this.STANField;
            }
            set {
                this.STANField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TerminalBatch {
            get {
                return this.TerminalBatchField;
            }
            set {
                this.TerminalBatchField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TerminalID {
            get {
                return this.TerminalIDField;
            }
            set {
                this.TerminalIDField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FinancialAdviceResponse", Namespace="http://schemas.datacontract.org/2004/07/FleetNetModels")]
    public partial class FinancialAdviceResponse : object {
        
        private string CodeField;
        
        private string STANField;
        
        private com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum StatusField;
        
        private string TerminalBatchField;
        
        private string TerminalIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                this.CodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string STAN {
            get {
                return this.STANField;
            }
            set {
                this.STANField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TerminalBatch {
            get {
                return this.TerminalBatchField;
            }
            set {
                this.TerminalBatchField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TerminalID {
            get {
                return this.TerminalIDField;
            }
            set {
                this.TerminalIDField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AbortResponseStatus", Namespace="http://schemas.datacontract.org/2004/07/FleetNetModels")]
    public partial class AbortResponseStatus : object {
        
        private string STANField;
        
        private com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum StatusField;
        
        private string TerminalBatchField;
        
        private string TerminalIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string STAN {
            get {
                return this.STANField;
            }
            set {
                this.STANField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public com.selvenex.services.mppa.core.FleetNetHandler.ResponseEnum Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TerminalBatch {
            get {
                return this.TerminalBatchField;
            }
            set {
                this.TerminalBatchField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TerminalID {
            get {
                return this.TerminalIDField;
            }
            set {
                this.TerminalIDField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FinancialAdviceOPTModel", Namespace="http://schemas.datacontract.org/2004/07/FleetNetModels")]
    public partial class FinancialAdviceOPTModel : object {
        
        private string AIDField;
        
        private string AdditionalProductCodeField;
        
        private string AmountField;
        
        private string ApprovalCodeField;
        
        private string CurrencyField;
        
        private System.DateTime LocalTransactionDateTimeField;
        
        private string ProductCodeField;
        
        private string QuantityField;
        
        private string STANField;
        
        private string TotalAmountField;
        
        private System.Nullable<System.Guid> TransactionGuidField;
        
        private string UnitPriceField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AID {
            get {
                return this.AIDField;
            }
            set {
                this.AIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AdditionalProductCode {
            get {
                return this.AdditionalProductCodeField;
            }
            set {
                this.AdditionalProductCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Amount {
            get {
                return this.AmountField;
            }
            set {
                this.AmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApprovalCode {
            get {
                return this.ApprovalCodeField;
            }
            set {
                this.ApprovalCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Currency {
            get {
                return this.CurrencyField;
            }
            set {
                this.CurrencyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime LocalTransactionDateTime {
            get {
                return this.LocalTransactionDateTimeField;
            }
            set {
                this.LocalTransactionDateTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProductCode {
            get {
                return this.ProductCodeField;
            }
            set {
                this.ProductCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Quantity {
            get {
                return this.QuantityField;
            }
            set {
                this.QuantityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string STAN {
            get {
                return this.STANField;
            }
            set {
                this.STANField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TotalAmount {
            get {
                return this.TotalAmountField;
            }
            set {
                this.TotalAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> TransactionGuid {
            get {
                return this.TransactionGuidField;
            }
            set {
                this.TransactionGuidField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UnitPrice {
            get {
                return this.UnitPriceField;
            }
            set {
                this.UnitPriceField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AbortModel", Namespace="http://schemas.datacontract.org/2004/07/FleetNetModels")]
    public partial class AbortModel : object {
        
        private string AIDField;
        
        private string ApprovalCodeField;
        
        private System.DateTime LocalTransactionDateTimeField;
        
        private string STANField;
        
        private string TransactionAmountField;
        
        private System.Nullable<System.Guid> TransactionGuidField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AID {
            get {
                return this.AIDField;
            }
            set {
                this.AIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApprovalCode {
            get {
                return this.ApprovalCodeField;
            }
            set {
                this.ApprovalCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime LocalTransactionDateTime {
            get {
                return this.LocalTransactionDateTimeField;
            }
            set {
                this.LocalTransactionDateTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string STAN {
            get {
                return this.STANField;
            }
            set {
                this.STANField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TransactionAmount {
            get {
                return this.TransactionAmountField;
            }
            set {
                this.TransactionAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> TransactionGuid {
            get {
                return this.TransactionGuidField;
            }
            set {
                this.TransactionGuidField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ResponseEnum", Namespace="http://schemas.datacontract.org/2004/07/FleetNetModels")]
    public enum ResponseEnum : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        success = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        failure = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FleetNetHandler.IFleetNetHandlerServices")]
    public interface IFleetNetHandlerServices {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFleetNetHandlerServices/ConnectionTestToHost", ReplyAction="http://tempuri.org/IFleetNetHandlerServices/ConnectionTestToHostResponse")]
        com.selvenex.services.mppa.core.FleetNetHandler.ConnectionResponse ConnectionTestToHost(System.Guid hostGuid, string track, string amount, string terminalId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFleetNetHandlerServices/AuthRequestToHost", ReplyAction="http://tempuri.org/IFleetNetHandlerServices/AuthRequestToHostResponse")]
        com.selvenex.services.mppa.core.FleetNetHandler.AuthResponse AuthRequestToHost(string userId, System.DateTime localTransactionDateTime, string encryptedPIN, int retryCount, bool isRepeat, string originalSTAN, string terminalId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFleetNetHandlerServices/FinancialRequestToHost", ReplyAction="http://tempuri.org/IFleetNetHandlerServices/FinancialRequestToHostResponse")]
        com.selvenex.services.mppa.core.FleetNetHandler.FinancialResponse FinancialRequestToHost(string userId, com.selvenex.services.mppa.core.FleetNetHandler.FinancialAdviceOPTModel model, System.DateTime localTransactionDateTime, string encryptedPIN, int retryCount, bool isRepeat, string originalSTAN, string terminalId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFleetNetHandlerServices/FinancialAdviceRequestToHost", ReplyAction="http://tempuri.org/IFleetNetHandlerServices/FinancialAdviceRequestToHostResponse")]
        com.selvenex.services.mppa.core.FleetNetHandler.FinancialAdviceResponse FinancialAdviceRequestToHost(string userId, com.selvenex.services.mppa.core.FleetNetHandler.FinancialAdviceOPTModel model, int retryCount, bool isRepeat, string originalSTAN, string terminalId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFleetNetHandlerServices/ReversallAdviceRequestToHost", ReplyAction="http://tempuri.org/IFleetNetHandlerServices/ReversallAdviceRequestToHostResponse")]
        com.selvenex.services.mppa.core.FleetNetHandler.AbortResponseStatus ReversallAdviceRequestToHost(string userId, com.selvenex.services.mppa.core.FleetNetHandler.AbortModel model, int retryCount, bool isRepeat, string originalSTAN, string messageReasonCode, string terminalId);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class FleetNetHandlerServicesClient : System.ServiceModel.ClientBase<com.selvenex.services.mppa.core.FleetNetHandler.IFleetNetHandlerServices>, com.selvenex.services.mppa.core.FleetNetHandler.IFleetNetHandlerServices {
        
        public FleetNetHandlerServicesClient() {
        }
        
        public com.selvenex.services.mppa.core.FleetNetHandler.ConnectionResponse ConnectionTestToHost(System.Guid hostGuid, string track, string amount, string terminalId) {
            return base.Channel.ConnectionTestToHost(hostGuid, track, amount, terminalId);
        }
        
        public com.selvenex.services.mppa.core.FleetNetHandler.AuthResponse AuthRequestToHost(string userId, System.DateTime localTransactionDateTime, string encryptedPIN, int retryCount, bool isRepeat, string originalSTAN, string terminalId) {
            return base.Channel.AuthRequestToHost(userId, localTransactionDateTime, encryptedPIN, retryCount, isRepeat, originalSTAN, terminalId);
        }
        
        public com.selvenex.services.mppa.core.FleetNetHandler.FinancialResponse FinancialRequestToHost(string userId, com.selvenex.services.mppa.core.FleetNetHandler.FinancialAdviceOPTModel model, System.DateTime localTransactionDateTime, string encryptedPIN, int retryCount, bool isRepeat, string originalSTAN, string terminalId) {
            return base.Channel.FinancialRequestToHost(userId, model, localTransactionDateTime, encryptedPIN, retryCount, isRepeat, originalSTAN, terminalId);
        }
        
        // runs the synchronous operation on the thread pool: Mono's WCF client has no task-based operations
        public System.Threading.Tasks.Task<com.selvenex.services.mppa.core.FleetNetHandler.FinancialResponse> FinancialRequestToHostAsync(string userId, com.selvenex.services.mppa.core.FleetNetHandler.FinancialAdviceOPTModel model, System.DateTime localTransactionDateTime, string encryptedPIN, int retryCount, bool isRepeat, string originalSTAN, string terminalId) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.FinancialRequestToHost(userId, model, localTransactionDateTime, encryptedPIN, retryCount, isRepeat, originalSTAN, terminalId));
        }
        
        public com.selvenex.services.mppa.core.FleetNetHandler.FinancialAdviceResponse FinancialAdviceRequestToHost(string userId, com.selvenex.services.mppa.core.FleetNetHandler.FinancialAdviceOPTModel model, int retryCount, bool isRepeat, string originalSTAN, string terminalId) {
            return base.Channel.FinancialAdviceRequestToHost(userId, model, retryCount, isRepeat, originalSTAN, terminalId);
        }
        
        public com.selvenex.services.mppa.core.FleetNetHandler.AbortResponseStatus ReversallAdviceRequestToHost(string userId, com.selvenex.services.mppa.core.FleetNetHandler.AbortModel model, int retryCount, bool isRepeat, string originalSTAN, string messageReasonCode, string terminalId) {
            return base.Channel.ReversallAdviceRequestToHost(userId, model, retryCount, isRepeat, originalSTAN, messageReasonCode, terminalId);
        }
    }
}
