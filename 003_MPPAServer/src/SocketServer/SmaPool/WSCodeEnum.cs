namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Codes of the indoor reservation web service
    /// </summary>
    public enum WSCodeEnum
    {
        INDOOR_RESERVATION_DEFAULT,
        INDOOR_RESERVATION_STATION_FULL
    }
}
