namespace com.selvenex.services.mppa.core.OCHPDirect {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class Provider_OCHPdirect_01Client : System.ServiceModel.ClientBase<Provider_OCHPdirect_01>, Provider_OCHPdirect_01 {
        
        public Provider_OCHPdirect_01Client() {
        }
        
        public Provider_OCHPdirect_01Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public Provider_OCHPdirect_01Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Provider_OCHPdirect_01Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Provider_OCHPdirect_01Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        InformProviderResponse Provider_OCHPdirect_01.InformProvider(InformProviderRequest request) {
            return base.Channel.InformProvider(request);
        }
        
        public DirectResult InformProvider(
                    DirectMessage message, 
                    string evseId, 
                    string contractId, 
                    string directId, 
                    DateTimeType ttl, 
                    float maxPower, 
                    float maxEnergy, 
                    float currentPower, 
                    float chargedEnergy) {
            InformProviderRequest inValue = new InformProviderRequest();
            inValue.message = message;
            inValue.evseId = evseId;
            inValue.contractId = contractId;
            inValue.directId = directId;
            inValue.ttl = ttl;
            inValue.maxPower = maxPower;
            inValue.maxEnergy = maxEnergy;
            inValue.currentPower = currentPower;
            inValue.chargedEnergy = chargedEnergy;
            InformProviderResponse retVal = ((Provider_OCHPdirect_01)(this)).InformProvider(inValue);
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<InformProviderResponse> Provider_OCHPdirect_01.InformProviderAsync(InformProviderRequest request) {
            return base.Channel.InformProviderAsync(request);
        }
        
        public System.Threading.Tasks.Task<InformProviderResponse> InformProviderAsync(DirectMessage message, string evseId, string contractId, string directId, DateTimeType ttl, float maxPower, float maxEnergy, float currentPower, float chargedEnergy) {
            InformProviderRequest inValue = new InformProviderRequest();
            inValue.message = message;
            inValue.evseId = evseId;
            inValue.contractId = contractId;
            inValue.directId = directId;
            inValue.ttl = ttl;
            inValue.maxPower = maxPower;
            inValue.maxEnergy = maxEnergy;
            inValue.currentPower = currentPower;
            inValue.chargedEnergy = chargedEnergy;
            return ((Provider_OCHPdirect_01)(this)).InformProviderAsync(inValue);
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddCDRsRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class AddCDRsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("cdrInfoArray")]
        public CDRInfo[] cdrInfoArray;
        
        public AddCDRsRequest() {
        }
        
        public AddCDRsRequest(CDRInfo[] cdrInfoArray) {
            this.cdrInfoArray = cdrInfoArray;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddCDRsResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class AddCDRsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("implausibleCdrsArray")]
        public CDRInfo[] implausibleCdrsArray;
        
        public AddCDRsResponse() {
        }
        
        public AddCDRsResponse(Result result, CDRInfo[] implausibleCdrsArray) {
            this.result = result;
            this.implausibleCdrsArray = implausibleCdrsArray;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCDRsResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class GetCDRsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("cdrInfoArray")]
        public CDRInfo[] cdrInfoArray;
        
        public GetCDRsResponse() {
        }
        
        public GetCDRsResponse(Result result, CDRInfo[] cdrInfoArray) {
            this.result = result;
            this.cdrInfoArray = cdrInfoArray;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ConfirmCDRsRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class ConfirmCDRsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("approved")]
        public CDRInfo[] approved;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("declined")]
        public CDRInfo[] declined;
        
        public ConfirmCDRsRequest() {
        }
        
        public ConfirmCDRsRequest(CDRInfo[] approved, CDRInfo[] declined) {
            this.approved = approved;
            this.declined = declined;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRoamingAuthorisationListResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class GetRoamingAuthorisationListResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("roamingAuthorisationInfoArray")]
        public RoamingAuthorisationInfo[] roamingAuthorisationInfoArray;
        
        public GetRoamingAuthorisationListResponse() {
        }
        
        public GetRoamingAuthorisationListResponse(Result result, RoamingAuthorisationInfo[] roamingAuthorisationInfoArray) {
            this.result = result;
            this.roamingAuthorisationInfoArray = roamingAuthorisationInfoArray;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetRoamingAuthorisationListRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class SetRoamingAuthorisationListRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("roamingAuthorisationInfoArray")]
        public RoamingAuthorisationInfo[] roamingAuthorisationInfoArray;
        
        public SetRoamingAuthorisationListRequest() {
        }
        
        public SetRoamingAuthorisationListRequest(RoamingAuthorisationInfo[] roamingAuthorisationInfoArray) {
            this.roamingAuthorisationInfoArray = roamingAuthorisationInfoArray;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetRoamingAuthorisationListResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class SetRoamingAuthorisationListResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("refusedRoamingAuthorisationInfo")]
        public RoamingAuthorisationInfo[] refusedRoamingAuthorisationInfo;
        
        public SetRoamingAuthorisationListResponse() {
        }
        
