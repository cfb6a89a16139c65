/*
 * Names a function with a category and a nullable mobile flag; mandators get it through
 * MandatorFunction rows, whose set starts empty.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Function
    {
        public Function()
        {
            this.MandatorFunctions = new HashSet<MandatorFunction>();
        }
    
        public int Id { get; set; }
        public string FunctionName { get; set; }
        public Nullable<bool> IsMobileFunction { get; set; }
        public string Category { get; set; }
    
        public virtual ICollection<MandatorFunction> MandatorFunctions { get; set; }
    }
}
