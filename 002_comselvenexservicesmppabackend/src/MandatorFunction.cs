/*
 * Grants one function to one mandator by int FunctionId and MandatorGuid, both nullable, with
 * navigation properties to each.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class MandatorFunction
    {
        public int Id { get; set; }
        public Nullable<int> FunctionId { get; set; }
        public Nullable<System.Guid> MandatorGuid { get; set; }
    
        public virtual Function Function { get; set; }
        public virtual Mandator Mandator { get; set; }
    }
}
