/*
 * Handles a Login service request from a workstation. It checks the CardAcceptorID, then the
 * certificate thumbprint, then looks up the terminal by WorkstationID and the station's
 * CardAcceptorID. It marks that terminal as logged in and binds the socket and TLS stream into the
 * SMA pool, using the mandator's HBInterval. Then it updates the station's view rows: status
 * becomes online, and pumps and products are merged into the StationInfo JSON and the Products
 * list. The outcome goes into Result, along with the terminal found, which may be null.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using System;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.datamodel;
using System.Linq;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.businessLayer.Models.StationViewModel;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Net.Security;
using System.Data.Entity.Validation;
using System.Data.Entity.Infrastructure;
using System.Collections.Generic;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.ServiceMessages
{
    public class LoginMessage : ServiceMessageHandler
    {
        public LoginMessage(ServiceRequest serviceRequest)
        {
            this.ServiceRequest = serviceRequest;
        }

        /// <summary>
        /// Two database saves happen inside one context. The first saves the login and the pool
        /// change, and the second saves the station view update, which is a separate try block.
        /// </summary>
        public override void HandleRequestOperation(System.Net.Sockets.Socket socket, SslStream ssl, string CertificateThumbprint)
        {
            this.Result = new Result();

            // Requests without a CardAcceptorID fail before the thumbprint check or any database
            // access.
            if (this.ServiceRequest.CardAcceptorID == null)
            {
                this.Result.OverallResult = RequestResultType.Failure;
                this.Result.ActionCodeText = "CardAcceptorID is missing.";
                return;
            }

            // Starts as true and is cleared by each failure branch below. Example: a valid
            // thumbprint and an existing terminal, with no exception in the first try, gives
            // Success.
            bool isLoggedIn = true;
            TLSCertificateHelper tlsHelper = new TLSCertificateHelper();
            if (!tlsHelper.ThumbprintIsValid(ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID, CertificateThumbprint))
            {
                isLoggedIn = false;
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = String.Format("Certificate thumbprint for machine with WorkstationID = {0} and CardAcceptorID = {1} is not valid.", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID);
                Log.Socket.Error(String.Format("Certificate thumbprint for machine with WorkstationID = {0} belonging to station with CardAcceptorID = {1} is not valid.", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID));
            }else

            {

                Terminal terminal = null;
                using (var context = new MPPAEntities())
                {
                    // Matches the workstation within the station that owns the CardAcceptorID.
                    // FirstOrDefault takes the first match if more than one terminal fits.
                    terminal = (from t in context.Terminals where t.WorkstationID == ServiceRequest.WorkstationID && t.Station.CardAcceptorID == ServiceRequest.CardAcceptorID select t).FirstOrDefault();
                    if (terminal != null)
                    {
                        // These changes are tracked by the context and written only by the
                        // SaveChanges calls below.
                        terminal.LogInTimeStamp = DateTime.UtcNow;
                        terminal.IsLoggedIn = true;

                        try
                        {
                            // Mandators.Find looks up the mandator by the station's MandatorGuid.
                            // Its HBInterval value is passed to the pool entry on insert.
                            Mandator mandator = context.Mandators.Find(terminal.Station.MandatorGuid);
                            var sma = SiteMobileApplicationPoolSSL.Get(ServiceRequest.CardAcceptorID, ServiceRequest.WorkstationID);
                            // With no existing entry, the new socket is inserted directly.
                            // Otherwise the old entry's socket is shut down in both directions and
                            // removed before the new one is inserted, so the latest login replaces
                            // any earlier connection for the same IDs.
                            if (sma == null)
                                SiteMobileApplicationPoolSSL.Insert(socket, ssl, ServiceRequest.CardAcceptorID, ServiceRequest.WorkstationID, mandator.HBInterval.Value);
                            else
                            {
                                sma.Socket.Shutdown(SocketShutdown.Both);
                                SiteMobileApplicationPoolSSL.Remove(ServiceRequest.CardAcceptorID, ServiceRequest.WorkstationID);
                                SiteMobileApplicationPoolSSL.Insert(socket, ssl, ServiceRequest.CardAcceptorID, ServiceRequest.WorkstationID, mandator.HBInterval.Value);
                            }

                            // The login flags are saved only after the pool update. An exception
                            // earlier in this block skips the save but keeps the terminal for the
                            // station view step.
                            context.SaveChanges();
                        }
                        catch (DbEntityValidationException exception)
                        {
                            // A validation error turns the result into Failure. The pool change
                            // made above is not undone here.
                            isLoggedIn = false;
                            Log.Socket.Error("There was an error when updating the database: " + exception);
                            ExceptionHelper.LogDbEntityValidationException(exception);
                        }
                        catch (Exception otherException)
                        {
                            // Any other error also gives Failure, and it is logged only at debug
                            // level.
                            isLoggedIn = false;
                            Log.Socket.Debug(otherException);
                        }

                        // update station view  to inform when a station comes online
                        try
                        {
                            // The view row is found by StationGuid, and the app row by its Guid
                            // compared with the same StationGuid.
                            StationView sv = context.StationViews.Where(x => x.StationGuid == terminal.StationGuid).FirstOrDefault();
                            StationViewApp svApp = context.StationViewApps.Where(x => x.Guid == terminal.StationGuid).FirstOrDefault();
                            if (svApp != null)
                            {
                                svApp.StationStatus = "online";
                            }
                            if (sv != null)
                            {
                                sv.StationStatus = "online";
                                // StationInfo holds the station model as JSON. It is read, changed
                                // in memory, and written back as a whole string.
                                StationModelForMantro smm = JsonConvert.DeserializeObject<StationModelForMantro>(sv.StationInfo);
                                smm.IsLoggedIn = "true";

                                // get all products from database and add them to station
                                List<string> uniqueProductsSender = new List<string>();
                                // Existing semicolon-separated product names are loaded first so
                                // that new ones are appended rather than replacing them.
                                if(sv.Products != string.Empty)
                                {
                                    uniqueProductsSender = sv.Products.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                }

                                // Builds one pump model per pump of this terminal. Each pump's
                                // products are de-duplicated by AdditionalProductInfo.
                                foreach (Pump pmp in terminal.Pumps)
                                {
                                    PumpModelForMantro pm = new PumpModelForMantro();
                                    pm.PId = pmp.Guid.ToString();
                                    pm.PIdnt = pmp.PumpIdentifier;
                                    // Pump's Workstation ID will be terminal Workstationid
                                    pm.WsId = terminal.WorkstationID;
                                    pm.PNr = pmp.PumpNumber;
                                    pm.Prd = new List<ProductModelForMantro>();

                                    // Example: two links whose AdditionalProductInfo is the same
                                    // name add only the first product model to this pump.
                                    List<string> addedProducts = new List<string>();

                                    foreach (ProductPumpLink ppl in pmp.ProductPumpLinks)
                                    {
                                        ProductModelForMantro prod = new ProductModelForMantro();
                                        prod.APC = ppl.Product.AdditionalProductCode.Value.ToString();
                                        prod.APT = ppl.Product.AdditionalProductInfo;
                                        prod.PrC = ppl.Product.ProductCode;
                                        prod.PrId = ppl.Product.Guid.ToString();
                                        prod.UM = ppl.Product.UnitMeasure;
                                        prod.UP = ppl.Product.UnitPrice.Value.ToString();

                                        if (!addedProducts.Contains(ppl.Product.AdditionalProductInfo))
                                        {
                                            addedProducts.Add(ppl.Product.AdditionalProductInfo);
                                            pm.Prd.Add(prod);
                                        }

                                        // Collects product names across all pumps for the
                                        // station-wide Products list, again keyed by
                                        // AdditionalProductInfo.
                                        if (!uniqueProductsSender.Contains(ppl.Product.AdditionalProductInfo))
                                        {
                                            uniqueProductsSender.Add(ppl.Product.AdditionalProductInfo);
                                        }     
                                    }

                                    // Pumps already in StationInfo, matched by PId, are left as
                                    // they are, so a repeated login adds only pumps that are new.
                                    if (!smm.Pmp.Any(x => x.PId == pm.PId))
                                    {
                                        smm.Pmp.Add(pm);
                                    }
                                }
                                // Products is rewritten with a trailing semicolon. Example:
                                // existing "A;" plus new "B" becomes "A;B;", and
                                // RemoveEmptyEntries drops the empty tail on the next split.
                                sv.StationInfo = JsonConvert.SerializeObject(smm);

                                // update unique products
                                sv.Products = string.Join(";", uniqueProductsSender) + ";";
                            }

                            // This save also writes any login changes still pending if the first
                            // save failed.
                            context.SaveChanges();
                        }
                        catch(Exception x)
                        {
                            // A failure in the station view step is only logged and does not
                            // change the login result.
                            Log.Socket.Error("Error logging in StationView: " + x);
                        }
                    }
                    else
                    {
                        // With no matching terminal, the result is Failure and Result.Terminal
                        // will be null.
                        isLoggedIn = false;
                        Result.ActionCodeText = String.Format("There is no terminal with WorkstationID = {0} and CardAcceptorID = {1} in database.", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID);
                        Log.Socket.Error(String.Format("There is no terminal with WorkstationID = {0} belonging to station with CardAcceptorID = {1} in database.", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID));
                    }
                }

                this.Result.OverallResult = isLoggedIn ? RequestResultType.Success : RequestResultType.Failure;
                // The terminal entity is returned to the caller after its context has been
                // disposed.
                this.Result.Terminal = terminal;

            }
        }
    }
}
