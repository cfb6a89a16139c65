/*
 * Shapes a station for mobile clients: identity by Guid and CardAcceptorID, address and contact
 * fields, optional GPS coordinates, the owning mandator's Guid and the station's pumps as a list
 * of PumpModel.
 */
using System;
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class StationModelForMobile
    {
        public Guid Guid { get; set; }
        public string CardAcceptorID { get; set; }
        public string VATNumber { get; set; }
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
        /// Nullable, so a station can be sent without coordinates.
        /// </summary>
        public Decimal? GPSLat { get; set; }
        public Decimal? GPSLong { get; set; }
        public Guid MandatorGuid { get; set; }
        public List<PumpModel> Pumps { get; set; }
    }
}
