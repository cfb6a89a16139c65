/*
 * Builds the function list shown for one mandator. Every function row becomes a FunctionModel with
 * its name, a mobile flag, and IsSelected set when the mandator-function table links that function
 * to the given mandator.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.selvenex.services.mppa.businessLayer.Models.BusinessLogic
{
    public class FunctionClass
    {
        private UnitOfWork _unitOfWork;
        public FunctionClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);            
        }
        /// <summary>
        /// Get all the functions and show it in the Mandator page
        /// </summary>
        public List<FunctionModel> GetFunctions(Guid mandatorGuid)
        {
            List<FunctionModel> functions = new List<FunctionModel>();
            try
            {
                // Both queries are read inside the loop; each function runs its own check against
                // the mandator-function rows.
                var Functions = _unitOfWork.FunctionRepository.GetAll();
                var mandatorfunctions = _unitOfWork.MandatorFunctionRepository.GetAll();
                foreach (Function function in Functions)
                {
                    var f = new FunctionModel();
                    f.Name = function.FunctionName;
                    // A null IsMobileFunction counts as false.
                    f.IsMobile = function.IsMobileFunction.HasValue ? function.IsMobileFunction.Value : false;
                    // A function is selected for the mandator when at least one row pairs this
                    // mandatorGuid with the function's Id; duplicate rows change nothing.
                    var mandatorFunctions = mandatorfunctions.Where(m => m.MandatorGuid == mandatorGuid && m.FunctionId == function.Id);
                    f.IsSelected = mandatorFunctions.Any();
                    functions.Add(f);
                }
            }
            catch (Exception ex)
            {
                Log.WebAPI.Error("-----------------------------------------------");
                Log.WebAPI.Error("Function/GetFunctions");
                Log.WebAPI.Error("An error occured at getting the functions.");
                Log.WebAPI.Error("Message:" + ex.Message);
                Log.WebAPI.Error("Inner Exception:" + ex.InnerException?.ToString());
            }

            // If an error is caught, the functions added before it are still returned, so the list
            // can be partial; an unknown mandatorGuid yields every function with IsSelected false.
            return functions;
        }
        
    }
}
