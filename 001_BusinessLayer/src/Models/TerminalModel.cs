/*
 * A station terminal with workstation and terminal ids, login and logoff timestamps, a logged-in
 * flag, its station Guid and its pumps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class TerminalModel
    {
        /// <summary>
        /// [Key] marks Guid as the primary key.
        /// </summary>
        [Key]
        public Guid Guid { get; set; }
        public string WorkstationID { get; set; }
        public string TerminalID { get; set; }
        /// <summary>
        /// Both timestamps are nullable, and IsLoggedIn is stored separately from them.
        /// </summary>
        public DateTime? LogInTimeStamp { get; set; }
        public DateTime? LogOffTimeStamp { get; set; }
        public bool IsLoggedIn { get; set; }
        public Guid StationGuid { get; set; }
        public List<PumpModel> Pumps { get; set; }
    }
}
