/*
 * Holds one user account: login and contact data, lockout counters, registration and
 * password-reset values, and the owning mandator by MandatorGuid. Eleven collections tie the user
 * to claims, external logins, favorite stations, card links, payment and ordinary transactions,
 * sessions, three kinds of transaction status rows and roles. The constructor fills each of these
 * collections with an empty set, so code working on a new user can add to them at once.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class AspNetUser
    {
        /// <summary>
        /// The non-null guarantee covers only the object as constructed; assigning a collection
        /// through its setter later can replace or clear it.
        /// </summary>
        public AspNetUser()
        {
            this.AspNetUserClaims = new HashSet<AspNetUserClaim>();
            this.AspNetUserLogins = new HashSet<AspNetUserLogin>();
            this.FavoriteStations = new HashSet<FavoriteStation>();
            this.TransactionActiveStatus = new HashSet<TransactionActiveStatu>();
            this.AspNetUsers_Cards = new HashSet<AspNetUsers_Cards>();
            this.PaymentTransactions = new HashSet<PaymentTransaction>();
            this.Sessions = new HashSet<Session>();
            this.Transactions = new HashSet<Transaction>();
            this.TransactionCompletedStatus = new HashSet<TransactionCompletedStatu>();
            this.TransactionNotFinalizedStatus = new HashSet<TransactionNotFinalizedStatu>();
            this.AspNetRoles = new HashSet<AspNetRole>();
        }
    
        public string Id { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public bool TwoFactorEnabled { get; set; }
        /// <summary>
        /// Nullable, so a user with no stored lockout end keeps null here rather than a default
        /// date.
        /// </summary>
        public Nullable<System.DateTime> LockoutEndDateUtc { get; set; }
        public bool LockoutEnabled { get; set; }
        /// <summary>
        /// A plain int, so a user created with new starts at 0 failed attempts.
        /// </summary>
        public int AccessFailedCount { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// MandatorGuid is required and has no navigation property here, so reaching the Mandator
        /// object takes a separate lookup by this Guid.
        /// </summary>
        public System.Guid MandatorGuid { get; set; }
        public Nullable<System.Guid> DefaultLanguageGuid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool HasMobileAccess { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Nullable flags like this one have three states, so code testing them must decide how
        /// null counts, for example with GetValueOrDefault(), which turns null into false.
        /// </summary>
        public Nullable<bool> PendingRegistration { get; set; }
        public Nullable<System.DateTime> RegistrationTime { get; set; }
        public Nullable<System.DateTime> LastLogin { get; set; }
        /// <summary>
        /// A stored count kept apart from the AspNetUsers_Cards collection; nothing in this class
        /// keeps the two equal.
        /// </summary>
        public Nullable<int> NumberOfCards { get; set; }
        /// <summary>
        /// Both values are nullable and sit beside AccessFailedCount; null in either means no value
        /// was recorded.
        /// </summary>
        public Nullable<System.DateTime> LastAccessFailedDateUtc { get; set; }
        public Nullable<int> NumberOfSecondsLockedOut { get; set; }
        public string ForgotPasswordCode { get; set; }
        /// <summary>
        /// ForgotPasswordCode and this expiration are separate properties, so code checking a reset
        /// code must read both.
        /// </summary>
        public Nullable<System.DateTime> ForgotPasswordExpiration { get; set; }
        public Nullable<bool> IsPSP { get; set; }
        public string CardNumber { get; set; }
        public Nullable<bool> AllowNotifications { get; set; }
        public Nullable<System.DateTime> LastNewsCheck { get; set; }
        public bool AutomaticLinking { get; set; }
        public string AdditionalInfo { get; set; }
    
        public virtual ICollection<AspNetUserClaim> AspNetUserClaims { get; set; }
        public virtual ICollection<AspNetUserLogin> AspNetUserLogins { get; set; }
        public virtual ICollection<FavoriteStation> FavoriteStations { get; set; }
        public virtual ICollection<TransactionActiveStatu> TransactionActiveStatus { get; set; }
        /// <summary>
        /// Cards are reached through these link rows, each carrying its own IsDefault flag, not
        /// through a direct Card collection.
        /// </summary>
        public virtual ICollection<AspNetUsers_Cards> AspNetUsers_Cards { get; set; }
        public virtual ICollection<PaymentTransaction> PaymentTransactions { get; set; }
        public virtual ICollection<Session> Sessions { get; set; }
        public virtual ICollection<Transaction> Transactions { get; set; }
        public virtual ICollection<TransactionCompletedStatu> TransactionCompletedStatus { get; set; }
        public virtual ICollection<TransactionNotFinalizedStatu> TransactionNotFinalizedStatus { get; set; }
        public virtual ICollection<AspNetRole> AspNetRoles { get; set; }
    }
}
