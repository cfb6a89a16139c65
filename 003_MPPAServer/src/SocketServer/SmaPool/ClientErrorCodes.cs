namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Error codes sent to the client applications as (int) code
    /// </summary>
    public enum ClientErrorCodes
    {
        ErrorSendingRequestToSMA = 1005,
        LoggedOutSMA = 1011,
        SMANotFoundInSMAPool = 1013,
        Timeout = 1020,
        ErrorEncryptingPIN = 1024,
        ErrorSendingMessageToSMA,
        Exception,
        PSPFailCancelTransaction,
        TerminalOperationFailed,
        UserHasAnotherTransactionInProgress,
        UserHasNoActiveTransaction
    }
}
