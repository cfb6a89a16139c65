namespace com.selvenex.services.mppa.core.OCHPDirect
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddServiceEndpointsRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public partial class AddServiceEndpointsRequest
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("providerEndpointArray")]
        public ProviderEndpoint[] providerEndpointArray;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("operatorEndpointArray")]
        public OperatorEndpoint[] operatorEndpointArray;
        
        public AddServiceEndpointsRequest()
        {
        }
        
        public AddServiceEndpointsRequest(ProviderEndpoint[] providerEndpointArray, OperatorEndpoint[] operatorEndpointArray)
        {
            this.providerEndpointArray = providerEndpointArray;
            this.operatorEndpointArray = operatorEndpointArray;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetServiceEndpointsResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public partial class GetServiceEndpointsResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public Result result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("providerEndpointArray")]
        public ProviderEndpoint[] providerEndpointArray;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("operatorEndpointArray")]
        public OperatorEndpoint[] operatorEndpointArray;
        
        public GetServiceEndpointsResponse()
        {
        }
        
        public GetServiceEndpointsResponse(Result result, ProviderEndpoint[] providerEndpointArray, OperatorEndpoint[] operatorEndpointArray)
        {
            this.result = result;
            this.providerEndpointArray = providerEndpointArray;
            this.operatorEndpointArray = operatorEndpointArray;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="InformProviderRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public partial class InformProviderRequest
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public DirectMessage message;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        public string evseId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=2)]
        public string contractId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=3)]
        public string directId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=4)]
        public DateTimeType ttl;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=5)]
        public float maxPower;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=6)]
        public float maxEnergy;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=7)]
        public float currentPower;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=8)]
        public float chargedEnergy;
        
        public InformProviderRequest()
        {
        }
        
        public InformProviderRequest(DirectMessage message, string evseId, string contractId, string directId, DateTimeType ttl, float maxPower, float maxEnergy, float currentPower, float chargedEnergy)
        {
            this.message = message;
            this.evseId = evseId;
            this.contractId = contractId;
            this.directId = directId;
            this.ttl = ttl;
            this.maxPower = maxPower;
            this.maxEnergy = maxEnergy;
            this.currentPower = currentPower;
            this.chargedEnergy = chargedEnergy;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class OCHP_13directClient : System.ServiceModel.ClientBase<OCHP_13direct>, OCHP_13direct {
        
        public OCHP_13directClient() {
        }
        
        public OCHP_13directClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public OCHP_13directClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OCHP_13directClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OCHP_13directClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddServiceEndpointsResponse OCHP_13direct.AddServiceEndpoints(AddServiceEndpointsRequest request) {
            return base.Channel.AddServiceEndpoints(request);
        }
        
        public Result AddServiceEndpoints(ProviderEndpoint[] providerEndpointArray, OperatorEndpoint[] operatorEndpointArray) {
            AddServiceEndpointsRequest inValue = new AddServiceEndpointsRequest();
            inValue.providerEndpointArray = providerEndpointArray;
            inValue.operatorEndpointArray = operatorEndpointArray;
            AddServiceEndpointsResponse retVal = ((OCHP_13direct)(this)).AddServiceEndpoints(inValue);
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddServiceEndpointsResponse> OCHP_13direct.AddServiceEndpointsAsync(AddServiceEndpointsRequest request) {
            return base.Channel.AddServiceEndpointsAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddServiceEndpointsResponse> AddServiceEndpointsAsync(ProviderEndpoint[] providerEndpointArray, OperatorEndpoint[] operatorEndpointArray) {
            AddServiceEndpointsRequest inValue = new AddServiceEndpointsRequest();
            inValue.providerEndpointArray = providerEndpointArray;
            inValue.operatorEndpointArray = operatorEndpointArray;
            return ((OCHP_13direct)(this)).AddServiceEndpointsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetServiceEndpointsResponse OCHP_13direct.GetServiceEndpoints(GetServiceEndpointsRequest request) {
            return base.Channel.GetServiceEndpoints(request);
        }
        
        public Result GetServiceEndpoints(out ProviderEndpoint[] providerEndpointArray, out OperatorEndpoint[] operatorEndpointArray) {
            GetServiceEndpointsRequest inValue = new GetServiceEndpointsRequest();
            GetServiceEndpointsResponse retVal = ((OCHP_13direct)(this)).GetServiceEndpoints(inValue);
            providerEndpointArray = retVal.providerEndpointArray;
            operatorEndpointArray = retVal.operatorEndpointArray;
            return retVal.result;
        }
        
        public System.Threading.Tasks.Task<GetServiceEndpointsResponse> GetServiceEndpointsAsync(GetServiceEndpointsRequest request) {
            return base.Channel.GetServiceEndpointsAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        InformProviderResponse OCHP_13direct.InformProvider(InformProviderRequest request) {
            return base.Channel.InformProvider(request);
        }
        
        public DirectResult InformProvider(DirectMessage message, string evseId, string contractId, string directId, DateTimeType ttl, float maxPower, float maxEnergy, float currentPower, float chargedEnergy) {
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
            InformProviderResponse retVal = ((OCHP_13direct)(this)).InformProvider(inValue);
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<InformProviderResponse> OCHP_13direct.InformProviderAsync(InformProviderRequest request) {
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
            return ((OCHP_13direct)(this)).InformProviderAsync(inValue);
        }
    }
}
