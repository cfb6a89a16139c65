/*
 * Describes a connector by standard, format and provider name; charging points use it through
 * ChargePointConnector rows, whose collection starts empty, so links can be added at once.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Connector
    {
        public Connector()
        {
            this.ChargePointConnectors = new HashSet<ChargePointConnector>();
        }
    
        public System.Guid Guid { get; set; }
        public string ConnectorStandard { get; set; }
        public string ConnectorFormat { get; set; }
        public string ProviderName { get; set; }
    
        public virtual ICollection<ChargePointConnector> ChargePointConnectors { get; set; }
    }
}
