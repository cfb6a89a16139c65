namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Card entry method written into the card values
    /// </summary>
    public enum EntryMethodEnum
    {
        MPPA
    }
}
