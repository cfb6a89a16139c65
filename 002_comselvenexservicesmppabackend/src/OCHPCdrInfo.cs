/*
 * Flat entity for one charge-detail record, with no navigation properties. OCHPCdrPeriod rows
 * point back to it only through a CdrGuid value, and no relationship in the context checks that
 * value.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class OCHPCdrInfo
    {
        public System.Guid Guid { get; set; }
        public string CdrId { get; set; }
        public string EvseId { get; set; }
        public string Instance { get; set; }
        public string TokenType { get; set; }
        public Nullable<bool> TokenSubType { get; set; }
        public string Representation { get; set; }
        public string ContractId { get; set; }
        public string LiveAuthId { get; set; }
        public string CdrStatusType { get; set; }
        public Nullable<System.DateTime> StartDateTime { get; set; }
        public Nullable<System.DateTime> EndDateTime { get; set; }
        /// <summary>
        /// Duration is text stored beside the two date-times, and nothing in this class derives it
        /// from them or keeps them in step.
        /// </summary>
        public string Duration { get; set; }
        public string HouseNumber { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string ChargePointType { get; set; }
        public string ConnectorStandard { get; set; }
        public string ConnectorFormat { get; set; }
        public Nullable<double> MaxSocketPower { get; set; }
        public string ProductType { get; set; }
        public string MeterId { get; set; }
    }
}
