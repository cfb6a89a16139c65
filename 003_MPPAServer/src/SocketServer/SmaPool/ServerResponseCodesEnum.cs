namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Response codes of the server (sent as GetHashCode(), i.e. the numeric value)
    /// </summary>
    public enum ServerResponseCodesEnum
    {
        AuthorizeCardUnexpectedWCFException,
        FleetNetConnectionUnsuccessful,
        InvalidPin,
        ReserveUnexpectedWCFException,
        StartPaymentWSFailed,
        StartTransactionCeWFailed
    }
}
