/*
 * Finds a host by its Guid, or through a card layout whose HostGuid points to a host.
 */
using System;
using System.Linq;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;

namespace com.selvenex.services.mppa.businessLayer.Models.BusinessLogic
{
    public class HostClass
    {
        private UnitOfWork _unitOfWork;
        public HostClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }
        /// <summary>
        /// Fetch the host based on the Id
        /// </summary>
        public Host GetHost(Guid hostId)
        {
            // Returns null when no host has this Guid.
            var resultEntity = _unitOfWork.HostRepository.GetAll().Where(h => h.Guid == hostId).FirstOrDefault();
            return resultEntity;

        }
        /// <summary>
        /// Get the host for the card layout
        /// </summary>

        public Host GetHostForCard(Guid cardLayoutId)
        {
            // The layout must exist; when it is null, reading cardLayout.HostGuid in the next
            // query throws instead of returning null.
            var cardLayout = _unitOfWork.CardLayoutRepository.GetAll().Where(c => c.Guid == cardLayoutId).FirstOrDefault();
            var resultEntity = _unitOfWork.HostRepository.GetAll().Where(h => h.Guid == cardLayout.HostGuid).FirstOrDefault();
            return resultEntity;             
        }

        
    }
}
