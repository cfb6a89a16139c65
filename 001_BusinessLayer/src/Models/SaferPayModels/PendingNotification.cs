/*
 * Holds a single notify URL string.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class PendingNotification
    {
        public string NotifyUrl { get; set; }
    }
}
