/*
 * Exposes the country table as a query, through a UnitOfWork built on the caller's context.
 */
using System.Linq;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;

namespace com.selvenex.services.mppa.businessLayer.Models.BusinessLogic
{
    public class CountryClass
    {
        private UnitOfWork _unitOfWork;

        public CountryClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }
        /// <summary>
        /// Get the Countries
        /// </summary>
        public IQueryable<Country> GetCountries()
        {
            // The query is returned unexecuted, so callers can add filters before it runs.
            var countries = _unitOfWork.CountryRepository.GetAll();
            return countries;
        }
    }
}