        public SetRoamingAuthorisationListResponse(Result result, RoamingAuthorisationInfo[] refusedRoamingAuthorisationInfo) {
            this.result = result;
            this.refusedRoamingAuthorisationInfo = refusedRoamingAuthorisationInfo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRoamingAuthorisationListUpdatesResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class GetRoamingAuthorisationListUpdatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("roamingAuthorisationInfo")]
        public RoamingAuthorisationInfo[] roamingAuthorisationInfo;
        
        public GetRoamingAuthorisationListUpdatesResponse() {
        }
        
        public GetRoamingAuthorisationListUpdatesResponse(Result result, RoamingAuthorisationInfo[] roamingAuthorisationInfo) {
            this.result = result;
            this.roamingAuthorisationInfo = roamingAuthorisationInfo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdateRoamingAuthorisationListRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class UpdateRoamingAuthorisationListRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("roamingAuthorisationInfoArray")]
        public RoamingAuthorisationInfo[] roamingAuthorisationInfoArray;
        
        public UpdateRoamingAuthorisationListRequest() {
        }
        
        public UpdateRoamingAuthorisationListRequest(RoamingAuthorisationInfo[] roamingAuthorisationInfoArray) {
            this.roamingAuthorisationInfoArray = roamingAuthorisationInfoArray;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdateRoamingAuthorisationListResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class UpdateRoamingAuthorisationListResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("refusedRoamingAuthorisationInfo")]
        public RoamingAuthorisationInfo[] refusedRoamingAuthorisationInfo;
        
        public UpdateRoamingAuthorisationListResponse() {
        }
        
        public UpdateRoamingAuthorisationListResponse(Result result, RoamingAuthorisationInfo[] refusedRoamingAuthorisationInfo) {
            this.result = result;
            this.refusedRoamingAuthorisationInfo = refusedRoamingAuthorisationInfo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChargePointListResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class GetChargePointListResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("chargePointInfoArray")]
        public ChargePointInfo[] chargePointInfoArray;
        
        public GetChargePointListResponse() {
        }
        
        public GetChargePointListResponse(Result result, ChargePointInfo[] chargePointInfoArray) {
            this.result = result;
            this.chargePointInfoArray = chargePointInfoArray;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetChargePointListRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class SetChargepointListRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("chargePointInfoArray")]
        public ChargePointInfo[] chargePointInfoArray;
        
        public SetChargepointListRequest() {
        }
        
        public SetChargepointListRequest(ChargePointInfo[] chargePointInfoArray) {
            this.chargePointInfoArray = chargePointInfoArray;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetChargePointListResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class SetChargepointListResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("refusedChargePointInfo")]
        public ChargePointInfo[] refusedChargePointInfo;
        
        public SetChargepointListResponse() {
        }
        
        public SetChargepointListResponse(Result result, ChargePointInfo[] refusedChargePointInfo) {
            this.result = result;
            this.refusedChargePointInfo = refusedChargePointInfo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChargePointListUpdatesResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class GetChargePointListUpdatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("chargePointInfoArray")]
        public ChargePointInfo[] chargePointInfoArray;
        
        public GetChargePointListUpdatesResponse() {
        }
        
        public GetChargePointListUpdatesResponse(Result result, ChargePointInfo[] chargePointInfoArray) {
            this.result = result;
            this.chargePointInfoArray = chargePointInfoArray;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdateChargePointListRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class UpdateChargePointListRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("chargePointInfoArray")]
        public ChargePointInfo[] chargePointInfoArray;
        
        public UpdateChargePointListRequest() {
        }
        
        public UpdateChargePointListRequest(ChargePointInfo[] chargePointInfoArray) {
            this.chargePointInfoArray = chargePointInfoArray;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdateChargePointListResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class UpdateChargePointListResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("refusedChargePointInfo")]
        public ChargePointInfo[] refusedChargePointInfo;
        
        public UpdateChargePointListResponse() {
        }
        
        public UpdateChargePointListResponse(Result result, ChargePointInfo[] refusedChargePointInfo) {
            this.result = result;
            this.refusedChargePointInfo = refusedChargePointInfo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RequestLiveRoamingAuthorisationRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class RequestLiveRoamingAuthorisationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public EmtId emtId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        public string evseId;
        
        public RequestLiveRoamingAuthorisationRequest() {
        }
        
        public RequestLiveRoamingAuthorisationRequest(EmtId emtId, string evseId) {
            this.emtId = emtId;
            this.evseId = evseId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RequestLiveRoamingAuthorisationResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public class RequestLiveRoamingAuthorisationResponse {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        public RoamingAuthorisationInfo roamingAuthorisationInfo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=2)]
        public string liveAuthId;
        
        public RequestLiveRoamingAuthorisationResponse() {
        }
        
        public RequestLiveRoamingAuthorisationResponse(Result result, RoamingAuthorisationInfo roamingAuthorisationInfo, string liveAuthId) {
            this.result = result;
            this.roamingAuthorisationInfo = roamingAuthorisationInfo;
            this.liveAuthId = liveAuthId;
        }
    }
}
