/*
 * Data holders for the WEAT exchanges: device-status requests (one-off and on-event) and their
 * response, reconciliation, payment settlement with its response, and customer receipts. The types
 * carry no behaviour; requests nest a Content object that holds single sub-objects or lists, and a
 * few types reuse WEATPumpStatusModel and WEATTotalAmountModel by inheritance. Amounts, prices,
 * quantities and timestamps are strings, so any parsing is left to the code that fills or reads
 * them.
 */
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models.Models.WEATModels
{
    /// <summary>
    /// Holds only the three identifiers and no Content, unlike the on-event request below, which
    /// adds the status of one pump.
    /// </summary>
    public class WEATDeviceStatusONCERequestModel
    {
        public string requestId { get; set; }

        public string sessionId { get; set; }

        public string siteId { get; set; }
    }

    public class WEATDeviceStatusOnEventRequestModel
    {
        public string requestId { get; set; }

        public string sessionId { get; set; }

        public string siteId { get; set; }

        public WEATDeviceStatusOnEventContentModel Content { get; set; }
    }

    public class WEATDeviceStatusOnEventContentModel
    {
        public WEATDeviceStatusOnEventPumpStatusModel PumpStatus { get; set; }
    }

    public class WEATDeviceStatusOnEventPumpStatusModel
    {
        public string pumpNumber { get; set; }

        public string responseConditionType { get; set; }
    }

    public class WEATDeviceStatusResponseModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string sessionId { get; set; }

        public string siteId { get; set; }

        public string overallResult { get; set; }

        /// <summary>
        /// Content, and the PumpStatus list inside it, stay null until assigned, so readers must
        /// check both before walking the list.
        /// </summary>
        public WEATDeviceStatusContent Content { get; set; }
    }

    public class WEATDeviceStatusContent
    {
        public List<WEATDeviceStatusPumpStatus> PumpStatus { get; set; }
    }

    // a pump's status as WEATReservePumpResponseModel carries it
    public class WEATDeviceStatusPumpStatus : WEATPumpStatusModel
    {
    }

    public class WEATReconciliationRequestModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string timeStamp { get; set; }

        public string siteId { get; set; }
    }

    /// <summary>
    /// Unlike the device-status requests, this one also carries requestType, version, sender and
    /// timeStamp beside the identifiers.
    /// </summary>
    public class WEATPaymentSettlementRequestModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string sessionId { get; set; }

        public string timeStamp { get; set; }

        public string siteId { get; set; }

        public WEATPaymentSettlementContentModel Content { get; set; }
    }

    public class WEATPaymentSettlementContentModel
    {
        public WEATPaymentSettlementCardValuesModel CardValues { get; set; }

        public WEATPaymentSettlementTotalAmountModel TotalAmount { get; set; }

        /// <summary>
        /// SaleItem is a list despite its singular name, one entry per sold item, and is null until
        /// assigned.
        /// </summary>
        public List<WEATPaymentSettlementSaleItemModel> SaleItem { get; set; }
    }

    public class WEATPaymentSettlementCardValuesModel
    {
        public string paymentToken { get; set; }
    }

    // the total amount as WEATContentReservePumpModel carries it
    public class WEATPaymentSettlementTotalAmountModel : WEATTotalAmountModel
    {
    }

    public class WEATPaymentSettlementSaleItemModel
    {
        public string itemId { get; set; }

        public string pumpNumber { get; set; }

        public string indexOfFuelingProcess { get; set; }

        public string goodsGroupCode { get; set; }

        public string goodsGroupClearText { get; set; }

        /// <summary>
        /// These classes do no arithmetic and no check that amount matches unitPrice times
        /// quantity.
        /// </summary>
        public string amount { get; set; }

        public string unitOfMeasure { get; set; }

        public string unitPrice { get; set; }

        public string quantity { get; set; }
    }

    /// <summary>
    /// The response echoes only sessionId, with no requestId or siteId to match it to its request.
    /// </summary>
    public class WEATPaymentSettlementResponseModel
    {
        public string sessionId { get; set; }

        public WEATPaymentSettlementContentResponseModel Content { get; set; }
    }

    public class WEATPaymentSettlementContentResponseModel
    {
        /// <summary>
        /// CardValues here is WEATCardValuesModel, a different type from the token-only
        /// WEATPaymentSettlementCardValuesModel the request sends.
        /// </summary>
        public WEATCardValuesModel CardValues { get; set; }

        public WEATAuthorisationDetailsModel AuthorisationDetails { get; set; }

        public WEATPaymentSettlementTransactionReceiptResponseModel TransactionReceipt { get; set; }
    }

    public class WEATPaymentSettlementTransactionReceiptResponseModel
    {
        public List<WEATPaymentSettlementTransactionReceiptLineResponseModel> Textline { get; set; }
    }

    /// <summary>
    /// A response receipt line holds only alignment and text, fewer fields than TextlineModel in
    /// the receipt request.
    /// </summary>
    public class WEATPaymentSettlementTransactionReceiptLineResponseModel
    {
        public string alignment { get; set; }

        public string text { get; set; }
    }

    public class WEATReceiptRequestModel
    {
        public string requestType { get; set; }

        public string version { get; set; }

        public string sender { get; set; }

        public string requestId { get; set; }

        public string sessionId { get; set; }

        public string timeStamp { get; set; }

        public string siteId { get; set; }

        /// <summary>
        /// Reference holds a paymentToken, the same field name the settlement request carries in
        /// CardValues.
        /// </summary>
        public ReferenceModel Reference { get; set; }

        public ReceiptContentModel Content { get; set; }
    }

    public class ReferenceModel
    {
        public string paymentToken { get; set; }
    }

    public class ReceiptContentModel
    {
        public CustomerReceiptModel CustomerReceipt { get; set; }
    }

    public class CustomerReceiptModel
    {
        /// <summary>
        /// The only plain numeric field in the file; when left unset it is 0.
        /// </summary>
        public int lineWidth { get; set; }

        public List<TextlineModel> Textline { get; set; }
    }

    public class TextlineModel
    {
        public string alignment { get; set; }

        public string charstyle { get; set; }

        /// <summary>
        /// Height and width are strings here, not numbers.
        /// </summary>
        public string height { get; set; }

        public string width { get; set; }

        public string text { get; set; }
    }
}
