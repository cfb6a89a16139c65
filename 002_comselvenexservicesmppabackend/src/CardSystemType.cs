/*
 * Names a card system type by number and description, records who last changed it and when, and
 * lists the cards using it, starting with an empty set.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class CardSystemType
    {
        public CardSystemType()
        {
            this.Cards = new HashSet<Card>();
        }
    
        public System.Guid Guid { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public Nullable<System.DateTime> LastChangedDateTime { get; set; }
        public string LastChangedByUser { get; set; }
    
        public virtual ICollection<Card> Cards { get; set; }
    }
}
