/*
 * A language with code and name; IsActive is nullable, so null is neither active nor inactive.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class Language
    {
        public System.Guid Guid { get; set; }
        public Nullable<bool> IsActive { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
