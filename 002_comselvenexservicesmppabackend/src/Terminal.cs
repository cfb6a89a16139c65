/*
 * Terminal at a station, linked through StationGuid by convention. It owns its pumps and
 * transactions and carries login state and a certificate thumbprint.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Terminal
    {
        public Terminal()
        {
            this.HuthPumps = new HashSet<HuthPump>();
            this.Pumps = new HashSet<Pump>();
            this.Transactions = new HashSet<Transaction>();
        }
    
        public System.Guid Guid { get; set; }
        public string WorkstationID { get; set; }
        /// <summary>
        /// The login and logoff stamps and IsLoggedIn are separate columns. This class does not
        /// derive one from the others, so callers must update them together.
        /// </summary>
        public Nullable<System.DateTime> LogInTimeStamp { get; set; }
        public Nullable<System.DateTime> LogOffTimeStamp { get; set; }
        public bool IsLoggedIn { get; set; }
        public Nullable<System.Guid> StationGuid { get; set; }
        public string CertificateThumbprint { get; set; }
        public string EnviromentInUse { get; set; }
        public Nullable<bool> IxdeVikAccess { get; set; }
        public Nullable<bool> SendPingMessage { get; set; }
        public string FleetNetTID { get; set; }
    
        public virtual ICollection<HuthPump> HuthPumps { get; set; }
        public virtual ICollection<Pump> Pumps { get; set; }
        public virtual Station Station { get; set; }
        public virtual ICollection<Transaction> Transactions { get; set; }
    }
}
