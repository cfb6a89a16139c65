namespace com.selvenex.services.mppa.core.OCHPDirect
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SelectEvseRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public partial class SelectEvseRequest
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public string evseId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        public string contractId;
        
        public SelectEvseRequest()
        {
        }
        
        public SelectEvseRequest(string evseId, string contractId)
        {
            this.evseId = evseId;
            this.contractId = contractId;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SelectEvseResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public partial class SelectEvseResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public DirectResult result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        public string directId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=2)]
        public DateTimeType ttl;
        
        public SelectEvseResponse()
        {
        }
        
        public SelectEvseResponse(DirectResult result, string directId, DateTimeType ttl)
        {
            this.result = result;
            this.directId = directId;
            this.ttl = ttl;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ControlEvseRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public partial class ControlEvseRequest
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public string directId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        public DirectOperation operation;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=2)]
        public float maxPower;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=3)]
        public float maxEnergy;
        
        public ControlEvseRequest()
        {
        }
        
        public ControlEvseRequest(string directId, DirectOperation operation, float maxPower, float maxEnergy)
        {
            this.directId = directId;
            this.operation = operation;
            this.maxPower = maxPower;
            this.maxEnergy = maxEnergy;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ControlEvseResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public partial class ControlEvseResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public DirectResult result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        public string directId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=2)]
        public DateTimeType ttl;
        
        public ControlEvseResponse()
        {
        }
        
        public ControlEvseResponse(DirectResult result, string directId, DateTimeType ttl)
        {
            this.result = result;
            this.directId = directId;
            this.ttl = ttl;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ReleaseEvseResponse", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public partial class ReleaseEvseResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public DirectResult result;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        public string directId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=2)]
        public DateTimeType ttl;
        
        public ReleaseEvseResponse()
        {
        }
        
        public ReleaseEvseResponse(DirectResult result, string directId, DateTimeType ttl)
        {
            this.result = result;
            this.directId = directId;
            this.ttl = ttl;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class Operator_OCHPdirect_01Client : System.ServiceModel.ClientBase<Operator_OCHPdirect_01>, Operator_OCHPdirect_01 {
        
        public Operator_OCHPdirect_01Client() {
        }

        public Operator_OCHPdirect_01Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public Operator_OCHPdirect_01Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Operator_OCHPdirect_01Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Operator_OCHPdirect_01Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEvseStatusResponse Operator_OCHPdirect_01.GetEvseStatus(GetEvseStatusRequest request) {
            return base.Channel.GetEvseStatus(request);
        }
        
        public EvseStatusType[] GetEvseStatus(string[] requestedEvseId) {
            GetEvseStatusRequest inValue = new GetEvseStatusRequest();
            inValue.requestedEvseId = requestedEvseId;
            GetEvseStatusResponse retVal = ((Operator_OCHPdirect_01)(this)).GetEvseStatus(inValue);
            return retVal.evse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEvseStatusResponse> Operator_OCHPdirect_01.GetEvseStatusAsync(GetEvseStatusRequest request) {
            return base.Channel.GetEvseStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEvseStatusResponse> GetEvseStatusAsync(string[] requestedEvseId) {
            GetEvseStatusRequest inValue = new GetEvseStatusRequest();
            inValue.requestedEvseId = requestedEvseId;
            return ((Operator_OCHPdirect_01)(this)).GetEvseStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ReportDiscrepancyResponse Operator_OCHPdirect_01.ReportDiscrepancy(ReportDiscrepancyRequest request) {
            return base.Channel.ReportDiscrepancy(request);
        }
        
        public void ReportDiscrepancy(string evseId, string report) {
            ReportDiscrepancyRequest inValue = new ReportDiscrepancyRequest();
            inValue.evseId = evseId;
            inValue.report = report;
            ReportDiscrepancyResponse retVal = ((Operator_OCHPdirect_01)(this)).ReportDiscrepancy(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ReportDiscrepancyResponse> Operator_OCHPdirect_01.ReportDiscrepancyAsync(ReportDiscrepancyRequest request) {
            return base.Channel.ReportDiscrepancyAsync(request);
        }
        
        public System.Threading.Tasks.Task<ReportDiscrepancyResponse> ReportDiscrepancyAsync(string evseId, string report) {
            ReportDiscrepancyRequest inValue = new ReportDiscrepancyRequest();
            inValue.evseId = evseId;
            inValue.report = report;
            return ((Operator_OCHPdirect_01)(this)).ReportDiscrepancyAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SelectEvseResponse Operator_OCHPdirect_01.SelectEvse(SelectEvseRequest request) {
            return base.Channel.SelectEvse(request);
        }
        
        public DirectResult SelectEvse(string evseId, string contractId, out string directId, out DateTimeType ttl) {
            SelectEvseRequest inValue = new SelectEvseRequest();
            inValue.evseId = evseId;
            inValue.contractId = contractId;
            SelectEvseResponse retVal = ((Operator_OCHPdirect_01)(this)).SelectEvse(inValue);
            directId = retVal.directId;
            ttl = retVal.ttl;
            return retVal.result;
        }
        
        public System.Threading.Tasks.Task<SelectEvseResponse> SelectEvseAsync(SelectEvseRequest request) {
            return base.Channel.SelectEvseAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ControlEvseResponse Operator_OCHPdirect_01.ControlEvse(ControlEvseRequest request) {
            return base.Channel.ControlEvse(request);
        }
        
        public DirectResult ControlEvse(ref string directId, DirectOperation operation, float maxPower, float maxEnergy, out DateTimeType ttl) {
            ControlEvseRequest inValue = new ControlEvseRequest();
            inValue.directId = directId;
            inValue.operation = operation;
            inValue.maxPower = maxPower;
            inValue.maxEnergy = maxEnergy;
            ControlEvseResponse retVal = ((Operator_OCHPdirect_01)(this)).ControlEvse(inValue);
            directId = retVal.directId;
            ttl = retVal.ttl;
            return retVal.result;
        }
        
        public System.Threading.Tasks.Task<ControlEvseResponse> ControlEvseAsync(ControlEvseRequest request) {
            return base.Channel.ControlEvseAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ReleaseEvseResponse Operator_OCHPdirect_01.ReleaseEvse(ReleaseEvseRequest request) {
            return base.Channel.ReleaseEvse(request);
        }
        
        public DirectResult ReleaseEvse(ref string directId, out DateTimeType ttl) {
            ReleaseEvseRequest inValue = new ReleaseEvseRequest();
            inValue.directId = directId;
            ReleaseEvseResponse retVal = ((Operator_OCHPdirect_01)(this)).ReleaseEvse(inValue);
            directId = retVal.directId;
            ttl = retVal.ttl;
            return retVal.result;
        }
        
        public System.Threading.Tasks.Task<ReleaseEvseResponse> ReleaseEvseAsync(ReleaseEvseRequest request) {
            return base.Channel.ReleaseEvseAsync(request);
        }
    }
}
