/*
 * Looks up fuel products for a terminal's pumps through a repository-based unit of work that is
 * built once per instance from the supplied context. Products are linked to pumps through
 * product-pump link records, so every pump-based lookup goes pump to link to product. Two methods
 * return the link-matched products as ProductModel view objects, and two others return the
 * matching Product entity, or null when no linked product has the requested code, additional code
 * and additional info.
 */
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.selvenex.services.mppa.businessLayer
{
    public class ProductClass
    {
        private UnitOfWork _unitOfWork;

        public ProductClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }

        public IQueryable<Product> GetProducts()
        {
            IQueryable<Product> _products = this._unitOfWork.ProductRepository.GetAll();
            return _products;
        }

        public Product GetProduct(Guid guid)
        {
            Product product = this._unitOfWork.ProductRepository.Find(guid);
            return product;
        }

        /// <summary>
        /// Walks every product and keeps those that at least one link for the given pump
        /// references, so the result follows the product query's order, not the link order. A null
        /// AdditionalProductCode becomes 0 in the model.
        /// </summary>
        public List<ProductModel> GetProductByPump(Guid pumpGuid)
        {
            var pumpProduct = this._unitOfWork.ProductPumpRepository.GetAll().Where(x => x.PumpGuid == pumpGuid);
            var products = this._unitOfWork.ProductRepository.GetAll();
            var result = new List<ProductModel>();
            foreach (var product in products)
            {
                if (pumpProduct.Any(x => x.ProductGuid == product.Guid))
                {
                    result.Add(new ProductModel
                    {
                        ProductCode = product.ProductCode,
                        UnitMeasure = product.UnitMeasure,
                        UnitPrice = product.UnitPrice.ToString(),
                        AdditionalProductCode = product.AdditionalProductCode == null ? 0 : product.AdditionalProductCode.Value,
                        AdditionalProductText = product.AdditionalProductInfo
                    });
                }
                
            }
            return result;
        }

        /// <summary>
        /// Takes the first pump on the terminal with the given number and returns the first linked
        /// product whose three fields all equal the arguments. AdditionalProductCode is compared as
        /// a nullable value, so a product with a null code never matches, even when 0 is passed,
        /// although GetProductByPump shows such a product as 0.
        /// </summary>
        public Product GetProductFromPump(Guid TerminalGuid, int PumpNumber, string ProductCode, double AdditionalProductCode, string AdditionalProductInfo)
        {
            var pump = _unitOfWork.PumpRepository.GetAll().Where(p => p.TerminalGuid == TerminalGuid && p.PumpNumber == PumpNumber).FirstOrDefault();
            if (pump != null)
            {
                var prodPumps = _unitOfWork.ProductPumpRepository.GetAll().Where(l => l.PumpGuid == pump.Guid);
                foreach (var prod in prodPumps)
                {
                    var product = _unitOfWork.ProductRepository.GetAll().Where(p => p.Guid == prod.ProductGuid).FirstOrDefault();
                    if (product.ProductCode == ProductCode && product.AdditionalProductCode == AdditionalProductCode && product.AdditionalProductInfo == AdditionalProductInfo)
                    {
                        return product;
                    }
                }
            }

            // Reached both when no pump matches and when the pump has no matching product.
            return null;
        }
        /// <summary>
        /// Same match as GetProductFromPump, but over every pump of the terminal. If two pumps
        /// carry matching products, the first pump the query yields decides which product is
        /// returned.
        /// </summary>
        public Product GetProduct(Guid TerminalGuid, string ProductCode, double AdditionalProductCode, string AdditionalProductInfo)
        { 
            var pumps = _unitOfWork.PumpRepository.GetAll().Where(p => p.TerminalGuid == TerminalGuid);
            foreach (var p in pumps)
            {
                if (p != null)
                {
                    var prodPumps = _unitOfWork.ProductPumpRepository.GetAll().Where(l => l.PumpGuid == p.Guid);
                    foreach (var prod in prodPumps)
                    {
                        var product = _unitOfWork.ProductRepository.GetAll().Where(pr => pr.Guid == prod.ProductGuid).FirstOrDefault();
                        if (product.ProductCode == ProductCode && product.AdditionalProductCode == AdditionalProductCode && product.AdditionalProductInfo == AdditionalProductInfo)
                        {
                            return product;
                        }
                    }
                }
            }
            return null;
        }

    }
}
