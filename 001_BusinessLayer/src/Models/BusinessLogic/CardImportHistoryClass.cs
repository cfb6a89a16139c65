/*
 * Reads and writes the card import history table through a UnitOfWork on the caller's context.
 * Reading turns each history row into a CardImportHistoryModel and adds the name of its mandator.
 * Adding writes one new row with a fresh Guid and reports the result as a JSON object, not an
 * exception.
 */
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using com.selvenex.services.mppa.businessLayer.Assets;

namespace com.selvenex.services.mppa.businessLayer.Models.BusinessLogic
{
    public class CardImportHistoryClass
    {
        private UnitOfWork _unitOfWork;

        public CardImportHistoryClass(MPPAEntities context)
        {
            _unitOfWork = new UnitOfWork(context);
        }

        /// <summary>
        /// Get the card import details from the tabe
        /// </summary>
        public List<CardImportHistoryModel> GetCardImportHistories()
        {
            List<CardImportHistoryModel> cards = new List<CardImportHistoryModel>();
            // ToList loads every history row before the loop, so the mandator lookups below run
            // against rows already in memory.
            var histories = _unitOfWork.CardImportHistoryRepository.GetAll().ToList();
            foreach (var history in histories)
            {
                var card = new CardImportHistoryModel();
                card.Guid = history.Guid;
                card.MandatorGuid = history.MandatorGuid;
                card.Date = history.Date;
                card.NumberOfCardsImported = history.NumberOfCardsImported;
                card.FileName = history.FileName;
                
                // One Find per history row; a row whose MandatorGuid matches no mandator makes
                // mandator null and the Name read throws, which this method does not catch.
                var mandator = _unitOfWork.MandatorRepository.Find(history.MandatorGuid);
                card.MandatorName = mandator.Name;
                card.Status = history.Status;
                cards.Add(card);
            }
            return cards;
        }

        
        /// <summary>
        /// Add the card import history with success and failed status
        /// </summary>
        public JObject AddCardImportHistory(CardImportHistoryModel cihm)
        {
            JObject jobject = new JObject();
            // The Guid is always new here; any Guid on the incoming model is ignored, and the date
            // is copied from the model.
            var history = new CardImportHistory()
            {
                Guid = Guid.NewGuid(),
                MandatorGuid = cihm.MandatorGuid,
                NumberOfCardsImported = cihm.NumberOfCardsImported,
                FileName = cihm.FileName,
                Status = cihm.Status,
                Date = cihm.Date
            };
            // Add only queues the row; it reaches the database on the Save call below.
            _unitOfWork.CardImportHistoryRepository.Add(history);
            try
            {
                _unitOfWork.Save();
                // success is written as the string "true" or "false", not a JSON boolean, so
                // readers must compare text.
                jobject.Add(new JProperty("success", "true"));
                jobject.Add(new JProperty("message", "The card import was successfull added to card history table."));
                jobject.Add(new JProperty("exception", ""));
            }
            catch (Exception ex)
            {
                // On failure the full exception text goes back to the caller in the exception
                // field, and the message and inner exception are also written to the socket
                // logger.
                jobject.Add(new JProperty("success", "false"));
                jobject.Add(new JProperty("message", "The card import failed to add the details into history table."));
                jobject.Add(new JProperty("exception", ex.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("CardImportHistory/DeleteCard");
                Log.Socket.Error("The card import failed to add the details into history table.");
                Log.Socket.Error("Message:" + ex.Message);
                Log.Socket.Error("Inner Exception:" + ex.InnerException?.ToString());
            }
            return jobject;
        }
    }
}
