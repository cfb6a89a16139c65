/*
 * Options holding one flag, PreAuth, which is false unless it is set.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Options
    {
        public bool PreAuth { get; set; }
    }
}
