/*
 * Reads and deletes a user's stored card aliases through one UnitOfWork built from the given
 * context. Every lookup matches UserId as a string, comparing the stored value with the Guid's
 * ToString form.
 */
using System;
using System.Linq;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using com.selvenex.services.mppa.datamodel;
using System.Data.Entity.Spatial;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.businessLayer.Assets;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class CardAliasClass
    {
       

		#region  Class constructor and other declarations.

        private UnitOfWork _unitOfWork;

        public CardAliasClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }

        #endregion

        /// <summary>
        /// Returns a deferred query that runs only when the caller enumerates it, still through
        /// this instance's unit of work.
        /// </summary>
        public IQueryable<datamodel.CardAlia> GetCardAliasByUserId(Guid UserId)
        {
            var CardAlias = _unitOfWork.CardAliasRepository.GetAll().Where(x => x.UserId == UserId.ToString());
            return CardAlias;
        }

        public datamodel.CardAlia GetCardAliasByAliasId(string AliasId , Guid UserId)
        {
            var CardAlias = _unitOfWork.CardAliasRepository.GetAll().Where(x => x.AliasId == AliasId && x.UserId == UserId.ToString()).FirstOrDefault();
            return CardAlias;
        }

        /// <summary>
        /// UserId arrives already as a string here. A missing alias is a silent no-op, and any
        /// failure is written to the console and the log but not rethrown, so the caller cannot
        /// tell a failed delete from a successful one.
        /// </summary>
        public void DeleteAlias(string UserId, string CardAlias)
        {
            try
            {
                var cardalias = _unitOfWork.CardAliasRepository.GetAll().Where(x => x.UserId == UserId.ToString() && x.AliasId== CardAlias).FirstOrDefault();
                if(cardalias!=null)
                {
                    _unitOfWork.CardAliasRepository.Delete(cardalias);
                    _unitOfWork.Save();
                }
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error deleting the alias. "+ex.Message);
                Log.Socket.Error("Error deleting the alias. " + ex.Message);
            }
        }
        
        /// <summary>
        /// Returns the first alias flagged IsDefault, with no ordering applied, so which one comes
        /// back is not fixed if several are flagged. Returns null if none is flagged.
        /// </summary>
        public datamodel.CardAlia GetDefaultCardForUser(Guid UserId)
        {
            var defaultCard = _unitOfWork.CardAliasRepository.GetAll().Where(x => x.UserId == UserId.ToString() && x.IsDefault == true).FirstOrDefault();
            return defaultCard;
        }
    }
}
