/*
 * Declares an empty model class with no properties or behavior.
 */
namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class ExternalLoginViewModel
    {
    }
}
