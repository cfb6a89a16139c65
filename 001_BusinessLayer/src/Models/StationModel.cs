/*
 * Two station views. StationModelForExport flattens a station for export, with address strings,
 * provider and logo details, products, services and charging points. StationModel holds the full
 * station record and its terminals. Through StationModel.Terminals, each TerminalModel nests
 * PumpModel items, and each pump nests ProductModel items, forming a station, terminal, pump and
 * product tree.
 */
using System;
using System.Collections.Generic;
using com.selvenex.services.mppa.businessLayer.Models.Models;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class StationModelForExport
    {
        /// <summary>
        /// The export view keeps the Guid as a string, unlike StationModel's Guid type.
        /// </summary>
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Protocol { get; set; }
        public string CardAcceptorID { get; set; }
        public string Street { get; set; }
        public string Town { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public string ProviderName { get; set; }
        public string ProviderLogo { get; set; }
        /// <summary>
        /// Coordinates are nullable decimals, so a station may have no position.
        /// </summary>
        public Decimal? GPSLat { get; set; }
        public Decimal? GPSLong { get; set; }
        /// <summary>
        /// These are name-only ArticleModel items, not the pump-level ProductModel.
        /// </summary>
        public List<ArticleModel> Products { get; set; }
        public List<ServicesModel> Services { get; set; }
        public List<ChargingPointModel> ChargingPoints { get; set; }
        public string ChargingPointLogo { get; set; }
    }

    public class StationModel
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
        public Decimal? GPSLat { get; set; }
        public Decimal? GPSLong { get; set; }
        public Guid MandatorGuid { get; set; }
        public string PopId { get; set; }
        public List<TerminalModel> Terminals { get; set; }
    }
}
