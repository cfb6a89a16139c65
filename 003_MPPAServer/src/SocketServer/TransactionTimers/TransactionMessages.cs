namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    /// <summary>
    /// The message a transaction timer waits for
    /// </summary>
    public enum TransactionMessages
    {
        CARD_FINANCIAL_ADVICE,
        RECEIPT
    }
}
