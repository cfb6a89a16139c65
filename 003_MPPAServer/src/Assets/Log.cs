/*
 * Exposes two named log4net loggers as static properties, one for the socket server and one for
 * the Web API server, each fetched once when the type initialises.
 */
using log4net;

namespace com.selvenex.services.mppa.core.Assets
{
    public class Log
    {
        private static readonly ILog _socketServerLogger = LogManager.GetLogger("SocketServerLogger");
        private static ILog _webAPIServerLogger = LogManager.GetLogger("WebAPIServerLogger");

        public static ILog Socket
        {
            get { return _socketServerLogger; }
        }
        public static ILog WebAPI
        {
            get { return _webAPIServerLogger; }
        }
    }
}
