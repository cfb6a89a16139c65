/*
 * Builds PumpModel views for every pump under every terminal of a station, each carrying the
 * pump's linked products as ProductModel entries. It reads pumps and products through navigation
 * properties from terminals found by station. The models are collected in memory, sorted by pump
 * number and returned as a queryable.
 */
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.selvenex.services.mppa.businessLayer
{
    public class PumpClass
    {
        private UnitOfWork _unitOfWork;

        public PumpClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }

        /// <summary>
        /// Any further query operators on the result run against the in-memory list, not the
        /// database.
        /// </summary>
        public IQueryable<PumpModel> FindPumpByStationGuid(Guid stationGuid)
        {
            var pumpModel = new List<PumpModel>();
            var terminals = _unitOfWork.TerminalRepository
                            .GetAll()
                            .Where(x => x.StationGuid == stationGuid);
            foreach (var ter in terminals)
            {
                foreach (var pump in ter.Pumps)
                {
                    var products = new List<ProductModel>();
                    var model = new PumpModel();
                    model.Guid = pump.Guid;
                    model.PumpIdentifier = pump.PumpIdentifier;
                    model.PumpNumber = pump.PumpNumber;
                    // A pump without a terminal gets Guid.Empty rather than null.
                    model.TerminalGuid = pump.TerminalGuid.HasValue? pump.TerminalGuid.Value : Guid.Empty;
                    foreach (var pumpProduct in pump.ProductPumpLinks)
                    {
                        var prod = new ProductModel();
                        // A null additional code becomes 0, matching
                        // ProductClass.GetProductByPump.
                        prod.AdditionalProductCode = pumpProduct.Product.AdditionalProductCode.HasValue ? pumpProduct.Product.AdditionalProductCode.Value : 0;
                        prod.AdditionalProductText = pumpProduct.Product.AdditionalProductInfo;
                        prod.ProductCode = pumpProduct.Product.ProductCode;
                        prod.UnitMeasure = pumpProduct.Product.UnitMeasure;
                        prod.UnitPrice = pumpProduct.Product.UnitPrice.ToString();

                        products.Add(prod);
                    }

                    model.Products = products;

                    pumpModel.Add(model);
                }
            }


            // OrderBy is stable. Pumps with the same number on different terminals, such as two
            // pumps numbered 1, stay in terminal enumeration order.
            return pumpModel
                .OrderBy(y => y.PumpNumber)
                .AsQueryable();
        }
    }
}
