/*
 * Small station value models: selectable functions with validated names, plus name-only articles
 * and services.
 */
using System.ComponentModel.DataAnnotations;

namespace com.selvenex.services.mppa.businessLayer.Models.Models
{
    public class FunctionModel
    {
        public int Id { get; set; }

        /// <summary>
        /// Name fails validation if it is longer than 6 characters or if it contains '&lt;'
        /// followed later by '&gt;'. For example, "ab&lt;c&gt;" is rejected, while "a&lt;b" passes.
        /// </summary>
        [MaxLength(6, ErrorMessage = "Code is too long.")]
        [RegularExpression(@"^((?!<.*>).)*$", ErrorMessage = "No HTML allowed!")]
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public bool IsMobile { get; set; }
    }

    public class ArticleModel
    {
        public string Name { get; set; }
    }

    public class ServicesModel
    {
        public string Name { get; set; }
    }
}
