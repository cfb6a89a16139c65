/*
 * Adds, lists, edits and deletes card types, whose only stored data beyond the Guid is
 * Description, through a UnitOfWork built over the context given to the constructor. Each write
 * stages a change, then calls Save inside a try and reports the outcome as a JObject with string
 * fields "success", "message" and "exception". Failures are not rethrown but logged to Log.Socket
 * under a dashed separator.
 */
using com.selvenex.services.mppa.datamodel;
using System;
using System.Collections.Generic;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using Newtonsoft.Json.Linq;
using com.selvenex.services.mppa.businessLayer.Assets;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class CardTypeClass
    {
        /// <summary>
        /// One unit of work per instance, reused by every method, so staging and saving within a
        /// call happen on the same object.
        /// </summary>
        private UnitOfWork _unitOfWork;

        public CardTypeClass(MPPAEntities _context)
        {
            this._unitOfWork = new UnitOfWork(_context);
        }

        /// <summary>
        /// Copies Guid and Description of every entity from GetAll into a new list. An empty table
        /// yields an empty list.
        /// </summary>
        public List<CardTypeModel> GetCardTypes()
        {
            var cardTypes = this._unitOfWork.CardTypeRepository.GetAll();

            List<CardTypeModel> CardTypes = new List<CardTypeModel>();

            foreach(var cardType in cardTypes)
            {
                CardTypeModel listCardTypes = new CardTypeModel();

                listCardTypes.Guid = cardType.Guid;
                listCardTypes.Description = cardType.Description;

                CardTypes.Add(listCardTypes);
            }

            return CardTypes;
        }

        public JObject AddCardType(CardTypeModel cardTypeModel)
        {
            var cardType = new CardType();
            // The Guid is generated here and never taken from the model, so repeated adds create
            // separate rows.
            cardType.Guid = Guid.NewGuid();
            cardType.Description = cardTypeModel.Description;

            this._unitOfWork.CardTypeRepository.Add(cardType);

            JObject json = new JObject();

            try
            {
                // If Save throws, the catch below reports "already exists" for any cause. The
                // exception field holds the full exception.ToString() text, so callers must read
                // it to tell a duplicate from another error.
                this._unitOfWork.Save();
                json.Add(new JProperty("success", "true"));
                json.Add(new JProperty("message", "The cardType has been successfully added."));
                json.Add(new JProperty("exception", ""));
                return json;
            }
            catch (Exception exception)
            {
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "The card type already exists."));
                json.Add(new JProperty("exception", exception.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardType/AddCardType");
                Log.Socket.Error("The card type already exists.");
                Log.Socket.Error("Message:" + exception.Message);
                // Convert.ToString turns a null inner exception into an empty string, so logging
                // never fails for lack of one.
                Log.Socket.Error("Inner Exception:" + Convert.ToString(exception.InnerException));
                return json;
            }
        }

        public JObject EditCardType (CardTypeModel cardTypeModel)
        {
            // Loads by the model's Guid, and only Description is overwritten. Save below writes
            // the change, and its failure becomes a false reply.
            var cardType = this._unitOfWork.CardTypeRepository.Find(cardTypeModel.Guid);

            cardType.Description = cardTypeModel.Description;
            JObject json = new JObject();
            try
            {
                this._unitOfWork.Save();
                json.Add(new JProperty("success", "true"));
                json.Add(new JProperty("message", "The card type has been successfully edited"));
                json.Add(new JProperty("exception", ""));
                return json;
            }
            catch (Exception exception)
            {
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "There is an error in editing the card type details."));
                // For an exception with no inner exception this is "", the same value used on
                // success.
                json.Add(new JProperty("exception", Convert.ToString(exception.InnerException)));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardType/EditCardType");
                Log.Socket.Error("There is an error in editing the card type details.");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + Convert.ToString(exception.InnerException));
                return json;
            }
        }

        public JObject DeleteCardType(Guid cardTypeGuid)
        {
            var cardType = this._unitOfWork.CardTypeRepository.Find(cardTypeGuid);
            // Delete stages the removal of the entity found above. Nothing is removed from the
            // database unless the following Save succeeds.
            _unitOfWork.CardTypeRepository.Delete(cardType);
            JObject json = new JObject();
            try
            {
                _unitOfWork.Save();
                json.Add(new JProperty("success", "true"));
                json.Add(new JProperty("message", "The card type has been successfully deleted"));
                json.Add(new JProperty("exception", ""));
                return json;
            }
            catch (Exception exception)
            {
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "There is an error in deleting the card type"));
                json.Add(new JProperty("exception", Convert.ToString(exception.InnerException)));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardType/DeleteCardType");
                Log.Socket.Error("There is an error in deleting the card type.");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + Convert.ToString(exception.InnerException));
                return json;
            }
        }
    }
}
