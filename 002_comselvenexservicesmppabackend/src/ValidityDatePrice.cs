/*
 * Sets when a unique price, linked by UniquePriceGuid, is valid: release and expiry dates with
 * separate times of day as TimeSpans.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class ValidityDatePrice
    {
        public System.Guid Guid { get; set; }
        public System.Guid UniquePriceGuid { get; set; }
        public System.DateTime ReleaseDate { get; set; }
        public System.DateTime ExpiryDate { get; set; }
        public System.TimeSpan ReleaseTime { get; set; }
        public System.TimeSpan ExpiryTime { get; set; }
    }
}
