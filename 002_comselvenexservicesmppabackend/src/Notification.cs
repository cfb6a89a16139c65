/*
 * Entity for one notification, keyed by Guid through the context's rule. UserGuid and MandatorGuid
 * are strings with no navigation, and either date may be null.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class Notification
    {
        public System.Guid Guid { get; set; }
        public string UserGuid { get; set; }
        public string MessageType { get; set; }
        public string MessageText { get; set; }
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
        public string MandatorGuid { get; set; }
        public string HeaderText { get; set; }
        public string UserName { get; set; }
    }
}
