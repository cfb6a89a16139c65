/*
 * One printable receipt line with its position and character styling. It belongs to a transaction
 * through TransactionGuid by the navigation-plus-key convention.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class Receipt
    {
        public System.Guid Guid { get; set; }
        public Nullable<int> OrderNumber { get; set; }
        public Nullable<System.Guid> TransactionGuid { get; set; }
        public string TextLine { get; set; }
        public string Alignment { get; set; }
        /// <summary>
        /// Row, Column and CharSet are nullable, so a line may be saved without a position.
        /// </summary>
        public Nullable<int> Row { get; set; }
        public Nullable<int> Column { get; set; }
        public Nullable<int> CharSet { get; set; }
        public string Color { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string CharStyle1 { get; set; }
        public string CharStyle2 { get; set; }
        public string CharStyle3 { get; set; }
        public Nullable<bool> PaperCut { get; set; }

        public virtual Transaction Transaction { get; set; }
    }
}
