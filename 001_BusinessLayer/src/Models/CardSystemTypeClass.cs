/*
 * Adds, lists, edits and deletes card system types, copying Guid, Description, Number and the two
 * last-changed fields between CardSystemTypeModel and the CardSystemType entity through a
 * UnitOfWork built over the given context. Writes stage the change on the repository, then call
 * Save inside a try. The result is reported as a JObject with string fields "success", "message"
 * and "exception", and each failure is also logged to Log.Socket. The last-changed user and time
 * come from the caller's model and are stored exactly as given, since nothing here stamps them.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class CardSystemTypeClass
    {
        /// <summary>
        /// Shared by all methods of one instance, so each call's Find or Add and its Save act on
        /// the same unit of work.
        /// </summary>
        private UnitOfWork _unitOfWork;

        public CardSystemTypeClass(MPPAEntities _context)
        {
            this._unitOfWork = new UnitOfWork(_context);
        }

        /// <summary>
        /// Builds a new model for each entity from GetAll, copying all five fields. No rows gives
        /// an empty list.
        /// </summary>
        public List<CardSystemTypeModel> GetCardSystemTypes()
        {
            var cardSystemTypes = this._unitOfWork.CardSystemTypeRepository.GetAll();

            List<CardSystemTypeModel> CardSystemTypes = new List<CardSystemTypeModel>();

            foreach (var cardSystemType in cardSystemTypes)
            {
                CardSystemTypeModel listCardSystemTypes = new CardSystemTypeModel();

                listCardSystemTypes.Guid = cardSystemType.Guid;
                listCardSystemTypes.Description = cardSystemType.Description;
                listCardSystemTypes.LastChangedByUser = cardSystemType.LastChangedByUser;
                listCardSystemTypes.LastChangedDateTime = cardSystemType.LastChangedDateTime;
                listCardSystemTypes.Number = cardSystemType.Number;

                CardSystemTypes.Add(listCardSystemTypes);
            }

            return CardSystemTypes;
        }

        public JObject AddCardSystemType(CardSystemTypeModel cardSystemTypeModel)
        {
            var cardSystemType = new CardSystemType();
            // A new Guid is always generated, so the model's Guid plays no part in adding.
            cardSystemType.Guid = Guid.NewGuid();
            cardSystemType.Description = cardSystemTypeModel.Description;
            cardSystemType.LastChangedByUser = cardSystemTypeModel.LastChangedByUser;
            cardSystemType.LastChangedDateTime = cardSystemTypeModel.LastChangedDateTime;
            cardSystemType.Number = cardSystemTypeModel.Number;

            // The entity is staged before the try, so only failures raised by Save are turned into
            // a JSON reply.
            this._unitOfWork.CardSystemTypeRepository.Add(cardSystemType);

            JObject json = new JObject();

            try
            {
                this._unitOfWork.Save();
                json.Add(new JProperty("success", "true"));
                json.Add(new JProperty("message", "The cardSystemType has been successfully added."));
                json.Add(new JProperty("exception", ""));
                return json;
            }
            catch (Exception exception)
            {
                json.Add(new JProperty("success", "false"));
                // Every failure on add is reported as "already exists", whatever its cause, so the
                // exception field is what tells a duplicate apart from other errors.
                json.Add(new JProperty("message", "The card system type already exists."));
                // Here the reply gets exception.ToString(), which includes the type, message,
                // stack trace and any inner exceptions, while Edit and Delete return only the
                // inner exception.
                json.Add(new JProperty("exception", exception.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardSystemType/AddCardSystemType");
                Log.Socket.Error("The card system type already exists.");
                Log.Socket.Error("Message:" + exception.Message);
                // Convert.ToString of a null object returns an empty string, so with no inner
                // exception the log line ends right after its label instead of throwing.
                Log.Socket.Error("Inner Exception:" + Convert.ToString(exception.InnerException));
                return json;
            }
        }

        public JObject EditCardSystemType(CardSystemTypeModel cardSystemTypeModel)
        {
            // Fetches the tracked entity by the model's Guid. The four fields below are
            // overwritten with the model's values, and the Guid stays unchanged.
            var cardSystemType = this._unitOfWork.CardSystemTypeRepository.Find(cardSystemTypeModel.Guid);

            cardSystemType.Description = cardSystemTypeModel.Description;
            cardSystemType.LastChangedByUser = cardSystemTypeModel.LastChangedByUser;
            cardSystemType.LastChangedDateTime = cardSystemTypeModel.LastChangedDateTime;
            cardSystemType.Number = cardSystemTypeModel.Number;
            JObject json = new JObject();
            try
            {
                this._unitOfWork.Save();
                json.Add(new JProperty("success", "true"));
                json.Add(new JProperty("message", "The card system type has been successfully edited"));
                json.Add(new JProperty("exception", ""));
                return json;
            }
            catch (Exception exception)
            {
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "There is an error in editing the card system type details."));
                // With no inner exception this gives an empty string, so the exception field is ""
                // just as on success, and only "success" shows the failure.
                json.Add(new JProperty("exception", Convert.ToString(exception.InnerException)));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardSystemType/EditCardSystemType");
                Log.Socket.Error("There is an error in editing the card system type details.");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + Convert.ToString(exception.InnerException));
                return json;
            }
        }

        public JObject DeleteCardSystemType(Guid cardSystemTypeGuid)
        {
            var cardSystemType = this._unitOfWork.CardSystemTypeRepository.Find(cardSystemTypeGuid);
            // The removal is only staged until Save below succeeds. A failed Save leaves the row
            // in place and returns a false reply.
            _unitOfWork.CardSystemTypeRepository.Delete(cardSystemType);
            JObject json = new JObject();
            try
            {
                _unitOfWork.Save();
                json.Add(new JProperty("success", "true"));
                json.Add(new JProperty("message", "The card system type has been successfully deleted"));
                json.Add(new JProperty("exception", ""));
                return json;
            }
            catch (Exception exception)
            {
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "There is an error in deleting the card system type"));
                json.Add(new JProperty("exception", Convert.ToString(exception.InnerException)));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardSystemType/DeleteCardSystemType");
                Log.Socket.Error("There is an error in deleting the card system type.");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + Convert.ToString(exception.InnerException));
                return json;
            }
        }
    }
}
