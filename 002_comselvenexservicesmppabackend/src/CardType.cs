/*
 * A card type with a description; CardLayouts lists the layouts of this type and starts as an
 * empty set.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class CardType
    {
        public CardType()
        {
            this.CardLayouts = new HashSet<CardLayout>();
        }
    
        public System.Guid Guid { get; set; }
        public string Description { get; set; }
    
        public virtual ICollection<CardLayout> CardLayouts { get; set; }
    }
}
