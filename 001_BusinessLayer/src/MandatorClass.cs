/*
 * Maps mandator rows from the unit of work's repositories into MandatorModel objects for listing
 * and detail views, and writes edited or new mandators back. Each reader copies entity fields by
 * hand and then resolves the country name with a separate lookup on the country repository by
 * CountryGuid. The writers change or add an entity, call Save on the same unit of work, and turn
 * the outcome into a ResponseObject instead of throwing. Save failures are also written to the
 * Socket log.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.selvenex.services.mppa.businessLayer
{
    public class MandatorClass
    {
        /// <summary>
        /// Built over the caller's context. All reads and saves go through this one unit of work,
        /// so an entity returned by Find and later changed is saved by the same Save call.
        /// </summary>
        private UnitOfWork _unitOfWork;
        public MandatorClass(MPPAEntities _context)
        {
            this._unitOfWork = new UnitOfWork(_context);
        }

        /// <summary>
        /// Returns only active mandators, with the list fields and the country. The result is a
        /// list wrapped with AsQueryable, so any further query operators run in memory over the
        /// mapped models, not against the repository.
        /// </summary>
        public IQueryable<MandatorModel> GetMandators()
        {
            var mandators = this._unitOfWork.MandatorRepository.GetAll();

            List<MandatorModel> mandatorsModels = new List<MandatorModel>();
            foreach (Mandator mandator in mandators)
            {
                // An inactive mandator never reaches the result. GetMandatorsGrid uses the same
                // mapping without this check.
                if (!mandator.IsActive) continue;

                MandatorModel mandatorModel = new MandatorModel();
                mandatorModel.Guid = mandator.Guid;
                mandatorModel.City = mandator.City;
                mandatorModel.Description = mandator.Description;
                mandatorModel.Email = mandator.Email;
                mandatorModel.HBInterval = mandator.HBInterval;
                mandatorModel.Name =mandator.Name;
                mandatorModel.Street = mandator.Street;
                mandatorModel.ZipCode = mandator.ZipCode;
                mandatorModel.NumberOfDecimals = mandator.NumberOfDecimals;
                mandatorModel.CardImportServerPath = mandator.CardImportServerPath;
                mandatorModel.IsActive = mandator.IsActive;

                // Calls GetAll on the country repository once per mandator. SingleOrDefault throws
                // if two countries share the Guid and returns null if none matches.
                var country = this._unitOfWork.CountryRepository.GetAll().SingleOrDefault(c=>c.Guid == mandator.CountryGuid);

                // With no matching country, CountryGuid and CountryName keep the model's default
                // values, and the mandator is still added to the list.
                if(country != null)
                {
                    mandatorModel.CountryGuid = country.Guid;
                    mandatorModel.CountryName = country.Name;
                }

                mandatorsModels.Add(mandatorModel);
            }
            return mandatorsModels.AsQueryable();
        }
        /// <summary>
        /// Same mapping as GetMandators, but inactive mandators are included, so a grid can show
        /// and reactivate them.
        /// </summary>
        public IQueryable<MandatorModel> GetMandatorsGrid()
        {
            var mandators = this._unitOfWork.MandatorRepository.GetAll();

            List<MandatorModel> mandatorsModels = new List<MandatorModel>();
            foreach (Mandator mandator in mandators)
            {
                MandatorModel mandatorModel = new MandatorModel();
                mandatorModel.Guid = mandator.Guid;
                mandatorModel.City = mandator.City;
                mandatorModel.Description = mandator.Description;
                mandatorModel.Email = mandator.Email;
                mandatorModel.HBInterval = mandator.HBInterval;
                mandatorModel.Name = mandator.Name;
                mandatorModel.Street = mandator.Street;
                mandatorModel.ZipCode = mandator.ZipCode;
                mandatorModel.NumberOfDecimals = mandator.NumberOfDecimals;
                mandatorModel.CardImportServerPath = mandator.CardImportServerPath;
                mandatorModel.IsActive = mandator.IsActive;

                var country = this._unitOfWork.CountryRepository.GetAll().SingleOrDefault(c => c.Guid == mandator.CountryGuid);

                if (country != null)
                {
                    mandatorModel.CountryGuid = country.Guid;
                    mandatorModel.CountryName = country.Name;
                }

                mandatorsModels.Add(mandatorModel);
            }
            return mandatorsModels.AsQueryable();
        }
        /// <summary>
        /// Expects key to belong to a stored mandator, because the result of Find is read directly.
        /// Unlike the list methods it also copies ShortName, Amount, the API url and credentials,
        /// CustomerId, CurrencyCode and the Blik credentials.
        /// </summary>
        public MandatorModel GetMandator(Guid key)
        {
            var mandator = this._unitOfWork.MandatorRepository.Find(key);

            MandatorModel mandatorModel = new MandatorModel();
            mandatorModel.Name = mandator.Name;
            mandatorModel.City = mandator.City;
            mandatorModel.Description = mandator.Description;
            mandatorModel.Email = mandator.Email;
            mandatorModel.Guid = mandator.Guid;
            mandatorModel.HBInterval = mandator.HBInterval;
            mandatorModel.NumberOfDecimals = mandator.NumberOfDecimals;
            mandatorModel.CardImportServerPath = mandator.CardImportServerPath;
            mandatorModel.Street = mandator.Street;
            mandatorModel.ZipCode = mandator.ZipCode;
            mandatorModel.IsActive = mandator.IsActive;
            mandatorModel.ShortName = mandator.ShortName;
            mandatorModel.Amount = mandator.Amount;
            mandatorModel.APIurl = mandator.APIurl;
            mandatorModel.APIpassword = mandator.APIpassword;
            mandatorModel.APIusername = mandator.APIusername;
            mandatorModel.CustomerId = mandator.CustomerId;
            mandatorModel.CurrencyCode = mandator.CurrencyCode;
            mandatorModel.APIusernameBlik = mandator.APIusernameBlik;
            mandatorModel.APIpasswordBlik = mandator.APIpasswordBlik;

            // Country is resolved the same way as in the list methods. A missing country leaves
            // CountryGuid and CountryName unset.
            var country = this._unitOfWork.CountryRepository.GetAll().SingleOrDefault(c => c.Guid == mandator.CountryGuid);

            if (country != null)
            {
                mandatorModel.CountryGuid = country.Guid;
                mandatorModel.CountryName = country.Name;
            }

            return mandatorModel;
        }
        /// <summary>
        /// Loads the stored entity by the model's Guid and overwrites only the basic fields, the
        /// country and IsActive. ShortName, Amount, CurrencyCode, CustomerId and the API fields are
        /// not copied, so they keep their stored values.
        /// </summary>
        public ResponseObject EditMandator(MandatorModel mandatorModel)
        {
            var mandator = this._unitOfWork.MandatorRepository.Find(mandatorModel.Guid);
            mandator.Name = mandatorModel.Name;
            mandator.NumberOfDecimals = mandatorModel.NumberOfDecimals;
            mandator.CardImportServerPath = mandatorModel.CardImportServerPath;
            mandator.Description = mandatorModel.Description;
            mandator.Street = mandatorModel.Street;
            mandator.City = mandatorModel.City;
            mandator.ZipCode = mandatorModel.ZipCode;
            mandator.Email = mandatorModel.Email;
            mandator.HBInterval = mandatorModel.HBInterval;
            mandator.NumberOfDecimals = mandatorModel.NumberOfDecimals;
            mandator.CountryGuid = mandatorModel.CountryGuid;
            mandator.IsActive = mandatorModel.IsActive;

            // Any exception from Save is turned into a failed ResponseObject, so callers must
            // check Success instead of catching.
            try
            {
                this._unitOfWork.Save();

                var responseOject = new ResponseObject()
                {
                    Success = true,
                    Message = "The mandator has been successfully edited",
                    Exception = string.Empty
                };

                return responseOject;
            }
            catch (Exception exeption)
            {
                // InnerException is read with ?. here, so Exception is null when the caught
                // exception has no inner one.
                var responseOject = new ResponseObject()
                {
                    Success = false,
                    Message = "mandator.edit.failed",
                    Exception = exeption.InnerException?.ToString()
                };

                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("Mandator/EditMandator");
                Log.Socket.Error("mandator.edit.failed");
                Log.Socket.Error("Message:" + exeption.Message);
                Log.Socket.Error("Inner Exception:" + exeption.InnerException?.ToString());

                return responseOject;
            }
        }
        /// <summary>
        /// Creates a mandator from the model's basic fields. ShortName, Amount and the API fields
        /// are not set here.
        /// </summary>
        public ResponseObject AddMandator(MandatorModel newMandator)
        {
            Mandator mandator = new Mandator();

            // A new Guid is always generated, so any Guid on the incoming model is ignored.
            mandator.Guid = Guid.NewGuid();
            mandator.City = newMandator.City;
            mandator.Description = newMandator.Description;
            mandator.Email = newMandator.Email;
            mandator.HBInterval = newMandator.HBInterval;
            mandator.NumberOfDecimals = newMandator.NumberOfDecimals;
            mandator.CardImportServerPath = newMandator.CardImportServerPath;
            mandator.Street = newMandator.Street;
            mandator.ZipCode = newMandator.ZipCode;
            mandator.CountryGuid = newMandator.CountryGuid;
            mandator.Name = newMandator.Name;
            mandator.IsActive = newMandator.IsActive;

            // The entity is added to the repository before the try block, and only the Save call
            // inside it is guarded.
            this._unitOfWork.MandatorRepository.Add(mandator);
            try
            {
                this._unitOfWork.Save();

                var responseOject = new ResponseObject()
                {
                    Success = true,
                    Message = "The mandator was successfully added",
                    Exception = string.Empty
                };

                return responseOject;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException exception)
            {
                // Only DbUpdateException is caught. Any other exception from Save reaches the
                // caller.
                var responseOject = new ResponseObject()
                {
                    Success = false,
                    Message = "mandator.add.failed",
                    Exception = exception.InnerException.ToString()
                }; 

                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("Mandator/EditMandator");
                Log.Socket.Error("mandator.add.failed");
                Log.Socket.Error("Message:" + exception.Message);
                Log.Socket.Error("Inner Exception:" + exception.InnerException.ToString());

                return responseOject;
            }
        }

        /// <summary>
        /// Resolves a user by Id, then that user's mandator through the user's MandatorGuid. An Id
        /// with no matching user gives a null user before Find is reached.
        /// </summary>
        public MandatorModel GetMandatorsByUserId(string userId)
        {
            var aspNetUser = this._unitOfWork.UserRepository.GetAll().Where(y=>y.Id == userId).FirstOrDefault();
            var mandator = _unitOfWork.MandatorRepository.Find(aspNetUser.MandatorGuid);
            // Copies a smaller set than GetMandator: no country, NumberOfDecimals, IsActive or
            // Blik credentials, but it does include the API url, username, password and
            // CustomerId.
            MandatorModel mandatorModel = new MandatorModel();
            mandatorModel.Guid = mandator.Guid;
            mandatorModel.City = mandator.City;
            mandatorModel.Description = mandator.Description;
            mandatorModel.Email = mandator.Email;
            mandatorModel.HBInterval = mandator.HBInterval;            
            mandatorModel.Name = mandator.Name;
            mandatorModel.Street = mandator.Street;
            mandatorModel.ZipCode = mandator.ZipCode;
            mandatorModel.APIurl = mandator.APIurl;
            mandatorModel.APIusername = mandator.APIusername;
            mandatorModel.APIpassword = mandator.APIpassword;
            mandatorModel.CustomerId = mandator.CustomerId;
            return mandatorModel;
        }
    }
}
