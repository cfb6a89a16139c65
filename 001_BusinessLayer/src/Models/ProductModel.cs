/*
 * A product sold at a pump: code, unit measure and price, an additional code and text, and an
 * optional sequence.
 */
namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class ProductModel
    {
      public string ProductCode { get; set; }
      public string UnitMeasure { get; set; }
      /// <summary>
      /// UnitPrice is a string, so it must be parsed before any price calculation.
      /// </summary>
      public string UnitPrice { get; set; }
      public long AdditionalProductCode { get; set; }
      public string AdditionalProductText { get; set; }
      public int? Sequence { get; set; }
    }
}
