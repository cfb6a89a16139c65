/*
 * Describes a card layout of one card type, with group code, issuer, customer and number fields,
 * an optional host, a PreAuthAmount value and currency value and code. Its settings list the field
 * pieces with positions and lengths, and Cards lists the cards using it; both sets start empty.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class CardLayout
    {
        public CardLayout()
        {
            this.CardLayoutSettings = new HashSet<CardLayoutSetting>();
            this.Cards = new HashSet<Card>();
        }
    
        public System.Guid Guid { get; set; }
        public System.Guid CardTypesGuid { get; set; }
        public int Number { get; set; }
        public string Description { get; set; }
        public string GroupCode { get; set; }
        public string CardIssuer { get; set; }
        public string CardCustomer { get; set; }
        public string CardNumber { get; set; }
        /// <summary>
        /// HostGuid has no navigation property here, so loading the host takes a separate lookup by
        /// this Guid.
        /// </summary>
        public Nullable<System.Guid> HostGuid { get; set; }
        public Nullable<decimal> PreAuthAmount { get; set; }
        public string CurrencyValue { get; set; }
        public string CurrencyCode { get; set; }
    
        public virtual CardType CardType { get; set; }
        public virtual ICollection<CardLayoutSetting> CardLayoutSettings { get; set; }
        public virtual ICollection<Card> Cards { get; set; }
    }
}
