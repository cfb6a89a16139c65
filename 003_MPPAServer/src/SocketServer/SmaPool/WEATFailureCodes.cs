namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Failure codes of the WEAT requests, sent as (int) code
    /// </summary>
    public enum WEATFailureCodes
    {
        WEATErrorGeneratingMobileAuthMessage,
        WEATSiteIDHasNoActiveTransaction,
        WEATTerminalWorkStationIDNotFound
    }
}
