namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Pump identifiers sent by the site (SiteProductType.PumpIdentifier), also used as station type
    /// </summary>
    public enum PumpIdentifierEnum
    {
        Wash,
        WashBox,
        LNGStation,
        H2Station
    }
}
