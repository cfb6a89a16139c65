using System.Collections.Generic;
using System.Linq;

namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// This pool stores all the SMAs
    /// </summary>
    public class HuthSmaPool
    {
        /// <summary>
        /// Holds all the SMAs
        /// </summary>
        private static HashSet<HuthSma> _smaPool = new HashSet<HuthSma>();
       
        /// <summary>
        /// THe getter and the setter of the _smaPool
        /// </summary>
        private static HashSet<HuthSma> Pool
        {
            get { return _smaPool; }
            set { _smaPool = value; }
        }

        /// <summary>
        /// This method will insert inside the pool the new coming SMA
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        /// <returns></returns>
        public static bool Insert(string cardAcceptorID)
        {
            // Created before the lock and discarded when the ID is already present.
            var sma = new HuthSma(cardAcceptorID);
            var result = false;
            // Uniqueness is by CardAcceptorID, checked under the lock rather than by HashSet
            // equality. Returns false when an entry already exists for the ID.
            lock (_smaPool)
            {
                if (!_smaPool.Any(e => e.CardAcceptorID == cardAcceptorID))
                    result= _smaPool.Add(sma);
            }
            return result;
        }

        /// <summary>
        /// This method will remove from the pool the sma with the cardAcceptorId
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        public static void Remove(string cardAcceptorID)
        {
            lock (_smaPool)
            {
                // SingleOrDefault throws on duplicates; Insert's check under the same lock keeps
                // at most one entry per ID.
                HuthSma smaToRemove = _smaPool.Where(e => e.CardAcceptorID == cardAcceptorID).SingleOrDefault();
                if(smaToRemove != null)
                    _smaPool.Remove(smaToRemove);
            }
        }

        /// <summary>
        /// This method will get the SMA from the pool by cardAcceptorId
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        /// <returns></returns>
        public static HuthSma Get(string cardAcceptorID)
        {
            lock (_smaPool)
            {
                HuthSma result=_smaPool.Where(e => e.CardAcceptorID == cardAcceptorID).SingleOrDefault();
                return result;
            }
        }
    }
}
