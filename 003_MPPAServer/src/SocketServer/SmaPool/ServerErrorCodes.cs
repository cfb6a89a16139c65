/*
 * Numeric codes that the server returns to clients. Members with an explicit value fix those
 * numbers, and each member without one takes the previous value plus one. Inserting or reordering
 * a member in the unnumbered run therefore renumbers every member after it.
 */
namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Error codes of the server, sent to the clients as (int) code
    /// </summary>
    public enum ServerErrorCodes
    {
        UserHasNoCard = 1001,
        TerminalNotFound = 1003,
        ErrorSendingRequestToSMA = 1005,
        ReservePumpError = 1006,
        PumpNumberParsingError = 1007,
        ErrorSavingResponseFromSMA = 1009,
        UnknownPumpServer = 1010,
        LoggedOutServer = 1011,
        SMANotFoundInSMAPool = 1013,
        ReservePumpWCFServiceError = 1016,
        AuthorizeCardPumpWCFServiceError = 1017,
        RequestAlreadyExists = 1021,
        /// <summary>
        /// An alias, not a new code: it has the same value, 1021, as RequestAlreadyExists. Because
        /// two names share that value, formatting 1021 with ToString can give either name.
        /// </summary>
        AlreadyHaveRequest = RequestAlreadyExists,
        AbortTransationByUserIdInProgress = 1022,
        /// <summary>
        /// Numbering continues from 1022, so this member is 1023, AbortTransationTimeout is 1024,
        /// and so on up to UserNotFound at 1035.
        /// </summary>
        AbortTransationOtherError,
        AbortTransationTimeout,
        AbortTransationWCFServiceError,
        AcquirePumpError,
        ClientPublicKeyInvalid,
        DatabaseActiveTransactionStatusNotStarted,
        LoadSystemError,
        MobileAuthError,
        RenewCertificateFailed,
        SMAFailure,
        ServiceUnavailable,
        UserHasNoActiveTransaction,
        UserNotFound
    }
}
