/*
 * Represents a card owned by a mandator, with track and number data, release and expiry dates, an
 * active flag, mileage and PIN request flags, and optional links to a layout and a card system
 * type. Users reach a card through AspNetUsers_Cards rows, while transactions and active status
 * rows point back to it. The constructor starts those three collections empty so items can be
 * added without a null check.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Card
    {
        public Card()
        {
            this.AspNetUsers_Cards = new HashSet<AspNetUsers_Cards>();
            this.Transactions = new HashSet<Transaction>();
            this.TransactionActiveStatus = new HashSet<TransactionActiveStatu>();
        }
    
        public System.Guid Guid { get; set; }
        public System.Guid MandatorGuid { get; set; }
        public Nullable<System.Guid> CardLayoutGuid { get; set; }
        public string Track { get; set; }
        public string PAN { get; set; }
        public string Number { get; set; }
        public Nullable<System.Guid> CardSystemTypesID { get; set; }
        public Nullable<System.DateTime> ReleaseDate { get; set; }
        public Nullable<System.DateTime> ExpiryDate { get; set; }
        public bool IsActive { get; set; }
        public bool RequestMileage { get; set; }
        public bool RequestPIN { get; set; }
        /// <summary>
        /// Nullable, so a card with no recorded mileage keeps null rather than zero.
        /// </summary>
        public Nullable<decimal> Mileage { get; set; }
        /// <summary>
        /// IMEIGuid and VINGuid are plain nullable Guids with no navigation property here, so the
        /// referenced rows need a separate lookup.
        /// </summary>
        public Nullable<System.Guid> IMEIGuid { get; set; }
        public Nullable<System.Guid> VINGuid { get; set; }
        public string CardCustomerNumber { get; set; }
        public string VehicleLicensePlate { get; set; }
        public string EvcoId { get; set; }
        public string ContractId { get; set; }
    
        public virtual ICollection<AspNetUsers_Cards> AspNetUsers_Cards { get; set; }
        public virtual CardLayout CardLayout { get; set; }
        public virtual ICollection<Transaction> Transactions { get; set; }
        public virtual ICollection<TransactionActiveStatu> TransactionActiveStatus { get; set; }
        public virtual CardSystemType CardSystemType { get; set; }
        public virtual Mandator Mandator { get; set; }
    }
}
