/*
 * Marks a station as a favorite of one user, keyed by an int Id; StationGuid may be null.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class FavoriteStation
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public Nullable<System.Guid> StationGuid { get; set; }
    
        public virtual AspNetUser AspNetUser { get; set; }
        public virtual Station Station { get; set; }
    }
}
