/*
 * Handles a site-information service request from a connected site application and synchronises
 * the database with it. HandleRequestOperation first rejects the request if the card acceptor ID
 * is missing, if the certificate thumbprint does not validate, if CheckTerminal returns no
 * terminal, or if the SSL pool entry for the workstation and card acceptor is absent or bound to a
 * different socket. It then calls UpdateTerminalInfo for terminal and station fields and walks the
 * request's pump entries, creating pumps, products and product-pump links and calling
 * UpdateProduct for product data. Products and pumps absent from the request are deleted at the
 * end. All edits go through one MPPAEntities context and are committed by a single SaveChanges,
 * which only runs while the shared updateSuccess flag is still true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.datamodel;
using System.Data.Entity.Validation;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.ServiceMessages
{
    /// <summary>
    /// Request handler whose outcome is reported through the inherited Result, which
    /// HandleRequestOperation fills in after reading the stored ServiceRequest.
    /// </summary>
    public class SiteInformationMessage : ServiceMessageHandler
    {
        /// <summary>
        /// Only stores the request; nothing is validated until HandleRequestOperation runs.
        /// </summary>
        public SiteInformationMessage(ServiceRequest serviceRequest)
        {
            ServiceRequest = serviceRequest;
        }

        /// <summary>
        /// Returns nothing; callers read the outcome from Result, which is replaced with a fresh
        /// instance on every call.
        /// </summary>
        public override void HandleRequestOperation(Socket socket, SslStream ssl, string CertificateThumbprint)
        {
            Result = new Result();

            // A missing card acceptor ID fails the request before any certificate or database
            // work.
            if (ServiceRequest.CardAcceptorID == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing.";
            }
            else
            {
                TLSCertificateHelper tLSCertificateHelper = new TLSCertificateHelper();

                // On a thumbprint mismatch the method returns before opening the database, so
                // Result.Terminal stays unset.
                if (!tLSCertificateHelper.ThumbprintIsValid(ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID, CertificateThumbprint))
                {
                    Result.OverallResult = RequestResultType.Failure;
                    Result.ActionCodeText = "The certificate thumbprint validation failed.";
                    return;
                }

                var siteInformationField = ServiceRequest.SiteInformation;

                // Cleared by an unparsable pump number, a missing product code or any exception. A
                // false value skips the deletions and SaveChanges, so none of the tracked edits
                // are persisted.
                bool updateSuccess = true;

                Terminal terminal = null;
                // Every change below is only tracked by this context until SaveChanges; an early
                // return or failure lets the context be disposed with the edits discarded.
                using (MPPAEntities db = new MPPAEntities())
                {
                    terminal = CheckTerminal(ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID, db);
                    if (terminal == null)
                    {
                        // This method sets no OverallResult on this path, so Result keeps whatever
                        // state it has when CheckTerminal returns.
                        return;
                    }

                    // The request must arrive on the socket already registered in the SSL pool for
                    // this workstation and card acceptor pair; a missing entry or a different
                    // socket fails with the terminal attached.
                    var SMA = SiteMobileApplicationPoolSSL.Get(ServiceRequest.CardAcceptorID, ServiceRequest.WorkstationID);
                    if (SMA != null)
                    {
                        if (SMA.Socket != socket)
                        {
                            Result.OverallResult = RequestResultType.Failure;
                            Result.Terminal = terminal;
                            Log.Socket.Debug(String.Format("SMA with WorkstationID {0} and CardAcceptorID = {1} is already logged in on another socket.", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID));
                            return;
                        }
                    }
                    else
                    {
                        Result.OverallResult = RequestResultType.Failure;
                        Result.Terminal = terminal;
                        Log.Socket.Debug(String.Format("SMA with WorkstationID {0} and CardAcceptorID = {1} is not found in SMA pool.", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID));
                        return;
                    }

                    // Terminal and station fields are changed on tracked entities here, but they
                    // are only written if the pump processing below leaves updateSuccess true.
                    terminal = UpdateTerminalInfo(terminal, siteInformationField);
                    // Snapshot of the distinct products linked to any of this terminal's pumps,
                    // taken before links change. It serves both as the lookup for product codes
                    // and as the candidate list for deletion after the loop.
                    List<Product> currentProducts = terminal.Pumps.SelectMany(f => f.ProductPumpLinks, (f, s) => s.Product).Distinct().ToList();

                    // Every product code and every parsed pump number seen in the request is
                    // gathered here, so anything absent can be deleted after the loop.
                    List<string> xmlStationProductCodes = new List<string>();
                    List<int> xmlPumps = new List<int>();
                    // With no pump entries both lists stay empty, so the deletion step later
                    // removes every current product and every pump of this terminal.
                    if (siteInformationField.PumpProducts != null)
                    {
                        // Each group is one pump. Keys are compared as strings, so "1" and "01"
                        // form two groups that both parse to pump 1 and update the same pump in
                        // turn.
                        var pumpGroups = siteInformationField.PumpProducts.GroupBy(p => p.PumpNumber);
                        foreach (var pumpProducts in pumpGroups) //Para cada bomba nos produtos
                        {
                            // An unparsable key stops the whole pump loop, not just this group.
                            if (int.TryParse(pumpProducts.Key, out int pumpNumber))
                            {
                                xmlPumps.Add(pumpNumber);

                                // Expects at most one pump per number on the terminal; a second
                                // match makes SingleOrDefault throw, and this lookup is outside
                                // the try below.
                                Pump existingPump = terminal.Pumps.SingleOrDefault(p => p.PumpNumber == pumpNumber);
                                if (existingPump == null)
                                {
                                    // The Guid is assigned in code, and adding the pump to the
                                    // navigation collection is what makes the context insert it on
                                    // save.
                                    existingPump = new Pump();
                                    existingPump.Guid = Guid.NewGuid();
                                    existingPump.PumpNumber = pumpNumber;
                                    terminal.Pumps.Add(existingPump);
                                }

                                //Busca pela identificação da bomba
                                SiteProductType pumpWithIdentifier = pumpProducts.FirstOrDefault(p => p.PumpIdentifier != null);
                                // The first entry with a non-null identifier wins; if none has
                                // one, the stored identifier is kept.
                                if (pumpWithIdentifier != null)
                                    existingPump.PumpIdentifier = pumpWithIdentifier.PumpIdentifier;

                                // Counts every entry of this pump across all product codes,
                                // starting at 1. GroupBy keeps first-appearance order, so entries
                                // A, B, A give code A sequences 1 and 2 and code B sequence 3.
                                int sequenceNo = 0;
                                List<string> xmlProductCodes = pumpProducts.Select(p => p.ProductCode).ToList();
                                xmlStationProductCodes = xmlStationProductCodes.Concat(xmlProductCodes).Distinct().ToList();
                                // Links whose product code does not appear anywhere in this pump's
                                // entries are dropped from the pump.
                                List<ProductPumpLink> productsToBeDeleted = existingPump.ProductPumpLinks.Where(p => !xmlProductCodes.Contains(p.Product.ProductCode)).ToList();
                                db.ProductPumpLinks.RemoveRange(productsToBeDeleted);
                                try
                                {
                                    // A pump may list the same code more than once. Each
                                    // occurrence is matched to one existing link of that product.
                                    var productGroups = pumpProducts.GroupBy(p => p.ProductCode);
                                    foreach (var products in productGroups) //Para cada produto na bomba
                                    {
                                        // Position of the current entry among entries with the
                                        // same code. The nth entry is paired with the nth existing
                                        // link, ordered by stored Sequence.
                                        int index = 0; //Variavel auxiliar - serve para iterar a lista de ProductPumpLink
                                        foreach (var product in products) //Para cada produto com este codigo
                                        {
                                            // The break leaves only this code's entries. Later
                                            // codes and pumps are still processed, but
                                            // updateSuccess is now false, so nothing is saved.
                                            if (product.ProductCode == null)
                                            {
                                                Log.Socket.Error(String.Format("The product code field does not exist for pump {0}. This is a mandatory field.", pumpProducts.Key));
                                                updateSuccess = false;
                                                break;
                                            }

                                            sequenceNo++;

                                            //Busca o registo de produto na BD
                                            Product dbProduct = currentProducts.SingleOrDefault(p => p.ProductCode == product.ProductCode);
                                            if (dbProduct == null) //Se o produto nao existe na BD
                                            {
                                                //Criacao do Product
                                                var newProduct = new Product();
                                                newProduct.Guid = Guid.NewGuid();
                                                newProduct.ProductCode = product.ProductCode;
                                                // The link below refers to the new product by
                                                // ProductGuid only, so the Guid must be set before
                                                // the link is built.
                                                newProduct = UpdateProduct(newProduct, product);
                                                db.Products.Add(newProduct);
                                                //Criacao do ProductPumpLink
                                                existingPump.ProductPumpLinks.Add(new ProductPumpLink()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    ProductGuid = newProduct.Guid,
                                                    Sequence = sequenceNo
                                                });
                                                // Adding the product to the snapshot lets later
                                                // pumps with the same code reuse it instead of
                                                // creating another row. Because its code is also in
                                                // xmlStationProductCodes, the deletion step keeps
                                                // it.
                                                currentProducts.Add(newProduct);
                                            }
                                            else //Se o produto ja existe na BD
                                            {
                                                //Busca na BD esse produto associado a essa bomba ordenado pela sequencia
                                                List<ProductPumpLink> existingProducts = existingPump.ProductPumpLinks.Where(l => l.ProductGuid == dbProduct.Guid).OrderBy(l => l.Sequence).ToList();
                                                // The product exists at the station but not on this
                                                // pump, so it gets its fields refreshed and a first
                                                // link here.
                                                if (existingProducts.Count() == 0) //Se nao houver nenhum
                                                {
                                                    dbProduct = UpdateProduct(dbProduct, product);
                                                    existingPump.ProductPumpLinks.Add(new ProductPumpLink()
                                                    {
                                                        Guid = Guid.NewGuid(),
                                                        ProductGuid = dbProduct.Guid,
                                                        Sequence = sequenceNo
                                                    });
                                                }
                                                else
                                                {
                                                    // Only the first occurrence of a code updates the
                                                    // product's fields. Later occurrences just renumber
                                                    // or add links, so their price and unit data never
                                                    // reach the Product row.
                                                    if (index == 0) // Se for o primeiro da sequencia, atualiza o produto e troca a sequencia 
                                                    {
                                                        dbProduct = UpdateProduct(dbProduct, product);
                                                        existingProducts[index].Sequence = sequenceNo;
                                                    }
                                                    else
                                                    {
                                                        // If there are more occurrences in the request than
                                                        // existing links, each extra occurrence gets a new
                                                        // link with the current sequence.
                                                        if (existingProducts.Count >= index + 1) // se houver o produto na posicao index da lista, troca a sequencia 
                                                            existingProducts[index].Sequence = sequenceNo;
                                                        else // nao existe
                                                        {
                                                            //Adiciona novo ProductPumpLink porque já existe o produto na Bomba
                                                            existingPump.ProductPumpLinks.Add(new ProductPumpLink()
                                                            {
                                                                Guid = Guid.NewGuid(),
                                                                ProductGuid = dbProduct.Guid,
                                                                Sequence = sequenceNo
                                                            });
                                                        }
                                                    }
                                                }
                                            }
                                            // Counted even on the path that creates a new product,
                                            // so a second occurrence of a new code takes the
                                            // existing-product path with index 1.
                                            index++;
                                        }
                                        //Remover todos, menos os ultimos sequenceNo produtos que acabamos de adicionar na pump
                                        List<ProductPumpLink> existedProductsToDetete = existingPump.ProductPumpLinks.Where(l => l.Sequence > sequenceNo && l.Product.ProductCode == products.Key).ToList();
                                        db.ProductPumpLinks.RemoveRange(existedProductsToDetete);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any exception while handling this pump's products marks
                                    // failure and stops processing the remaining pumps.
                                    Log.Socket.Error(String.Format("Error while updating the products for pump number {0}", pumpProducts.Key));
                                    Log.Socket.Error(e);
                                    updateSuccess = false;
                                    break;
                                }
                            }
                            else
                            {
                                // A non-numeric pump key fails the request and stops the loop.
                                // Pumps that were already processed are not saved.
                                Log.Socket.Error("Pump number '" + pumpProducts.Key + "' could not be parsed to int. The operation could not be completed.");
                                updateSuccess = false;
                                break;
                            }
                        }
                    }

                    //Remover produtos na base de dados de todos os postos que não existirem na informação nova.
                    if (updateSuccess)
                    {
                        // Only reached when every pump was processed without error, so a partial
                        // request never triggers deletions.
                        try
                        {
                            // Products whose code appears under no pump in the request are
                            // removed. For example, current codes A, B and C with request codes A,
                            // C and D delete only B, while D was added during the loop.
                            // VehicleProductMappings that point at each removed product are
                            // deleted first.
                            var deletedProducts = currentProducts.Where(s => !xmlStationProductCodes.Contains(s.ProductCode)).ToList();
                            foreach (var deletedProd in deletedProducts)
                            {
                                var mappings = db.VehicleProductMappings.Where(v => v.ProductGuid == deletedProd.Guid).ToList();
                                db.VehicleProductMappings.RemoveRange(mappings);
                            }

                            db.Products.RemoveRange(deletedProducts);

                            // Pumps whose number was not in the request are removed; xmlPumps only
                            // holds numbers that parsed successfully.
                            var deletedPumps = terminal.Pumps.Where(g => !xmlPumps.Contains(g.PumpNumber)).ToList();
                            db.Pumps.RemoveRange(deletedPumps);
                            // The single commit for everything above, including the terminal and
                            // station changes from UpdateTerminalInfo.
                            db.SaveChanges();
                        }
                        catch (DbEntityValidationException e)
                        {
                            updateSuccess = false;
                            Log.Socket.Error("There was an error when updating the database: " + e);
                            ExceptionHelper.LogDbEntityValidationException(e);
                        }
                        catch (Exception e)
                        {
                            updateSuccess = false;
                            Log.Socket.Error("There was an error when updating the database: " + e);
                        }
                    }
                }

                // Reached after both successful and failed database work, so the terminal is
                // attached to the result either way.
                Result.OverallResult = updateSuccess ? RequestResultType.Success : RequestResultType.Failure;
                Result.Terminal = terminal;
            }
        }

        /// <summary>
        /// Mutates and returns the same Product instance. Unit measure and price are always
        /// overwritten, while the two additional fields are only overwritten when present. A
        /// non-numeric AdditionalProductCode makes long.Parse throw, and every caller sits inside a
        /// try.
        /// </summary>
        private Product UpdateProduct(Product oldProduct, SiteProductType newProduct)
        {
            oldProduct.UnitMeasure = newProduct.UnitMeasure.ToString();
            oldProduct.UnitPrice = newProduct.UnitPrice;
            if (newProduct.AdditionalProductCode != null)
                oldProduct.AdditionalProductCode = long.Parse(newProduct.AdditionalProductCode);
            if (newProduct.AdditionalProductInfo != null)
                oldProduct.AdditionalProductInfo = newProduct.AdditionalProductInfo;

            return oldProduct;
        }

        /// <summary>
        /// Environment is always replaced, and a missing value clears it. Station details change
        /// only when the station's UpdateSiteInfo is set, and then only for fields the request
        /// supplies. Station type is recomputed whenever the request has pump entries. An
        /// unparsable coordinate throws out of this method, and its caller is outside the try
        /// blocks.
        /// </summary>
        private Terminal UpdateTerminalInfo(Terminal terminal, ServiceRequestSiteInformation siteInformationField)
        {
            if (siteInformationField.Enviroment != null)
            {
                terminal.EnviromentInUse = siteInformationField.Enviroment.EnviromentInUse.ToString();
            }
            else
                terminal.EnviromentInUse = null;

            if (terminal.Station.UpdateSiteInfo)
            {
                if (siteInformationField.VatNumber != null)
                    terminal.Station.VatNumber = siteInformationField.VatNumber;
                if (siteInformationField.Name != null)
                    terminal.Station.Name = siteInformationField.Name;
                if (siteInformationField.Location != null)
                {
                    if (siteInformationField.Location.Address != null)
                    {
                        if (siteInformationField.Location.Address.Street1 != null)
                            terminal.Station.Street1 = siteInformationField.Location.Address.Street1;
                        if (siteInformationField.Location.Address.Street2 != null)
                            terminal.Station.Street2 = siteInformationField.Location.Address.Street2;
                        if (siteInformationField.Location.Address.Town != null)
                            terminal.Station.Town = siteInformationField.Location.Address.Town;
                        if (siteInformationField.Location.Address.Country != null)
                            terminal.Station.Country = siteInformationField.Location.Address.Country;
                        if (siteInformationField.Location.Address.PostCode != null)
                            terminal.Station.PostCode = siteInformationField.Location.Address.PostCode;
                        if (siteInformationField.Location.Address.Phone != null)
                            terminal.Station.Phone = siteInformationField.Location.Address.Phone;
                        if (siteInformationField.Location.Address.Fax != null)
                            terminal.Station.Fax = siteInformationField.Location.Address.Fax;
                        if (siteInformationField.Location.Address.Email != null)
                            terminal.Station.Email = siteInformationField.Location.Address.Email;
                        if (siteInformationField.Location.Address.GPSLat != null)
                        {
                            // A decimal comma is turned into a point before parsing with invariant
                            // culture, so "38,7223" becomes 38.7223 instead of being read with the
                            // comma as a thousands separator.
                            var lat = siteInformationField.Location.Address.GPSLat.Replace(',', '.');
                            terminal.Station.GPSLat = Decimal.Parse(lat,
                                                                    System.Globalization.NumberStyles.Any,
                                                                    System.Globalization.CultureInfo.InvariantCulture);
                        }
                        if (siteInformationField.Location.Address.GPSLong != null)
                        {
                            var longt = siteInformationField.Location.Address.GPSLong.Replace(',', '.');
                            terminal.Station.GPSLong = Decimal.Parse(longt,
                                                                    System.Globalization.NumberStyles.Any,
                                                                    System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }
            }

            // Without pump entries the station type keeps its stored value.
            if (siteInformationField.PumpProducts != null)
            {
                // An LNG or H2 identifier anywhere in the request takes precedence over the wash
                // checks; the first such entry decides between the two.
                var stationTypePump = siteInformationField.PumpProducts.Where(p => p.PumpIdentifier == "LNG" || p.PumpIdentifier == "H2").FirstOrDefault();
                if (stationTypePump != null)
                {
                    if (stationTypePump.PumpIdentifier == "LNG")
                    {
                        terminal.Station.StationType = PumpIdentifierEnum.LNGStation.ToString();
                    }
                    else if (stationTypePump.PumpIdentifier == "H2")
                    {
                        terminal.Station.StationType = PumpIdentifierEnum.H2Station.ToString();
                    }
                }
                else
                {
                    // Wash and WashBox both count as wash. A null identifier fails both equality
                    // checks, so pumps without one count as non-wash below.
                    var washPump = siteInformationField.PumpProducts.Where(p => p.PumpIdentifier == PumpIdentifierEnum.Wash.ToString() || p.PumpIdentifier == PumpIdentifierEnum.WashBox.ToString()).FirstOrDefault();
                    if (washPump != null)
                    {
                        //Verification that the station is a wash station or wash and mobile app
                        bool existsPump = false;
                        // Only the station's other terminals, matched by a different
                        // WorkstationID, are checked for a non-wash pump.
                        foreach (var item in terminal.Station.Terminals.Where(t => t.WorkstationID != terminal.WorkstationID))
                        {
                            var x = item.Pumps.Where(p => p.PumpIdentifier != PumpIdentifierEnum.Wash.ToString() && p.PumpIdentifier != PumpIdentifierEnum.WashBox.ToString()).FirstOrDefault();
                            if (x != null)
                            {
                                existsPump = true;
                                break;
                            }
                        }

                        var otherPump = siteInformationField.PumpProducts.Where(p => p.PumpIdentifier != PumpIdentifierEnum.Wash.ToString() && p.PumpIdentifier != PumpIdentifierEnum.WashBox.ToString()).FirstOrDefault();

                        // Wash pumps together with any non-wash pump on another terminal or in
                        // this request give "WashMixt"; wash pumps alone give "Wash".
                        if (existsPump || otherPump != null)
                        {
                            terminal.Station.StationType = "WashMixt";
                        }
                        else
                        {
                            terminal.Station.StationType = PumpIdentifierEnum.Wash.ToString();
                        }
                    }
                    else
                    {
                        //Verification that the station is a wash station or wash and mobile app
                        bool existsPump = false;
                        // Without wash pumps in this request, the station is still "WashMixt" if
                        // another terminal has a wash pump; otherwise the type is cleared.
                        foreach (var item in terminal.Station.Terminals.Where(t => t.WorkstationID != terminal.WorkstationID))
                        {
                            var x = item.Pumps.Where(p => p.PumpIdentifier == PumpIdentifierEnum.Wash.ToString() || p.PumpIdentifier == PumpIdentifierEnum.WashBox.ToString()).FirstOrDefault();
                            if (x != null)
                            {
                                existsPump = true;
                                break;
                            }
                        }

                        if (existsPump)
                        {
                            terminal.Station.StationType = "WashMixt";
                        }
                        else
                        {
                            terminal.Station.StationType = null;
                        }
                    }
                }

            }
            // Returns the same tracked instance it was given, already modified.
            return terminal;
        }
    }
}
