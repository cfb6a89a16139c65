/*
 * Maps a payment method to a group code, with a description, a third party name and a boolean
 * status.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class GroupCodeMapping
    {
        public System.Guid Guid { get; set; }
        public string PaymentMethod { get; set; }
        public string GroupCode { get; set; }
        public string Description { get; set; }
        public string ThirdParty { get; set; }
        public bool Status { get; set; }
    }
}
