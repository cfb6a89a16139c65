namespace com.selvenex.services.mppa.core.Enums
{
    /// <summary>
    /// General error codes of the server, sent as (int) code
    /// </summary>
    public enum GeneralServerErrorCode
    {
        /// <summary>
        /// Sent as its int value 0, so members added above it renumber it.
        /// </summary>
        AboveSiteAuthError
    }
}
