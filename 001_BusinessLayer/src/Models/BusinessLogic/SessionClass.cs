/*
 * Queries the session table through a UnitOfWork on the caller's context. It returns all sessions,
 * a user's sessions newest first, the user's first session that has a DeviceIMEI, and whether that
 * same session is marked as PSP.
 */
using System.Linq;
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;

namespace com.selvenex.services.mppa.businessLayer.Models.BusinessLogic
{
    public class SessionClass
    {
        private UnitOfWork _unitOfWork;

        public SessionClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }
        /// <summary>
        /// Fetch all the user sessions
        /// </summary>
        public IQueryable<Session> GetSessionsEnumerable()
        {
            var entity = _unitOfWork.SessionsRepository.GetAll();
            return entity.AsQueryable();
        }
        /// <summary>
        /// Get the sessions for the user sorted by creation time descending
        /// </summary>
        public IQueryable<Session> GetSessionsForUser(string userId)
        {
            // Sorted by CreationTime descending, so the first element is the most recent session.
            var entity = _unitOfWork.SessionsRepository.GetAll().Where(x => x.UserGuid == userId).OrderByDescending(y => y.CreationTime);
            return entity;
        }

        public Session GetUserMobileSession(string userId)
        {
            // Only sessions with a DeviceIMEI count as mobile; with several, FirstOrDefault picks
            // one without any ordering.
            var entity = _unitOfWork.SessionsRepository.GetAll().Where(x => x.UserGuid == userId && x.DeviceIMEI != null).FirstOrDefault();
            return entity;
        }

        public bool IsPSPSession(string userId)
        {
            var user = _unitOfWork.SessionsRepository.GetAll().Where(x => x.UserGuid == userId && x.DeviceIMEI != null).FirstOrDefault();
            // False when the user has no session with a DeviceIMEI or when IsPSP is null;
            // otherwise the stored value.
            return (user != null ? (user.IsPSP != null ? (bool)user.IsPSP : false) : false);
        }
    }
}
