/*
 * Joins one user to one card by UserId and CardGuid; IsDefault flags a link as default, and
 * nothing here limits that to one per user.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class AspNetUsers_Cards
    {
        public System.Guid Guid { get; set; }
        public string UserId { get; set; }
        public System.Guid CardGuid { get; set; }
        public bool IsDefault { get; set; }
    
        public virtual AspNetUser AspNetUser { get; set; }
        public virtual Card Card { get; set; }
    }
}
