/*
 * Maps card layout records and their position and length settings between the data layer's
 * CardLayout and CardLayoutSetting entities and the CardLayoutModel and CardLayoutSettingsModel
 * view models. All of this goes through one UnitOfWork built from the MPPAEntities context passed
 * to the constructor. Write methods stage adds, edits or deletes on repositories, then call Save
 * once inside a try block. They report the outcome as a JObject with string "success", "message"
 * and "exception" properties, and also log failures to Assets.Log.Socket. The "New APIs" methods
 * check description uniqueness through IsDescriptionUnique and write settings together with the
 * layout, while AddCardLayout, EditCardLayoutDerecated and DeleteCardLayout touch only the layout
 * row itself.
 */
using System;
using System.Linq;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using com.selvenex.services.mppa.datamodel;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.Entity.Validation;
using System.Data.Entity.Infrastructure;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    /// <summary>
    /// Business operations for card layouts; every method on one instance shares the same unit of
    /// work and therefore the same context.
    /// </summary>
    public class CardLayoutClass
    {
        /// <summary>
        /// Created once in the constructor around the supplied context; its repositories and Save
        /// are the only data access the methods use.
        /// </summary>
        private UnitOfWork _unitOfWork;
        public CardLayoutClass(MPPAEntities context)
        {
            _unitOfWork = new UnitOfWork(context);
        }

        /// <summary>
        /// Creates a card layout item
        /// </summary>
        /// <param name="cardLayoutModel">Accepts a card layout model class</param>
        /// <returns>Json object about success or failure</returns>
        public JObject AddCardLayout(CardLayoutModel cardLayoutModel)
        {
            // Only the layout's scalar columns are filled here; no CardType navigation and no
            // settings are attached, unlike CreateCardLayout.
            CardLayout cardLayout = new CardLayout();

            
            // The key is generated in code, so each call inserts a new row rather than matching an
            // existing one.
            cardLayout.Guid = Guid.NewGuid();
            cardLayout.CardTypesGuid = cardLayoutModel.CardTypeGuid;
            cardLayout.Number = cardLayoutModel.Number;
            cardLayout.Description = cardLayoutModel.CardLayoutDescription;
            cardLayout.GroupCode = cardLayoutModel.GroupCode;

            cardLayout.CardIssuer = cardLayoutModel.CardIssuer;
            cardLayout.CardCustomer = cardLayoutModel.CardCustomer;
            cardLayout.CardNumber = cardLayoutModel.CardNumber;

            // Add only stages the insert; nothing reaches the database until Save inside the try
            // block, so every database failure surfaces there.
            _unitOfWork.CardLayoutRepository.Add(cardLayout);

            var JSON = new JObject();

            try
            {
                _unitOfWork.Save();

                JSON.Add(new JProperty("success", "true"));
                JSON.Add(new JProperty("message", "The card layout was successfully added"));
                JSON.Add(new JProperty("exception", ""));

                return JSON;
            }
            catch (DbUpdateException db_ref)
            {
                // Any DbUpdateException, whatever its actual cause, is reported with the "already
                // exists" message; it is caught before the general Exception handler, so it gets
                // this specific text.
                JSON.Add(new JProperty("success", "false"));
                JSON.Add(new JProperty("message", "A card layout with given details already exists."));
                // The response carries the full inner exception text, including its type and
                // stack, rather than only a message.
                JSON.Add(new JProperty("exception", db_ref.InnerException.ToString()));

                Assets.Log.Socket.Error("-----------------------------------------------");
                Assets.Log.Socket.Error("CardLayout/AddCardLayout");
                Assets.Log.Socket.Error("A card layout with given details already exists.");
                Assets.Log.Socket.Error("Message:" + db_ref.Message);
                Assets.Log.Socket.Error("Inner Exception:" + db_ref.InnerException.ToString());

                return JSON;
            }
            catch (DbEntityValidationException valid_ref)
            {
                // Validation failures are reported as empty fields; the "exception" property holds
                // only the summary Message, not the per-property validation errors.
                JSON.Add(new JProperty("success", "false"));
                JSON.Add(new JProperty("message", "Please complete all the empty fields."));
                JSON.Add(new JProperty("exception", valid_ref.Message.ToString()));

                Assets.Log.Socket.Error("-----------------------------------------------");
                Assets.Log.Socket.Error("CardLayout/AddCardLayout");
                Assets.Log.Socket.Error("Please complete all the empty fields.");
                Assets.Log.Socket.Error("Message:" + valid_ref.Message);
                Assets.Log.Socket.Error("Inner Exception:" + valid_ref.InnerException?.ToString());

                return JSON;
            }
            catch (Exception db_ref)
            {
                // Fallback for every other exception; when there is no inner exception, the
                // "exception" property is given a null value.
                JSON.Add(new JProperty("success", "false"));
                JSON.Add(new JProperty("message", "ERRRR."));
                JSON.Add(new JProperty("exception", db_ref.InnerException?.ToString()));

                Assets.Log.Socket.Error("-----------------------------------------------");
                Assets.Log.Socket.Error("CardLayout/AddCardLayout");
                Assets.Log.Socket.Error("ERRRR.");
                Assets.Log.Socket.Error("Message:" + db_ref.Message);
                Assets.Log.Socket.Error("Inner Exception:" + db_ref.InnerException?.ToString());

                return JSON;
            }
        }

        /// <summary>
        /// Retrieves all card layouts with their settings, ordered by description
        /// </summary>
        /// <returns>List of CardLayoutModel, one per card layout</returns>
        public List<CardLayoutModel> GetCardLayouts()
        {
            // Each layout's settings are read through its CardLayoutSettings collection, and all
            // mapping happens in memory after GetAll.
            var cardLayouts = _unitOfWork.CardLayoutRepository.GetAll();

            List<CardLayoutModel> cardList = new List<CardLayoutModel>();
            foreach(CardLayout c in cardLayouts)
            {
                CardLayoutModel clm = new CardLayoutModel();
                clm.CardLayoutGuid = c.Guid;
                clm.CardTypeGuid = c.CardTypesGuid;
                clm.Number = c.Number;
                clm.CardLayoutDescription = c.Description;
                clm.GroupCode = c.GroupCode;    
                clm.CardIssuer = c.CardIssuer;
                clm.CardCustomer = c.CardCustomer;
                clm.CardNumber = c.CardNumber;

                List<CardLayoutSettingsModel> settingsModel = new List<CardLayoutSettingsModel>();

                foreach(var setting in c.CardLayoutSettings)
                {
                    // The parent Guid is nullable on the entity; .Value throws
                    // InvalidOperationException for a setting whose CardLayoutsGuid is null, and
                    // the string round trip yields the same Guid value.
                    settingsModel.Add(new CardLayoutSettingsModel
                    {
                        CardLayoutsGuid = new Guid(setting.CardLayoutsGuid.Value.ToString()),
                        Description = setting.Description,
                        Guid = setting.Guid,
                        Length = setting.Length,
                        Position = setting.Position
                    });
                }
                // The settings list keeps the order in which the collection returned them; only
                // the layouts themselves are sorted below.
                clm.CardSettingsList = settingsModel;
                cardList.Add(clm);
            }
            // Sorting runs after mapping, using the default string comparer on the description;
            // layouts with a null description come first.
            var allLayouts = cardList.OrderBy(y => y.CardLayoutDescription).ToList();
            return allLayouts;
        }

        /// <summary>
        /// Overwrites the layout's columns, including Number, but leaves its settings untouched;
        /// EditCardLayout is the variant that also replaces settings and checks the description.
        /// </summary>
        public JObject EditCardLayoutDerecated(CardLayoutModel cardLayoutModel)
        {
            CardLayout card = _unitOfWork.CardLayoutRepository.Find(cardLayoutModel.CardLayoutGuid);

            card.CardTypesGuid = cardLayoutModel.CardTypeGuid;
            card.Number = cardLayoutModel.Number;
            card.Description = cardLayoutModel.CardLayoutDescription;
            card.GroupCode = cardLayoutModel.GroupCode;

            card.CardIssuer = cardLayoutModel.CardIssuer;
            card.CardCustomer = cardLayoutModel.CardCustomer;
            card.CardNumber = cardLayoutModel.CardNumber;

            var JSON = new JObject();
            try
            {
                // Whatever Save throws is reported with one generic message, with no separate
                // handling for update or validation errors.
                _unitOfWork.Save();
                JSON.Add(new JProperty("success", "true"));
                JSON.Add(new JProperty("message", "The card layout has been successfully edited"));
                JSON.Add(new JProperty("exception", ""));

                return JSON;
            }
            catch (Exception edit_ref)
            {
                JSON.Add(new JProperty("success", "false"));
                JSON.Add(new JProperty("message", "There is an error in editing the card layout details."));
                JSON.Add(new JProperty("exception", edit_ref.InnerException?.ToString()));

                Assets.Log.Socket.Error("-----------------------------------------------");
                Assets.Log.Socket.Error("CardLayout/EditCardLayoutDerecated");
                Assets.Log.Socket.Error("There is an error in editing the card layout details.");
                Assets.Log.Socket.Error("Message:" + edit_ref.Message);
                Assets.Log.Socket.Error("Inner Exception:" + edit_ref.InnerException?.ToString());

                return JSON;
            }
        }

        /// <summary>
        /// Stages removal of only the layout row; settings pointing at it are not deleted here,
        /// unlike RemoveCardLayout.
        /// </summary>
        public JObject DeleteCardLayout(Guid cardLayoutGuid)
        {
            CardLayout cardLayout = _unitOfWork.CardLayoutRepository.Find(cardLayoutGuid);
            _unitOfWork.CardLayoutRepository.Delete(cardLayout);
            var JSON = new JObject();

            try
            {
                _unitOfWork.Save();
                JSON.Add(new JProperty("success", "true"));
                JSON.Add(new JProperty("message", "The card layout has been successfully deleted."));
                JSON.Add(new JProperty("exception", ""));

                return JSON;
            }
            catch(Exception delete_ref)
            {
                JSON.Add(new JProperty("success", "false"));
                JSON.Add(new JProperty("message", "There is an error in deleting the card layout."));
                JSON.Add(new JProperty("exception", delete_ref.InnerException?.ToString()));

                Assets.Log.Socket.Error("-----------------------------------------------");
                Assets.Log.Socket.Error("CardLayout/DeleteCardLayout");
                Assets.Log.Socket.Error("There is an error in deleting the card layout.");
                Assets.Log.Socket.Error("Message:" + delete_ref.Message);
                Assets.Log.Socket.Error("Inner Exception:" + delete_ref.InnerException?.ToString());

                return JSON;
            }
        }

        /// <summary>
        /// Returns true when no layout has exactly this description, so a false result means the
        /// description is already taken.
        /// </summary>
        public bool IsDescriptionUnique(string description)
        {
            var description_ref = _unitOfWork.CardLayoutRepository.GetAll().Where(x => x.Description == description);

            bool flag = description_ref.Any();

            return !flag;
        }

        /// <summary>
        /// Despite the name, returns true when a layout with this number already exists. Text that
        /// does not parse as an int, such as "abc" or a value beyond int range, leaves 0, so the
        /// check looks for number 0; "12" checks for 12.
        /// </summary>
        public bool IsNumberUnique(string layoutNumber)
        {
            int layoutNumberInt = 0;
            int.TryParse(layoutNumber, out layoutNumberInt);
            var num = _unitOfWork.CardLayoutRepository.GetAll().Where(x => x.Number == layoutNumberInt);

            return num.Any();
        }

        /// <summary>
        /// Uses the same parse rule as IsNumberUnique. SingleOrDefault throws
        /// InvalidOperationException if two layouts share the number.
        /// </summary>
        public CardLayout GetLayoutByNumber(string layoutNumber)
        {
            int layoutNumberInt = 0;
            int.TryParse(layoutNumber, out layoutNumberInt);
            var cardLayoutTemp = _unitOfWork.CardLayoutRepository.GetAll().Where(x => x.Number == layoutNumberInt).SingleOrDefault();

            // A fresh instance is always returned; only CardNumber and Description are copied, and
            // when nothing matches the caller gets an empty layout instead of null.
            CardLayout cardLayout = new CardLayout();

            if(cardLayoutTemp != null)
            {
                cardLayout.CardNumber = cardLayoutTemp.CardNumber;
                cardLayout.Description = cardLayoutTemp.Description;
            }

            return cardLayout;
        }

        #region "New APIs"

        /// <summary>
        /// Inserts a layout and its settings in one Save, but only when no existing layout has the
        /// same description.
        /// </summary>
        public JObject CreateCardLayout(CardLayoutModel cardModel)
        {
            var JSON = new JObject();

            // The uniqueness check runs before anything is staged, so a duplicate description
            // leaves the unit of work unchanged.
            if(IsDescriptionUnique(cardModel.CardLayoutDescription))
            {
                CardLayout cardLayout = new CardLayout();

                cardLayout.Guid = Guid.NewGuid();
                cardLayout.CardTypesGuid = cardModel.CardTypeGuid;
                // Both the foreign key and the CardType navigation are set; the navigation comes
                // from a lookup by the same Guid.
                cardLayout.CardType = _unitOfWork.CardTypeRepository.Find(cardModel.CardTypeGuid);


                cardLayout.Number = cardModel.Number;
                cardLayout.Description = cardModel.CardLayoutDescription;
                cardLayout.GroupCode = cardModel.GroupCode;

                cardLayout.CardIssuer = cardModel.CardIssuer;
                cardLayout.CardCustomer = cardModel.CardCustomer;
                cardLayout.CardNumber = cardModel.CardNumber;


                _unitOfWork.CardLayoutRepository.Add(cardLayout);

                // CardSettingsList must be non-null here, since Count is read on it directly; an
                // empty list simply creates a layout with no settings.
                if(cardModel.CardSettingsList.Count > 0)
                {
                    foreach(var item in cardModel.CardSettingsList)
                    {
                        CardLayoutSetting setting = new CardLayoutSetting();

                        // Each setting gets a new Guid, and its parent key is taken from the new
                        // layout, not from the incoming model.
                        setting.Guid = Guid.NewGuid();
                        setting.CardLayoutsGuid = cardLayout.Guid;
                        setting.Description = item.Description;
                        setting.Position = item.Position;
                        setting.Length = item.Length;

                        setting.CardLayout = cardLayout;


                        // Settings are attached through the layout's collection instead of their
                        // own repository, so they are saved together with the layout by the single
                        // Save below.
                        cardLayout.CardLayoutSettings.Add(setting);
                    }
                }

                try
                {
                    _unitOfWork.Save();
                    JSON.Add(new JProperty("success", "true"));
                    JSON.Add(new JProperty("message", "The layout has been successfully added."));
                    JSON.Add(new JProperty("exception", ""));
                    return JSON;
                }
                catch (Exception card_ref)
                {
                    JSON.Add(new JProperty("success", "false"));
                    JSON.Add(new JProperty("message", "There was a problem adding the Card Layout."));
                    // Unlike AddCardLayout, the response carries the whole exception's ToString,
                    // including message and stack.
                    JSON.Add(new JProperty("exception", card_ref.ToString()));

                    Assets.Log.Socket.Error("-----------------------------------------------");
                    Assets.Log.Socket.Error("CardLayout/CreateCardLayout");
                    Assets.Log.Socket.Error("There was a problem adding the Card Layout.");
                    Assets.Log.Socket.Error("Message:" + card_ref.Message);
                    Assets.Log.Socket.Error("Inner Exception:" + card_ref.InnerException?.ToString());

                    return JSON;
                }
            }
            else
            {
                // Duplicate-description result; the layout is not saved and the "exception"
                // property is an empty string.
                JSON.Add(new JProperty("success", "false"));
                JSON.Add(new JProperty("message", "The layout description already exists"));
                JSON.Add(new JProperty("exception", ""));

                return JSON;
            }
        }

        /// <summary>
        /// Builds a model for one layout, with its settings sorted into a fixed field order.
        /// </summary>
        public CardLayoutModel RetrieveCardLayout(Guid cardLayoutGuid)
        {
            // SingleOrDefault yields null for an unknown Guid, and the following lines read that
            // result directly; the CardType navigation must also be loadable to read its
            // description.
            var cardLayout = _unitOfWork.CardLayoutRepository.GetAll().Where(x => x.Guid == cardLayoutGuid).SingleOrDefault();

            CardLayoutModel clm = new CardLayoutModel();

            clm.CardLayoutGuid = cardLayout.Guid;
            clm.CardTypeGuid = cardLayout.CardTypesGuid;
            clm.Number = cardLayout.Number;
            clm.CardTypeDescription = cardLayout.CardType.Description;

            clm.CardLayoutDescription = cardLayout.Description;
            clm.GroupCode = cardLayout.GroupCode;

            clm.CardIssuer = cardLayout.CardIssuer;
            clm.CardCustomer = cardLayout.CardCustomer;
            clm.CardNumber = cardLayout.CardNumber;

            // Settings are queried separately by parent Guid, not read from the layout's
            // collection.
            var cardLayoutSettings = _unitOfWork.CardLayoutSettingRepository.GetAll().Where(y => y.CardLayoutsGuid == clm.CardLayoutGuid);

            List<CardLayoutSettingsModel> clsm = new List<CardLayoutSettingsModel>();
            foreach (var item in cardLayoutSettings)
            {
                CardLayoutSettingsModel cardsm = new CardLayoutSettingsModel();

                // A setting with no parent key is given Guid.Empty instead of throwing, unlike
                // GetCardLayouts.
                cardsm.CardLayoutsGuid = item.CardLayoutsGuid == null ? (new Guid()) : item.CardLayoutsGuid.Value;
                cardsm.Description = item.Description;
                cardsm.Guid = item.Guid;
                cardsm.Length = item.Length;
                cardsm.Position = item.Position;
                // Maps the setting description to a sort key: CardIssuer 0, CardCustomer 1, CardNo
                // 2, Additional 3, LuhnSector 4, Luhn 5, and anything else -1. For example,
                // settings "Luhn", "Foo" and "CardIssuer" end up ordered Foo (-1), CardIssuer (0),
                // Luhn (5).
                cardsm.Order = item.Description == "CardIssuer" ? 0 : (item.Description == "CardCustomer" ? 1 : (item.Description == "CardNo" ? 2 : (item.Description == "Additional" ? 3 : (item.Description == "LuhnSector" ? 4 : (item.Description == "Luhn")? 5: -1)))); 
                clsm.Add(cardsm);
            }

            // OrderBy is stable, so settings that share a key, such as several unknown
            // descriptions at -1, keep the order of the query.
            clm.CardSettingsList = clsm.OrderBy(z => z.Order).ToList();

            return clm;

        }

        /// <summary>
        /// Updates a layout's columns and replaces all of its settings with those in the model,
        /// committing everything in one Save.
        /// </summary>
        public JObject EditCardLayout(CardLayoutModel newCardModel)
        {
            var JSON = new JObject();

            // Null when no layout has this Guid; the condition below reads
            // previousCard.Description without a check.
            var previousCard = _unitOfWork.CardLayoutRepository.GetAll().Where(x => x.Guid == newCardModel.CardLayoutGuid).SingleOrDefault();
            

            // Passes when the new description is unused, or when it equals this layout's current
            // description. For example, saving layout "Visa" again as "Visa" fails
            // IsDescriptionUnique but passes the second test.
            if (IsDescriptionUnique(newCardModel.CardLayoutDescription) || previousCard.Description.Equals(newCardModel.CardLayoutDescription))
            {
                // Number is not copied in this method, so a layout keeps its original number
                // through edits.
                previousCard.CardTypesGuid = newCardModel.CardTypeGuid;
                previousCard.Description = newCardModel.CardLayoutDescription;
                previousCard.GroupCode = newCardModel.GroupCode;
                previousCard.CardIssuer = newCardModel.CardIssuer;
                previousCard.CardCustomer = newCardModel.CardCustomer;
                previousCard.CardNumber = newCardModel.CardNumber;

                // Every existing setting of the layout is staged for deletion before the
                // replacements are added; both steps only take effect together at Save.
                var layoutSettings = _unitOfWork.CardLayoutSettingRepository.GetAll().Where(y => y.CardLayoutsGuid == newCardModel.CardLayoutGuid);

                foreach (var item in layoutSettings)
                {
                    _unitOfWork.CardLayoutSettingRepository.Delete(item);
                }

                // Replacement settings reuse the Guids and parent Guids supplied in the model
                // rather than generating new ones, as CreateCardLayout does.
                foreach (var item in newCardModel.CardSettingsList)
                {
                    CardLayoutSetting cls = new CardLayoutSetting();

                    cls.CardLayoutsGuid = item.CardLayoutsGuid;
                    cls.Description = item.Description;
                    cls.CardLayoutsGuid = item.CardLayoutsGuid;
                    cls.Guid = item.Guid;
                    cls.Length = item.Length;
                    cls.Position = item.Position;
                    // Each new setting is linked to the tracked layout and added to its
                    // collection, so Save writes it together with the layout changes.
                    cls.CardLayout = previousCard;

                    previousCard.CardLayoutSettings.Add(cls);
                }

                try
                {
                    _unitOfWork.Save();
                    JSON.Add(new JProperty("success", "true"));
                    JSON.Add(new JProperty("message", "The layout has been successfully edited"));
                    JSON.Add(new JProperty("exception", ""));

                    return JSON;
                }
                catch (Exception card_ref)
                {
                    // Save failures are reported generically, with the full exception text in the
                    // response.
                    JSON.Add(new JProperty("success", "false"));
                    JSON.Add(new JProperty("message", "There is an error"));
                    JSON.Add(new JProperty("exception", card_ref.ToString()));

                    Assets.Log.Socket.Error("-----------------------------------------------");
                    Assets.Log.Socket.Error("CardLayout/EditCardLayout");
                    Assets.Log.Socket.Error("There is an error.");
                    Assets.Log.Socket.Error("Message:" + card_ref.Message);
                    Assets.Log.Socket.Error("Inner Exception:" + card_ref.InnerException?.ToString());

                    return JSON;
                }
            }
            else
            {
                // Rejected because another layout already uses the requested description; nothing
                // was staged.
                JSON.Add(new JProperty("success", "false"));
                JSON.Add(new JProperty("message", "The description already exists"));
                JSON.Add(new JProperty("exception", ""));

                return JSON;
            }
        }

        /// <summary>
        /// Deletes a layout along with all settings whose parent Guid matches it, in a single Save,
        /// unlike DeleteCardLayout, which removes only the layout row.
        /// </summary>
        public JObject RemoveCardLayout(Guid cardLayoutGuid)
        {
            var JSON = new JObject();

            var entity = _unitOfWork.CardLayoutRepository.Find(cardLayoutGuid);

            // The settings are found by the parent's Guid and staged for deletion before the
            // layout itself.
            var layoutSettings = _unitOfWork.CardLayoutSettingRepository.GetAll().Where(y => y.CardLayoutsGuid == entity.Guid);
            foreach (var item in layoutSettings)
            {
                _unitOfWork.CardLayoutSettingRepository.Delete(item);
            }

            // The layout delete is staged after its settings, and nothing is written until Save
            // runs below.
            _unitOfWork.CardLayoutRepository.Delete(entity);

            try
            {
                _unitOfWork.Save();
                JSON.Add(new JProperty("success", "true"));
                JSON.Add(new JProperty("message", "The layout has been successfully deleted"));
                JSON.Add(new JProperty("exception", ""));

                return JSON;
            }
            catch(Exception card_ref)
            {
                // Any failure in Save is caught here, reported with a generic message and full
                // exception text, and logged.
                JSON.Add(new JProperty("success", "false"));
                JSON.Add(new JProperty("message", "There is an error"));
                JSON.Add(new JProperty("exception", card_ref.ToString()));

                Assets.Log.Socket.Error("-----------------------------------------------");
                Assets.Log.Socket.Error("CardLayout/RemoveCardLayout");
                Assets.Log.Socket.Error("There is an error.");
                Assets.Log.Socket.Error("Message:" + card_ref.Message);
                Assets.Log.Socket.Error("Inner Exception:" + card_ref.InnerException?.ToString());

                return JSON;
            }
        }

        #endregion

    }
}
