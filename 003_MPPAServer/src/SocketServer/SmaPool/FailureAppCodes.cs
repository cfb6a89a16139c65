namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Failure codes of the application, looked up by value to describe a response code.
    /// The code names none of its members.
    /// </summary>
    public enum FailureAppCodes
    {
    }
}
