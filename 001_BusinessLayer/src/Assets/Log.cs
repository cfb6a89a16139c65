/*
 * Holds three log4net loggers, one each for socket server, Web API and file import output, looked
 * up by name once when the class is first used. Static read-only properties hand them out, and
 * callers such as the business classes log through them.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using log4net;

namespace com.selvenex.services.mppa.businessLayer.Assets
{
    public class Log
    {
        
        /// <summary>
        /// The name passed to GetLogger is the key that log4net configuration uses to decide where
        /// this logger's output goes.
        /// </summary>
        private static readonly ILog _socketServerLogger = LogManager.GetLogger("SocketServerLogger");
        private static ILog _webAPIServerLogger = LogManager.GetLogger("WebAPIServerLogger");
        private static ILog _fileImportLogger = LogManager.GetLogger("FileImportLogger");
        #region "Properties"

        public static ILog Socket
        {
            get { return _socketServerLogger; }
        }

        public static ILog WebAPI
        {
            get { return _webAPIServerLogger; }
        }

        public static ILog FileImport
        {
            get { return _fileImportLogger; }
        }
#endregion
    }

}
