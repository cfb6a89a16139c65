/*
 * Works with the card table through a UnitOfWork built on the caller's context. It lists all
 * cards, resolves which card a user should pay with, and stores a new mileage on a card.
 * GetCardForUser goes from the user's card links to the card row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;

namespace com.selvenex.services.mppa.businessLayer.Models.BusinessLogic
{
    public class CardClass
    {
        private UnitOfWork _unitOfWork;


        public CardClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }
        /// <summary>
        /// Get All cards from cards table
        /// </summary>
        public IQueryable<Card> GetCardsEnumerable()
        {
            var cards = _unitOfWork.CardRepository.GetAll();
            return cards.AsQueryable();
        }


        /// <summary>
        /// Get the Default card for the user
        /// </summary>
        public Card GetCardForUser(string UserId)
        {
            // UserId must match a user; if it does not, user is null and the next line throws.
            var user = _unitOfWork.UserRepository.GetAll().Where(u => u.Id == UserId).FirstOrDefault();
            // The link marked IsDefault wins; without one the first linked card is used.
            var usercard = user.AspNetUsers_Cards.Where(c => c.IsDefault).FirstOrDefault();
            if (usercard == null)
            {
                usercard = user.AspNetUsers_Cards.FirstOrDefault();
            }
            // A user with no linked cards gets an empty new Card, not null; if a link exists but
            // no card has its Guid, the result is null.
            var entity = new Card();
            if (usercard != null)
            {
                entity = _unitOfWork.CardRepository.GetAll().Where(c => c.Guid == usercard.CardGuid).FirstOrDefault();
            }
            return entity;
        }

        /// <summary>
        /// Update the card mileage for the last transaction
        /// </summary>
        public void UpdateCardMileage(Guid cardGuid, int mileage)
        {
            // The lookup sits outside the try, so an unknown cardGuid leaves entity null and the
            // assignment throws to the caller; only Save errors are caught and logged.
            var entity = _unitOfWork.CardRepository.GetAll().Where(c => c.Guid == cardGuid).FirstOrDefault();
            entity.Mileage = mileage;
            try
            {
                _unitOfWork.Save();
            }
            catch (Exception e)
            {
                Log.Socket.Error(e);
            }
            

        }

    }
}
