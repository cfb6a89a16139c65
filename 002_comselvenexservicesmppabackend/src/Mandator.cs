/*
 * Holds a mandator: name, address, country, contact data and active flag, plus settings such as
 * mail templates, SMTP server data, API credentials, currency and tax values, import flags and
 * several intervals. It owns card import histories, cards and function links, each starting as an
 * empty set, and points to its Country by CountryGuid. Most settings are free strings or nullable
 * numbers, so a missing value arrives as null.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    using System.Collections.Generic;
    
    public partial class Mandator
    {
        public Mandator()
        {
            this.CardImportHistories = new HashSet<CardImportHistory>();
            this.Cards = new HashSet<Card>();
            this.MandatorFunctions = new HashSet<MandatorFunction>();
        }
    
        public System.Guid Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Nullable, so an unset interval is null rather than 0.
        /// </summary>
        public Nullable<int> HBInterval { get; set; }
        /// <summary>
        /// NumberOfDecimals is a string, so using it to round needs parsing first, for example "2"
        /// parsed to 2 for Math.Round.
        /// </summary>
        public string NumberOfDecimals { get; set; }
        public string CardImportServerPath { get; set; }
        public bool IsActive { get; set; }
        public System.Guid CountryGuid { get; set; }
        /// <summary>
        /// A non-nullable int, so a mandator created with new starts it at 0.
        /// </summary>
        public int LastMessageRequestID { get; set; }
        /// <summary>
        /// Subject and body pairs for three kinds of mail are stored as plain strings on the
        /// mandator.
        /// </summary>
        public string ChangePasswordEmailBody { get; set; }
        public string ChangePasswordEmailSubject { get; set; }
        public string RegisterUserEmailBody { get; set; }
        public string RegisterUserEmailSubject { get; set; }
        public string RegistrationInProcessEmailSubject { get; set; }
        public string RegistrationInProcessEmailBody { get; set; }
        public string MobileApplicationId { get; set; }
        public string SmtpSender { get; set; }
        public string SmtpHost { get; set; }
        /// <summary>
        /// SmtpPort is a non-nullable int, so a mandator created in code starts with port 0 until
        /// set.
        /// </summary>
        public int SmtpPort { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }
        public string ContactEmail { get; set; }
        public string ShortName { get; set; }
        public string APIurl { get; set; }
        public string CustomerId { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public string APIusername { get; set; }
        public string APIpassword { get; set; }
        /// <summary>
        /// Four currency strings exist on this class (CurrencyCode, Currency, ThirdPartyCurrency,
        /// MandatorCurrency); nothing here keeps them consistent.
        /// </summary>
        public string CurrencyCode { get; set; }
        public Nullable<bool> IsImport { get; set; }
        public Nullable<System.DateTime> ImportDate { get; set; }
        public string Currency { get; set; }
        public string RegistrationUsername { get; set; }
        public string APIusernameBlik { get; set; }
        public string APIpasswordBlik { get; set; }
        public string ApplicationName { get; set; }
        public string MandatorLogo { get; set; }
        public string ThirdPartyCurrency { get; set; }
        /// <summary>
        /// A nullable decimal, so code applying tax must handle null before multiplying.
        /// </summary>
        public Nullable<decimal> TaxPercentage { get; set; }
        public Nullable<bool> IsStationsImport { get; set; }
        public string HubjectContractId { get; set; }
        public string SupportEmails { get; set; }
        public Nullable<int> ReserveStationDistance { get; set; }
        public Nullable<decimal> DecreasingAmount { get; set; }
        public string AssignUsersTimer { get; set; }
        public string MandatorCurrency { get; set; }
        /// <summary>
        /// ElectricalOperatorIds holds several ids in one string, so readers must split it.
        /// </summary>
        public string ElectricalOperatorIds { get; set; }
        public string MerchantLogo { get; set; }
        public string TwintServiceAgentID { get; set; }
        public Nullable<int> WEATInterval { get; set; }
        public Nullable<decimal> TwintPreAmount { get; set; }
    
        public virtual ICollection<CardImportHistory> CardImportHistories { get; set; }
        public virtual ICollection<Card> Cards { get; set; }
        public virtual Country Country { get; set; }
        public virtual ICollection<MandatorFunction> MandatorFunctions { get; set; }
    }
}
