/*
 * Describes a card layout tied to a card type, with its group code, issuer, customer and number
 * details and an ordered list of settings. Each CardLayoutSettingsModel points back to its layout
 * through CardLayoutsGuid, and both layouts and settings carry their own Order value.
 */
using System;
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models.Models
{
    public class CardLayoutModel
    {
        public Guid CardTypeGuid { get; set; }
        public string CardTypeDescription { get; set; }
        public Guid CardLayoutGuid { get; set; }
        public int Number { get; set; }
        public string CardLayoutDescription { get; set; }
        public string GroupCode { get; set; }
        public string CardIssuer { get; set; }
        public string CardCustomer { get; set; }
        public string CardNumber { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// This list is a reference type, so it is null until it is assigned or loaded.
        /// </summary>
        public List<CardLayoutSettingsModel> CardSettingsList { get; set; }
    }

    public class CardLayoutSettingsModel
    {
        public Guid Guid { get; set; }
        public Guid CardLayoutsGuid { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Position and Length are nullable bytes, so each one is either absent or in the range 0
        /// to 255.
        /// </summary>
        public byte? Position { get; set; }
        public byte? Length { get; set; }
        public int Order { get; set; }
    }
}
