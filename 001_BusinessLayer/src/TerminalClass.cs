using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace com.selvenex.services.mppa.businessLayer
{
    /// <summary>
    /// Wraps one UnitOfWork over the context passed in. Every method except
    /// GetTerminalFromStationPump reads and writes through that shared unit of work.
    /// </summary>
    public class TerminalClass
    {
        private UnitOfWork _unitOfWork;

        /// <summary>
        /// Creates an instance of the TerminalClass Class
        /// </summary>
        /// <param name="_context">Datamodel instance that is being initialized</param>
        public TerminalClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }

        /// <summary>
        /// Adds new Terminal
        /// </summary>
        /// <param name="newTerminal">Terminal Model loaded with the new terminal's details</param>
        /// <returns>Result of the operation. Contains a "success" value ("true" or "false"), 
        /// a "message" value describing what happened and, once saving was attempted, an 
        /// "exception" value with the details of any error.
        /// </returns>
        public JObject AddNewTerminal(TerminalModel newTerminal)
        {
            JObject obj = new JObject();
            // A terminal counts as a duplicate when the same WorkstationID already exists on the
            // same StationGuid. This early result carries no "exception" key, unlike the results
            // returned after saving.
            var station = _unitOfWork.StationRepository.GetAll().Where(x => x.Terminals.Any(y => y.WorkstationID == newTerminal.WorkstationID && y.StationGuid == newTerminal.StationGuid));
            if(station.Count() > 0)
            {
                obj.Add(new JProperty("success", "false"));
                obj.Add(new JProperty("message", "This machine number already exists on this station"));
                return obj;
            }
            Terminal t = new Terminal();
            t.Guid = Guid.NewGuid();
            // A new terminal starts logged out, with no timestamps and no pumps attached.
            t.IsLoggedIn = false;
            t.LogInTimeStamp = null;
            t.LogOffTimeStamp = null;
            t.StationGuid = newTerminal.StationGuid;
            t.WorkstationID = newTerminal.WorkstationID;
            t.Pumps = new List<Pump>();
            _unitOfWork.TerminalRepository.Add(t);
            try
            {
                // Any DbUpdateException raised here is reported to the caller as an already
                // existing terminal.
                _unitOfWork.Save();
                obj.Add(new JProperty("success", "true"));
                obj.Add(new JProperty("message", "The Terminal was successfully added"));
                obj.Add(new JProperty("exception", ""));
                return obj;
            }
            catch(DbUpdateException dbe)
            {
                obj.Add(new JProperty("success", "false"));
                obj.Add(new JProperty("message", "A terminal with given details already exists."));
                obj.Add(new JProperty("exception", dbe.InnerException.ToString()));
                Assets.Log.Socket.Error("-----------------------------------------------");
                Assets.Log.Socket.Error("Terminal/AddNewTerminal");
                Assets.Log.Socket.Error("ERRRR.");
                Assets.Log.Socket.Error("Message:" + dbe.Message);
                Assets.Log.Socket.Error("Inner Exception:" + dbe.InnerException.ToString());
                return obj;
            }
            catch(Exception ex)
            {
                obj.Add(new JProperty("success", "false"));
                obj.Add(new JProperty("message", "Generic Exception"));
                // The null-conditional means "exception" holds null when the error has no inner
                // exception.
                obj.Add(new JProperty("exception", ex.InnerException?.ToString()));
                Assets.Log.Socket.Error("-----------------------------------------------");
                Assets.Log.Socket.Error("Terminal/AddNewTerminal");
                Assets.Log.Socket.Error("Generic Exception");
                Assets.Log.Socket.Error("Message:" + ex.Message);
                Assets.Log.Socket.Error("Inner Exception:" + ex.InnerException?.ToString());
                return obj;
            }
           
        }

        /// <summary>
        /// Gets a Terminal instance by its terminal Guid.
        /// </summary>
        /// <param name="terminalGuid">The GUID of the terminal contained in the instance</param>
        /// <returns>The Terminal instance that was looked up</returns>
        public TerminalModel GetTerminal(Guid terminalGuid)
        {
            // The mandator of the terminal's station sets how many decimals unit prices are shown
            // with.
            var terminal = _unitOfWork.TerminalRepository.Find(terminalGuid);
            var mandGuid = terminal.Station.MandatorGuid;
            var mandator = _unitOfWork.MandatorRepository.Find(mandGuid);
            var NumberOfDecimals = mandator.NumberOfDecimals;

            var terminalPumps = new List<PumpModel>();
            if (terminal.Pumps != null)
            {
                foreach (var p in terminal.Pumps)
                {
                    var pump = new PumpModel()
                    {
                        Guid = p.Guid,
                        PumpIdentifier = p.PumpIdentifier,
                        PumpNumber = p.PumpNumber,
                        TerminalGuid = p.TerminalGuid.HasValue ? p.TerminalGuid.Value : Guid.Empty
                    };
                    var productsInPump = new List<ProductModel>();
                    if(p.ProductPumpLinks != null)
                    {
                        foreach (var prod in p.ProductPumpLinks)
                        {
                            var product = new ProductModel();
                            {
                                // A missing additional product code is reported as 0.
                                product.AdditionalProductCode = prod.Product.AdditionalProductCode.HasValue ? prod.Product.AdditionalProductCode.Value : 0;
                                product.AdditionalProductText = prod.Product.AdditionalProductInfo;
                                product.ProductCode = prod.Product.ProductCode;
                                product.UnitMeasure = prod.Product.UnitMeasure;
                                product.Sequence = prod.Sequence;

							// With "2", the price is cut, not rounded: 1.239 * 100 = 123.9,
							// truncated to 123, then divided by 100 gives "1.23". With "3", the
							// stored value is printed as is. Any other value leaves UnitPrice
							// unset.
							if (NumberOfDecimals == "2")
							{
								product.UnitPrice = (Math.Truncate(prod.Product.UnitPrice.Value * 100) / 100).ToString();
							}
							else if (NumberOfDecimals == "3")
							{
								product.UnitPrice = prod.Product.UnitPrice.ToString();
							}
								productsInPump.Add(product);
                            };
                        }

                        // Products are listed in Sequence order. When a pump has no product links,
                        // Products keeps whatever the PumpModel starts with.
                        pump.Products = productsInPump.OrderBy(s => s.Sequence).ToList();
                    }
                    terminalPumps.Add(pump);
                }
            }

            var todo = new TerminalModel()
            {
                Guid = terminal.Guid,
                IsLoggedIn = terminal.IsLoggedIn,
                LogInTimeStamp = terminal.LogInTimeStamp,
                LogOffTimeStamp = terminal.LogOffTimeStamp,
                StationGuid = terminal.StationGuid.HasValue ? terminal.StationGuid.Value : Guid.Empty,
                WorkstationID = terminal.WorkstationID,
                Pumps = terminalPumps.OrderBy(y => y.PumpNumber).ToList()
            };
            return todo;

        }

        /// <summary>
        /// Gets Terminal instance by it's CardAcceptorId and WorkstationId
        /// </summary>
        /// <param name="CardAcceptorId">CardAcceptor of the station where the terminal belongs to</param>
        /// <param name="WorkstationId">WorkstationId of the terminal</param>
        /// <returns>Terminal instance that was looked up. NULL if unsuccessful</returns>
        public Terminal GetTerminalByCardAndWs(string CardAcceptorId, string WorkstationId)
        {
            // Returns null when nothing matches. SingleOrDefault throws if more than one terminal
            // matches the pair.
            return _unitOfWork.TerminalRepository.GetAll().Where(x => x.WorkstationID == WorkstationId && x.Station.CardAcceptorID == CardAcceptorId).SingleOrDefault();
        }

        /// <summary>
        /// Gets the Terminal instances by their Station Guid
        /// </summary>
        /// <param name="stationGuid">The GUID of the station where the terminals are attached to</param>
        /// <returns>The Terminal instances that were looked up</returns>
        public IQueryable<Terminal> GetTerminalByStationGuid(Guid stationGuid)
        {
            // The query is deferred. It runs against this instance's context only when the result
            // is enumerated.
            var terminal = _unitOfWork.TerminalRepository.GetAll().Where(x => x.StationGuid == stationGuid);

            return terminal;
        }

        /// <summary>
        /// Returns the ID of the terminal "holding" the designated pump (by filtering the station and pump).
        /// </summary>
        /// <param name="CardAcceptorId">Card acceptor ID (identifier) of the station to which this pump belongs</param>
        /// <param name="PumpNumber">Pump number</param>
        /// <returns>Terminal ID of the controlling terminal</returns>
        public string GetTerminalFromStationPump(string CardAcceptorId, int PumpNumber)
        {
            // This method opens its own context and unit of work. The local variable hides the
            // field, so changes tracked by the field are not seen here.
            MPPAEntities _context = new MPPAEntities();
            UnitOfWork _unitOfWork = new UnitOfWork(_context);

            // Find the station by CardAcceptor ID
            var station = _unitOfWork.StationRepository.GetAll().Where(y => y.CardAcceptorID == CardAcceptorId).FirstOrDefault();
            if (station != null)
            {
                // Find the terminals that belong to this station 
                var terminals = _unitOfWork.TerminalRepository.GetAll().Where(x => x.StationGuid == station.Guid);

                // Find the terminal that "holds" this pump by its pump number
                int pumpNumber = PumpNumber;
                // If no terminal holds the pump, the result is the WorkstationID of this fresh,
                // unsaved Terminal. string.Empty is returned only when the station is missing.
                Terminal Pump = new Terminal();
                foreach (Terminal t in terminals)
                {
                    // The first terminal found in enumeration order that has the pump number wins.
                    if (t.Pumps.Any(x => x.PumpNumber == pumpNumber))
                    {
                        Pump = t;
                        break;
                    }
                }
                return Pump.WorkstationID;
            }
            else
                return string.Empty;
        }
    }
}
