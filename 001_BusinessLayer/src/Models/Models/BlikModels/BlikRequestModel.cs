/*
 * Holds plain parts of a payment exchange: the paying customer, an error record, and a sale with
 * amount, currency and description.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.Models.BlikModels
{
    public class Customer
    {
        public string name { get; set; }

        public string email { get; set; }

        public string ip { get; set; }
    }

    /// <summary>
    /// id_error is a long and error_number an Int32, so the two numbers have different ranges.
    /// </summary>
    public class Error
    {
        public long id_error { get; set; }

        public Int32 error_number { get; set; }

        public string error_description { get; set; }
    }

    public class Sale
    {
        public decimal amount { get; set; }

        public string currency { get; set; }

        public string description { get; set; }
    }


}
