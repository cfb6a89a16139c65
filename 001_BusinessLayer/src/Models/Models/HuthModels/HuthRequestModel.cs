/*
 * Models a pump payment and session exchange. Each body is wrapped in a one-property model whose
 * property name becomes the outer key when serialized by name. A session is opened with
 * NewSessionRequestModel or resumed with ResumeSessionRequestModel, and both are answered by
 * SessionResponseModel. Payments go out as PaymentRequestModel and come back as
 * PaymentResponseModel with auth data and itemised positions. PumpStatusModel lists the pumps with
 * their fuelings.
 */
using System;
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models.Models.HuthModels
{
    public class PaymentRequestModel
    {
        public PaymentRequest PaymentRequest { get; set; }
    }
    /// <summary>
    /// IndexNo is an int here but a string in PaymentResponse and Fuelings. Matching a fueling to a
    /// payment therefore needs a conversion between the two.
    /// </summary>
    public class PaymentRequest
    {
        public string Mode { get; set; }
        public int PumpNo { get; set; }
        public int IndexNo { get; set; }
        public string PAN { get; set; }
    }
    /// <summary>
    /// Amount is a required int, while CommodityGroupNo and Quantity are nullable. Only those two
    /// can be left out as null.
    /// </summary>
    public class PositionsForPayment
    {
        public int? CommodityGroupNo { get; set; }
        public string Name { get; set; }
        public int Amount { get; set; }
        public int? Quantity { get; set; }
    }
    public class PaymentResponseModel
    {
        public PaymentResponse PaymentResponse { get; set; }
    }
    /// <summary>
    /// State and Message carry the outcome as text. AuthData and Positions stay null when they are
    /// not returned.
    /// </summary>
    public class PaymentResponse
    {
        public string Mode { get; set; }
        public int PumpNo { get; set; }
        public string IndexNo { get; set; }
        public string PAN { get; set; }
        public string State { get; set; }
        public string Message { get; set; }
        public AuthData AuthData { get; set; }
        public List<Positions> Positions { get; set; }
    }
    public class AuthData
    {
        public string TerminalID { get; set; }
        public string Timestamp { get; set; }
        public string TraceNo { get; set; }
        public string ReceiptNo { get; set; }
    }
    /// <summary>
    /// Only Amount is numeric. The group number, quantity and VAT come back as text and must be
    /// parsed by the reader.
    /// </summary>
    public class Positions
    {
        public string CommGroupNo { get; set; }
        public string Text { get; set; }
        public decimal Amount { get; set; }
        public string Quantity { get; set; }
        public string VAT { get; set; }
        public string Barcode { get; set; }
    }
    public class PumpStatusModel
    {
        public PumpStatus PumpStatus { get; set; }
    }
    /// <summary>
    /// LastChange is a non-nullable DateTime, so a missing value becomes DateTime.MinValue rather
    /// than null.
    /// </summary>
    public class PumpStatus
    {
        public List<Pumps> Pumps { get; set; }
        public DateTime LastChange { get; set; }
    }
    public class Pumps
    {
        public int PumpNo { get; set; }
        public string State { get; set; }
        public int StateNo { get; set; }
        public string Mode { get; set; }
        public string FastlaneMode { get; set; }
        public List<Fuelings> Fuelings { get; set; }
    }
    /// <summary>
    /// Amount, Quantity and UnitPrice are decimals with one Unit string. Nothing here checks that
    /// Amount equals Quantity times UnitPrice.
    /// </summary>
    public class Fuelings
    {
        public string IndexNo { get; set; }
        public DateTime Timestamp { get; set; }
        public int ServiceType { get; set; }
        public int HoseNo { get; set; }
        public int CommGroupNo { get; set; }
        public string Text { get; set; }
        public decimal Amount { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public string Unit { get; set; }
    }
    public class NewSessionRequestModel
    {
        public NewSessionRequest SessionRequest { get; set; }
    }
    public class NewSessionRequest
    {
        public string TSNummer { get; set; }
        public string AuthToken { get; set; }
    }
    /// <summary>
    /// Uses the same SessionRequest property name as the new-session wrapper. Both therefore send
    /// the same outer key and differ only by the fields inside it.
    /// </summary>
    public class ResumeSessionRequestModel
    {
        public ResumeSessionRequest SessionRequest { get; set; }
    }
    public class ResumeSessionRequest
    {
        public string AuthToken { get; set; }
        public string ResumeSessionID { get; set; }
    }
    public class SessionResponseModel
    {
        public SessionResponse SessionResponse { get; set; }
    }
    public class SessionResponse
    {
        public string SessionID { get; set; }
        public string State { get; set; }
        public string Message { get; set; }
    }
}
