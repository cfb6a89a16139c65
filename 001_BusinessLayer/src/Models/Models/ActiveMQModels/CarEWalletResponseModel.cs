/*
 * Holds plain data with no behavior. CarEWalletPPoI nests an address, a geometry and service
 * metadata, while CarEWalletToken stands alone, carrying a token type, two lifetimes and an access
 * token.
 */
using System;
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels
{
    public class CarEWalletPPoI
    {
        public string ppoi_id { get; set; }

        public string provider_id { get; set; }

        public string site_id { get; set; }

        public List<string> service_type { get; set; }

        public CarEWalletPPoIAddress address { get; set; }

        public CarEWalletPPoIGeometry geometry { get; set; }

        public CarEWalletPPoIServiceMetadata service_metadata { get; set; }
    }

    public class CarEWalletPPoIAddress
    {
        public string city { get; set; }

        public string country_code_alpha2 { get; set; }

        /// <summary>
        /// Held as an int, so a postal code written with a leading zero, such as 01234, is stored
        /// as 1234.
        /// </summary>
        public int postal_code { get; set; }

        public string street { get; set; }
    }

    public class CarEWalletPPoIGeometry
    {
        public string type { get; set; }

        /// <summary>
        /// No length or order is enforced here, so any number of values can be held.
        /// </summary>
        public List<decimal> coordinates { get; set; }
    }

    public class CarEWalletPPoIServiceMetadata
    {
        public List<string> products { get; set; }

        public Int32 number_of_pumps { get; set; }

        /// <summary>
        /// Each string key maps to its own list of integers. A key with no entry is simply absent
        /// from the dictionary.
        /// </summary>
        public Dictionary<string, List<int>> availabilities { get; set; }
    }

    public class CarEWalletToken
    {
        public string token_type { get; set; }

        public Int32 expires_in { get; set; }

        public Int32 ext_expires_in { get; set; }

        public string access_token { get; set; }
    }
}
