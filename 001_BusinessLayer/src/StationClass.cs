/*
 * Turns station records read through a unit of work into view models: a nested station, terminal,
 * pump and product tree for listings, a per-station flat pump list for the mobile app, and an
 * export model with charging points, logos and article names. The only state is one unit of work
 * built from the context handed to the constructor, and every query and save goes through it. The
 * distance filters first call the mapping methods and then keep stations within 500 metres of a
 * given coordinate. It also stores new stations, reporting the outcome as a JSON object, and finds
 * a station from a card acceptor ID and a workstation ID.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Device.Location;
using System.Linq;

namespace com.selvenex.services.mppa.businessLayer
{
    /// <summary>
    /// Each instance reads and writes through one context for its whole life, so reads made after
    /// AddNewStation see the same change tracker that saved the new station.
    /// </summary>
    public class StationClass
    {
        /// <summary>
        /// Built once in the constructor and never replaced; every repository used below and the
        /// Save in AddNewStation share it.
        /// </summary>
        private UnitOfWork _unitOfWork;
        public StationClass(MPPAEntities _context)
        {
            _unitOfWork = new UnitOfWork(_context);
        }

        /// <summary>
        /// Returns every station as a nested model tree, sorted by name. The query is enumerated
        /// and copied into an in-memory list, so the IQueryable it returns runs any further LINQ in
        /// memory, not against the database.
        /// </summary>
        public IQueryable<StationModel> GetStations()
        {
            IQueryable<Station> stationsDb = _unitOfWork.StationRepository.GetAll();
            var listDb = new List<StationModel>();

            // If the repository yields null, the caller gets an empty queryable from the last line
            // instead of null.
            if (stationsDb != null)
            {
                foreach (Station u in stationsDb)
                {
                    var terminals = new List<TerminalModel>();
                    var station = new StationModel();
                    // Each station field is copied as is; PopId is copied only in this method, so
                    // the mandator-filtered variant leaves it at its default.
                    station.Guid = u.Guid;
                    station.CardAcceptorID = u.CardAcceptorID;
                    station.VATNumber = u.VatNumber;
                    station.Name = u.Name;
                    station.Street1 = u.Street1;
                    station.Street2 = u.Street2;
                    station.Town = u.Town;
                    station.Country = u.Country;
                    station.PostCode = u.PostCode;
                    station.Phone = u.Phone;
                    station.Fax = u.Fax;
                    station.Email = u.Email;
                    station.GPSLat = u.GPSLat;
                    station.GPSLong = u.GPSLong;
                    station.MandatorGuid = u.MandatorGuid;
                    station.PopId = u.PopId;
                    // Terminals, pumps and product links are walked through the entity navigation
                    // collections, so each one may trigger its own load, depending on how the
                    // context loads related data.
                    if (u.Terminals != null)
                    {
                        foreach (Terminal t in u.Terminals)
                        {
                            var pumps = new List<PumpModel>();
                            var terminal = new TerminalModel();
                            terminal.Guid = t.Guid;
                            terminal.IsLoggedIn = t.IsLoggedIn;
                            terminal.LogInTimeStamp = t.LogInTimeStamp;
                            terminal.LogOffTimeStamp = t.LogOffTimeStamp;
                            terminal.WorkstationID = t.WorkstationID;
                            // A terminal with no station link gets Guid.Empty, so callers cannot
                            // tell "unlinked" from a real key by null.
                            terminal.StationGuid = t.StationGuid.HasValue ? t.StationGuid.Value : Guid.Empty;
                            if (t.Pumps != null)
                            {
                                foreach (Pump p in t.Pumps)
                                {
                                    var pump = new PumpModel();
                                    var products = new List<ProductModel>();
                                    pump.Guid = p.Guid;
                                    pump.PumpIdentifier = p.PumpIdentifier;
                                    pump.PumpNumber = p.PumpNumber;
                                    pump.TerminalGuid = p.TerminalGuid.HasValue ? p.TerminalGuid.Value : Guid.Empty;
                                    if (p.ProductPumpLinks != null)
                                    {
                                        foreach (ProductPumpLink pl in p.ProductPumpLinks)
                                        {
                                            var product = new ProductModel();
                                            // A missing additional product code becomes 0, so a
                                            // real code of 0 and no code look the same in the
                                            // model.
                                            product.AdditionalProductCode = pl.Product.AdditionalProductCode.HasValue ? pl.Product.AdditionalProductCode.Value : 0;
                                            product.AdditionalProductText = pl.Product.AdditionalProductInfo;
                                            product.ProductCode = pl.Product.ProductCode;
                                            product.UnitMeasure = pl.Product.UnitMeasure;
                                            // The price is turned into text with its own ToString,
                                            // so the model carries a string and its format is
                                            // whatever that conversion produces.
                                            product.UnitPrice = pl.Product.UnitPrice.ToString();
                                            products.Add(product);
                                        }
                                    }

                                    pump.Products = products;
                                    pumps.Add(pump);
                                }
                            }
                            // Only pumps are sorted; terminals and products keep the order of
                            // their navigation collections. For example, pumps numbered 3, 1, 2
                            // come out as 1, 2, 3.
                            terminal.Pumps = pumps.OrderBy(y => y.PumpNumber).ToList();
                            terminals.Add(terminal);
                        }
                    }

                    station.Terminals = terminals;
                    listDb.Add(station);
                }
                // Stations are sorted by name only after the whole tree is built, on the in-memory
                // list.
                return listDb.OrderBy(z => z.Name).AsQueryable();
            }
            return (new List<StationModel>()).AsQueryable();

        }

        /// <summary>
        /// Same mapping as GetStations, limited to one mandator. The filter is composed onto the
        /// repository query before it is enumerated, and PopId is not copied here.
        /// </summary>
        public IQueryable<StationModel> GetStationsByMandatorGuid(Guid mandatorGuid)
        {
            IQueryable<Station> stationsDb = _unitOfWork.StationRepository.GetAll().Where(x => x.MandatorGuid == mandatorGuid);
            var listDb = new List<StationModel>();

            if (stationsDb != null)
            {
                foreach (Station u in stationsDb)
                {
                    var terminals = new List<TerminalModel>();
                    var station = new StationModel();
                    station.Guid = u.Guid;
                    station.CardAcceptorID = u.CardAcceptorID;
                    station.VATNumber = u.VatNumber;
                    station.Name = u.Name;
                    station.Street1 = u.Street1;
                    station.Street2 = u.Street2;
                    station.Town = u.Town;
                    station.Country = u.Country;
                    station.PostCode = u.PostCode;
                    station.Phone = u.Phone;
                    station.Fax = u.Fax;
                    station.Email = u.Email;
                    station.GPSLat = u.GPSLat;
                    station.GPSLong = u.GPSLong;
                    station.MandatorGuid = u.MandatorGuid;
                    if (u.Terminals != null)
                    {
                        foreach (Terminal t in u.Terminals)
                        {
                            var pumps = new List<PumpModel>();
                            var terminal = new TerminalModel();
                            terminal.Guid = t.Guid;
                            terminal.IsLoggedIn = t.IsLoggedIn;
                            terminal.LogInTimeStamp = t.LogInTimeStamp;
                            terminal.LogOffTimeStamp = t.LogOffTimeStamp;
                            terminal.WorkstationID = t.WorkstationID;
                            // Same Guid.Empty fallback as in GetStations when the terminal has no
                            // station.
                            terminal.StationGuid = t.StationGuid.HasValue ? t.StationGuid.Value : Guid.Empty;
                            if (t.Pumps != null)
                            {
                                foreach (Pump p in t.Pumps)
                                {
                                    var pump = new PumpModel();
                                    var products = new List<ProductModel>();
                                    pump.Guid = p.Guid;
                                    pump.PumpIdentifier = p.PumpIdentifier;
                                    pump.PumpNumber = p.PumpNumber;
                                    pump.TerminalGuid = p.TerminalGuid.HasValue ? p.TerminalGuid.Value : Guid.Empty;
                                    if (p.ProductPumpLinks != null)
                                    {
                                        foreach (ProductPumpLink pl in p.ProductPumpLinks)
                                        {
                                            var product = new ProductModel();
                                            product.AdditionalProductCode = pl.Product.AdditionalProductCode.HasValue ? pl.Product.AdditionalProductCode.Value : 0;
                                            product.AdditionalProductText = pl.Product.AdditionalProductInfo;
                                            product.ProductCode = pl.Product.ProductCode;
                                            product.UnitMeasure = pl.Product.UnitMeasure;
                                            product.UnitPrice = pl.Product.UnitPrice.ToString();
                                            products.Add(product);
                                        }
                                    }

                                    pump.Products = products;
                                    pumps.Add(pump);
                                }
                            }
                            // Pumps within each terminal are ordered by number, as in GetStations.
                            terminal.Pumps = pumps.OrderBy(y => y.PumpNumber).ToList();
                            terminals.Add(terminal);
                        }
                    }

                    station.Terminals = terminals;
                    listDb.Add(station);
                }
                return listDb.OrderBy(z => z.Name).AsQueryable();
            }
            return (new List<StationModel>()).AsQueryable();
        }

        /// <summary>
        /// Builds the lighter mobile model for one mandator's stations. The station gets no
        /// terminal list; it gets a single list holding the pumps of all its terminals.
        /// </summary>
        public IQueryable<StationModelForMobile> GetStationsForMobileApp(Guid mandatorGuid)
        {
            IQueryable<Station> stationsDb = _unitOfWork.StationRepository.GetAll().Where(x => x.MandatorGuid == mandatorGuid);

            var listDb = new List<StationModelForMobile>();

            if (stationsDb != null)
            {
                foreach (Station u in stationsDb)
                {
                    var station = new StationModelForMobile();
                    station.Guid = u.Guid;
                    station.CardAcceptorID = u.CardAcceptorID;
                    station.VATNumber = u.VatNumber;
                    station.Name = u.Name;
                    station.Street1 = u.Street1;
                    station.Street2 = u.Street2;
                    station.Town = u.Town;
                    station.Country = u.Country;
                    station.PostCode = u.PostCode;
                    station.Phone = u.Phone;
                    station.Fax = u.Fax;
                    station.Email = u.Email;
                    station.GPSLat = u.GPSLat;
                    station.GPSLong = u.GPSLong;
                    station.MandatorGuid = u.MandatorGuid;
                    // Declared per station but outside the terminal loop, so pumps from every
                    // terminal of the station pile up in this one list.
                    var pumps = new List<PumpModel>();
                    if (u.Terminals != null)
                    {
                        foreach (Terminal t in u.Terminals)
                        {

                            // The terminal model is filled in, but only its pumps reach the
                            // returned station, through the shared list.
                            var terminal = new TerminalModel();
                            terminal.Guid = t.Guid;
                            terminal.IsLoggedIn = t.IsLoggedIn;
                            terminal.LogInTimeStamp = t.LogInTimeStamp;
                            terminal.LogOffTimeStamp = t.LogOffTimeStamp;
                            terminal.WorkstationID = t.WorkstationID;
                            terminal.StationGuid = t.StationGuid.HasValue ? t.StationGuid.Value : Guid.Empty;
                            if (t.Pumps != null)
                            {
                                foreach (Pump p in t.Pumps)
                                {
                                    var pump = new PumpModel();
                                    var products = new List<ProductModel>();
                                    pump.Guid = p.Guid;
                                    pump.PumpIdentifier = p.PumpIdentifier;
                                    pump.PumpNumber = p.PumpNumber;
                                    pump.TerminalGuid = p.TerminalGuid.HasValue ? p.TerminalGuid.Value : Guid.Empty;
                                    if (p.ProductPumpLinks != null)
                                    {
                                        foreach (ProductPumpLink pl in p.ProductPumpLinks)
                                        {
                                            var product = new ProductModel();
                                            product.AdditionalProductCode = pl.Product.AdditionalProductCode.HasValue ? pl.Product.AdditionalProductCode.Value : 0;
                                            product.AdditionalProductText = pl.Product.AdditionalProductInfo;
                                            product.ProductCode = pl.Product.ProductCode;
                                            product.UnitMeasure = pl.Product.UnitMeasure;
                                            product.UnitPrice = pl.Product.UnitPrice.ToString();
                                            products.Add(product);
                                        }
                                    }

                                    pump.Products = products;
                                    pumps.Add(pump);
                                }
                            }
                            // This assigns the same shared list object, not a per-terminal copy.
                            terminal.Pumps = pumps;
                        }
                    }

                    // Pumps from all terminals are merged and sorted by number. For example,
                    // terminal A with pumps 2 and 4 and terminal B with pump 1 give 1, 2, 4.
                    station.Pumps = pumps.OrderBy(y => y.PumpNumber).ToList();
                    listDb.Add(station);
                }
            }
            // Unlike the other list methods, there is no separate empty branch: a null query
            // leaves listDb empty and an empty sorted queryable is returned.
            return (listDb.OrderBy(z => z.Name)).AsQueryable();

        }

        /// <summary>
        /// Creates a station entity from the model and saves it. The result is reported in a
        /// JObject instead of an exception: "success" holds the string "true" or "false", and
        /// "message" and "exception" hold text.
        /// </summary>
        public JObject AddNewStation(StationModel station)
        {
            Station stationDb = new Station();
            // The key is always newly generated, so any Guid set on the incoming model is ignored.
            stationDb.Guid = Guid.NewGuid();
            stationDb.CardAcceptorID = station.CardAcceptorID;
            stationDb.VatNumber = station.VATNumber;
            stationDb.Name = station.Name;
            stationDb.Street1 = station.Street1;
            stationDb.Street2 = station.Street2;
            stationDb.Town = station.Town;
            stationDb.Country = station.Country;
            stationDb.PostCode = station.PostCode;
            stationDb.Phone = station.Phone;
            stationDb.Fax = station.Fax;
            stationDb.Email = station.Email;
            stationDb.GPSLat = station.GPSLat;
            stationDb.GPSLong = station.GPSLong;
            stationDb.MandatorGuid = station.MandatorGuid;
            // Add only stages the entity in the unit of work; nothing reaches the database until
            // the Save inside the try block.
            _unitOfWork.StationRepository.Add(stationDb);
            var obj = new JObject();
            try
            {
                // Every exception raised by the save ends in one of the handlers below, which log
                // it and return a failure object, so callers must read "success" instead of
                // catching.
                _unitOfWork.Save();
                obj.Add(new JProperty("success", "true"));
                obj.Add(new JProperty("message", "The station was successfully added"));
                obj.Add(new JProperty("exception", ""));
                return obj;
            }
            catch (DbUpdateException ex)
            {
                obj.Add(new JProperty("success", "false"));
                obj.Add(new JProperty("message", "A terminal with given details already exists."));
                obj.Add(new JProperty("exception", ex.InnerException.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("Station/AddNewStation");
                Log.Socket.Error("A terminal with given details already exists.");
                Log.Socket.Error("Message:" + ex.Message);
                Log.Socket.Error("Inner Exception:" + ex.InnerException.ToString());
                return obj;
            }
            catch (DbEntityValidationException ex)
            {
                obj.Add(new JProperty("success", "false"));
                obj.Add(new JProperty("message", "Please complete all the empty fields."));
                obj.Add(new JProperty("exception", ex.Message.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("Station/AddNewStation");
                Log.Socket.Error("Please complete all the empty fields.");
                Log.Socket.Error("Message:" + ex.Message);
                Log.Socket.Error("Inner Exception:" + ex.InnerException?.ToString());
                return obj;
            }
            catch (Exception ex)
            {
                obj.Add(new JProperty("success", "false"));
                obj.Add(new JProperty("message", "ERRRR."));
                obj.Add(new JProperty("exception", ex.InnerException?.ToString()));
                Log.Socket.Error("-----------------------------------------------");
                Log.Socket.Error("Station/AddNewStation");
                Log.Socket.Error("ERRRR.");
                Log.Socket.Error("Message:" + ex.Message);
                Log.Socket.Error("Inner Exception:" + ex.InnerException?.ToString());
                return obj;
            }
        }

        /// <summary>
        /// Returns the stations of every mandator that lie within 500 metres of the given point, or
        /// null, not an empty list, when none do. GeoCoordinate's constructor throws for a latitude
        /// outside -90..90 or a longitude outside -180..180.
        /// </summary>
        public List<StationModel> GetDistance(double GPSLat, double GPSLong)
        {
            int i = 500; // 500 meters
            double Dist = 0;
            GeoCoordinate geoC1 = new GeoCoordinate(GPSLat, GPSLong);
            var list = new List<StationModel>();
            // This builds the full station, terminal, pump and product tree for all stations
            // before any distance test, so the cost grows with the whole table.
            var dbStations = this.GetStations();
            foreach (var station in dbStations)
            {
                // Stations missing either coordinate are skipped, not treated as being at distance
                // zero.
                if (station.GPSLat.HasValue && station.GPSLong.HasValue)
                {
                    GeoCoordinate geoC2 = new GeoCoordinate((double)station.GPSLat.Value, (double)station.GPSLong.Value);
                    // GetDistanceTo returns the great-circle distance in metres. For example, a
                    // station 0.003 degrees of latitude north of the point is about 334 m away and
                    // is kept; one 0.005 degrees north, about 556 m away, is dropped.
                    Dist = geoC1.GetDistanceTo(geoC2);
                    // The comparison is inclusive, so a station exactly 500 m away is kept.
                    if (Dist <= i)
                    {
                        list.Add(station);
                    }
                }

            }
            // An empty result is turned into null, so callers must check for null before using the
            // list.
            if (list.Count > 0)
            {
                return list;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Mobile variant of GetDistance: only the given mandator's stations are tested, and the
        /// same 500 m inclusive radius and null-when-empty rule apply.
        /// </summary>
        public List<StationModelForMobile> GetDistanceForMobileApp(Guid mandatorGuid, double GPSLat, double GPSLong)
        {
            int i = 500; // 500 meters
            double Dist = 0;
            GeoCoordinate geoC1 = new GeoCoordinate(GPSLat, GPSLong);
            var list = new List<StationModelForMobile>();
            // The candidates come from GetStationsForMobileApp, so each kept station carries its
            // merged, number-sorted pump list.
            var dbStations = this.GetStationsForMobileApp(mandatorGuid);
            foreach (var station in dbStations)
            {
                if (station.GPSLat.HasValue && station.GPSLong.HasValue)
                {
                    GeoCoordinate geoC2 = new GeoCoordinate((double)station.GPSLat.Value, (double)station.GPSLong.Value);
                    Dist = geoC1.GetDistanceTo(geoC2);
                    if (Dist <= i)
                    {
                        list.Add(station);
                    }
                }

            }
            if (list.Count > 0)
            {
                return list;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the station entity, not a model, that owns the terminal with this workstation ID
        /// under a station with this card acceptor ID. It returns null when no terminal matches.
        /// </summary>
        public Station GetStation(string cardAcceptorId, string workstationID)
        {
            Station result = null;

            // Both IDs must match on the same terminal row. If several terminals match,
            // FirstOrDefault picks one with no ordering applied.
            Terminal terminal = _unitOfWork.TerminalRepository.GetAll().FirstOrDefault(t => t.WorkstationID == workstationID && t.Station.CardAcceptorID == cardAcceptorId);

            if (terminal != null)
            {
                // A second query by the terminal's station key. It also yields null if that key
                // matches no station, for example when the terminal has no station link.
                result = _unitOfWork.StationRepository.GetAll().Where(s => s.Guid == terminal.StationGuid).FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Maps the given station entities to export models. It adds their charging points, picks a
        /// logo based on the protocol, and for protocol "NONE" adds article and service names from
        /// the mapping tables. It then appends the product text of every pump-linked product. A
        /// null input gives an empty queryable.
        /// </summary>
        public IQueryable<StationModelForExport> MappedStationsForExport(IQueryable<Station> stations)
        {
            var stationsForExport = new List<StationModelForExport>();
            Guid mandatorId = Guid.Parse("00000000-0000-0000-0000-000000000000");
            // The first settings row is read once and used for every station's logo.
            SettingsForAdmin setting = _unitOfWork.SettingsRepository.GetAll().FirstOrDefault();
            if (stations != null)
            {
                foreach (Station s in stations)
                {
                    var stationExported = new StationModelForExport();
                    stationExported.Guid = s.Guid.ToString();
                    stationExported.CardAcceptorID = s.CardAcceptorID;
                    stationExported.Name = s.Name;
                    stationExported.Protocol = s.Protocol;
                    stationExported.Street = s.Street1;
                    stationExported.Town = s.Town;
                    stationExported.Country = s.Country;
                    stationExported.PostCode = s.PostCode;
                    stationExported.GPSLat = s.GPSLat;
                    stationExported.GPSLong = s.GPSLong;
                    stationExported.ProviderName = s.ProviderName;
                    stationExported.ProviderLogo = s.ProviderLogo;
                    // The charging point list is created only when the navigation collection is
                    // non-null; otherwise it keeps the model's default value.
                    if (s.ChargingPoints != null)
                    {
                        stationExported.ChargingPoints = new List<ChargingPointModel>();
                        foreach (ChargingPoint cp in s.ChargingPoints)
                        {
                            var chargingPoint = new ChargingPointModel();
                            chargingPoint.Guid = cp.Guid;
                            chargingPoint.EvseId = cp.EvseId;
                            chargingPoint.MajorStatus = cp.MajorStatus;
                            chargingPoint.MinorStatus = cp.MinorStatus;
                            chargingPoint.TTL = cp.TTL;
                            chargingPoint.Status = cp.Status;
                            stationExported.ChargingPoints.Add(chargingPoint);
                        }
                    }
                    // Protocol matching is exact and case-sensitive. A station with any protocol
                    // other than "OCHP" or "OICP" gets no charging point logo.
                    if (s.Protocol == "OCHP")
                    {
                        stationExported.ChargingPointLogo = setting.SmartlabLogo;
                    }
                    else if (s.Protocol == "OICP")
                    {
                        stationExported.ChargingPointLogo = setting.HubjectLogo;
                    }
                    // Only "NONE" stations get article and service names. For other protocols,
                    // Services stays unset, and Products starts empty before the terminal loop
                    // below.
                    if (s.Protocol == "NONE")
                    {
                        var product = new List<ArticleModel>();
                        // The mapping rows are matched by station key, and each one gives a single
                        // name-only model.
                        var article = _unitOfWork.ArticleStationMappingRepository.GetAll().Where(a => a.StationGuid == s.Guid);
                        foreach (ArticleStationMapping a in article)
                        {
                            var pr = new ArticleModel();
                            pr.Name = a.ArticleName;
                            product.Add(pr);
                        }

                        var services = new List<ServicesModel>();
                        var service = _unitOfWork.ServiceStationMappingRepository.GetAll().Where(a => a.StationGuid == s.Guid);
                        foreach (ServiceStationMapping a in service)
                        {
                            var pr = new ServicesModel();
                            pr.Name = a.ServiceName;
                            services.Add(pr);
                        }

                        stationExported.Products = product;
                        stationExported.Services = services;
                    }
                    foreach (Terminal t in s.Terminals)
                    {
                        // The list is seeded from whatever Products already holds, so terminals
                        // build on one another. For example, articles [A] with terminal 1 linking
                        // products X and Y, then terminal 2 linking Z, give [A, X, Y] and then [A,
                        // X, Y, Z].
                        var products = new List<ArticleModel>(stationExported.Products ?? Enumerable.Empty<ArticleModel>());
                        foreach (Pump p in t.Pumps)
                        {
                            if (p.ProductPumpLinks != null)
                            {
                                foreach (ProductPumpLink pl in p.ProductPumpLinks)
                                {
                                    var product = new ArticleModel();
                                    // The export name is the product's additional info text, not
                                    // its code. A product linked to two pumps is listed twice,
                                    // because duplicates are not removed.
                                    product.Name = pl.Product.AdditionalProductInfo;
                                    products.Add(product);
                                }
                            }
                        }
                        // Each terminal replaces Products with the longer list, so after the loop
                        // it holds the articles plus every terminal's products. A station with no
                        // terminals keeps only its articles.
                        stationExported.Products = products;
                    }
                    stationsForExport.Add(stationExported);
                }
            }
            // As with the other mappers, the result is an in-memory list wrapped as a queryable.
            return stationsForExport.AsQueryable();
        }

    }
}
