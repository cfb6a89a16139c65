/*
 * Administrator settings row holding user names and passwords for several outside services, two
 * logo strings and two nullable timestamps. Nothing in the class limits the table to a single row,
 * so readers must choose which row applies.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class SettingsForAdmin
    {
        public System.Guid Guid { get; set; }
        public string Token { get; set; }
        public string CarEWalletUsername { get; set; }
        public string CarEWalletPassword { get; set; }
        public string SmartLabUserName { get; set; }
        public string SmartLabPassword { get; set; }
        public Nullable<System.DateTime> OCHPTimeStamp { get; set; }
        public Nullable<System.DateTime> ChargePointUpdateTimeStamp { get; set; }
        public string TWINTUsername { get; set; }
        public string TWINTPassword { get; set; }
        public string SmartlabLogo { get; set; }
        public string HubjectLogo { get; set; }
    }
}
