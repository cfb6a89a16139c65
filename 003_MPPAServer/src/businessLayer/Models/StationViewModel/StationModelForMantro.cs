/*
 * Maps station data at three levels (station, pump, product) to typed members only for the values
 * read or changed. At each level, Newtonsoft's JsonExtensionData collects every unmatched JSON
 * member into OtherMembers and writes it back on serialization.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.selvenex.services.mppa.businessLayer.Models.StationViewModel
{
    /// <summary>
    /// JSON of StationView.StationInfo; the members the socket server does not change are kept as they are
    /// </summary>
    public class StationModelForMantro
    {
        public string IsLoggedIn { get; set; }

        public List<PumpModelForMantro> Pmp { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> OtherMembers { get; set; }
    }

    public class PumpModelForMantro
    {
        public string PId { get; set; }

        public string PIdnt { get; set; }

        public string WsId { get; set; }

        /// <summary>
        /// PNr is an int, so a missing value reads as 0 and a non-numeric one makes deserialization
        /// throw.
        /// </summary>
        public int PNr { get; set; }

        public List<ProductModelForMantro> Prd { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> OtherMembers { get; set; }
    }

    public class ProductModelForMantro
    {
        public string APC { get; set; }

        public string APT { get; set; }

        public string PrC { get; set; }

        public string PrId { get; set; }

        public string UM { get; set; }

        public string UP { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> OtherMembers { get; set; }
    }
}
