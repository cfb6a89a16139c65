namespace com.selvenex.services.mppa.core.OCHPDirect {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ReportDiscrepancyRequest", WrapperNamespace="http://ochp.eu/1.3", IsWrapped=true)]
    public partial class ReportDiscrepancyRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=0)]
        public string evseId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ochp.eu/1.3", Order=1)]
        public string report;
        
        public ReportDiscrepancyRequest() {
        }
        
        public ReportDiscrepancyRequest(string evseId, string report) {
            this.evseId = evseId;
            this.report = report;
        }
    }
}
