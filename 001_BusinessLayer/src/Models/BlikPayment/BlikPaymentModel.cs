/*
 * Request and response shapes for a sale and for a refund, with Sale, Customer and Error types
 * taken from the BlikModels namespace. Both responses pair a success flag with the new sale or
 * refund id and an error object.
 */
using System;
using com.selvenex.services.mppa.businessLayer.Models.Models.BlikModels;

namespace com.selvenex.services.mppa.businessLayer.Models.BlikPayment
{
    public class BlikRefundsRequest
    {
        public Int64 id_sale { get; set; }
        /// <summary>
        /// The amount to refund for the sale given by id_sale.
        /// </summary>
        public Decimal amount { get; set; }
        public string reason { get; set; }
    }
    public class BlikRefundsResponse
    {
        public bool success { get; set; }
        public Int64 id_refund { get; set; }
        public Error error { get; set; }
    }
    public class BlikSaleRequest
    {
        public Sale sale { get; set; }
        public Customer customer { get; set; }
        public string code { get; set; }
    }

    public class BlikSaleResponse
    {
        public bool success { get; set; }
        public Int64 id_sale { get; set; }
        public Error error { get; set; }
    }
}
