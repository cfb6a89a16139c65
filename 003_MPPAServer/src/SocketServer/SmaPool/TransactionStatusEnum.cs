/*
 * The stages of an active transaction. No member has an explicit value, so they are numbered from
 * 0 in the order listed: WAITING_FOR_RESERVEPUMP_RESPONSE is 0 and BLIK_ABORTED is 18. Moving a
 * member changes its number.
 */
namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Status of an active transaction (TransactionActiveStatu.Status holds its name)
    /// </summary>
    public enum TransactionStatusEnum
    {
        WAITING_FOR_RESERVEPUMP_RESPONSE,
        PUMP_RESERVED,
        INDOOR_RESERVED,
        WAITING_FOR_MOBILEAUTH_RESPONSE,
        WAITING_FOR_MILEAGEAUTH_RESPONSE,
        WAITING_FOR_CARD_TRANSACTION,
        WAITING_FOR_INDOOR_AUTH,
        WAITING_FOR_POST_PAYMENT,
        WAITING_FOR_POST_PAYMENT_AUTH,
        STARTED,
        TRIGGER_PULLED,
        COMPLETED,
        WAITING_FOR_RECEIPT,
        RECEIPT_RECEIVED,
        SUCCEEDED,
        ABORTED,
        FLEET_ABORTED,
        BLIK_SUCCEEDED,
        BLIK_ABORTED
    }
}
