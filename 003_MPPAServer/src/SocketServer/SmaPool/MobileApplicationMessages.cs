namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Message codes sent to the mobile application as (int) code
    /// </summary>
    public enum MobileApplicationMessages
    {
        Configuration,
        EncryptionDecryptionError,
        ErrorInProcessingOnlinePayment,
        PumpNotReserved,
        Timeout
    }
}
