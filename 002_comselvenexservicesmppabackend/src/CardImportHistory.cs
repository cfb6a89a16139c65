/*
 * Logs one card import run for a mandator, with its date, status, file name and error message.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class CardImportHistory
    {
        public System.Guid Guid { get; set; }
        public System.Guid MandatorGuid { get; set; }
        public System.DateTime Date { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// The counts in this class are strings, not ints, so summing or comparing them needs
        /// parsing first, for example int.Parse on each value.
        /// </summary>
        public string NumberOfCardsImported { get; set; }
        public string FileName { get; set; }
        public string NumbersOfCardsUpdated { get; set; }
        public string ErrorMessage { get; set; }
        public string NumberOfExceptions { get; set; }
        public string NumberOfExistingCards { get; set; }
    
        public virtual Mandator Mandator { get; set; }
    }
}
