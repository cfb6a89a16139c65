/*
 * A pump identified by Guid, number and identifier, with its products. TerminalModel.Pumps nests
 * these pumps, and each pump nests ProductModel items.
 */
using System;
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class PumpModel
    {
        public Guid Guid { get; set; }
        public int PumpNumber { get; set; }
        public string PumpIdentifier { get; set; }
        public Guid TerminalGuid { get; set; }
        public List<ProductModel> Products { get; set; }
    }
}
