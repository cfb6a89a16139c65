namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Codes returned to the mobile application; the number is in the name
    /// </summary>
    public static class HttpStatusCodes
    {
        public const int Error970 = 970;
        public const int Error972 = 972;
        public const int Error977 = 977;
        public const int Error978 = 978;
        public const int Error1024 = 1024;
        public const int Error1029 = 1029;
    }
}
