/*
 * Adds, lists, edits and deletes card layout settings, copying fields between
 * CardLayoutSettingsModel and the CardLayoutSetting entity through a UnitOfWork built over the
 * context given to the constructor. Each write first stages its change on the repository and then
 * calls Save inside a try block. The outcome comes back as a JObject with string keys "success",
 * "message" and "exception" rather than as a thrown exception. Every caught failure is also
 * written to Log.Socket as a block that opens with a dashed separator line. Add tells three kinds
 * of failure apart, while Edit and Delete use one catch for all.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class CardLayoutSettingClass
    {
        /// <summary>
        /// Created once in the constructor and reused by every method, so Find, Add, Delete and
        /// Save within one call all work on the same unit of work instance.
        /// </summary>
        private UnitOfWork _unitOfWork;
        public CardLayoutSettingClass(MPPAEntities context)
        {
            this._unitOfWork = new UnitOfWork(context);
        }
        public JObject AddCardLayoutSettings(CardLayoutSettingsModel cardLayoutSettingModel)
        {
            CardLayoutSetting cardLayoutSetting = new CardLayoutSetting();
            // A fresh Guid is generated here, so any Guid on the incoming model is ignored, and
            // calling Add twice with the same model inserts two rows instead of updating one.
            cardLayoutSetting.Guid = Guid.NewGuid();
            cardLayoutSetting.CardLayoutsGuid = cardLayoutSettingModel.CardLayoutsGuid;
            cardLayoutSetting.Description = cardLayoutSettingModel.Description;
            cardLayoutSetting.Position = cardLayoutSettingModel.Position;
            cardLayoutSetting.Length = cardLayoutSettingModel.Length;
            // Staging happens before the try block, so an exception raised by Add itself is not
            // turned into a JSON reply and reaches the caller.
            _unitOfWork.CardLayoutSettingRepository.Add(cardLayoutSetting);
            JObject json = new JObject();
            try
            {
                // Save is where database errors surface. The catch blocks below run from most
                // specific to most general, and Exception comes last so it only takes what the
                // first two did not match.
                _unitOfWork.Save();
                // "success" holds the string "true" or "false", not a JSON boolean, so clients
                // must compare text. "exception" is set to an empty string on success so the reply
                // has the same three keys either way.
                json.Add(new JProperty("success", "true"));
                json.Add(new JProperty("message", "The card layout settings was successfully added"));
                json.Add(new JProperty("exception", ""));
                return json;
            }
            catch (DbUpdateException exception)
            {
                // Every DbUpdateException, such as a unique-key clash, gets the duplicate message,
                // and the reply carries the full text of the inner exception.
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "A card layout settings with given details already exists."));
                json.Add(new JProperty("exception", exception.InnerException.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardLayoutSetting/AddCardLayoutSettings");
                Log.Socket.Error("A card layout settings with given details already exists.");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + exception.InnerException.ToString());
                return json;
            }
            catch (DbEntityValidationException exception)
            {
                // On a validation failure the reply's exception field holds the exception's own
                // Message and not its inner exception, unlike the other two branches.
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "Please complete all the empty fields."));
                json.Add(new JProperty("exception", exception.Message.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardLayoutSetting/AddCardLayoutSettings");
                Log.Socket.Error("Please complete all the empty fields.");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + exception.InnerException?.ToString());
                return json;
            }
            catch (Exception exception)
            {
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "ERRRR."));
                // With no inner exception the null-conditional yields null, so the JSON value is
                // null, and the log line below ends right after its label.
                json.Add(new JProperty("exception", exception.InnerException?.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardLayoutSetting/AddCardLayoutSettings");
                Log.Socket.Error("ERRRR.");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + exception.InnerException?.ToString());
                return json;
            }
        }
        /// <summary>
        /// Maps every entity that GetAll yields into a new model list. An empty table gives an
        /// empty list, not null.
        /// </summary>
        public List<CardLayoutSettingsModel> GetCardLayoutSettings()
        {
            var cardLayoutSettings = _unitOfWork.CardLayoutSettingRepository.GetAll();

            List<CardLayoutSettingsModel> CardLayoutSettings = new List<CardLayoutSettingsModel>();

            foreach (var cardLayoutSetting in cardLayoutSettings)
            {
                CardLayoutSettingsModel listCardLayoutSettings = new CardLayoutSettingsModel();
                listCardLayoutSettings.Guid = cardLayoutSetting.Guid;
                // The entity's link is nullable but the model's is not, so a null link is mapped
                // to default(Guid).
                listCardLayoutSettings.CardLayoutsGuid = cardLayoutSetting.CardLayoutsGuid ?? default(Guid);
                listCardLayoutSettings.Description = cardLayoutSetting.Description;
                listCardLayoutSettings.Position = cardLayoutSetting.Position;
                listCardLayoutSettings.Length = cardLayoutSetting.Length;

                CardLayoutSettings.Add(listCardLayoutSettings);
            }
            return CardLayoutSettings;
        }
        public JObject EditCardLayoutSettings(CardLayoutSettingsModel cardLayoutSettingModel)
        {
            // Looks the row up by the model's Guid. The four assignments below overwrite the
            // stored values as they are, nulls included, and the Guid itself never changes.
            var cardLayoutSetting = _unitOfWork.CardLayoutSettingRepository.Find(cardLayoutSettingModel.Guid);
            cardLayoutSetting.CardLayoutsGuid = cardLayoutSettingModel.CardLayoutsGuid;
            cardLayoutSetting.Description = cardLayoutSettingModel.Description;
            cardLayoutSetting.Position = cardLayoutSettingModel.Position;
            cardLayoutSetting.Length = cardLayoutSettingModel.Length;
            JObject json = new JObject();
            try
            {
                // Only this Save persists the assignments above. If it fails, the caught exception
                // becomes a false reply, and Find or the assignments before the try are not
                // covered by it.
                _unitOfWork.Save();
                json.Add(new JProperty("success", "true"));
                json.Add(new JProperty("message", "The card layout setting has been successfully edited"));
                json.Add(new JProperty("exception", ""));
                return json;
            }
            catch (Exception exception)
            {
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "There is an error in editing the card layout setting details."));
                json.Add(new JProperty("exception", exception.InnerException?.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardLayoutSetting/EditCardLayoutSettings");
                Log.Socket.Error("There is an error in editing the card layout setting details.");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + exception.InnerException?.ToString());
                return json;
            }
        }
        public JObject DeleteCardLayoutSettings(Guid cardLayoutSettingGuid)
        {
            var cardLayoutSetting = _unitOfWork.CardLayoutSettingRepository.Find(cardLayoutSettingGuid);
            // Delete only stages the removal. The row leaves the database when Save succeeds.
            _unitOfWork.CardLayoutSettingRepository.Delete(cardLayoutSetting);
            JObject json = new JObject();
            try
            {
                _unitOfWork.Save();
                json.Add(new JProperty("success", "true"));
                json.Add(new JProperty("message", "The card layout setting has been successfully deleted"));
                json.Add(new JProperty("exception", ""));
                return json;
            }
            catch (Exception exception)
            {
                json.Add(new JProperty("success", "false"));
                json.Add(new JProperty("message", "There is an error in deleting the card layout setting."));
                json.Add(new JProperty("exception", exception.InnerException?.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardLayoutSetting/DeleteCardLayoutSettings");
                Log.Socket.Error("There is an error in deleting the card layout setting.");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + exception.InnerException?.ToString());
                return json;
            }
        }
    }
}
