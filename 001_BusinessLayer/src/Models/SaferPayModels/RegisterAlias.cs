/*
 * Holds one IdGenerator string, which AliasInsertRequest sends in its RegisterAlias property.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class RegisterAlias
    {
        public string IdGenerator { get; set; }
    }
}
