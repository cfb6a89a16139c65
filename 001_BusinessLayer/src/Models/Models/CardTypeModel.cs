/*
 * Minimal card type: a Guid and a description.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models.Models
{
    public class CardTypeModel
    {
        public Guid Guid { get; set; }
        public string Description { get; set; }
    }
}
