/*
 * Defines messages for a site dialogue: login, diagnosis, log-off, site information and pump
 * reservation. Every request carries requestType, version, sender, requestId, timeStamp and
 * siteId. Every response repeats those fields except timeStamp and adds overallResult and
 * actionCode. Where a message needs more, its Content property holds a message-specific object.
 * Every value, including amounts, prices and coordinates, is a string, so formatting and parsing
 * are left to the code that fills and reads these objects.
 */
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models.Models.WEATModels
{
    /// <summary>
    /// Has no Content, so a diagnosis request sends only the shared header fields.
    /// </summary>
    public class WEATDiagnosisRequestModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string timeStamp { get; set; }

        public string siteId { get; set; }

    }

    /// <summary>
    /// Content reuses WEATResponseContentModel, the same type the login response uses, so either
    /// reply can report nextExpectedDiagnosisReq.
    /// </summary>
    public class WEATDiagnosisResponseModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string siteId { get; set; }

        public string overallResult { get; set; }

        public string actionCode { get; set; }

        public WEATResponseContentModel Content { get; set; }

    }

    /// <summary>
    /// The password sits two levels down, at Content.Login.password, so Content and Login must both
    /// be created before it can be set.
    /// </summary>
    public class WEATLoginRequestModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string timeStamp { get; set; }

        public string siteId { get; set; }

        public WEATLoginRequestContentModel Content { get; set; }

    }

    public class WEATLoginRequestContentModel
    {
        public WEATLoginRequestPasswordModel Login { get; set; }

    }

    public class WEATLoginRequestPasswordModel
    {
        public string password { get; set; }

    }

    /// <summary>
    /// Has the same fields as WEATDiagnosisResponseModel but is a distinct type, so neither can
    /// stand in for the other without copying.
    /// </summary>
    public class WEATLoginResponseModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string siteId { get; set; }

        public string overallResult { get; set; }

        public string actionCode { get; set; }

        public WEATResponseContentModel Content { get; set; }

    }

    public class WEATResponseContentModel
    {
        public WEATResponseDiagnosisModel Diagnosis { get; set; }

    }

    /// <summary>
    /// nextExpectedDiagnosisReq is a string, so whatever it holds must be parsed by the reader.
    /// </summary>
    public class WEATResponseDiagnosisModel
    {
        public string nextExpectedDiagnosisReq { get; set; }

    }

    /// <summary>
    /// Like the diagnosis request, it carries only the header fields.
    /// </summary>
    public class WEATLogOffRequestModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string timeStamp { get; set; }

        public string siteId { get; set; }

    }

    /// <summary>
    /// Has no Content. The outcome is carried wholly by overallResult and actionCode.
    /// </summary>
    public class WEATLogOffResponseModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string siteId { get; set; }

        public string overallResult { get; set; }

        public string actionCode { get; set; }
    }

    /// <summary>
    /// Adds sessionId to the usual header. Content names the pump to unlock and carries the goods,
    /// authorisation, card and amount details for the reservation.
    /// </summary>
    public class WEATReservePumpRequestModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string sessionId { get; set; }

        public string timeStamp { get; set; }

        public string siteId { get; set; }

        public WEATContentReservePumpModel Content { get; set; }
    }

    /// <summary>
    /// Each nested part is a separate reference that stays null unless set. Nothing here requires
    /// any of them to be present.
    /// </summary>
    public class WEATContentReservePumpModel
    {
        public string unlockPumpNumber { get; set; }

        public WEATGoodsGroupRestrictionsModel GoodsGroupRestrictions { get; set; }

        public WEATAuthorisationDetailsModel AuthorisationDetails { get; set; }

        public WEATCardValuesModel CardValues { get; set; }

        public WEATTotalAmountModel TotalAmount { get; set; }
    }

    /// <summary>
    /// Holds goods group codes as a list of strings. No meaning is given here to a null or empty
    /// list.
    /// </summary>
    public class WEATGoodsGroupRestrictionsModel
    {
        public List<string> allowedGoodsGroupCode { get; set; }
    }

    /// <summary>
    /// Every field, acquirerTimestamp included, is a string, so none is checked for format when
    /// set.
    /// </summary>
    public class WEATAuthorisationDetailsModel
    {
        public string terminalId { get; set; }

        public string receiptNumber { get; set; }

        public string traceNumber { get; set; }

        public string approvalCode { get; set; }

        public string acquirerTimestamp { get; set; }
    }

    /// <summary>
    /// The last four of the wallet and card fields share names with the supported payment apps in
    /// the site information response, so entries from that list can be copied here field by field.
    /// </summary>
    public class WEATCardValuesModel
    {
        public string paymentToken { get; set; }

        public string walletIdentifier { get; set; }

        public string walletName { get; set; }

        public string applicationLabel { get; set; }

        public string weatCardProductId { get; set; }

        public string cardNumber { get; set; }
    }

    /// <summary>
    /// amount is text, not a number, so its decimal separator and precision come from whoever fills
    /// it.
    /// </summary>
    public class WEATTotalAmountModel
    {
        public string amount { get; set; }

        public string currency { get; set; }

        public string fiscalReceipt { get; set; }
    }

    public class WEATReservePumpResponseModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string sessionId { get; set; }

        public string siteId { get; set; }

        public string overallResult { get; set; }

        public string actionCode { get; set; }

        public WEATReservePumpResponseContentModel Content { get; set; }
    }

    /// <summary>
    /// Lists each pump's number, status and mode as strings.
    /// </summary>
    public class WEATReservePumpResponseContentModel
    {
        public List<WEATPumpStatusModel> PumpStatus;
    }

    public class WEATPumpStatusModel
    {
        public string pumpNumber { get; set; }

        public string pumpStatus { get; set; }

        public string mode { get; set; }
    }

    public class WEATSiteInformationResponseModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string siteId { get; set; }

        public string overallResult { get; set; }

        public string actionCode { get; set; }

        public WEATSiteInformationContentResponseModel Content { get; set; }
    }

    /// <summary>
    /// Lists the payment apps the site accepts. Each is named by wallet identifier, wallet name,
    /// application label and card product id.
    /// </summary>
    public class WEATSiteInformationContentResponseModel
    {
        public List<WEATSiteInformationSupportdPaymentsAppResponseModel> SupportedPaymentApps { get; set; }
    }

    public class WEATSiteInformationSupportdPaymentsAppResponseModel
    {
        public string walletIdentifier { get; set; }

        public string walletName { get; set; }

        public string applicationLabel { get; set; }

        public string weatCardProductId { get; set; }
    }

    /// <summary>
    /// Content describes the site: its location, which goods groups each pump offers, and price
    /// data for each goods group.
    /// </summary>
    public class WEATSiteInformationRequestModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string timeStamp { get; set; }

        public string siteId { get; set; }

        public WEATSiteInformationRequestContentModel Content { get; set; }

    }

    public class WEATSiteInformationRequestContentModel
    {
        public WEATSiteInformationLocationRequestModel Location { get; set; }

        public List<WEATSiteInformationPumpProductsRequestModel> PumpProducts { get; set; }

        public List<WEATSiteInformationFuelProductsRequestModel> FuelProducts { get; set; }

    }

    public class WEATSiteInformationLocationRequestModel
    {
        public WEATSiteInformationAddressRequestModel Address { get; set; }
    }

    /// <summary>
    /// gpsLat and gpsLong are strings, so coordinate format and precision are set by the caller.
    /// </summary>
    public class WEATSiteInformationAddressRequestModel
    {
        public string siteName { get; set; }

        public string street1 { get; set; }

        public string street2 { get; set; }

        public string city { get; set; }

        public string country { get; set; }

        public string postCode { get; set; }

        public string phone { get; set; }

        public string fax { get; set; }

        public string email { get; set; }

        public string gpsLat { get; set; }

        public string gpsLong { get; set; }
    }

    /// <summary>
    /// availableGoodsGroupCodes lists the codes that one pump offers, and mode is free text.
    /// </summary>
    public class WEATSiteInformationPumpProductsRequestModel
    {
        public string pumpNumber { get; set; }

        public List<string> availableGoodsGroupCodes { get; set; }

        public string mode { get; set; }
    }

    /// <summary>
    /// unitPrice and priceValidFrom are strings, so the reader must parse both the number and the
    /// time.
    /// </summary>
    public class WEATSiteInformationFuelProductsRequestModel
    {
        public string goodsGroupCode { get; set; }

        public string unitOfMeasure { get; set; }

        public string unitPrice { get; set; }

        public string goodGroupClearText { get; set; }

        public string priceValidFrom { get; set; }
    }
}
