/*
 * A card system type with a description and a number, plus optional audit fields for the last
 * change.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace com.selvenex.services.mppa.businessLayer.Models.Models
{
    public class CardSystemTypeModel
    {
        /// <summary>
        /// [Key] marks Guid as the primary key.
        /// </summary>
        [Key]
        public Guid Guid { get; set; }
        public string Description { get; set; }
        public string Number { get; set; }
        public DateTime? LastChangedDateTime { get; set; }
        public string LastChangedByUser { get; set; }        
    }
}
