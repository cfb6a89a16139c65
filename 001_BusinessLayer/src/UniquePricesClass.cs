/*
 * Reads a user's unique prices and their validity dates through a unit of work over a context that
 * this class creates itself. Each method returns a deferred query, so its filter runs only when
 * the result is enumerated, and that must happen while this instance's context is still alive.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using System;
using System.Linq;

namespace com.selvenex.services.mppa.businessLayer
{
    public class UniquePricesClass
    {
        private MPPAEntities _context;
        private UnitOfWork _unitOfWork;

        /// <summary>
        /// Unlike the other business classes, this one creates its own MPPAEntities context rather
        /// than taking one from the caller.
        /// </summary>
        public UniquePricesClass()
        {
            this._context = new MPPAEntities();
            this._unitOfWork = new UnitOfWork(_context);
        }     

        public IQueryable<UniquePrice> GetUserUniquePrices(string UserId)
        {
            var unique_prices = this._unitOfWork.UniquePriceRepository.GetAll().Where(x=>x.UserId == UserId);
           
            return unique_prices;
        }

        public IQueryable<ValidityDatePrice> GetValidityDateForPrice(Guid UniquePriceGuid)
        {
            var result = this._unitOfWork.ValidityDatePriceRepository.GetAll().Where(x => x.UniquePriceGuid == UniquePriceGuid);
            return result;
        }

        public IQueryable<UniquePrice> GetUniquePricebyUserAndProductCode(string UserId,string  productCode)
        {
            // productCode is compared with ArticleCode, and both conditions must match.
            var result = this._unitOfWork.UniquePriceRepository.GetAll().Where(x => x.UserId == UserId && x.ArticleCode == productCode);
            return result;
        }
    }
}
