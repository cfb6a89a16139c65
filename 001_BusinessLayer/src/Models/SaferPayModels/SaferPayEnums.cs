/*
 * Lists the id generation modes, grouped under the SafePayTokenizer region.
 */
namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    #region SafePayTokenizer

    public enum IdGeneratorEnum
    {
        MANUAL,
        RANDOM,
        RANDOM_UNIQUE,
        UPPERCASE
    }

    #endregion
}
