/*
 * Builds the outgoing MobileAuth request XML for a reserved pump and processes the site's
 * MobileAuth response. Each GenerateRequest overload finds the active transaction row, fills the
 * shared UnsolicitedRequest with request ID, POS data, terminal, card values, tender and optional
 * product restrictions and sale items, then marks the row WAITING_FOR_MOBILEAUTH_RESPONSE with the
 * new MobileAuthRequestID and saves it. HandleResponseOperation later matches the incoming
 * UnsolicitedResponse to that row by RequestID, CardAcceptorID and WorkstationID. On success it
 * creates or updates a Transaction and starts the financial-advice timer. On failure it resets or
 * removes the row and passes the outcome to the pending request waiters through their SetResult
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Schema;
using com.selvenex.services.mppa.businessLayer;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models.WEATModels;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.FleetNetHandler;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.datamodel;
using log4net;
using Console = System.Console;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using Transaction = com.selvenex.services.mppa.datamodel.Transaction;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages
{
    /// <summary>
    /// Message handler for the MobileAuth exchange. The request side writes into the inherited
    /// UnsolicitedRequest, and the response side reads the inherited UnsolicitedResponse and writes
    /// failures to Result.
    /// </summary>
    public class MobileAuthMessage : UnsolicitedMessageHandler
    {
        #region Properties

        #endregion

        #region Constructors

        /// <summary>
        /// Creates both an empty request and an empty response, so any GenerateRequest overload can
        /// be called on this instance.
        /// </summary>
        public MobileAuthMessage()
        {
            UnsolicitedRequest = new UnsolicitedRequest();
            UnsolicitedResponse = new UnsolicitedResponse();
        }

        /// <summary>
        /// Assigns only UnsolicitedResponse. The GenerateRequest overloads write into
        /// UnsolicitedRequest, which this constructor does not create.
        /// </summary>
        public MobileAuthMessage(UnsolicitedResponse unsolicitedResponse)
        {
            UnsolicitedResponse = unsolicitedResponse;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds the request for a logged-in app user at a terminal. A PSP session with a
        /// pre-payment transaction takes its card and amount from the stored payment transaction.
        /// Every other case uses the user's stored card with PIN and odometer in InString.
        /// productGuid, when given, restricts the sale to that product's code. Returns the
        /// serialized XML after saving the waiting state.
        /// </summary>
        public string GenerateRequest(Terminal terminal, string userId, string PIN, int mileage, string productGuid)
        {
            var site = SiteMobileApplicationPoolSSL.Get(terminal.Station.CardAcceptorID, terminal.WorkstationID);

            var xmlstring = string.Empty;
            string cardID = string.Empty;
            using (var entities = new MPPAEntities())
            {
                var user = entities.AspNetUsers.Find(userId);
                // SingleOrDefault allows at most one active transaction row per user. A second row
                // throws, and no row leaves transaction null for the dereferences below.
                var transaction = user.TransactionActiveStatus.SingleOrDefault();

                this.UnsolicitedRequest.RequestType = UnsolicitedRequestType.MobileAuth;
                this.UnsolicitedRequest.CardAcceptorID = terminal.Station.CardAcceptorID;
                this.UnsolicitedRequest.WorkstationID = terminal.WorkstationID;
                // The reference number ties this MobileAuth back to the earlier reserve-pump
                // request of the same active transaction.
                this.UnsolicitedRequest.ReferenceNumber = transaction.ReservePumpRequestID.ToString();
                var requestID = 0;

                // A user with a non-empty MandatorGuid gets a request ID from the per-user
                // generator. Otherwise the ID comes from the station's mandator sequence.
                if (user.MandatorGuid != (Guid.Empty))
                {
                    requestID = IdGenerator.GetNewRequestIdByUserId(userId);
                }
                else
                {
                    requestID = IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());
                }
                // The same requestID is stored on the active row further down.
                // HandleResponseOperation uses it as the key to find that row when the response
                // comes back.
                this.UnsolicitedRequest.RequestID = requestID.ToString();


                var mobileAuthRequestTerminal = new UnsolicitedRequestTerminal();
                var mobileAuthRequestTenderPanAutData = new UnsolicitedRequestTender();
                // The session lookup gets its own entity context, separate from the one used for
                // this request's changes.
                SessionClass sessionClass = new SessionClass(new MPPAEntities());


                #region PSP Validation

                // Payment-service (PSP) route, taken only when the session is PSP and the
                // transaction is not post-payment (IsPostPayment false or null). Here the card
                // data and approval already exist in a stored payment transaction.
                if (sessionClass.IsPSPSession(userId) && (transaction.IsPostPayment == false || transaction.IsPostPayment == null))
                {
                    // No odometer is sent for PSP. The -1 is also what ends up in
                    // transaction.Odometer below.
                    mileage = -1;
                    var mobileAuthRequestCardValue = new CardValueType();
                    // Four card slots are allocated, but only index 0 is filled. The array is
                    // recreated before the assignment below.
                    this.UnsolicitedRequest.CardValues = new CardValueType[4];
                    mobileAuthRequestTenderPanAutData.Authorization = new UnsolicitedRequestTenderAuthorization();

                    var paymentTransactionClass = new PaymentTransactionClass(entities);
                    var payment = paymentTransactionClass.GetPaymentTransactionByActiveTransaction(transaction.Guid);

                    mobileAuthRequestTerminal.TerminalID = terminal.Station.TerminalID;
                    // The STAN sent to the site is the payment transaction's own TransactionId.
                    mobileAuthRequestTerminal.STAN = payment.TransactionId;
                    mobileAuthRequestTenderPanAutData.TotalAmount = new UnsolicitedRequestTenderTotalAmount();

                    var mandator = entities.Mandators.Find(terminal.Station.MandatorGuid);

                    // The authorized amount is the smaller of the payment amount and the
                    // mandator's Amount, minus DecreasingAmount when one is set. Example: payment
                    // 80, mandator Amount 100, DecreasingAmount 5 gives 75. Payment 150 with the
                    // same mandator gives 95.
                    if (payment.Amount.Value < mandator.Amount)
                    {
                        mobileAuthRequestTenderPanAutData.TotalAmount.Value =
                            mandator.DecreasingAmount == null
                                ? payment.Amount.Value
                                : payment.Amount.Value - mandator.DecreasingAmount.Value;
                    }
                    else
                    {
                        mobileAuthRequestTenderPanAutData.TotalAmount.Value =
                            mandator.DecreasingAmount == null
                                ? mandator.Amount.Value
                                : mandator.Amount.Value - mandator.DecreasingAmount.Value;
                    }



                    CurrencyCode mobileAuthUnsolicitedRequestCurrencyCode = CurrencyCode.AED;
                    // The currency comes from the payment's currency code, matched to the enum
                    // without regard to case.
                    Enum.TryParse(payment.CurrencyCode, true, out mobileAuthUnsolicitedRequestCurrencyCode);

                    mobileAuthRequestTenderPanAutData.TotalAmount.CurrencySpecified = true;
                    mobileAuthRequestTenderPanAutData.TotalAmount.Currency = mobileAuthUnsolicitedRequestCurrencyCode;
                    mobileAuthRequestTenderPanAutData.Authorization =
                        new UnsolicitedRequestTenderAuthorization();
                    // The acquirer reference and approval code from the payment are forwarded so
                    // the site can tie the fuel sale to the existing authorization.
                    mobileAuthRequestTenderPanAutData.Authorization.AcquirerID =
                        payment.AcquirerReference;
                    mobileAuthRequestTenderPanAutData.Authorization.ApprovalCode =
                        payment.ApprovalCode;
                    mobileAuthRequestTenderPanAutData.Authorization.TimeStamp =
                        DateTime.UtcNow;


                    if (transaction.IsPostPayment != null && transaction.IsPostPayment == true)
                    {
                        mobileAuthRequestTerminal.STAN = null;
                        mobileAuthRequestTenderPanAutData = null;
                        
                    }

                    // An optional single product restriction. The product is loaded by GUID, and
                    // its ProductCode becomes the only allowed restriction code. A productGuid
                    // that is not a GUID makes Guid.Parse throw.
                    if (!string.IsNullOrEmpty(productGuid))
                    {
                        ProductRestrictionType[] productRestrictionType = new ProductRestrictionType[1];
                        var productClass = new ProductClass(new MPPAEntities());
                        var guid = Guid.Parse(productGuid);
                        var product = productClass.GetProduct(guid);
                        var item = new ProductRestrictionType();
                        item.RestrictionCodes = product.ProductCode;
                        productRestrictionType[0] = item;

                        mobileAuthRequestTenderPanAutData.ProductRestrictions = productRestrictionType;
                    }

                    // The card circuit is resolved from the payment means through the
                    // GroupCodeMappings row whose ThirdParty is "saferpay", compared in lowercase.
                    var groupCodeMapping = entities.GroupCodeMappings.Where(c => c.PaymentMethod == payment.PaymentMeans && c.ThirdParty.ToLower() == "saferpay").FirstOrDefault();

                    // A missing mapping is only logged. CardCircuit stays unset and the request is
                    // still built and sent.
                    if (groupCodeMapping == null)
                    {
                        Log.Socket.Error(
                            "The PaymentMethod " + payment.PaymentMeans + " doesn't have a matching GroupCode.");
                    }
                    else
                    {
                        mobileAuthRequestCardValue.CardCircuit = groupCodeMapping.GroupCode;
                    }
                    // The masked card number is both sent as CardID and kept in cardID for the
                    // active row.
                    cardID = payment.MaskedNumber;
                    mobileAuthRequestCardValue.CardID = payment.MaskedNumber;
                    // PSP requests use the Mobile entry mode. The stored-card path below uses
                    // MPPA.
                    mobileAuthRequestCardValue.CardEntryMode = CardEntryModeType.Mobile;

                    this.UnsolicitedRequest.CardValues = new CardValueType[4];
                    this.UnsolicitedRequest.CardValues[0] = mobileAuthRequestCardValue;
                    this.UnsolicitedRequest.Tender = mobileAuthRequestTenderPanAutData;
                }
                else
                {

                    #endregion
                    // Stored-card route: the user's registered payment card supplies PAN, track,
                    // group code and card system type.
                    var card = new CardClass(entities);
                    var paymentCard = card.GetCardForUser(user.Id);

                    var mobileAuthRequestCardValue = new CardValueType();
                    mobileAuthRequestTerminal.TerminalID = string.Empty;
                    // The track is appended as ";TRACK=..." only for pre-payment cards that have
                    // one. Post-payment, or a card with no track, sends the bare PAN.
                    if (paymentCard.Track == null || string.IsNullOrEmpty(paymentCard.Track))
                    {
                        mobileAuthRequestCardValue.CardID = paymentCard.PAN;
                    }
                    else if (transaction.IsPostPayment != null && transaction.IsPostPayment == true)
                    {
                        mobileAuthRequestCardValue.CardID = paymentCard.PAN;
                    }
                    else
                    {
                        mobileAuthRequestCardValue.CardID = paymentCard.PAN + ";TRACK=" + paymentCard.Track;
                    }

                    // Only the PAN, without track data, is kept for the active row's CardId.
                    cardID = paymentCard.PAN;

                    mobileAuthRequestCardValue.CardCircuit = paymentCard.CardLayout.GroupCode;
                    mobileAuthRequestCardValue.CardEntryMode = CardEntryModeType.MPPA;
                    // The card system type decides what goes into InString. "Vehicle" cards get
                    // the odometer only, "Driver" cards the PIN only, and other cards the PIN plus
                    // odometer. Example: PIN "1234", mileage 56000 gives "1234;ODO=56000". A
                    // mileage of -1 means no odometer.
                    if (paymentCard.CardSystemType.Description.Contains("Vehicle"))
                    {
                        if (mileage != -1)
                        {
                            // For post-payment transactions the Vehicle and other-card branches
                            // leave InString unset. The Driver branch sets the PIN regardless.
                            if (transaction.IsPostPayment == null || transaction.IsPostPayment == false)
                            {
                                mobileAuthRequestCardValue.InString = "ODO=" + mileage;
                            }
                        }
                        else if (transaction.IsPostPayment == null || transaction.IsPostPayment == false)
                        {
                            mobileAuthRequestCardValue.InString = "";
                        }
                        
                    }
                    else if (paymentCard.CardSystemType.Description.Contains("Driver"))
                    {
                        mobileAuthRequestCardValue.InString = PIN;
                    }
                    else
                    {
                        if (mileage != -1)
                        {
                            if (transaction.IsPostPayment == null || transaction.IsPostPayment == false)
                            {
                                mobileAuthRequestCardValue.InString = PIN + ";ODO=" + mileage;
                            }
                        }
                        else
                        {
                            if (transaction.IsPostPayment == null || transaction.IsPostPayment == false)
                            {
                                mobileAuthRequestCardValue.InString = PIN;
                            }
                        }
                    }

                    this.UnsolicitedRequest.CardValues = new CardValueType[4];
                    this.UnsolicitedRequest.CardValues[0] = mobileAuthRequestCardValue;

                    if (!string.IsNullOrEmpty(productGuid))
                    {
                        ProductRestrictionType[] productRestrictionType = new ProductRestrictionType[1];
                        var productClass = new ProductClass(new MPPAEntities());
                        var guid = Guid.Parse(productGuid);
                        var product = productClass.GetProduct(guid);
                        var item = new ProductRestrictionType();
                        item.RestrictionCodes = product.ProductCode;
                        productRestrictionType[0] = item;

                        mobileAuthRequestTenderPanAutData.ProductRestrictions = productRestrictionType;
                    }
                    // The tender is attached only for pre-payment. In post-payment no Tender is
                    // sent, and AuthorizedAmount below is left unchanged.
                    if (transaction.IsPostPayment == null || transaction.IsPostPayment == false)
                    {
                        this.UnsolicitedRequest.Tender = mobileAuthRequestTenderPanAutData;
                    }
                }

               

                // POS data carries the UTC send time and the pump number taken from the active
                // transaction.
                var mobileAuthRequestPosData = new UnsolicitedRequestPOSData();
                mobileAuthRequestPosData.POSTimeStamp = DateTime.UtcNow;
                mobileAuthRequestPosData.PumpNumber = transaction.PumpNumber.ToString();
                this.UnsolicitedRequest.POSData = mobileAuthRequestPosData;
                this.UnsolicitedRequest.Terminal = mobileAuthRequestTerminal;
              
                
                

                // These fields put the active row into the waiting state. HandleResponseOperation
                // finds the row by MobileAuthRequestID plus CardAcceptorID and WorkstationID, and
                // excludes rows in RECEIPT_RECEIVED or ABORTED.
                transaction.MobileAuthRequestID = requestID;
                transaction.MobileAuthRequestTime = DateTime.UtcNow;
                transaction.LastMessageTime = transaction.MobileAuthRequestTime;
                transaction.Status = TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString();
                // The PIN is stored on the row as passed in. HandleResponseOperation copies it
                // onto the new Transaction.
                transaction.EncryptedPIN = PIN;
                transaction.Odometer = mileage.ToString();
                transaction.CardId = cardID;
                // AuthorizedAmount is updated only when a tender with a total amount was attached
                // to the request.
                if(this.UnsolicitedRequest.Tender!=null)
                {
                    if(this.UnsolicitedRequest.Tender.TotalAmount!=null)
                        transaction.AuthorizedAmount = this.UnsolicitedRequest.Tender.TotalAmount.Value;
                }
                
                #region SaleItems

                // Sale items are built from the user's unique prices. They are sent only when the
                // station mandator has the "Sale Item" function selected.
                UniquePricesClass uniquePrices = new UniquePricesClass();
                List<UniquePrice> uniquePriceList = uniquePrices.GetUserUniquePrices(userId).ToList();

                var functionSaleItems = new FunctionClass(new MPPAEntities()).GetFunctions(terminal.Station.MandatorGuid).Where(x => x.Name == "Sale Item").FirstOrDefault();

                // IsPSPSession is called again here, after the request body was built, to pick the
                // sale-item rule.
                var isPSP = sessionClass.IsPSPSession(userId);


                if (functionSaleItems != null)
                {
                    // Non-PSP sessions need only the "Sale Item" function. PSP sessions also need
                    // the user mandator's "ConfigurePricesForPSP" function selected.
                    if(functionSaleItems.IsSelected && !isPSP)
                    {
                        

                        if (uniquePriceList != null)
                        {
                            int rows = uniquePriceList.Count;

                            List<SaleItemType> saleItemArray = new List<SaleItemType>();
                            DateTime nowTimeStamp = DateTime.UtcNow;
                            var currentTimeUtc = nowTimeStamp.TimeOfDay;
                            // Release and expiry are checked as separate date and time-of-day
                            // parts, both against current UTC. Example: a price valid today from
                            // 08:00 to 18:00 is included at 12:00 UTC and skipped at 19:00.
                            var currentDate = new DateTime(nowTimeStamp.Year, nowTimeStamp.Month, nowTimeStamp.Day);

                            for (int i = 0; i < rows; i++)
                            {
                                var uniquePriceGuid = uniquePriceList[i].Guid;
                                var validityDatePriceList = uniquePrices.GetValidityDateForPrice(uniquePriceGuid);

                                // A price is included when any of its validity rows covers the
                                // current date and current time of day.
                                if(validityDatePriceList.Any(x => x.ExpiryDate >= currentDate &&
                                                                  x.ReleaseDate <= currentDate &&
                                                                  x.ReleaseTime <= currentTimeUtc &&
                                                                  x.ExpiryTime >= currentTimeUtc &&
                                                                  x.UniquePriceGuid == uniquePriceGuid))
                                {
                                    SaleItemType saleItem = new SaleItemType();
                                    saleItem.ItemID = uniquePriceList[i].Guid.ToString();
                                    saleItem.ProductCode = uniquePriceList[i].ArticleCode;
                                    // Amount is 0. The price reaches the site only as a unit-price
                                    // adjustment whose ID is the unique price's Number.
                                    saleItem.Amount = 0;

                                    var priceAdjustment = new PriceAdjustmentType();
                                    priceAdjustment.PriceAdjustmentID = uniquePriceList[i].Number.ToString();
                                    priceAdjustment.UnitPrice = uniquePriceList[i].Value;

                                    saleItem.PriceAdjustment = new PriceAdjustmentType[1];
                                    saleItem.PriceAdjustment[0] = priceAdjustment;
                                    // UnitPriceSpecified must be true for UnitPrice to be written
                                    // in the serialized XML.
                                    saleItem.PriceAdjustment[0].UnitPriceSpecified = true;

                                    saleItemArray.Add(saleItem);

                                    Log.Socket.Info("Sale item sent: " + saleItem.ItemID);
                                }

                                // SaleItem is reassigned on each pass with every match so far, so
                                // after the loop it holds all valid prices. An empty price list
                                // leaves SaleItem unassigned.
                                this.UnsolicitedRequest.SaleItem = saleItemArray.ToArray();
                            }
                        }
                        
                    }else if(functionSaleItems.IsSelected && isPSP)
                    {
                        // The PSP rule reads its "ConfigurePricesForPSP" switch from the user's
                        // mandator, not from the station's.
                        var pspMandatorConfig = new FunctionClass(new MPPAEntities()).GetFunctions(user.MandatorGuid).Where(x => x.Name == "ConfigurePricesForPSP").FirstOrDefault();

                        if(pspMandatorConfig != null && pspMandatorConfig.IsSelected)
                        {
                            if (uniquePriceList != null)
                            {
                                int rows = uniquePriceList.Count;

                                List<SaleItemType> saleItemArray = new List<SaleItemType>();
                                DateTime nowTimeStamp = DateTime.UtcNow;
                                var currentTimeUtc = nowTimeStamp.TimeOfDay;
                                var currentDate = new DateTime(nowTimeStamp.Year, nowTimeStamp.Month, nowTimeStamp.Day);

                                for (int i = 0; i < rows; i++)
                                {
                                    var uniquePriceGuid = uniquePriceList[i].Guid;
                                    var validityDatePriceList = uniquePrices.GetValidityDateForPrice(uniquePriceGuid);

                                    if (validityDatePriceList.Any(x => x.ExpiryDate >= currentDate &&
                                                                      x.ReleaseDate <= currentDate &&
                                                                      x.ReleaseTime <= currentTimeUtc &&
                                                                      x.ExpiryTime >= currentTimeUtc &&
                                                                      x.UniquePriceGuid == uniquePriceGuid))
                                    {
                                        SaleItemType saleItem = new SaleItemType();
                                        saleItem.ItemID = uniquePriceList[i].Guid.ToString();
                                        saleItem.ProductCode = uniquePriceList[i].ArticleCode;
                                        saleItem.Amount = 0;

                                        var priceAdjustment = new PriceAdjustmentType();
                                        priceAdjustment.PriceAdjustmentID = uniquePriceList[i].Number.ToString();
                                        priceAdjustment.UnitPrice = uniquePriceList[i].Value;

                                        saleItem.PriceAdjustment = new PriceAdjustmentType[1];
                                        saleItem.PriceAdjustment[0] = priceAdjustment;
                                        saleItem.PriceAdjustment[0].UnitPriceSpecified = true;

                                        saleItemArray.Add(saleItem);

                                        Log.Socket.Info("Sale item sent: " + saleItem.ItemID);
                                    }
                                    

                                    // As in the non-PSP loop, the array is rebuilt each pass and
                                    // ends with every matching price.
                                    this.UnsolicitedRequest.SaleItem = saleItemArray.ToArray();
                                }
                            }
                        }
                    }
                }

                #endregion

                // The request is serialized first and then the active-row changes are saved. If
                // SaveChanges throws, no XML is returned, so no request leaves without its waiting
                // state stored.
                xmlstring = XmlTools.SerializeToXML<UnsolicitedRequest>(this.UnsolicitedRequest);
                entities.SaveChanges();

                return xmlstring;
            }
        }

        /// <summary>
        /// Builds the request for a pump reserved by a third party or by a caller with no app user.
        /// With ThirdParty set, the caller's PaymentModel token, amount, currency and allowed
        /// products are used. Without it, a card ID is generated and only MaxAmount is taken from
        /// payment.
        /// </summary>
        public string GenerateRequest(string CardAcceptorId, string WorkStationId, string PumpNumber, string PIN, int mileage, string ThirdParty, string TransactionGuid, PaymentModel payment,List<AllowedProducts> allowedProd, string ThirdPartyTransactionID,bool? StationQR)
        {
            var site = SiteMobileApplicationPoolSSL.Get(CardAcceptorId, WorkStationId);

            string xmlstring = string.Empty;
            if (ThirdParty != null)
            {

                using (var entities = new MPPAEntities())
                {
                    // PumpNumber and TransactionGuid must be parseable. Otherwise Int32.Parse and
                    // Guid.Parse throw before any change is made.
                    int pumpNum = Int32.Parse(PumpNumber);
                    Guid transGuid = Guid.Parse(TransactionGuid);
                    // The active row must match acceptor, workstation, pump, third party and
                    // transaction GUID. The first match is used.
                    var transaction = entities.TransactionActiveStatus.Where(x => x.CardAcceptorID == CardAcceptorId
                    && x.WorkstationID == WorkStationId && x.PumpNumber == pumpNum  && x.ThirdParty == ThirdParty && x.TransactionGuid == transGuid).FirstOrDefault();

                    this.UnsolicitedRequest.RequestType = UnsolicitedRequestType.MobileAuth;
                    this.UnsolicitedRequest.CardAcceptorID = CardAcceptorId;
                    this.UnsolicitedRequest.WorkstationID = WorkStationId;
                    this.UnsolicitedRequest.ReferenceNumber = transaction.ReservePumpRequestID.ToString();
                    int requestID = 0;

                    var terminalClass = new TerminalClass(entities);
                    var ter = terminalClass.GetTerminalByCardAndWs(CardAcceptorId, WorkStationId);
                    // Third-party requests always draw the request ID from the station mandator's
                    // sequence, found through the terminal.
                    requestID = IdGenerator.GetNewRequestIdByMandatorGuid(ter.Station.MandatorGuid.ToString());

                    this.UnsolicitedRequest.RequestID = requestID.ToString();

                    var mobileAuthRequestPosData = new UnsolicitedRequestPOSData();
                    mobileAuthRequestPosData.POSTimeStamp = DateTime.UtcNow;
                    mobileAuthRequestPosData.PumpNumber = transaction.PumpNumber.ToString();
                    this.UnsolicitedRequest.POSData = mobileAuthRequestPosData;

                    var terminal = new UnsolicitedRequestTerminal();
                    terminal.TerminalID = string.Empty;
                    this.UnsolicitedRequest.Terminal = terminal;

                    var tender = new UnsolicitedRequestTender();

                    tender.Authorization = new UnsolicitedRequestTenderAuthorization();
                    tender.TotalAmount = new UnsolicitedRequestTenderTotalAmount();
                    // The authorized total is the payment's MaxAmount as given, with no mandator
                    // cap applied.
                    tender.TotalAmount.Value = payment.MaxAmount;

                    CurrencyCode mobileAuthUnsolicitedRequestCurrencyCode = CurrencyCode.AED;
                    Enum.TryParse(payment.Currency, true, out mobileAuthUnsolicitedRequestCurrencyCode);

                    tender.TotalAmount.CurrencySpecified = true;
                    tender.TotalAmount.Currency = mobileAuthUnsolicitedRequestCurrencyCode;
                    tender.Authorization.TimeStamp = payment.PaymentTimeStamp;
                    tender.Authorization.ThirdPartyTransactionID = ThirdPartyTransactionID;
                    // Loyalty is requested only when StationQR is true. False and null both give
                    // false.
                    tender.LoyaltyXactReqd = StationQR == null ? false : (StationQR == true ? true : false);

                    this.UnsolicitedRequest.Tender = tender;

                    var mobileAuthRequestCardValue = new CardValueType();

                    this.UnsolicitedRequest.CardValues = new CardValueType[4];

                    // The payment token stands in the CardID slot and the payment method ID in
                    // CardCircuit.
                    mobileAuthRequestCardValue.CardID = payment.PaymentToken;
                    mobileAuthRequestCardValue.CardCircuit = payment.PaymentMethodID;
                    mobileAuthRequestCardValue.CardEntryMode = CardEntryModeType.MPPA;

                    this.UnsolicitedRequest.CardValues = new CardValueType[4];
                    this.UnsolicitedRequest.CardValues[0] = mobileAuthRequestCardValue;


                    // Each allowed product contributes one restriction code, in list order. A null
                    // list sends no restrictions, and an empty list sends an empty array.
                    if(allowedProd!=null)
                    {
                        ProductRestrictionType[] productRestrictionType = new ProductRestrictionType[allowedProd.Count()];
                        int i = 0;

                        for(int j=0; j <allowedProd.Count();j++)
                        {
                            var item = new ProductRestrictionType();
                            item.RestrictionCodes = allowedProd[j].ProductCode;
                            productRestrictionType[i] = item;
                            i++;
                        }
                        tender.ProductRestrictions = productRestrictionType;
                    }
                        // The same waiting-state fields as in the user overload. For the
                        // third-party path AuthorizedAmount is always MaxAmount.
                        transaction.MobileAuthRequestID = requestID;
                    transaction.MobileAuthRequestTime = DateTime.UtcNow;
                    transaction.LastMessageTime = transaction.MobileAuthRequestTime;
                    transaction.Status = TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString();
                    transaction.EncryptedPIN = PIN;
                    transaction.Odometer = mileage.ToString();
                    transaction.AuthorizedAmount = payment.MaxAmount;



                    xmlstring = XmlTools.SerializeToXML<UnsolicitedRequest>(this.UnsolicitedRequest);
                    entities.SaveChanges();
                }
            }
            else
            {
                // No third party: the active row is found by acceptor, workstation and pump only.
                // The first match is taken.
                using (var entities = new MPPAEntities())
                {
                    int pumpNum = Int32.Parse(PumpNumber);
                    var transaction = entities.TransactionActiveStatus.Where(x => x.CardAcceptorID == CardAcceptorId
                    && x.WorkstationID == WorkStationId && x.PumpNumber == pumpNum).FirstOrDefault();

                    this.UnsolicitedRequest.RequestType = UnsolicitedRequestType.MobileAuth;
                    this.UnsolicitedRequest.CardAcceptorID = CardAcceptorId;
                    this.UnsolicitedRequest.WorkstationID = WorkStationId;
                    this.UnsolicitedRequest.ReferenceNumber = transaction.ReservePumpRequestID.ToString();
                    int requestID = 0;

                    var terminalClass = new TerminalClass(entities);
                    var ter = terminalClass.GetTerminalByCardAndWs(CardAcceptorId, WorkStationId);
                    requestID = IdGenerator.GetNewRequestIdByMandatorGuid(ter.Station.MandatorGuid.ToString());

                    this.UnsolicitedRequest.RequestID = requestID.ToString();


                    var terminal = new UnsolicitedRequestTerminal();
                    // This session instance is created here but not used in this branch.
                    SessionClass sessionClass = new SessionClass(new MPPAEntities());

                    var mobileAuthRequestCardValue = new CardValueType();

                    this.UnsolicitedRequest.CardValues = new CardValueType[4];
                    terminal.TerminalID = string.Empty;

                    // A zero MaxAmount sends no Tender and leaves AuthorizedAmount on the row
                    // unchanged. Any other value sends it as the total with no currency set.
                    if (payment.MaxAmount != 0.00m)
                    {
                        var tender = new UnsolicitedRequestTender();

                        tender.Authorization = new UnsolicitedRequestTenderAuthorization();
                        tender.TotalAmount = new UnsolicitedRequestTenderTotalAmount();
                        tender.TotalAmount.Value = payment.MaxAmount;

                        this.UnsolicitedRequest.Tender = tender;

                        transaction.AuthorizedAmount = payment.MaxAmount;
                    }



                    // The card ID is a fixed prefix, 12 digits of current UTC time in the
                    // "yyMMHHddmmss" layout, and a fixed run of F characters. It differs per
                    // second.
                    string timeStamp = DateTime.UtcNow.ToString("yyMMHHddmmss");

                    mobileAuthRequestCardValue.CardID = "9998040" + timeStamp + "FFFFFFFFFFFFFFFF";
                    // The circuit is the literal "ryd" for every request built by this branch.
                    mobileAuthRequestCardValue.CardCircuit = "ryd";
                    mobileAuthRequestCardValue.CardEntryMode = CardEntryModeType.MPPA;           

                    var mobileAuthRequestPosData = new UnsolicitedRequestPOSData();
                    mobileAuthRequestPosData.POSTimeStamp = DateTime.UtcNow;
                    mobileAuthRequestPosData.PumpNumber = transaction.PumpNumber.ToString();
                    this.UnsolicitedRequest.POSData = mobileAuthRequestPosData;
                    this.UnsolicitedRequest.Terminal = terminal;

                    transaction.MobileAuthRequestID = requestID;
                    transaction.MobileAuthRequestTime = DateTime.UtcNow;
                    transaction.LastMessageTime = transaction.MobileAuthRequestTime;
                    transaction.Status = TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString();
                    transaction.Odometer = mileage.ToString();
                    // The PIN is cleared on the row in this branch, and the generated card ID is
                    // stored as its CardId.
                    transaction.EncryptedPIN = String.Empty;
                    transaction.CardId = mobileAuthRequestCardValue.CardID;

                    this.UnsolicitedRequest.CardValues = new CardValueType[4];
                    this.UnsolicitedRequest.CardValues[0] = mobileAuthRequestCardValue;

                    xmlstring = XmlTools.SerializeToXML<UnsolicitedRequest>(this.UnsolicitedRequest);
                    entities.SaveChanges();
                }
            }

            // Both branches assign xmlstring, so the caller always gets serialized XML unless an
            // exception is thrown.
            return xmlstring;
        }

        /// <summary>
        /// Builds the request after a host authorization for the user's stored card. Terminal ID,
        /// batch, STAN, amount, merchant ID, timestamp and approval code come from the
        /// AuthResponse. Product restrictions come either from productGuid or from the host's
        /// restriction codes mapped to mandator codes.
        /// </summary>
        public string GenerateRequest(Terminal terminal, string userId, string PIN, int mileage, AuthResponse response,string productGuid)
        {
            var site = SiteMobileApplicationPoolSSL.Get(terminal.Station.CardAcceptorID, terminal.WorkstationID);

            var xmlstring = string.Empty;


            using (var entities = new MPPAEntities())
            {
                var user = entities.AspNetUsers.Find(userId);
                // As in the first overload, at most one active row per user is allowed.
                var transaction = user.TransactionActiveStatus.SingleOrDefault();

                var card = new CardClass(entities);
                var paymentCard = card.GetCardForUser(user.Id);


                this.UnsolicitedRequest.RequestType = UnsolicitedRequestType.MobileAuth;
                this.UnsolicitedRequest.CardAcceptorID = terminal.Station.CardAcceptorID;
                this.UnsolicitedRequest.WorkstationID = terminal.WorkstationID;
                this.UnsolicitedRequest.ReferenceNumber = transaction.ReservePumpRequestID.ToString();
                int requestID = 0;

                if (user.MandatorGuid != (Guid.Empty))
                {
                    requestID = IdGenerator.GetNewRequestIdByUserId(userId);
                }
                else
                {
                    requestID = IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());
                }
                this.UnsolicitedRequest.RequestID = requestID.ToString();


                var mobileAuthRequestPosData = new UnsolicitedRequestPOSData();
                mobileAuthRequestPosData.POSTimeStamp = DateTime.UtcNow;
                mobileAuthRequestPosData.PumpNumber = transaction.PumpNumber.ToString();
                this.UnsolicitedRequest.POSData = mobileAuthRequestPosData;

                var mobileAuthRequestTerminal = new UnsolicitedRequestTerminal();
                // Terminal fields echo the host response so the site can match the authorization.
                mobileAuthRequestTerminal.TerminalID = response.TerminalId;
                mobileAuthRequestTerminal.TerminalBatch = response.TerminalBatch;
                mobileAuthRequestTerminal.STAN = response.STAN;
                this.UnsolicitedRequest.Terminal = mobileAuthRequestTerminal;


                var mobileAuthRequestTenderPanAutData = new UnsolicitedRequestTender();

                var mobileAuthRequestTenderTotalAmount = new UnsolicitedRequestTenderTotalAmount();
                // The host amount is in minor units without a separator. A point is inserted
                // before the last two digits. Example: "001250" becomes "0012.50", which is 12.50.
                // Parsing uses the invariant culture so the point is always the decimal separator.
                mobileAuthRequestTenderTotalAmount.Value = Convert.ToDecimal(response.TotalAmount.Insert(response.TotalAmount.Length - 2, "."), CultureInfo.InvariantCulture);
                
                // The currency comes from the card layout's CurrencyValue, not from the host
                // response.
                var currencycode = paymentCard.CardLayout.CurrencyValue;
                CurrencyCode mobileAuthUnsolicitedRequestCurrencyCode = CurrencyCode.AED;
                Enum.TryParse(currencycode, true, out mobileAuthUnsolicitedRequestCurrencyCode);


                mobileAuthRequestTenderTotalAmount.CurrencySpecified = true;
                mobileAuthRequestTenderTotalAmount.Currency = mobileAuthUnsolicitedRequestCurrencyCode;
                mobileAuthRequestTenderPanAutData.TotalAmount = mobileAuthRequestTenderTotalAmount;

                var mobileAuthRequestTenderAuthorization = new UnsolicitedRequestTenderAuthorization();
                mobileAuthRequestTenderAuthorization.AcquirerID = response.MerchantId;
                // The host timestamp must be exactly in "yyMMddHHmmss" form, or ParseExact throws.
                mobileAuthRequestTenderAuthorization.TimeStamp = DateTime.ParseExact(response.TimeStamp, "yyMMddHHmmss", CultureInfo.InvariantCulture);
                mobileAuthRequestTenderAuthorization.ApprovalCode = response.ApprovalCode;

                mobileAuthRequestTenderPanAutData.Authorization = mobileAuthRequestTenderAuthorization;


                // An explicit productGuid takes priority. Host restriction codes are used only
                // when no productGuid is given and RestrictionCode is neither null nor "00".
                if (!string.IsNullOrEmpty(productGuid))
                {
                    ProductRestrictionType[] productRestrictionType = new ProductRestrictionType[1];
                    var productClass = new ProductClass(new MPPAEntities());
                    var guid = Guid.Parse(productGuid);
                    var product = productClass.GetProduct(guid);
                    var item = new ProductRestrictionType();
                    item.RestrictionCodes = product.ProductCode;
                    productRestrictionType[0] = item;

                    mobileAuthRequestTenderPanAutData.ProductRestrictions = productRestrictionType;
                }
                else if (response.RestrictionCode != "00" && response.RestrictionCode != null)
                {
                    var hostCls = new HostClass(new MPPAEntities());
                    var host = hostCls.GetHostForCard(paymentCard.CardLayoutGuid.Value);

                    // RestrictionCode is read as a run of three-character host codes, so the array
                    // gets one slot per code. Example: "001002" gives slots for "001" and "002".
                    // Codes that cannot be mapped are logged and skipped without advancing index,
                    // so their slots stay null at the end of the array.
                    ProductRestrictionType[] productRestrictionType = new ProductRestrictionType[response.RestrictionCode.Length / 3];
                    int index = 0;

                    for (int i = 0; i < response.RestrictionCode.Length; i += 3)
                    {
                        var hostCode = response.RestrictionCode.Substring(i, 3);
                        // Each host code goes host code → ProductsHosts row for the card's host →
                        // MandatorProductLinks row for the card's mandator. The mandator's own
                        // code is what the site receives.
                        var hostProduct = entities.ProductsHosts.Where(p => p.HostGuid == host.Guid && p.HostCode == hostCode).FirstOrDefault();
                        if (hostProduct != null)
                        {
                            var mandatorProdAssociation = entities.MandatorProductLinks.Where(mp => mp.ProductHostGuid == hostProduct.Guid && mp.MandatorGuid == paymentCard.MandatorGuid).FirstOrDefault();
                            var item = new ProductRestrictionType();
                            if (mandatorProdAssociation != null)
                            {
                                item.RestrictionCodes = mandatorProdAssociation.MandatorCode;
                                productRestrictionType[index] = item;
                                index++;
                            }
                            else
                            {
                                Log.Socket.Debug("The association for the code: " + hostCode + " does not exist on the mandator: " + paymentCard.MandatorGuid);
                            }
                        }
                        else
                        {
                            Log.Socket.Debug("The host code: " + hostCode + " does not exist on the host: " + host.Name);
                        }
                    }

                    mobileAuthRequestTenderPanAutData.ProductRestrictions = productRestrictionType;
                }

                this.UnsolicitedRequest.Tender = mobileAuthRequestTenderPanAutData;

                var mobileAuthRequestCardValue = new CardValueType();
                // Here the track is appended whenever the card has one. There is no post-payment
                // exception as in the first overload.
                if (paymentCard.Track == null || string.IsNullOrEmpty(paymentCard.Track))
                {
                    mobileAuthRequestCardValue.CardID = paymentCard.PAN;
                }
                else
                {
                    mobileAuthRequestCardValue.CardID = paymentCard.PAN + ";TRACK=" + paymentCard.Track;
                }
                
                mobileAuthRequestCardValue.CardCircuit = paymentCard.CardLayout.GroupCode;
                mobileAuthRequestCardValue.CardEntryMode = CardEntryModeType.MPPA;
                // Same InString rules as the stored-card path of the first overload, but without
                // any post-payment check.
                if (paymentCard.CardSystemType.Description.Contains("Vehicle"))
                {
                    if (mileage != -1)
                    {
                        mobileAuthRequestCardValue.InString = "ODO=" + mileage;
                    }
                    else
                    {
                        mobileAuthRequestCardValue.InString = "";
                    }
                }
                else if (paymentCard.CardSystemType.Description.Contains("Driver"))
                {
                    mobileAuthRequestCardValue.InString = PIN;
                }
                else
                {
                    if (mileage != -1)
                    {
                        mobileAuthRequestCardValue.InString = PIN + ";ODO=" + mileage;
                    }
                    else
                    {
                        mobileAuthRequestCardValue.InString = PIN;
                    }
                }

                this.UnsolicitedRequest.CardValues = new CardValueType[4];
                this.UnsolicitedRequest.CardValues[0] = mobileAuthRequestCardValue;

                transaction.MobileAuthRequestID = requestID;
                transaction.MobileAuthRequestTime = DateTime.UtcNow;
                transaction.LastMessageTime = transaction.MobileAuthRequestTime;
                transaction.Status = TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString();
                transaction.EncryptedPIN = PIN;
                transaction.Odometer = mileage.ToString();
                // The tender always has a total amount on this path, so AuthorizedAmount is set to
                // the host-approved amount.
                if(mobileAuthRequestTenderPanAutData.TotalAmount!=null)
                {
                    transaction.AuthorizedAmount = mobileAuthRequestTenderPanAutData.TotalAmount.Value;
                }
                

                UniquePricesClass uniquePrices = new UniquePricesClass();
                List<UniquePrice> uniquePriceList = uniquePrices.GetUserUniquePrices(userId).ToList();
                var functionSaleItems = new FunctionClass(new MPPAEntities()).GetFunctions(terminal.Station.MandatorGuid).Where(x => x.Name == "Sale Item").FirstOrDefault();
                // Sale items are added when the station mandator's "Sale Item" function is
                // selected, with no PSP distinction on this path.
                if (functionSaleItems != null && functionSaleItems.IsSelected)
                {
                    if (uniquePriceList != null)
                    {
                        int rows = uniquePriceList.Count;

                        List<SaleItemType> saleItemArray = new List<SaleItemType>();
                        DateTime nowTimeStamp = DateTime.UtcNow;
                        var currentTimeUtc = nowTimeStamp.TimeOfDay;
                        var currentDate = new DateTime(nowTimeStamp.Year, nowTimeStamp.Month, nowTimeStamp.Day);

                        for (int i = 0; i < rows; i++)
                        {
                            var uniquePriceGuid = uniquePriceList[i].Guid;
                            var validityDatePriceList = uniquePrices.GetValidityDateForPrice(uniquePriceGuid);

                            // Same validity test as above: the date and time-of-day windows must
                            // both cover the current UTC moment.
                            if (validityDatePriceList.Any(x => x.ExpiryDate >= currentDate &&
                                                               x.ReleaseDate <= currentDate &&
                                                               x.ReleaseTime <= currentTimeUtc &&
                                                               x.ExpiryTime >= currentTimeUtc &&
                                                               x.UniquePriceGuid == uniquePriceGuid))
                            {
                                SaleItemType saleItem = new SaleItemType();
                                saleItem.ItemID = uniquePriceList[i].Guid.ToString();
                                saleItem.ProductCode = uniquePriceList[i].ArticleCode;
                                saleItem.Amount = 0;

                                var priceAdjustment = new PriceAdjustmentType();
                                priceAdjustment.PriceAdjustmentID = uniquePriceList[i].Number.ToString();
                                priceAdjustment.UnitPrice = uniquePriceList[i].Value;

                                saleItem.PriceAdjustment = new PriceAdjustmentType[1];
                                saleItem.PriceAdjustment[0] = priceAdjustment;
                                saleItem.PriceAdjustment[0].UnitPriceSpecified = true;

                                saleItemArray.Add(saleItem);
                                Log.Socket.Info("Sale item sent: " + saleItem.ItemID);
                            }
                            this.UnsolicitedRequest.SaleItem = saleItemArray.ToArray();
                        }
                    }
                }

                xmlstring = XmlTools.SerializeToXML<UnsolicitedRequest>(this.UnsolicitedRequest);
                entities.SaveChanges();
            }

            return xmlstring;
        }

        /// <summary>
        /// Builds the request for a WEAT third-party reservation from WEAT card, amount and
        /// goods-group models. When thirdParty is null nothing is built or saved, and an empty
        /// string is returned.
        /// </summary>
        public string GenerateRequest(string cardAcceptorID, string workstationID, int pumpNumber,  WEATCardValuesModel cardValuesModel, WEATTotalAmountModel totalAmountModel, WEATGoodsGroupRestrictionsModel weatGoodsGroupRestrictions, string thirdParty)
        {
            var site = SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workstationID);

            var xmlstring = string.Empty;

            if (thirdParty != null)
            {

                using (var entities = new MPPAEntities())
                {
                    // The active row is matched on acceptor, workstation, pump and third party.
                    // The first match is taken.
                    var transaction = entities.TransactionActiveStatus.Where(x => x.CardAcceptorID == cardAcceptorID
                    && x.WorkstationID == workstationID && x.PumpNumber == pumpNumber && x.ThirdParty == thirdParty).FirstOrDefault();

                    this.UnsolicitedRequest.RequestType = UnsolicitedRequestType.MobileAuth;
                    this.UnsolicitedRequest.CardAcceptorID = cardAcceptorID;
                    this.UnsolicitedRequest.WorkstationID = workstationID;
                    this.UnsolicitedRequest.ReferenceNumber = transaction.ReservePumpRequestID.ToString();
                    int requestID = 0;

                    var terminalClass = new TerminalClass(entities);
                    var ter = terminalClass.GetTerminalByCardAndWs(cardAcceptorID, workstationID);
                    requestID = IdGenerator.GetNewRequestIdByMandatorGuid(ter.Station.MandatorGuid.ToString());

                    this.UnsolicitedRequest.RequestID = requestID.ToString();

                    var mobileAuthRequestPosData = new UnsolicitedRequestPOSData();
                    mobileAuthRequestPosData.POSTimeStamp = DateTime.UtcNow;
                    mobileAuthRequestPosData.PumpNumber = pumpNumber.ToString();
                    this.UnsolicitedRequest.POSData = mobileAuthRequestPosData;

                    CardEntryModeType cardEntry = CardEntryModeType.Mobile;
                    // The entry mode comes from parsing the name "WEAT". On a failed parse
                    // Enum.TryParse writes the enum's default into cardEntry, not the Mobile value
                    // set above.
                    var enumSuccess = Enum.TryParse("WEAT", out cardEntry);

                    // WEAT requests allocate exactly one card slot.
                    this.UnsolicitedRequest.CardValues = new CardValueType[1];

                    var newCardValues = new CardValueType();

                    // A card number is preferred over a payment token. Either is cut to at most 19
                    // characters. Example: a 22-character token sends its first 19. With neither
                    // set, CardID stays unset.
                    if(cardValuesModel != null && cardValuesModel.cardNumber != null)
                    {
                        newCardValues.CardID = cardValuesModel.cardNumber?.Substring(0, Math.Min(cardValuesModel.cardNumber.Length, 19));
                    }else if(cardValuesModel != null && cardValuesModel.paymentToken != null)
                    {
                        newCardValues.CardID = cardValuesModel.paymentToken?.Substring(0, Math.Min(cardValuesModel.paymentToken.Length, 19));
                    }

                    newCardValues.CardEntryMode = cardEntry;

                    // The card circuit comes from the GroupCodeMappings row whose PaymentMethod
                    // equals the wallet identifier. With no match, CardCircuit stays unset.
                    var groupCode = entities.GroupCodeMappings.Where(g => g.PaymentMethod == cardValuesModel.walletIdentifier).FirstOrDefault();

                    if (groupCode != null)
                    {
                        newCardValues.CardCircuit = groupCode.GroupCode;
                    }
                    
                    this.UnsolicitedRequest.CardValues[0] = newCardValues;

                    CurrencyCode mobileAuthUnsolicitedRequestCurrencyCode = CurrencyCode.AED;
                    Enum.TryParse(totalAmountModel.currency, true, out mobileAuthUnsolicitedRequestCurrencyCode);
                    
                    var tender = new UnsolicitedRequestTender();
                    tender.TotalAmount = new UnsolicitedRequestTenderTotalAmount();
                    // The WEAT amount uses a comma as decimal separator. Example: "12,50" parses
                    // to 12.50.
                    tender.TotalAmount.Value = decimal.Parse(totalAmountModel.amount, new NumberFormatInfo { NumberDecimalSeparator = "," });
                    tender.TotalAmount.Currency = mobileAuthUnsolicitedRequestCurrencyCode;
                    tender.TotalAmount.CurrencySpecified = true;

                    if (weatGoodsGroupRestrictions != null)
                    {

                        var productRestrictions = new List<ProductRestrictionType>();

                        // For each allowed goods-group code, the pump on this terminal is found,
                        // then every product linked to that pump whose WEATProductCode equals the
                        // group code. Each match adds its ProductCode. A group with no matching
                        // product adds nothing.
                        foreach (string goodGroup in weatGoodsGroupRestrictions.allowedGoodsGroupCode)
                        {
                            var pump = entities.Pumps.Where(p => p.TerminalGuid == ter.Guid && p.PumpNumber == pumpNumber)?.FirstOrDefault();

                            if(pump != null)
                            {
                                var productPump = entities.ProductPumpLinks.Where(pr => pr.PumpGuid == pump.Guid);

                                foreach (var productLink in productPump)
                                {
                                    var prod = entities.Products.Where(p => p.Guid == productLink.ProductGuid && p.WEATProductCode == goodGroup)?.FirstOrDefault();

                                    if(prod != null)
                                    {
                                        var item = new ProductRestrictionType();
                                        item.RestrictionCodes = prod.ProductCode;
                                        productRestrictions.Add(item);
                                    }
                                }
                            }
                        }

                        tender.ProductRestrictions = productRestrictions.ToArray();
                    }

                    this.UnsolicitedRequest.Tender = tender;

                    // Same waiting-state fields as the other overloads. PIN, odometer and card ID
                    // are not written on this path.
                    transaction.MobileAuthRequestID = requestID;
                    transaction.MobileAuthRequestTime = DateTime.UtcNow;
                    transaction.LastMessageTime = transaction.MobileAuthRequestTime;
                    transaction.Status = TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString();

                    if(tender.TotalAmount != null)
                    {
                        transaction.AuthorizedAmount = tender.TotalAmount.Value;
                    }

                    xmlstring = XmlTools.SerializeToXML<UnsolicitedRequest>(this.UnsolicitedRequest);
                    entities.SaveChanges();
                }
            }


            return xmlstring;
        }

        /// <summary>
        /// Processes the site's reply to a MobileAuth request. It validates sender and terminal,
        /// finds the waiting active row by request ID, and checks that the reply came on the socket
        /// the site is registered on. Then it either starts the transaction or unwinds the
        /// reservation. In each case it passes responseStatus to the waiters for the original API
        /// call.
        /// </summary>
        public override void HandleResponseOperation(Socket socket)
        {
            Log.Socket.Debug("Started processing Mobile Auth response message.");
            // responseStatus starts as success and is changed to failure with a code on each
            // failing path before it is passed to the waiters.
            var responseStatus = new ResponseStatus
            {
                Status = ResponseStatusEnum.success
            };

            if (this.UnsolicitedResponse.CardAcceptorID == null)
            {
                // A missing CardAcceptorID fails through Result and returns before any database
                // access. No waiter is notified.
                Result.OverallResult = RequestResultType.Failure;
                this.Result.ActionCodeText = "CardAcceptorID is missing.";
                return;
            }
            int requestId;
            // The request ID is the integer that GenerateRequest stored as MobileAuthRequestID. A
            // non-numeric value is only logged, and no waiter is notified.
            if (!Int32.TryParse(this.UnsolicitedResponse.RequestID, out requestId))
            {
                Log.Socket.Debug(string.Format("RequestID {0} can not be parsed into int.", this.UnsolicitedResponse.RequestID));
                return;
            }
                
            using (var entities = new MPPAEntities())
            {
                var terminal = entities.Terminals.FirstOrDefault(
                t =>
                    t.WorkstationID == this.UnsolicitedResponse.WorkstationID &&
                    t.Station.CardAcceptorID == this.UnsolicitedResponse.CardAcceptorID);

                //check to see is there is a terminal in db with the entered workstationID and CardacceptorID
                if (terminal == null)
                {
                    Log.Socket.Debug(string.Format("There is no terminal with WorkstationID = {0} belonging to station with CardAcceptorID = {1} in database.", this.UnsolicitedResponse.WorkstationID, this.UnsolicitedResponse.CardAcceptorID));
                    return;
                }

                if (!terminal.IsLoggedIn)
                {
                    Log.Socket.Debug(string.Format("The terminal with WorkStationID = {0} and CardAcceptorID = {1} is not logged in.", this.UnsolicitedResponse.WorkstationID, this.UnsolicitedResponse.CardAcceptorID));
                    return;
                }

                // Matches the row that GenerateRequest put into the waiting state, ignoring
                // finished rows (RECEIPT_RECEIVED) and aborted ones. SingleOrDefault throws if
                // more than one row matches.
                var activeTransaction = entities.TransactionActiveStatus.SingleOrDefault(
                    a =>
                        a.MobileAuthRequestID == requestId && a.CardAcceptorID == this.UnsolicitedResponse.CardAcceptorID &&
                        a.WorkstationID == this.UnsolicitedResponse.WorkstationID && a.Status != TransactionStatusEnum.RECEIPT_RECEIVED.ToString() && a.Status != TransactionStatusEnum.ABORTED.ToString());

                SessionClass sessionClass = new SessionClass(entities);

                if (activeTransaction != null)
                {
                    var site = SiteMobileApplicationPoolSSL.Get(this.UnsolicitedResponse.CardAcceptorID, this.UnsolicitedResponse.WorkstationID);

                    if (site != null)
                    {
                        // The reply must arrive on the socket the site is registered on in the
                        // pool. Otherwise it is ignored without notifying anyone.
                        if (site.Socket != socket)
                        {
                            Log.Socket.Debug(string.Format("SMA with WorkstationID {0} and CardAcceptorID = {1} is already logged in on another socket.", this.UnsolicitedResponse.WorkstationID, this.UnsolicitedResponse.CardAcceptorID));
                            return;
                        }

                        if (this.UnsolicitedResponse.OverallResult == RequestResultType.Success)
                        {


                            var transaction = new Transaction();
                            var siteId = entities.Stations.FirstOrDefault(s => s.Guid == terminal.StationGuid);

                            // Third-party reservations already have a Transaction record, found by
                            // the row's TransactionGuid. It is only set IN_PROGRESS and linked to
                            // the request ID.
                            if (activeTransaction.ThirdParty != null)
                            {
                                transaction = entities.Transactions.Where(t => t.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                                transaction.MobileAuthRequestID = requestId;
                                transaction.Status = "IN_PROGRESS";

                                activeTransaction.MobileAuthRequestID = requestId;
                                activeTransaction.TransactionGuid = transaction.Guid;
                                activeTransaction.MobileAuthResponseTime = DateTime.UtcNow;
                                activeTransaction.LastMessageTime = activeTransaction.MobileAuthResponseTime;
                                activeTransaction.Status = TransactionStatusEnum.STARTED.ToString();
                            }
                            else
                            {
                                // Other reservations get a new Transaction copied from the active
                                // row: pump, card, STAN, correlation ID and authorized amount,
                                // plus optional PIN, odometer, card ID and CeW fields.
                                transaction.Guid = Guid.NewGuid();
                                transaction.MobileAuthRequestID = requestId;
                                transaction.PumpNumber = activeTransaction.PumpNumber;
                                transaction.StartDateTime = DateTime.UtcNow;
                                transaction.Status = "IN_PROGRESS";
                                transaction.TerminalGuid = terminal.Guid;
                                transaction.CardGuid = activeTransaction.CardGuid;
                                transaction.STAN = activeTransaction.STAN;
                                transaction.Correlation_ID = activeTransaction.Correlation_ID;
                                transaction.AuthorizedAmount = activeTransaction.AuthorizedAmount;
                                var pump = terminal.Pumps.Where(p => p.PumpNumber == activeTransaction.PumpNumber).FirstOrDefault();

                                // Transactions on Wash or WashBox pumps are marked with
                                // ExternalCustomer "Wash".
                                if(pump.PumpIdentifier == PumpIdentifierEnum.Wash.ToString() || pump.PumpIdentifier == PumpIdentifierEnum.WashBox.ToString())
                                {
                                    transaction.ExternalCustomer = PumpIdentifierEnum.Wash.ToString();
                                }

                                if (activeTransaction.EncryptedPIN != null)
                                    transaction.EncryptedPIN = activeTransaction.EncryptedPIN;

                                if (activeTransaction.Odometer != null)
                                    transaction.Odometer = activeTransaction.Odometer;

                                if (activeTransaction.CardId != null)
                                    transaction.CardId = activeTransaction.CardId;

                                if (activeTransaction.CeWTransactionID != null)
                                {
                                    transaction.CeWTransactionID = activeTransaction.CeWTransactionID;
                                    transaction.CeWVehicleID = activeTransaction.CeWVehicleID;
                                    transaction.CeWCardAcceptorID = activeTransaction.CardAcceptorID;

                                }

                                if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                {
                                    transaction.UserId = activeTransaction.UserId;
                                    var mobileSession = sessionClass.GetUserMobileSession(activeTransaction.UserId);
                                    // The AID comes from the user's mobile session, or "00000000"
                                    // when there is no session.
                                    transaction.AID = mobileSession != null ? mobileSession.AID : "00000000";
                                    // For above-site stations and non-PSP users, the stored card,
                                    // its layout's host and the terminal's FleetNet TID are
                                    // attached to the transaction.
                                    if (!sessionClass.IsPSPSession(activeTransaction.UserId) && siteId.AboveSite == true)
                                    {

                                        CardClass cardclass = new CardClass(entities);
                                        var card = cardclass.GetCardForUser(activeTransaction.AspNetUser.Id);
                                        transaction.Card = card;
                                        transaction.HostGuid = card.CardLayout.HostGuid;
                                        transaction.FleetNetTID = terminal.FleetNetTID;
                                    }
                                }

                                // The active row moves to STARTED and points at the transaction's
                                // GUID with the response time, in both branches.
                                activeTransaction.MobileAuthRequestID = requestId;
                                activeTransaction.TransactionGuid = transaction.Guid;
                                activeTransaction.MobileAuthResponseTime = DateTime.UtcNow;
                                activeTransaction.LastMessageTime = activeTransaction.MobileAuthResponseTime;
                                activeTransaction.Status = TransactionStatusEnum.STARTED.ToString();


                                // Only the newly built transaction is added. The third-party one
                                // is already tracked by this context.
                                entities.Transactions.Add(transaction);
                            }

                            try
                            {
                                // The save runs before any waiter is notified, so callers released
                                // by SetResult find the STARTED row and the transaction already
                                // stored.
                                entities.SaveChanges();

                                // App-user reservations release both user-keyed waiters. The
                                // others release the pump, IxdeVik and WEAT waiters keyed by site,
                                // pump or card.
                                if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                {
                                    CardAuthorizationRequests.SetResult(activeTransaction.UserId, responseStatus);
                                    CarEWalletAuthCardRequest.SetResult(activeTransaction.UserId, responseStatus);
                                }
                                else
                                {

                                    var pumpNumber = activeTransaction.PumpNumber.ToString();
                                    AcquirePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, pumpNumber, responseStatus);
                                    IxdeVikRequest.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.CardGuid, responseStatus);
                                    WEATReservePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.PumpNumber.ToString(), responseStatus);
                                }

                                //remove authorize request timer from pool
                                IxdeVikAuthorizeTimeoutTimerPool.RemoveElement(activeTransaction.Guid);

                                // The financial-advice timeout starts on the transaction's GUID
                                // only after a successful save. The failure paths below never
                                // start it.
                                TransactionTimeoutTimerPool.AddElement(transaction.Guid, GeneralSettings.CardFinancialAdviceTimeoutInSeconds,
                                    TransactionMessages.CARD_FINANCIAL_ADVICE);

                                Log.Socket.Debug("MobileAuth response message was processed succesfully.");
                            }
                            catch (DbEntityValidationException dbEx)
                            {

                                // Validation errors are caught before the general Exception
                                // handler, and their details are logged through ExceptionHelper.
                                // The waiters receive failure with the ErrorSavingResponseFromSMA
                                // code.
                                Log.Socket.Error(string.Format("[{0}] There was an error when updating the database: ", ServerErrorCodes.ErrorSavingResponseFromSMA.ToString()) + dbEx);
                                ExceptionHelper.LogDbEntityValidationException(dbEx);

                                responseStatus.Status = ResponseStatusEnum.failure;
                                responseStatus.Code = ((int)ServerErrorCodes.ErrorSavingResponseFromSMA).ToString();

                                if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                {
                                    CardAuthorizationRequests.SetResult(activeTransaction.UserId, responseStatus);
                                    CarEWalletAuthCardRequest.SetResult(activeTransaction.UserId, responseStatus);
                                }
                                else
                                {
                                    IxdeVikRequest.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.CardGuid, responseStatus);
                                }

                            }
                            catch (Exception ex)
                            {
                                // Any other save error reports the same failure code. For non-user
                                // reservations only the IxdeVik waiter is notified here.
                                Log.Socket.Error(string.Format("[{0}] Error saving transaction details in db: ", ServerErrorCodes.ErrorSavingResponseFromSMA.ToString()) + ex);
                                responseStatus.Status = ResponseStatusEnum.failure;
                                responseStatus.Code = ((int)ServerErrorCodes.ErrorSavingResponseFromSMA).ToString();

                                if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                {
                                    CardAuthorizationRequests.SetResult(activeTransaction.UserId, responseStatus);
                                    CarEWalletAuthCardRequest.SetResult(activeTransaction.UserId, responseStatus);
                                }
                                else
                                {
                                    IxdeVikRequest.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.CardGuid, responseStatus);
                                }
                            }
                        }
                        else
                        {
                            Log.Socket.Debug("Overall result of Mobile Auth response is 'Failure'.");

                            //PIN error scenario
                            if (this.UnsolicitedResponse.POSData?.UnsolicitedActionCode == "117")
                            {
                                Log.Socket.Debug(string.Format("Incorrect PIN for CardAcceptorID = {0} and WorkstationId = {1}.", this.UnsolicitedResponse.CardAcceptorID, this.UnsolicitedResponse.WorkstationID));
                                responseStatus.Status = ResponseStatusEnum.failure;
                                responseStatus.Code = this.UnsolicitedResponse.POSData?.UnsolicitedActionCode;

                                // An incorrect PIN returns the row to PUMP_RESERVED and clears
                                // MobileAuthRequestID. A late copy of this response then no longer
                                // matches, and a new MobileAuth can be sent for the same
                                // reservation.
                                activeTransaction.Status = TransactionStatusEnum.PUMP_RESERVED.ToString();
                                activeTransaction.MobileAuthRequestID = null;
                                activeTransaction.ErrorDescription = "errorCodes.117";
                                entities.SaveChanges();

                                if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                {
                                    CardAuthorizationRequests.SetResult(activeTransaction.UserId, responseStatus);
                                    CarEWalletAuthCardRequest.SetResult(activeTransaction.UserId, responseStatus);
                                }
                                else
                                {
                                    IxdeVikRequest.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.CardGuid, responseStatus);
                                    // For WEAT reservations the pump is released by deleting the
                                    // active row, after the WEAT waiter has been notified.
                                    if (activeTransaction.ThirdParty == "WEAT")
                                    {
                                        WEATReservePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.PumpNumber.ToString(), responseStatus);

                                        //remove pump
                                        entities.TransactionActiveStatus.Remove(activeTransaction);
                                        entities.SaveChanges();
                                    }
                                }
                            }
                            else
                            {
                                Log.Socket.Debug(string.Format("Canceling transaction for CardAcceptorID = {0} and WorkstationId = {1}...", this.UnsolicitedResponse.CardAcceptorID, this.UnsolicitedResponse.WorkstationID));
                                responseStatus.Status = ResponseStatusEnum.failure;

                                // The failure code passed on is the site's action code, which may
                                // be null when POSData is absent.
                                responseStatus.Code = this.UnsolicitedResponse.POSData?.UnsolicitedActionCode;

                                if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                {

                                    StationClass stationClass = new StationClass(entities);
                                    var station = stationClass.GetStation(this.UnsolicitedResponse.CardAcceptorID, this.UnsolicitedResponse.WorkstationID);

                                    // For above-site stations and non-PSP users, a reversal advice
                                    // is sent to the host through the FleetNet service, built from
                                    // the active row's AID, approval code, STAN, transaction GUID
                                    // and reservation time. ReservePumpRequestTime.Value throws if
                                    // that time is null.
                                    if (station.AboveSite == true && !sessionClass.IsPSPSession(activeTransaction.UserId))
                                    {
                                        var client = new FleetNetHandlerServicesClient();

                                        var abortmodel = new AbortModel();
                                        abortmodel.AID = activeTransaction.AID;
                                        abortmodel.ApprovalCode = activeTransaction.ApprovalCode;
                                        abortmodel.LocalTransactionDateTime = activeTransaction.ReservePumpRequestTime.Value;
                                        abortmodel.TransactionGuid = activeTransaction.TransactionGuid;
                                        abortmodel.STAN = activeTransaction.STAN;


                                        client.ReversallAdviceRequestToHost(
                                            activeTransaction.UserId,
                                            abortmodel,
                                            0,
                                            false,
                                            null,
                                            "4000",
                                            terminal.FleetNetTID);
                                    }

                                    // The row keeps the failure as "errorCodes." plus the action
                                    // code. Example: code "05" gives "errorCodes.05". The row is
                                    // not removed for app users.
                                    activeTransaction.ErrorDescription = "errorCodes." + responseStatus.Code;
                                    entities.SaveChanges();

                                    CardAuthorizationRequests.SetResult(activeTransaction.UserId, responseStatus);
                                    CarEWalletAuthCardRequest.SetResult(activeTransaction.UserId, responseStatus);

                                }
                                else if (string.IsNullOrEmpty(activeTransaction.UserId))
                                {
                                    // Identifiers are read into locals, the row is removed and
                                    // saved, and the locals are then used to notify the pump,
                                    // IxdeVik and WEAT waiters.
                                    var pumpNumber = activeTransaction.PumpNumber.ToString();
                                    var CardAcceptorID = activeTransaction.CardAcceptorID;
                                    var workstationId = activeTransaction.WorkstationID;
                                    var cardGuid = activeTransaction.CardGuid;


                                    entities.TransactionActiveStatus.Remove(activeTransaction);
                                    entities.SaveChanges();

                                    AcquirePumpRequests.SetResult(CardAcceptorID, workstationId, pumpNumber,
                                        responseStatus);
                                    IxdeVikRequest.SetResult(CardAcceptorID, workstationId, cardGuid, responseStatus);
                                    WEATReservePumpRequests.SetResult(CardAcceptorID, pumpNumber, responseStatus);
                                    Log.Socket.Debug("Transaction canceled.");
                                }
                            }
                        }
                    }
                    else
                    {
                        // The site is not in the pool, so nothing is changed in the database. Only
                        // the waiters are told of the failure with the SMANotFoundInSMAPool code.
                        Log.Socket.Debug(string.Format("[{0}] The operation failed because the SMA was not found in the SMA Pool.", ServerErrorCodes.SMANotFoundInSMAPool.ToString()));

                        responseStatus.Status = ResponseStatusEnum.failure;
                        responseStatus.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();

                        if (!string.IsNullOrEmpty(activeTransaction.UserId))
                        {
                            CardAuthorizationRequests.SetResult(activeTransaction.UserId, responseStatus);
                            CarEWalletAuthCardRequest.SetResult(activeTransaction.UserId, responseStatus);
                        }
                        else
                        {
                            IxdeVikRequest.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.CardGuid, responseStatus);
                            WEATReservePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.PumpNumber.ToString(), responseStatus);
                        }
                    }
                }
                else
                {
                    // No waiting row matches the request ID, so the response is dropped after
                    // logging and no waiter is notified.
                    Log.Socket.Debug("The requestID is not associated with any current transaction.");
                }
            }
        }

        #endregion
    }
}
