using com.selvenex.services.mppa.core.Assets;
using log4net;

namespace com.selvenex.services.mppa.core.TWINT
{
    /// <summary>
    /// Gives the TWINT client its logger, the socket server logger the TWINT code writes to.
    /// </summary>
    public class LogHandler
    {
        private static readonly LogHandler _instance = new LogHandler();

        public static LogHandler Instance
        {
            get { return _instance; }
        }

        public ILog GetLogger()
        {
            // Every caller gets the socket server logger, so TWINT entries are mixed into that
            // log.
            return Log.Socket;
        }
    }
}
