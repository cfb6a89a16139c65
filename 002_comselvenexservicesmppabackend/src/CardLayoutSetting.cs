/*
 * Describes one field piece of a card layout by position and length, both nullable bytes limited
 * to 0 through 255.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class CardLayoutSetting
    {
        public System.Guid Guid { get; set; }
        public Nullable<System.Guid> CardLayoutsGuid { get; set; }
        public string Description { get; set; }
        public Nullable<byte> Position { get; set; }
        public Nullable<byte> Length { get; set; }
    
        public virtual CardLayout CardLayout { get; set; }
    }
}
