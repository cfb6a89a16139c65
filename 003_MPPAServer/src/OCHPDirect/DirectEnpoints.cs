namespace com.selvenex.services.mppa.core.OCHPDirect
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ochp.eu/1.3")]
    public partial class OperatorEndpoint : DirectEndpoint
    {
        private string[] whitelistField;
        
        private string[] blacklistField;
        
        [System.Xml.Serialization.XmlElementAttribute("whitelist", Order=0)]
        public string[] whitelist
        {
            get
            {
                return this.whitelistField;
            }
            set
            {
                this.whitelistField = value;
                this.RaisePropertyChanged("whitelist");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("blacklist", Order=1)]
        public string[] blacklist
        {
            get
            {
                return this.blacklistField;
            }
            set
            {
                this.blacklistField = value;
                this.RaisePropertyChanged("blacklist");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ochp.eu/1.3")]
    public partial class ProviderEndpoint : DirectEndpoint
    {
        private string[] whitelistField;
        
        private string[] blacklistField;
        
        [System.Xml.Serialization.XmlElementAttribute("whitelist", Order=0)]
        public string[] whitelist
        {
            get
            {
                return this.whitelistField;
            }
            set
            {
                this.whitelistField = value;
                this.RaisePropertyChanged("whitelist");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("blacklist", Order=1)]
        public string[] blacklist
        {
            get
            {
                return this.blacklistField;
            }
            set
            {
                this.blacklistField = value;
                this.RaisePropertyChanged("blacklist");
            }
        }
    }
}
