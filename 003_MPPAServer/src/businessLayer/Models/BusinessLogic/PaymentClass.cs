using com.selvenex.services.mppa.api.SaferPay;
using com.selvenex.services.mppa.businessLayer.Models.SaferPay.SecureCardData;
using com.selvenex.services.mppa.businessLayer.Models.SaferPayModels;
using com.selvenex.services.mppa.businessLayer.SaferPay.SecureCardData;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.businessLayer.Models.BusinessLogic
{
    /// <summary>
    /// Keeps only the HTTP client and the API version between calls; each public method creates its
    /// own MPPAEntities contexts, so no database state is carried from one call to the next.
    /// </summary>
    class PaymentClass
    {
        /// <summary>
        /// One client per instance, reused by every method; InitHttpClient overwrites its default
        /// Authorization header before each request, so the header carries the credentials of the
        /// mandator handled most recently.
        /// </summary>
        HttpClient client = new HttpClient();
        /// <summary>
        /// Read once when the instance is created and sent as SpecVersion in every request header
        /// built below.
        /// </summary>
        string SaferPayApiVersion = GeneralSettings.SaferPayApiVersion;

        #region Public Methods

        /// <summary>
        /// Initialize the http client.
        /// </summary>
        /// <param name="saferPayUsername">SaferPay Username</param>
        /// <param name="saferPayPassword">SaferPay Password</param>
        public void InitHttpClient(string saferPayUsername, string saferPayPassword)
        {
            // ServicePointManager.SecurityProtocol is process-wide, so forcing TLS 1.2 here
            // applies to every outgoing connection the process opens afterwards, not only to this
            // client.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Basic authentication expects username and password joined by a colon and then
            // Base64-encoded; for example, user api with password pw becomes the text api:pw
            // before encoding.
            string combined = string.Format("{0}:{1}", saferPayUsername, saferPayPassword);
            // Setting the default header instead of a per-request header means each later
            // PostAsync on this client sends these credentials until the next call here replaces
            // them.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(combined)));
        }

        /// <summary>
        /// Initialize the SaferPay payment process.
        /// </summary>
        /// <param name="UserId">ID of the current user.</param>
        /// <param name="terminal">Terminal of the current user.</param>
        /// <param name="PreAuthAmount">Preauthorized amount.</param>
        /// <returns>PAYMENT INITIALIZE RESPONSE</returns>
        public async Task<PaymentInitializeRsponse> InitializePayment(string UserId, Terminal terminal, string PreAuthAmount)
        {
            // This context is shared by the function, user, mandator, session and alias helpers
            // below, while the payment row is written through a separate context created later.
            MPPAEntities context = new MPPAEntities();
            FunctionClass fc = new FunctionClass(context);
            // Stays false for non-PSP sessions, so they always use the transaction interface
            // endpoints; only the PSP branch can switch to the payment page interface.
            bool isPaymentPageInterface = false;

            // Returned as this empty object, not null, when the mandator lacks API credentials;
            // only a failed HTTP call turns the result into null.
            PaymentInitializeRsponse initResponse = new PaymentInitializeRsponse();
            // Serves only to carry the status and reason for the missing-credentials log until
            // PostAsync replaces it.
            HttpResponseMessage response = new HttpResponseMessage();
            ActiveTransactionClass atc = new ActiveTransactionClass();
            // Read before the session check because its user is needed for the non-PSP mandator
            // and its Guid for the payment row stored after success.
            TransactionActiveStatu activeUserTransaction = atc.GetActiveTransactionByUserId(UserId);
            UserClass user = new UserClass(context);
            MandatorModel mandator = new MandatorModel();
            MandatorClass mandatorClass = new MandatorClass(context);
            SessionClass sc = new SessionClass(context);
            // PSP sessions take the mandator from the terminal's station, others from the user
            // behind the active transaction; IsPaymentPage is read only in the PSP branch.
            if (!sc.IsPSPSession(UserId))
            {
                mandator = mandatorClass.GetMandator(activeUserTransaction.AspNetUser.MandatorGuid);
            }
            else
            {
                mandator = mandatorClass.GetMandator(terminal.Station.MandatorGuid);
                isPaymentPageInterface = mandator.IsPaymentPage;
            }


            // Both credentials are required; if either is missing no request is sent and the empty
            // initResponse is returned after the reason is logged.
            if (string.IsNullOrEmpty(mandator.APIusername) || string.IsNullOrEmpty(mandator.APIpassword))
            {
                response.StatusCode = HttpStatusCode.BadRequest;
                response.ReasonPhrase = "Username or password for SaferPay API is missing. Please edit mandator settings.";
                Log.WebAPI.Error(response.ReasonPhrase);
            }
            else
            {
                // Must run before PostAsync below, because the shared client's header may still
                // hold another mandator's credentials from an earlier call.
                InitHttpClient(mandator.APIusername, mandator.APIpassword); // Init client and auth header
                //Create all RequestHeader components of body request of saferpay
                RequestHeader requestHeader = new RequestHeader();
                requestHeader.SpecVersion = SaferPayApiVersion;
                // CustomerId comes from the same mandator as the credentials, so header and
                // authorization always refer to one SaferPay account.
                requestHeader.CustomerId = mandator.CustomerId;
                // A fresh RequestId per call together with RetryIndicator 0 marks each request as
                // a first attempt, never as a retry.
                requestHeader.RequestId = Guid.NewGuid().ToString();
                requestHeader.RetryIndicator = 0;

                //Create all Payment components of body request of saferpay
                Payment payment = new Payment();

                Amount amount = new Amount();
                // Without an explicit amount the mandator's configured amount is turned into a
                // minor-unit string; with one, PreAuthAmount is treated as whole units.
                if (PreAuthAmount == null)
                {
                    // Load separators.
                    string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                    // The amount text is formatted in the current culture, so removing that
                    // culture's decimal separator leaves only digits; a mandator without an amount
                    // yields the text 0.
                    string amountValue = mandator.Amount.HasValue ? mandator.Amount.Value.ToString().Replace(decimalSeparator, "") : "0";
                    // Dropping the last digit turns three decimal places into two: a value whose
                    // text is 50.000 becomes 50000 and then 5000, which is 50.00 in two-decimal
                    // minor units.
                    amount.Value = amountValue.Substring(0, amountValue.Length - 1); //Preauth amount
                }
                else
                {
                    // Appending two zeros converts whole units to minor units, e.g. 75 becomes
                    // 7500, so the caller passes an integer amount here.
                    amount.Value = PreAuthAmount + "00";
                }
                // The currency always comes from the mandator, whichever source the amount came
                // from.
                amount.CurrencyCode = mandator.CurrencyCode;

                payment.Amount = amount;

                // A new OrderId per call means every initialization is sent to SaferPay as a
                // separate order.
                payment.OrderId = Guid.NewGuid().ToString();
                payment.Description = "Selvenex fuelling payment";

                Options options = new Options();
                // PreAuth is set so the amount sent here is a pre-authorization; CapturePayment
                // later sends its own amount for the same transaction.
                options.PreAuth = true;
                payment.Options = options;

                //Create all ReturnUrl components of body request
                string rootUrl = GeneralSettings.SiteRoot;

                // Return URLs are SiteRoot with a plain suffix appended, so SiteRoot must already
                // end with whatever separator belongs before success, fail and abort.
                ReturnUrls returnUrl = new ReturnUrls();
                returnUrl.Success = rootUrl + "success";
                returnUrl.Fail = rootUrl + "fail";
                returnUrl.Abort = rootUrl + "abort";

                SaferPayModels.Notification notification = new SaferPayModels.Notification();
                notification.NotifyUrl = rootUrl + "notify";

                PaymentInitializeRequest paymentInitRequest = new PaymentInitializeRequest();
                paymentInitRequest.RequestHeader = requestHeader;
                paymentInitRequest.Payment = payment;
                // The terminal id is taken from the terminal argument's station in both PSP and
                // non-PSP sessions.
                paymentInitRequest.TerminalId = terminal.Station.TerminalID;
                paymentInitRequest.ReturnUrls = returnUrl;

                //Create all Alias components and PaymentMeans of body request and add paymentMeans to body request
                UserModel userInfo = user.GetUserInfo(Guid.Parse(UserId));
                Alias alias = new Alias();
                CardAliasClass aliasClass = new CardAliasClass(context);
                // Only the user's default card is considered; when it exists its alias id and
                // lifetime are sent as PaymentMeans, otherwise PaymentMeans is left unset in the
                // request.
                CardAlia cardAlias = aliasClass.GetDefaultCardForUser(new Guid(UserId)); ;
                if (cardAlias != null)
                {
                    alias.Id = cardAlias.AliasId;
                    alias.Lifetime = cardAlias.Lifetime;
                    PaymentMeans paymentMeans = new PaymentMeans();
                    paymentMeans.Alias = alias;
                    paymentInitRequest.PaymentMeans = paymentMeans;
                }


                //Add language code to body request
                Payer payer = new Payer();
                // The payer language is fixed to English regardless of user or mandator settings.
                payer.LanguageCode = "en";
                paymentInitRequest.Payer = payer;

                //Body request serialization
                var Json = JsonConvert.SerializeObject(paymentInitRequest);
                // The whole serialized request is logged, including the alias id when a default
                // card was attached.
                Log.Socket.Info("Initialize Payment Request SaferPay: " + Json);
                // The body is sent as UTF-8 JSON; the same StringContent pattern is used by every
                // request in this class.
                HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");
                ////Send request
                string baseurl = mandator.APIurl;
                // The endpoint path is appended to the mandator's APIurl; the payment page path is
                // chosen only when the PSP branch set isPaymentPageInterface.
                if (isPaymentPageInterface) response = await client.PostAsync(baseurl + GeneralSettings.InitializePaymentPageUrl, content);
                else response = await client.PostAsync(baseurl + GeneralSettings.InitializeUrl, content);


                // The content type is set to JSON before the body is read, whatever header
                // SaferPay returned.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                //Request response assertion
                Log.Socket.Info("Response saferpay: " + response.StatusCode + "\n" + response.RequestMessage?.RequestUri + "\n" + response.ReasonPhrase);

                // Filled from either response shape below, then both stored on the payment row and
                // returned to the caller.
                Redirect redirect = new Redirect();
                // Only a 2xx status yields a token and a stored payment row; any other status
                // returns null and stores nothing.
                if (response.IsSuccessStatusCode)
                {
                    DateTime expiration;
                    string token;
                    // The two interfaces answer with different shapes: the payment page response
                    // has RedirectUrl at top level, the transaction response nests RedirectUrl and
                    // PaymentMeansRequired inside Redirect.
                    if (isPaymentPageInterface)
                    {
                        string stringResponse = await response.Content.ReadAsStringAsync();
                        PaymentPageInitializeRsponse responseObj = JsonConvert.DeserializeObject<PaymentPageInitializeRsponse>(stringResponse);
                        expiration = responseObj.Expiration;
                        redirect.RedirectUrl = responseObj.RedirectUrl;
                        token = responseObj.Token;
                    }
                    else
                    {
                        string stringResponse = await response.Content.ReadAsStringAsync();
                        PaymentInitializeRsponse responseObj = JsonConvert.DeserializeObject<PaymentInitializeRsponse>(stringResponse);
                        redirect.PaymentMeansRequired = responseObj.Redirect.PaymentMeansRequired;
                        redirect.RedirectUrl = responseObj.Redirect.RedirectUrl;
                        expiration = responseObj.Expiration;
                        token = responseObj.Token;
                    }

                    // The row is inserted through its own context with status INITIALIZED;
                    // AssertPayment later looks it up by user id and active transaction Guid.
                    PaymentTransactionClass ptc = new PaymentTransactionClass(new MPPAEntities());
                    PaymentTransactionModel paymentModel = new PaymentTransactionModel();
                    paymentModel.TransactionStatus = "INITIALIZED";
                    // The user id comes from the active transaction, and ActiveTransactionGuid
                    // ties this payment to that session so CancelPaymentAsync can find it through
                    // the same Guid.
                    paymentModel.UserId = activeUserTransaction.AspNetUser.Id;
                    paymentModel.TerminalId = paymentInitRequest.TerminalId;
                    paymentModel.ExpirationDate = expiration;
                    paymentModel.Token = token;
                    paymentModel.ActiveTransactionGuid = activeUserTransaction.Guid;
                    paymentModel.Redirect = redirect;
                    ptc.AddPaymentTransaction(paymentModel);

                    // The caller receives only token and redirect; the expiration is kept on the
                    // stored row.
                    initResponse.Token = token;
                    initResponse.Redirect = redirect;
                }
                else
                {
                    initResponse = null;
                }
            }
            return initResponse;
        }

        /// <summary>
        /// Asserts the SaferPay transaction.
        /// </summary>
        /// <param name="UserId">ID of the current user.</param>
        /// <param name="activeTransactionGuid">ID of the current active transaction.</param>
        /// <returns>HTTP RESPONSE MESSAGE</returns>
        public async Task<HttpResponseMessage> AssertPayment(Guid UserId, Guid activeTransactionGuid)
        {
            // Computed the same way as in InitializePayment, so a PSP payment-page transaction is
            // asserted through the payment page endpoint.
            bool isPaymentPageInterface = false;
            MPPAEntities mppaEntities = new MPPAEntities();
            UserClass _users = new UserClass(mppaEntities);
            UserModel userinfo = _users.GetUserInfo(UserId);
            FunctionClass fc = new FunctionClass(mppaEntities);
            MandatorClass mandatorClass = new MandatorClass(mppaEntities);


            ActiveTransactionClass ac = new ActiveTransactionClass();
            // The active transaction supplies the card acceptor and workstation ids used to find
            // the terminal, and later the pump, start time and AID for an aborted Transaction
            // record.
            TransactionActiveStatu activeTransaction = ac.GetActiveTransactionByUserId(UserId.ToString());

            TerminalClass tc = new TerminalClass(mppaEntities);
            // The terminal is looked up before the session check, so it is fetched even when the
            // mandator ends up coming from the user.
            Terminal terminal = tc.GetTerminalByCardAndWs(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);

            SessionClass sc = new SessionClass(mppaEntities);
            MandatorModel mandator = new MandatorModel();
            if (!sc.IsPSPSession(UserId.ToString()))
            {
                // Non-PSP sessions here use the mandator stored on the user record, whereas
                // InitializePayment uses the mandator of the active transaction's user.
                mandator = mandatorClass.GetMandator(userinfo.MandatorGuid);
            }
            else
            {
                mandator = mandatorClass.GetMandator(terminal.Station.MandatorGuid);
                isPaymentPageInterface = mandator.IsPaymentPage;
            }


            // Returned unchanged with status 400 when credentials are missing; otherwise replaced
            // by SaferPay's response or by one of the fixed messages below.
            HttpResponseMessage response = new HttpResponseMessage();
            if (string.IsNullOrEmpty(mandator.APIusername) || string.IsNullOrEmpty(mandator.APIpassword))
            {
                response.StatusCode = HttpStatusCode.BadRequest;
                response.ReasonPhrase = "Username or password for SaferPay API is missing. Please edit mandator settings.";
                Log.WebAPI.Error(response.ReasonPhrase);
            }
            else
            {
                // The payment row is read and later updated through its own context, separate from
                // mppaEntities.
                PaymentTransactionClass paymentTransactionClass = new PaymentTransactionClass(new MPPAEntities());
                // The row written by InitializePayment is found by user id and active transaction
                // Guid; without it no request is sent and a 400 is returned.
                PaymentTransaction paymentTransaction = paymentTransactionClass.GetPaymentTransactionByUser(userinfo.id, activeTransactionGuid);

                if (paymentTransaction != null)
                {
                    // Init client and auth header
                    InitHttpClient(mandator.APIusername, mandator.APIpassword);

                    //Create all RequestHeader components of body request of saferpay
                    RequestHeader requestHeader = new RequestHeader();
                    requestHeader.SpecVersion = SaferPayApiVersion;
                    requestHeader.CustomerId = mandator.CustomerId;
                    requestHeader.RequestId = Guid.NewGuid().ToString();
                    requestHeader.RetryIndicator = 0;

                    RegisterAlias alias = new RegisterAlias();
                    // Prepared for alias registration during the assert with the UPPERCASE id
                    // generator; it is attached to the request only in the case below.
                    alias.IdGenerator = IdGeneratorEnum.UPPERCASE.ToString();

                    //Create payment components of body request of saferpay
                    PaymentAssertRequest paymentAssert = new PaymentAssertRequest();
                    paymentAssert.requestHeader = requestHeader;
                    // The token returned by InitializePayment is the only reference to the
                    // transaction in this request.
                    paymentAssert.Token = paymentTransaction.Token;
                    CardAliasClass aliasClass = new CardAliasClass(mppaEntities);
                    // Any stored alias of the user counts here, not only the default one.
                    CardAlia cardAlias = aliasClass.GetCardAliasByUserId(UserId).FirstOrDefault();
                    // Registration is added only when the user has no stored alias and the user's
                    // MandatorGuid differs from the constant Guid parsed here; otherwise the
                    // assert carries just header and token.
                    if (cardAlias == null && userinfo.MandatorGuid != Guid.Parse("00000000-0000-0000-0000-000000000000"))
                    {
                        paymentAssert.RegisterAlias = alias;
                    }


                    //Body request serialization
                    var Json = JsonConvert.SerializeObject(paymentAssert);
                    Log.Socket.Info("Assert Payment Request SaferPay: " + Json);
                    HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");

                    //Send request
                    string baseurl = mandator.APIurl;
                    // The assert endpoint follows the same payment page flag as the initialization
                    // endpoint.
                    if (isPaymentPageInterface) response = await client.PostAsync(baseurl + GeneralSettings.AssertPaymentPageUrl, content);
                    else response = await client.PostAsync(baseurl + GeneralSettings.AssertUrl, content);

                    // The content type is set to JSON before any of the branches below read the
                    // body.
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    //Assert request response
                    if (response.IsSuccessStatusCode)
                    {
                        // On success the authorization details from SaferPay are copied onto the
                        // stored row before it is saved once.
                        string stringResponse = await response.Content.ReadAsStringAsync();
                        PaymentAssertResponse responseObj = JsonConvert.DeserializeObject<PaymentAssertResponse>(stringResponse);
                        Log.Socket.Info("Assert Payment Response SaferPay" + JsonConvert.SerializeObject(responseObj));

                        // Load separators.
                        string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                        // TransactionStatus now holds SaferPay's own status text, replacing
                        // INITIALIZED, which is what lets CancelPaymentAsync send a cancel for
                        // this row later.
                        paymentTransaction.TransactionStatus = responseObj.Transaction.Status;
                        paymentTransaction.TransactionId = responseObj.Transaction.Id;
                        paymentTransaction.PaymentDate = responseObj.Transaction.Date;
                        paymentTransaction.OrderId = responseObj.Transaction.OrderId;
                        paymentTransaction.AcquirerReference = responseObj.Transaction.AcquirerReference;
                        paymentTransaction.ApprovalCode = responseObj.Transaction.ApprovalCode;
                        // Only the brand name and the masked display text are stored to describe
                        // the card used.
                        paymentTransaction.PaymentMeans = responseObj.PaymentMeans.Brand.Name;
                        paymentTransaction.MaskedNumber = responseObj.PaymentMeans.DisplayText;

                        //Add the decimal separator to the final amount.
                        paymentTransaction.Amount = decimal.Parse(responseObj.Transaction.Amount.Value.Insert(responseObj.Transaction.Amount.Value.Length - 2, decimalSeparator));

                        // The currency recorded is the mandator's, not a value taken from the
                        // response.
                        paymentTransaction.CurrencyCode = mandator.CurrencyCode;
                        paymentTransaction.TransactionActiveGuid = paymentTransaction.TransactionActiveGuid;
                        paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);

                        // When the response has no RegistrationResult, no alias is stored and the
                        // user's aliases stay as they were.
                        if (responseObj.RegistrationResult != null)
                        {

                            if (responseObj.RegistrationResult.Success)
                            {
                                CardAliasModel cardAliasModel = new CardAliasModel();
                                cardAliasModel.Guid = System.Guid.NewGuid();
                                cardAliasModel.AliasId = responseObj.RegistrationResult.Alias.Id;
                                // Lifetime is fixed at 1000 here, whereas AliasAssertInsert takes
                                // the lifetime from SaferPay's response.
                                cardAliasModel.Lifetime = 1000;
                                cardAliasModel.PaymentMethod = responseObj.PaymentMeans.Brand.PaymentMethod;
                                cardAliasModel.Name = responseObj.PaymentMeans.Brand.Name;
                                cardAliasModel.DisplayText = responseObj.PaymentMeans.DisplayText;
                                cardAliasModel.MaskedNumber = responseObj.PaymentMeans.Card.MaskedNumber;
                                cardAliasModel.ExpYear = responseObj.PaymentMeans.Card.ExpYear;
                                cardAliasModel.ExpMonth = responseObj.PaymentMeans.Card.ExpMonth;
                                cardAliasModel.HolderName = responseObj.PaymentMeans.Card.HolderName;
                                cardAliasModel.CountryCode = responseObj.PaymentMeans.Card.CountryCode;
                                cardAliasModel.UserId = UserId;
                                cardAliasModel.MandatorGuid = mandator.Guid;
                                // Marked as default because registration is requested only when
                                // the user had no stored alias at all.
                                cardAliasModel.IsDefault = true;
                                paymentTransactionClass.AddAliasForUser(UserId, cardAliasModel);
                            }
                            else
                            {
                                // A failed registration is only logged; the payment itself stays
                                // updated as asserted.
                                Log.Socket.Error(responseObj.RegistrationResult.Error.ErrorMessage);
                            }
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.PaymentRequired)
                    {
                        string stringResponse = await response.Content.ReadAsStringAsync();
                        ErrorHandler responseObj = JsonConvert.DeserializeObject<ErrorHandler>(stringResponse);

                        if (responseObj.Behavior == "ABORT")
                        {
                            // A failed 3-D Secure check ends the payment: the row is marked
                            // ABORTED and the caller gets a 400.
                            if (responseObj.ErrorName == "3DS_AUTHENTICATION_FAILED")
                            {
                                paymentTransaction.TransactionStatus = "ABORTED";
                                paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                                return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "3D Secure authentication failed." };
                            }
                            else if (responseObj.ErrorName == "TRANSACTION_IN_WRONG_STATE")
                            {
                                // The row is left unchanged and a 402 is returned, so the caller
                                // can assert again later.
                                return new HttpResponseMessage { StatusCode = HttpStatusCode.PaymentRequired, ReasonPhrase = "Transaction still in progress or abandoned by the payer." };
                            }
                            else if (responseObj.ErrorName == "TRANSACTION_ABORTED")
                            {
                                // An abort reported by SaferPay is recorded as ABORTED without
                                // creating a Transaction record.
                                paymentTransaction.TransactionStatus = "ABORTED";
                                paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                                return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Transaction aborted" };
                            }
                            else
                            {
                                #region CreateTransaction

                                // Any other ABORT error also writes a separate Transaction with
                                // status ABORTED and an ErrorDescription of errorCodes. followed
                                // by the ErrorName, taking user, pump, start time and AID from the
                                // active transaction.
                                datamodel.Transaction trans = new datamodel.Transaction();
                                trans.Guid = Guid.NewGuid();
                                trans.ErrorDescription = "errorCodes." + responseObj.ErrorName;
                                trans.UserId = activeTransaction.UserId;
                                trans.PumpNumber = activeTransaction.PumpNumber;
                                trans.StartDateTime = activeTransaction.ReservePumpRequestTime;
                                trans.Status = "ABORTED";
                                trans.AID = activeTransaction.AID;
                                // The terminal is identified by workstation id inside the station
                                // matched by card acceptor id, directly on the entity sets.
                                var station = mppaEntities.Stations.Where(x => x.CardAcceptorID == activeTransaction.CardAcceptorID).FirstOrDefault();
                                var terminalCurrent = mppaEntities.Terminals.Where(x => x.WorkstationID == activeTransaction.WorkstationID && x.StationGuid == station.Guid).FirstOrDefault();
                                trans.TerminalGuid = terminalCurrent.Guid;
                                mppaEntities.Transactions.Add(trans);
                                // SaveChanges writes the Transaction through mppaEntities, while
                                // the payment row below is updated through
                                // paymentTransactionClass's separate context.
                                mppaEntities.SaveChanges();

                                #endregion
                                paymentTransaction.TransactionStatus = "ABORTED";
                                paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                                return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Transaction aborted" };
                            }
                        }
                        else if (responseObj.Behavior == "RETRY_LATER")
                        {
                            // Under RETRY_LATER only TRANSACTION_NOT_STARTED gets its own 402
                            // message; other error names fall through to SaferPay's raw response.
                            if (responseObj.ErrorName == "TRANSACTION_NOT_STARTED")
                            {
                                return new HttpResponseMessage { StatusCode = HttpStatusCode.PaymentRequired, ReasonPhrase = "Transaction not started." };
                            }
                        }
                    }
                }
                else
                {
                    return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "No transaction found for the current user." };
                }
            }
            // Reached on success, with missing credentials, and for any error not handled above;
            // in the error cases the caller gets SaferPay's response unchanged.
            return response;
        }

        /// <summary>
        /// Capture the SaferPay transaction.
        /// </summary>
        /// <param name="UserId">ID of the current user.</param>
        /// <param name="CapturedAmount">Amount captured.</param>
        /// <returns>HTTP RESPONSE MESSAGE</returns>
        public async Task<HttpResponseMessage> CapturePayment(Guid UserId, Amount CapturedAmount, Guid TransactionGuid)
        {
            MPPAEntities mppaEntities = new MPPAEntities();
            UserClass _users = new UserClass(mppaEntities);
            UserModel userinfo = _users.GetUserInfo(UserId);
            MandatorClass mandatorClass = new MandatorClass(mppaEntities);
            MandatorModel mandator = new MandatorModel();

            ActiveTransactionClass ac = new ActiveTransactionClass();
            // The active transaction is needed here to find the terminal, which the PSP branch
            // uses for the mandator.
            TransactionActiveStatu activeTransaction = ac.GetActiveTransactionByUserId(UserId.ToString());
            TerminalClass tc = new TerminalClass(mppaEntities);
            Terminal terminal = tc.GetTerminalByCardAndWs(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);

            SessionClass sc = new SessionClass(mppaEntities);
            if (!sc.IsPSPSession(UserId.ToString()))
            {
                mandator = mandatorClass.GetMandator(userinfo.MandatorGuid);
            }
            else
            {
                // PSP captures use the station's mandator, but the capture endpoint does not
                // depend on IsPaymentPage: every capture goes to CaptureUrl.
                mandator = mandatorClass.GetMandator(terminal.Station.MandatorGuid);
            }

            HttpResponseMessage response = new HttpResponseMessage();
            if (string.IsNullOrEmpty(mandator.APIusername) || string.IsNullOrEmpty(mandator.APIpassword))
            {
                response.StatusCode = HttpStatusCode.BadRequest;
                response.ReasonPhrase = "Username or password for SaferPay API is missing. Please edit mandator settings.";
                Log.WebAPI.Error(response.ReasonPhrase);
            }
            else
            {
                // The header is set before the asserted row is looked up, so it changes even when
                // no such row exists.
                InitHttpClient(mandator.APIusername, mandator.APIpassword);// Init client and auth header

                PaymentTransactionClass paymentTransactionClass = new PaymentTransactionClass(new MPPAEntities());
                // The asserted row is looked up by user only; TransactionGuid plays no part in the
                // lookup and is written to the row after a successful capture.
                PaymentTransaction paymentTransaction = paymentTransactionClass.GetPaymentAssertedTransactionByUser(userinfo.id);

                if (paymentTransaction != null)
                {
                    //Create all RequestHeader components of body request of saferpay
                    RequestHeader requestHeader = new RequestHeader();
                    requestHeader.SpecVersion = SaferPayApiVersion;
                    requestHeader.CustomerId = mandator.CustomerId;
                    requestHeader.RequestId = Guid.NewGuid().ToString();
                    requestHeader.RetryIndicator = 0;

                    //Create all Payment components of body request of saferpay
                    PaymentCaptureRequest paymentCapture = new PaymentCaptureRequest();
                    paymentCapture.RequestHeader = requestHeader;

                    //Create all Amount components of body request of saferpay
                    #region AMOUNT UPDATE AFTER PUMP STOP

                    /* We must remove all dots and commas keeping the last separator for the decimals */
                    Amount amount = new Amount();

                    // Load separators.
                    string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    // Spaces are removed first so grouped input such as 1 234,56 becomes 1234,56
                    // before the separator checks.
                    CapturedAmount.Value = CapturedAmount.Value.Replace(" ", string.Empty);

                    // If dot comes before comma...
                    if (CapturedAmount.Value.IndexOf(".") < CapturedAmount.Value.IndexOf(","))
                    {
                        // remove dot.
                        CapturedAmount.Value = CapturedAmount.Value.Replace(".", string.Empty);
                    }
                    // If both dot and comma exist and comma comes before de dot...
                    else if (CapturedAmount.Value.Contains(',') && CapturedAmount.Value.Contains('.') && CapturedAmount.Value.IndexOf(',') < CapturedAmount.Value.IndexOf('.'))
                    {
                        // remove comma.
                        CapturedAmount.Value = CapturedAmount.Value.Replace(",", string.Empty);
                    }



                    // The one remaining separator is switched to the current culture's: comma to
                    // dot under en-US or en-GB, dot to comma under de-DE, fr-FR or de-AT; other
                    // cultures keep the text unchanged.
                    if (CultureInfo.CurrentCulture.ToString().Equals("en-US") || CultureInfo.CurrentCulture.ToString().Equals("en-GB"))
                    {
                        CapturedAmount.Value = CapturedAmount.Value.Replace(',', '.');
                    }
                    else if (CultureInfo.CurrentCulture.ToString().Equals("de-DE") || CultureInfo.CurrentCulture.ToString().Equals("fr-FR") || CultureInfo.CurrentCulture.ToString().Equals("de-AT"))
                    {
                        CapturedAmount.Value = CapturedAmount.Value.Replace('.', ',');
                    }

                    // An empty value falls back to the asserted amount on the row; otherwise the
                    // text is parsed in the current culture and rounded to two places with halves
                    // away from zero, e.g. 12.345 becomes 12.35.
                    string amountConverter = string.IsNullOrEmpty(CapturedAmount.Value) ? paymentTransaction.Amount.Value.ToString() : Math.Round(decimal.Parse(CapturedAmount.Value), 2, MidpointRounding.AwayFromZero).ToString();
                    // Under en-US, 12.5 gives index 2 and one decimal, so the value becomes 125
                    // and then 1250; with no separator countDecimals counts the whole string,
                    // which is why the -1 check below comes first.
                    int indexOfSeparator = amountConverter.IndexOf(decimalSeparator); // Find First appearance of separator
                    int countDecimals = amountConverter.Substring(indexOfSeparator + 1).Length; // Count number of characters after decimal separator
                    amount.Value = amountConverter.ToString().Replace(decimalSeparator, ""); // Remove decimal separator
                    // The capture currency again comes from the mandator, not from the stored
                    // payment row.
                    amount.CurrencyCode = mandator.CurrencyCode;
                    // The amount object is attached before its padding below; the padding still
                    // reaches the request because the same object is modified afterwards.
                    paymentCapture.Amount = amount;
                    if (indexOfSeparator == -1) // Amount has no decimals
                    {
                        amount.Value = amount.Value + "00"; // Add 2 decimals to string
                    }
                    else if (countDecimals == 1)
                    {
                        amount.Value = amount.Value + "0"; // Add 1 decimal to string
                    }
                    #endregion

                    //Create all Reference components of body request
                    paymentCapture.TransactionReference = new TransactionReference();
                    // Capture refers to the TransactionId that AssertPayment saved on the row.
                    paymentCapture.TransactionReference.TransactionId = paymentTransaction.TransactionId;

                    //Body request serialization
                    var Json = JsonConvert.SerializeObject(paymentCapture);
                    Log.Socket.Info("Capture Payment Request SaferPay: " + Json);
                    HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");
                    string baseurl = mandator.APIurl;
                    //Send request
                    response = await client.PostAsync(baseurl + GeneralSettings.CaptureUrl, content);

                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    //Capture request response
                    Log.Socket.Error("Response saferpay: " + response.StatusCode + "\n" + response.RequestMessage?.RequestUri + "\n" + response.ReasonPhrase);
                    if (response.IsSuccessStatusCode)
                    {
                        string stringResponse = await response.Content.ReadAsStringAsync();
                        // The capture response replaces date, status and id on the row; the amount
                        // is rebuilt from what was sent, not from the response.
                        PaymentCaptureResponse responseObj = JsonConvert.DeserializeObject<PaymentCaptureResponse>(stringResponse);
                        Log.Socket.Info("Capture Payment Response SaferPay: " + JsonConvert.SerializeObject(responseObj));

                        paymentTransaction.PaymentDate = responseObj.Date;
                        paymentTransaction.TransactionStatus = responseObj.Status;
                        // TransactionId is overwritten with the CaptureId, so after capture the
                        // row's id refers to the capture rather than the authorization.
                        paymentTransaction.TransactionId = responseObj.CaptureId;


                        #region AMOUNT UPDATE AFTER PUMP STOP
                        // Rebuilds the decimal from the padded minor-unit string: the last two
                        // characters become the fraction, e.g. 1250 gives 12 and 50, stored as
                        // 12.50.
                        string intAmount = "";
                        if (indexOfSeparator == -1 || countDecimals == 1)
                        {
                            intAmount = amount.Value.Substring(0, amount.Value.Length - 2);
                        }
                        else
                        {
                            intAmount = amount.Value.Substring(0, amount.Value.Length - countDecimals);
                        }
                        string precisionAmount = amount.Value.Substring(intAmount.Length);
                        // en-US is used so the dot joined in below is always read as the decimal
                        // separator, whatever the current culture.
                        CultureInfo culture = new CultureInfo("en-US");

                        paymentTransaction.Amount = Convert.ToDecimal(intAmount + "." + precisionAmount, culture);
                        #endregion
                        // Links the captured payment to the fuelling Transaction the caller passed
                        // in.
                        paymentTransaction.TransactionGuid = TransactionGuid;

                        paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                    }
                    else if (response.StatusCode == HttpStatusCode.PaymentRequired)
                    {
                        string stringResponse = await response.Content.ReadAsStringAsync();
                        ErrorHandler responseObj = JsonConvert.DeserializeObject<ErrorHandler>(stringResponse);

                        if (responseObj.Behavior == "ABORT")
                        {
                            // An already captured transaction is recorded as CAPTURED but still
                            // reported to the caller as a 400.
                            if (responseObj.ErrorName == "TRANSACTION_ALREADY_CAPTURED")
                            {
                                paymentTransaction.TransactionStatus = "CAPTURED";
                                paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                                return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Transaction already captured." };
                            }
                            else if (responseObj.ErrorName == "AMOUNT_INVALID")
                            {
                                // An amount SaferPay rejects cancels the whole authorization
                                // through CancelPaymentAsync, which repeats the mandator lookup
                                // and sets the client header again.
                                await CancelPaymentAsync(new Guid(userinfo.id));
                                return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Transaction aborted. Amount excedes preauthorized value." };
                            }
                            else
                            {
                                // Any other ABORT marks the row ABORTED and passes SaferPay's
                                // ErrorMessage through as the reason phrase; 402s with another
                                // Behavior fall through to the raw response.
                                paymentTransaction.TransactionStatus = "ABORTED";
                                paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                                return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = responseObj.ErrorMessage };
                            }
                        }
                    }
                }
                else
                {
                    return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "No asserted transaction found for the current user." };
                }
            }
            return response;
        }

        /// <summary>
        /// Cancel SaferPay payment.
        /// </summary>
        /// <param name="UserId">ID of the current user.</param>
        /// <returns>HTTP RESPONSE MESSAGE</returns>
        public async Task<HttpResponseMessage> CancelPaymentAsync(Guid UserId)
        {
            MPPAEntities mppaEntities = new MPPAEntities();
            UserClass _users = new UserClass(mppaEntities);
            UserModel userinfo = _users.GetUserInfo(UserId);
            MandatorClass mandatorClass = new MandatorClass(mppaEntities);
            MandatorModel mandator = new MandatorModel();

            ActiveTransactionClass ac = new ActiveTransactionClass();
            // The active transaction is required even for non-PSP sessions, since its Guid is what
            // finds the payment row below.
            TransactionActiveStatu activeTransaction = ac.GetActiveTransactionByUserId(UserId.ToString());
            TerminalClass tc = new TerminalClass(mppaEntities);
            Terminal terminal = tc.GetTerminalByCardAndWs(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);

            SessionClass sc = new SessionClass(mppaEntities);
            if (!sc.IsPSPSession(UserId.ToString()))
            {
                mandator = mandatorClass.GetMandator(userinfo.MandatorGuid);
            }
            else
            {
                mandator = mandatorClass.GetMandator(terminal.Station.MandatorGuid);
            }

            HttpResponseMessage response = new HttpResponseMessage();
            if (string.IsNullOrEmpty(mandator.APIusername) || string.IsNullOrEmpty(mandator.APIpassword))
            {
                response.StatusCode = HttpStatusCode.BadRequest;
                response.ReasonPhrase = "Username or password for SaferPay API is missing. Please edit mandator settings.";
                Log.WebAPI.Error(response.ReasonPhrase);
            }
            else
            {
                InitHttpClient(mandator.APIusername, mandator.APIpassword);// Init client and auth header
                PaymentTransactionClass paymentTransactionClass = new PaymentTransactionClass(new MPPAEntities());
                // Found through the active transaction's Guid, the same link InitializePayment
                // stored as ActiveTransactionGuid.
                PaymentTransaction paymentTransaction = paymentTransactionClass.GetPaymentTransactionByActiveTransaction(activeTransaction.Guid);

                // An INITIALIZED row has no SaferPay transaction id from this code yet, so a
                // cancel is sent only after AssertPayment has replaced that status.
                if (paymentTransaction != null && paymentTransaction.TransactionStatus != "INITIALIZED")
                {
                    //Create all RequestHeader components of body request of saferpay
                    RequestHeader requestHeader = new RequestHeader();
                    requestHeader.SpecVersion = SaferPayApiVersion;
                    requestHeader.CustomerId = mandator.CustomerId;
                    requestHeader.RequestId = Guid.NewGuid().ToString();
                    requestHeader.RetryIndicator = 0;

                    //Create all Payment components of body request of saferpay
                    PaymentCancelRequest paymentCancel = new PaymentCancelRequest();
                    paymentCancel.RequestHeader = requestHeader;

                    //Create all Reference components of body request
                    paymentCancel.TransactionReference = new TransactionReference();
                    // After CapturePayment this holds the CaptureId, so the cancel refers to
                    // whatever TransactionId the row currently stores.
                    paymentCancel.TransactionReference.TransactionId = paymentTransaction.TransactionId;

                    //Body request serialization
                    var Json = JsonConvert.SerializeObject(paymentCancel);
                    // Unlike the other requests, the cancel body is not logged before sending.
                    HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");
                    string baseurl = mandator.APIurl;
                    //Send request
                    response = await client.PostAsync(baseurl + GeneralSettings.CancelUrl, content);

                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    //Cancel request response
                    Log.Socket.Error("Response saferpay: " + response.StatusCode + "\n" + response.RequestMessage?.RequestUri + "\n" + response.ReasonPhrase);
                    if (response.IsSuccessStatusCode)
                    {
                        string stringResponse = await response.Content.ReadAsStringAsync();
                        PaymentCancelResponse responseObj = JsonConvert.DeserializeObject<PaymentCancelResponse>(stringResponse);

                        paymentTransaction.PaymentDate = responseObj.Date;
                        // CANCELLED is set locally regardless of status text in the response; only
                        // the date is taken from it.
                        paymentTransaction.TransactionStatus = "CANCELLED";
                        paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                    }
                    else if (response.StatusCode == HttpStatusCode.PaymentRequired)
                    {
                        string stringResponse = await response.Content.ReadAsStringAsync();
                        ErrorHandler responseObj = JsonConvert.DeserializeObject<ErrorHandler>(stringResponse);

                        // A 402 with ABORT behavior marks the row ABORTED; any other behavior
                        // leaves the row and returns SaferPay's response.
                        if (responseObj.Behavior == "ABORT")
                        {
                            paymentTransaction.TransactionStatus = "ABORTED";
                            paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                        }
                    }
                    else
                    {
                        // Failures with other statuses are parsed and handled exactly like a 402:
                        // only ABORT changes the row.
                        string stringResponse = await response.Content.ReadAsStringAsync();
                        ErrorHandler responseObj = JsonConvert.DeserializeObject<ErrorHandler>(stringResponse);

                        if (responseObj.Behavior == "ABORT")
                        {
                            paymentTransaction.TransactionStatus = "ABORTED";
                            paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                        }
                    }
                }
                else
                {
                    // A row still INITIALIZED is marked ABORTED_BEFORE_INIT, but the caller gets
                    // the same 400 as when no row exists.
                    if (paymentTransaction != null)
                    {
                        paymentTransaction.TransactionStatus = "ABORTED_BEFORE_INIT";
                        paymentTransactionClass.UpdatePaymentTransaction(paymentTransaction);
                    }
                    return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "No asserted transaction found for the current user." };
                }
            }
            return response;
        }

        /// <summary>
        /// Delete SaferPay alias.
        /// </summary>
        /// <param name="UserId">ID of the current user.</param>
        /// <param name="CardAlias">Alias to delete.</param>
        /// <returns>HTTP RESPONSE MESSAGE</returns>
        public async Task<HttpResponseMessage> AliasDelete(Guid UserId, string CardAlias)
        {
            MPPAEntities mppaEntities = new MPPAEntities();
            UserClass _users = new UserClass(mppaEntities);
            UserModel userinfo = _users.GetUserInfo(UserId);
            CardAliasClass aliasClass = new CardAliasClass(mppaEntities);
            // The alias is fetched by alias id and user, then ownership is checked again by
            // comparing the stored UserId with the Guid's default lowercase hyphenated text, so
            // the stored value must be in that exact format.
            CardAlia alias = aliasClass.GetCardAliasByAliasId(CardAlias, UserId);
            if (alias != null && alias.UserId == UserId.ToString())
            {
                MandatorClass mandatorClass = new MandatorClass(mppaEntities);
                // The mandator comes from the alias record itself, so the delete uses the account
                // the card was registered under rather than one looked up for the user.
                MandatorModel mandator = new MandatorClass(mppaEntities).GetMandator(alias.MandatorGuid.Value);

                HttpResponseMessage response = new HttpResponseMessage();
                InitHttpClient(mandator.APIusername, mandator.APIpassword);// Init client and auth header

                //Create all RequestHeader components of body request of saferpay
                RequestHeader requestHeader = new RequestHeader();
                requestHeader.SpecVersion = SaferPayApiVersion;
                requestHeader.CustomerId = mandator.CustomerId; ;
                requestHeader.RequestId = Guid.NewGuid().ToString();
                requestHeader.RetryIndicator = 0;

                //Create all components of body request of saferpay
                AliasDeleteRequest aliasDelete = new AliasDeleteRequest();
                aliasDelete.RequestHeader = requestHeader;
                // The alias id is taken from the argument, which matched a stored alias of this
                // user above.
                aliasDelete.AliasId = CardAlias;

                //Body request serialization
                var Json = JsonConvert.SerializeObject(aliasDelete);
                Log.Socket.Info("Delete Alias Request SaferPay: " + Json);
                HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");
                string baseurl = mandator.APIurl;
                ////Send request
                response = await client.PostAsync(baseurl + GeneralSettings.AliasDeleteUrl, content);


                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                //Request response assertion
                if (response.IsSuccessStatusCode)
                {
                    // The local alias is removed only after SaferPay confirms the delete; the
                    // parsed response body is not used further.
                    aliasClass.DeleteAlias(UserId.ToString(), CardAlias);

                    string stringResponse = await response.Content.ReadAsStringAsync();
                    AliasDeleteResponse responseObj = JsonConvert.DeserializeObject<AliasDeleteResponse>(stringResponse);

                }
                else
                {
                    string stringResponse = await response.Content.ReadAsStringAsync();
                    // On failure the local alias stays in place and SaferPay's response is
                    // returned to the caller.
                    ErrorHandler responseObj = JsonConvert.DeserializeObject<ErrorHandler>(stringResponse);
                    Console.WriteLine("Error from SaferPay when deleting Card Alias" + response.StatusCode);
                    Log.Socket.Error("Error from SaferPay when deleting Card Alias" + response.StatusCode + response.ReasonPhrase);
                }
                return response;
            }
            else
            {
                Console.WriteLine("Error from SaferPay when deleting Card Alias. The alias is not correct for current user.");
                Log.Socket.Error("Error from SaferPay when deleting Card Alias. The alias is not correct for current user.");
                // No request is sent when the alias is missing or belongs to another user.
                return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest };
            }
        }

        /// <summary>
        /// Insert SaferPay alias.
        /// </summary>
        /// <param name="UserId">ID of the current user.</param>
        /// <returns>CARD ALIAS RESPONSE MODEL</returns>
        public async Task<AliasInsertResponse> AliasInsert(string UserId)
        {
            // Three outcomes: filled with token and redirect on success, empty when credentials
            // are missing, and null when SaferPay rejects the request.
            AliasInsertResponse aliasResponse = new AliasInsertResponse();
            HttpResponseMessage response = new HttpResponseMessage();
            MPPAEntities context = new MPPAEntities();
            MandatorModel mandator = new MandatorModel();
            MandatorClass mandatorClass = new MandatorClass(context);
            // The mandator is resolved from the user id alone; alias calls have no PSP or terminal
            // branch.
            mandator = mandatorClass.GetMandatorsByUserId(UserId);
            // With missing credentials nothing is sent and the empty aliasResponse created above
            // is returned.
            if (string.IsNullOrEmpty(mandator.APIusername) || string.IsNullOrEmpty(mandator.APIpassword))
            {
                response.StatusCode = HttpStatusCode.BadRequest;
                response.ReasonPhrase = "Username or password for SaferPay API is missing. Please edit mandator settings.";
                Log.WebAPI.Error(response.ReasonPhrase);
            }
            else
            {
                InitHttpClient(mandator.APIusername, mandator.APIpassword);// Init client and auth header

                //Create all RequestHeader components of body request of saferpay
                RequestHeader requestHeader = new RequestHeader();
                requestHeader.SpecVersion = SaferPayApiVersion;
                requestHeader.CustomerId = mandator.CustomerId;
                requestHeader.RequestId = Guid.NewGuid().ToString();
                requestHeader.RetryIndicator = 0;

                RegisterAlias registerAlias = new RegisterAlias();
                // UPPERCASE is the same id generator setting AssertPayment uses when it registers
                // an alias during a payment.
                registerAlias.IdGenerator = IdGeneratorEnum.UPPERCASE.ToString();


                //Create all ReturnUrl components of body request
                string rootUrl = GeneralSettings.SiteRoot;
                // The return URLs are built from SiteRoot exactly as in InitializePayment.
                ReturnUrls returnUrl = new ReturnUrls();
                returnUrl.Success = rootUrl + "success";
                returnUrl.Fail = rootUrl + "fail";
                returnUrl.Abort = rootUrl + "abort";

                AliasInsertRequest aliasRequest = new AliasInsertRequest();
                aliasRequest.RequestHeader = requestHeader;
                aliasRequest.RegisterAlias = registerAlias;
                // CARD is the only alias type requested.
                aliasRequest.Type = "CARD";
                aliasRequest.ReturnUrls = returnUrl;

                //Body request serialization
                var Json = JsonConvert.SerializeObject(aliasRequest);
                Log.Socket.Info("Insert Alias Request SaferPay: " + Json);
                HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");
                string baseurl = mandator.APIurl;
                ////Send request
                response = await client.PostAsync(baseurl + GeneralSettings.AliasInsertUrl, content);


                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                //Request response assertion
                if (response.IsSuccessStatusCode)
                {
                    string stringResponse = await response.Content.ReadAsStringAsync();
                    AliasInsertResponse responseObj = JsonConvert.DeserializeObject<AliasInsertResponse>(stringResponse);
                    Log.Socket.Info("Insert Alias Response SaferPay: " + JsonConvert.SerializeObject(responseObj));

                    // Only the token and redirect URL are passed on; this call stores nothing in
                    // the database.
                    aliasResponse.Token = responseObj.Token;
                    aliasResponse.RedirectUrl = responseObj.RedirectUrl;

                }
                else
                {
                    Log.Socket.Error("Error from SaferPay at insert Card Alias: " + response.StatusCode);
                    // Setting null here is what distinguishes a rejected request from the
                    // missing-credentials case.
                    aliasResponse = null;
                }
            }
            return aliasResponse;
        }

        /// <summary>
        /// Assert SaferPay alias.
        /// </summary>
        /// <param name="UserId">ID of the current user.</param>
        /// <param name="Token">ID of the custom token.</param>
        /// <param name="isDefault">Flag if the card must become the default one.</param>
        /// <returns>HTTP RESPONSE MESSAGE</returns>
        public async Task<HttpResponseMessage> AliasAssertInsert(string UserId, string Token, bool isDefault)
        {
            AliasAssertInsertResponse aliasResponse = new AliasAssertInsertResponse();
            HttpResponseMessage response = new HttpResponseMessage();
            MPPAEntities context = new MPPAEntities();
            MandatorModel mandator = new MandatorModel();
            MandatorClass mandatorClass = new MandatorClass(context);
            mandator = mandatorClass.GetMandatorsByUserId(UserId); ;
            if (string.IsNullOrEmpty(mandator.APIusername) || string.IsNullOrEmpty(mandator.APIpassword))
            {
                response.StatusCode = HttpStatusCode.BadRequest;
                response.ReasonPhrase = "Username or password for SaferPay API is missing. Please edit mandator settings.";
                Log.WebAPI.Error(response.ReasonPhrase);
            }
            else
            {
                InitHttpClient(mandator.APIusername, mandator.APIpassword);// Init client and auth header

                //Create all RequestHeader components of body request of saferpay
                RequestHeader requestHeader = new RequestHeader();
                requestHeader.SpecVersion = SaferPayApiVersion;
                requestHeader.CustomerId = mandator.CustomerId; ;
                requestHeader.RequestId = Guid.NewGuid().ToString();
                requestHeader.RetryIndicator = 0;

                AliasAssertInsertRequest aliasRequest = new AliasAssertInsertRequest();
                aliasRequest.RequestHeader = requestHeader;
                // Only the header and the Token go into the assert request.
                aliasRequest.Token = Token;

                //Body request serialization
                var Json = JsonConvert.SerializeObject(aliasRequest);
                Log.Socket.Info("Assert Alias Request SaferPay: " + Json);
                HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");
                string baseurl = mandator.APIurl;
                ////Send request
                response = await client.PostAsync(baseurl + GeneralSettings.AliasAssertInsertUrl, content);


                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                //Request response assertion
                if (response.IsSuccessStatusCode)
                {
                    string stringResponse = await response.Content.ReadAsStringAsync();
                    AliasAssertInsertResponse responseObj = JsonConvert.DeserializeObject<AliasAssertInsertResponse>(stringResponse);
                    Log.Socket.Info("Assert Alias Response SaferPay: " + JsonConvert.SerializeObject(responseObj));

                    // A new local alias is built from SaferPay's answer, keeping SaferPay's
                    // lifetime and the caller's isDefault flag.
                    CardAliasModel cardAliasModel = new CardAliasModel();
                    cardAliasModel.Guid = System.Guid.NewGuid();
                    cardAliasModel.AliasId = responseObj.Alias.Id;
                    cardAliasModel.Lifetime = responseObj.Alias.Lifetime;
                    cardAliasModel.PaymentMethod = responseObj.PaymentMeans.Brand.PaymentMethod;
                    cardAliasModel.Name = responseObj.PaymentMeans.Brand.Name;
                    cardAliasModel.DisplayText = responseObj.PaymentMeans.DisplayText;
                    cardAliasModel.MaskedNumber = responseObj.PaymentMeans.Card.MaskedNumber;
                    cardAliasModel.ExpYear = responseObj.PaymentMeans.Card.ExpYear;
                    cardAliasModel.ExpMonth = responseObj.PaymentMeans.Card.ExpMonth;
                    cardAliasModel.HolderName = responseObj.PaymentMeans.Card.HolderName;
                    cardAliasModel.CountryCode = responseObj.PaymentMeans.Card.CountryCode;
                    // UserId is parsed as a Guid here and below, so a malformed id throws only
                    // after SaferPay has accepted the assert.
                    cardAliasModel.UserId = Guid.Parse(UserId);
                    cardAliasModel.MandatorGuid = mandator.Guid;
                    cardAliasModel.IsDefault = isDefault;
                    PaymentTransactionClass paymentTransactionClass = new PaymentTransactionClass(new MPPAEntities());
                    paymentTransactionClass.AddAliasForUser(Guid.Parse(UserId), cardAliasModel);
                    // Setting OK makes a stored alias return 200 whichever 2xx status SaferPay
                    // sent.
                    response.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    // On failure nothing is stored and SaferPay's response is returned with its
                    // own status.
                    Log.Socket.Error("Error from SaferPay at assert insert Card Alias: " + response.StatusCode);
                }
            }
            return response;
        }

        /// <summary>
        /// Update SaferPay alias (Expiry date).
        /// </summary>
        /// <param name="UserId">ID of the current user.</param>
        /// <param name="AliasId">ID of the SaferPay alias.</param>
        /// <param name="ExpMonth">The alias expiry month.</param>
        /// <param name="ExpYear">The alias expiry year.</param>
        /// <returns>HTTP RESPONSE MESSAGE</returns>
        public async Task<HttpResponseMessage> AliasUpdate(string UserId, string AliasId, int ExpMonth, int ExpYear)
        {
            AliasAssertInsertResponse aliasResponse = new AliasAssertInsertResponse();
            HttpResponseMessage response = new HttpResponseMessage();
            MPPAEntities context = new MPPAEntities();
            MandatorModel mandator = new MandatorModel();
            MandatorClass mandatorClass = new MandatorClass(context);
            mandator = mandatorClass.GetMandatorsByUserId(UserId); ;
            if (string.IsNullOrEmpty(mandator.APIusername) || string.IsNullOrEmpty(mandator.APIpassword))
            {
                response.StatusCode = HttpStatusCode.BadRequest;
                response.ReasonPhrase = "Username or password for SaferPay API is missing. Please edit mandator settings.";
                Log.WebAPI.Error(response.ReasonPhrase);
            }
            else
            {
                InitHttpClient(mandator.APIusername, mandator.APIpassword);// Init client and auth header

                //Create all RequestHeader components of body request of saferpay
                RequestHeader requestHeader = new RequestHeader();
                requestHeader.SpecVersion = SaferPayApiVersion;
                requestHeader.CustomerId = mandator.CustomerId; ;
                requestHeader.RequestId = Guid.NewGuid().ToString();
                requestHeader.RetryIndicator = 0;

                // The alias is loaded through context itself, so the field changes below are
                // tracked and saved by context.SaveChanges; a mismatch of alias id or user returns
                // 400 before any request is sent.
                CardAlia cardAliasModel = context.CardAlias.Where(c => c.AliasId == AliasId && c.UserId == UserId).FirstOrDefault();
                if (cardAliasModel == null)
                {
                    Log.Socket.Error("Error updating Card Alias. The alias is not correct for current user.");
                    return new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest };
                }

                Alias aliasUpdate = new Alias();
                aliasUpdate.Id = AliasId;
                // The stored lifetime is resent with the alias id, and only expiry month and year
                // go into the card data.
                aliasUpdate.Lifetime = cardAliasModel.Lifetime;
                SaferPayModels.Card card = new SaferPayModels.Card();
                card.ExpMonth = ExpMonth;
                card.ExpYear = ExpYear;
                PaymentMeans payment = new PaymentMeans();
                payment.Card = card;
                AliasUpdateRequest aliasRequest = new AliasUpdateRequest();
                aliasRequest.RequestHeader = requestHeader;
                aliasRequest.UpdateAlias = aliasUpdate;
                aliasRequest.UpdatePaymentMeans = payment;

                //Body request serialization
                var Json = JsonConvert.SerializeObject(aliasRequest);
                Log.Socket.Info("Update Alias Request SaferPay: " + Json);
                HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");
                string baseurl = mandator.APIurl;
                ////Send request
                response = await client.PostAsync(baseurl + GeneralSettings.AliasUpdateUrl, content);


                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                //Request response assertion
                if (response.IsSuccessStatusCode)
                {
                    string stringResponse = await response.Content.ReadAsStringAsync();
                    AliasAssertInsertResponse responseObj = JsonConvert.DeserializeObject<AliasAssertInsertResponse>(stringResponse);

                    // Every field is refreshed from the response, including AliasId, so the row
                    // takes whatever id SaferPay returns.
                    cardAliasModel.AliasId = responseObj.Alias.Id;
                    cardAliasModel.Lifetime = responseObj.Alias.Lifetime;
                    cardAliasModel.PaymentMethod = responseObj.PaymentMeans.Brand.PaymentMethod;
                    cardAliasModel.Name = responseObj.PaymentMeans.Brand.Name;
                    cardAliasModel.DisplayText = responseObj.PaymentMeans.DisplayText;
                    cardAliasModel.MaskedNumber = responseObj.PaymentMeans.Card.MaskedNumber;
                    cardAliasModel.ExpYear = responseObj.PaymentMeans.Card.ExpYear;
                    cardAliasModel.ExpMonth = responseObj.PaymentMeans.Card.ExpMonth;
                    cardAliasModel.HolderName = responseObj.PaymentMeans.Card.HolderName;
                    cardAliasModel.CountryCode = responseObj.PaymentMeans.Card.CountryCode;
                    cardAliasModel.UserId = UserId;
                    cardAliasModel.MandatorGuid = mandator.Guid;
                    try
                    {
                        // A database failure is only logged; the method then returns SaferPay's
                        // response with its own success status, since OK is set only after
                        // SaveChanges succeeds.
                        context.SaveChanges();
                        response.StatusCode = HttpStatusCode.OK;

                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Error("Error updating alias in database. " + ex.Message);
                    }
                }
                else
                {
                    // On failure the local alias is left unchanged and SaferPay's response is
                    // returned.
                    Log.Socket.Error("Error from SaferPay at assert insert Card Alias: " + response.StatusCode);
                }
            }
            return response;
        }
        #endregion
    }
}
