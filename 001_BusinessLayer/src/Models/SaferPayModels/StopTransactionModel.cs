/*
 * Notification holding a single notify URL.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Notification
    {
        public string NotifyUrl { get; set; }
    }
} 
