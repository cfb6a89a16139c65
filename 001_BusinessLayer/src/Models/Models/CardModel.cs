/*
 * A card owned by a user and a mandator, with track, PAN and number data, validity dates, an
 * active flag and its layout. UniqueKeyForCard pairs a PAN with a group code.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace com.selvenex.services.mppa.businessLayer.Models.Models
{
    public class CardModel
    {
        /// <summary>
        /// [Key] makes Guid the primary key.
        /// </summary>
        [Key]
        public Guid Guid { get; set; }
        public string UserId { get; set; }

        public string Track { get; set; }
        public string PAN { get; set; }
        public string Number { get; set; }

        public Guid? CardSystemTypesID { get; set; }

        /// <summary>
        /// Both dates are nullable, so a card may have no release date or no expiry date.
        /// </summary>
        public DateTime? ReleaseDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public bool IsActive { get; set; }

        public Guid MandatorGuid { get; set; }
        public string MandatorName { get; set; }

        public CardLayoutModel CardLayout { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    /// <summary>
    /// Pairs a PAN with a GroupCode, the same field name that CardLayoutModel carries.
    /// </summary>
    public class UniqueKeyForCard
    {
        public string PAN { get; set; }
        public string GroupCode { get; set; }
    }
}
