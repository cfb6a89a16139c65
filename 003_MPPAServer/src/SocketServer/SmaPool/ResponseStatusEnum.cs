namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Status of a response to the clients
    /// </summary>
    public enum ResponseStatusEnum
    {
        success,
        failure,
        error
    }
}
