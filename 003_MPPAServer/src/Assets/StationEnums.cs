namespace com.selvenex.services.mppa.core.Assets
{
    /// <summary>
    /// Station type written to Station.StationType
    /// </summary>
    public enum StationTypeEnum
    {
        /// <summary>
        /// Members are stored on Station records, so existing members should keep their names.
        /// </summary>
        ChargingStation,
        MixtStation
    }

    /// <summary>
    /// Station protocol written to Station.Protocol
    /// </summary>
    public enum StationProtocolEnum
    {
        /// <summary>
        /// The only protocol defined; its value is written to Station.Protocol.
        /// </summary>
        OCHP
    }
}
