/*
 * Records one card import run for a mandator: when it ran, its status, the file name and how many
 * cards were imported.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace com.selvenex.services.mppa.businessLayer.Models.Models
{
    public class CardImportHistoryModel
    {
        /// <summary>
        /// [Key] marks Guid as the primary key for DataAnnotations-aware frameworks.
        /// </summary>
        [Key]
        public Guid Guid { get; set; }
        public Guid MandatorGuid { get; set; }
        public string MandatorName { get; set; }
        public DateTime Date { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// The count is stored as a string, so totals must be parsed before they can be summed.
        /// </summary>
        public string NumberOfCardsImported { get; set; }
        public string FileName{ get; set; }
    }
}
