/*
 * Links an article name to one station by StationGuid, with Station holding that station object.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ArticleStationMapping
    {
        public System.Guid Guid { get; set; }
        public string ArticleName { get; set; }
        public System.Guid StationGuid { get; set; }
    
        public virtual Station Station { get; set; }
    }
}
