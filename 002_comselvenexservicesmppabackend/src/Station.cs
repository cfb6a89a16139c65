/*
 * Station with address, position, provider and payment identifiers, keyed by Guid. Terminals and
 * service mappings reach it through their StationGuid by convention, and the other collections are
 * filled from their own foreign keys. The constructor's empty sets allow children to be added to a
 * new station before it is saved.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Station
    {
        public Station()
        {
            this.ArticleStationMappings = new HashSet<ArticleStationMapping>();
            this.ChargingPoints = new HashSet<ChargingPoint>();
            this.FavoriteStations = new HashSet<FavoriteStation>();
            this.ServiceStationMappings = new HashSet<ServiceStationMapping>();
            this.Terminals = new HashSet<Terminal>();
        }
    
        public System.Guid Guid { get; set; }
        public string CardAcceptorID { get; set; }
        public string VatNumber { get; set; }
        public string Name { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string Town { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Latitude and longitude are nullable decimals, so a station without coordinates holds
        /// null, not 0.
        /// </summary>
        public Nullable<decimal> GPSLat { get; set; }
        public Nullable<decimal> GPSLong { get; set; }
        /// <summary>
        /// This is a required Guid with no navigation, so EF does not check that the mandator
        /// exists.
        /// </summary>
        public System.Guid MandatorGuid { get; set; }
        public string TerminalID { get; set; }
        public string StationType { get; set; }
        /// <summary>
        /// A second, nullable Guid separate from the key; no relationship in the context uses it.
        /// </summary>
        public Nullable<System.Guid> StationGuid { get; set; }
        public string PopId { get; set; }
        public string Protocol { get; set; }
        public string SessionID { get; set; }
        public Nullable<bool> AboveSite { get; set; }
        public Nullable<bool> IsActive { get; set; }
        public string ProviderName { get; set; }
        public string ProviderLogo { get; set; }
        public string ChargingStationID { get; set; }
        /// <summary>
        /// Not nullable, so a new station starts with false.
        /// </summary>
        public bool UpdateSiteInfo { get; set; }
        public string TwintStationQRCode { get; set; }
        public string MerchantID { get; set; }
        public string WEATStationID { get; set; }

        public virtual ICollection<ArticleStationMapping> ArticleStationMappings { get; set; }
        public virtual ICollection<ChargingPoint> ChargingPoints { get; set; }
        public virtual ICollection<FavoriteStation> FavoriteStations { get; set; }
        public virtual ICollection<ServiceStationMapping> ServiceStationMappings { get; set; }
        public virtual ICollection<Terminal> Terminals { get; set; }
    }
}
