/*
 * Charges and refunds payments through an external HTTP API, using Basic credentials taken from
 * the terminal's mandator, and records successful charges in the database. BlikSale looks up the
 * mandator, sets the shared client's Authorization header, posts a JSON sale whose description is
 * a fresh GUID, and on success inserts a Transaction and a TransactionActiveStatu row tied to that
 * GUID. If saving fails after the remote charge succeeded, it calls BlikRefunds for the same
 * amount and sale id. Both methods return null on missing credentials, on a non-success HTTP
 * status or when the response reports failure; otherwise they return a new object with only
 * success copied.
 */
using com.selvenex.services.mppa.businessLayer.Models.BlikPayment;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.businessLayer.Models.Models.BlikModels;
using Newtonsoft.Json;
using System;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.businessLayer;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using System.Net.Http;

namespace com.selvenex.services.mppa.core.Assets
{
    public class BlikPaymentClass
    {
        /// <summary>
        /// One client serves every call on this instance; the header set by the most recent
        /// InitHttpClient call applies to each request it sends.
        /// </summary>
        private HttpClient client = new HttpClient();

        /// <summary>
        /// requestId is stored as MobileAuthRequestID and ip is sent as the customer address; the
        /// caller sees null for every failure, including a failed database save after a successful
        /// charge.
        /// </summary>
        public async Task<BlikSaleResponse> BlikSale(decimal amount, string currency, string code, int requestId, string ip, Terminal terminal)

        {
            var saleResponse = new BlikSaleResponse();

            HttpResponseMessage response = new HttpResponseMessage();

            MPPAEntities context = new MPPAEntities(); 

            MandatorModel mandator = new MandatorModel();

            MandatorClass mandatorClass = new MandatorClass(context);

            // The mandator is reached through terminal.Station, so the terminal must have its
            // Station loaded.
            mandator = mandatorClass.GetMandator(terminal.Station.MandatorGuid);

            // A null or empty username or password stops the sale before any HTTP request, so no
            // charge is made.
            if (string.IsNullOrEmpty(mandator.APIusernameBlik) || string.IsNullOrEmpty(mandator.APIpasswordBlik))
            {
                saleResponse = null;

                Log.WebAPI.Error("Username or password for PayLane API is missing.Please edit mandator settings.");
            }
            else
            {
                InitHttpClient(mandator.APIusernameBlik, mandator.APIpasswordBlik);

                BlikSaleRequest saleRequest = new BlikSaleRequest();

                Sale sale = new Sale();

                sale.amount = amount;

                sale.currency = currency;

                // The description doubles as the local identifier: it is parsed back into
                // transaction.Guid, so the remote sale and the Transaction row share one GUID.
                sale.description = Guid.NewGuid().ToString();

                Customer customer = new Customer();

                customer.name = GeneralSettings.BlikCustomerName;

                customer.email = GeneralSettings.BlikCustomerEmail;

                customer.ip = ip;

                saleRequest.sale = sale;

                saleRequest.customer = customer;

                saleRequest.code = code;

                var Json = JsonConvert.SerializeObject(saleRequest);

                HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");

                var baseurl = GeneralSettings.BlikSale;

                // Exceptions thrown by PostAsync, such as network failures, are not caught here
                // and reach the caller.
                response = await client.PostAsync(baseurl, content);

                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();

                    BlikSaleResponse responseObj = JsonConvert.DeserializeObject<BlikSaleResponse>(jsonResponse);

                    // Only a reported success leads to database writes; otherwise the error number
                    // and description are logged with the terminal's IDs.
                    if (responseObj.success)
                    {
                        Transaction transaction = new Transaction();

                        transaction.Guid = Guid.Parse(sale.description);

                        transaction.TotalAmount = amount;

                        transaction.Currency = currency;

                        transaction.StartDateTime = DateTime.UtcNow;

                        // Start and end times are the same moment because the sale completes
                        // within this single call.
                        transaction.EndDateTime = DateTime.UtcNow;

                        transaction.Status = TransactionStatusEnum.BLIK_SUCCEEDED.ToString();

                        transaction.TerminalGuid = terminal.Guid;

                        transaction.IdSale = responseObj.id_sale;

                        transaction.MobileAuthRequestID = requestId;

                        transaction.ExternalCustomer = "BlikPM";

                        transaction.TransactionMatchCode = code;

                        transaction.AuthorizedAmount = amount;


                        // The status row refers to the transaction by TransactionGuid and to the
                        // terminal by CardAcceptorID and WorkstationID, and it repeats the code as
                        // match code.
                        TransactionActiveStatu activeTrans = new TransactionActiveStatu();

                        activeTrans.Guid = Guid.NewGuid();

                        activeTrans.CardAcceptorID = terminal.Station.CardAcceptorID;

                        activeTrans.WorkstationID = terminal.WorkstationID;

                        activeTrans.CardFinancialAdviceRequestTime = DateTime.UtcNow;

                        activeTrans.TransactionGuid = transaction.Guid;

                        activeTrans.TransactionMatchCode = code;

                        activeTrans.Status = TransactionStatusEnum.BLIK_SUCCEEDED.ToString();

                        activeTrans.CardFinancialAdviceResponseTime = DateTime.UtcNow;

                        activeTrans.MobileAuthRequestID = transaction.MobileAuthRequestID;

                        activeTrans.AuthorizedAmount = amount;

                        try
                        {
                            context.Transactions.Add(transaction);

                            context.TransactionActiveStatus.Add(activeTrans);

                            // Both new rows are written by one SaveChanges call; success is set
                            // only after that call returns.
                            context.SaveChanges();

                            saleResponse.success = responseObj.success;
                        }
                        catch (Exception e)
                        {
                            Log.Socket.Error("There was an error when updating the database: " + e);

                            // The remote sale has already gone through, so a refund of the full
                            // amount is requested with the returned id_sale; its result is ignored
                            // and the sale still returns null.
                            await BlikRefunds(amount, responseObj.id_sale, terminal);

                            saleResponse = null;
                        }
                       
                    }
                    else
                    {
                        Log.Socket.Error("Blik Error: " + responseObj.error.error_number + "," + responseObj.error.error_description + "for terminal with WorkstationID: " + terminal.WorkstationID + " and CardAcceptorID" + terminal.Station.CardAcceptorID);

                        saleResponse = null;
                    }
                }
                else
                {
                    // A non-success HTTP status returns null without reading or logging the
                    // response body.
                    saleResponse = null;
                }
            }
            return saleResponse;
        }

        /// <summary>
        /// Refunds the sale identified by id_sale for the given amount, using the same mandator
        /// lookup, credential check and null-on-failure rules as BlikSale.
        /// </summary>
        public async Task<BlikRefundsResponse> BlikRefunds(decimal amount, long id_sale, Terminal terminal)
        {
            var refundsResponse = new BlikRefundsResponse();

            HttpResponseMessage response = new HttpResponseMessage();

            MPPAEntities context = new MPPAEntities();

            MandatorModel mandator = new MandatorModel();

            MandatorClass mandatorClass = new MandatorClass(context);

            mandator = mandatorClass.GetMandator(terminal.Station.MandatorGuid);

            if (string.IsNullOrEmpty(mandator.APIusernameBlik) || string.IsNullOrEmpty(mandator.APIpasswordBlik))
            {
                refundsResponse = null;

                Log.WebAPI.Error("Username or password for PayLane API is missing. Please edit mandator settings.");
            }
            else
            {
                InitHttpClient(mandator.APIusernameBlik, mandator.APIpasswordBlik);

                BlikRefundsRequest refundRequest = new BlikRefundsRequest();

                refundRequest.amount = amount;

                refundRequest.id_sale = id_sale;

                // Every refund sends this same fixed reason text.
                refundRequest.reason = "Aborted by parking meter";

                var Json = JsonConvert.SerializeObject(refundRequest);

                HttpContent content = new StringContent(Json.ToString(), Encoding.UTF8, "application/json");

                var baseurl = GeneralSettings.BlikRefunds;

                response = await client.PostAsync(baseurl, content);

                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();

                    BlikRefundsResponse responseObj = JsonConvert.DeserializeObject<BlikRefundsResponse>(jsonResponse);

                    if (responseObj.success)
                    {
                        // The returned object carries only the success flag, not the API's other
                        // response fields.
                        refundsResponse.success = responseObj.success;
                    }
                    else
                    {
                        Log.Socket.Error("Blik Error: " + responseObj.error.error_number + "," + responseObj.error.error_description + " for terminal with WorkstationID: " + terminal.WorkstationID + " and CardAcceptorID: " + terminal.Station.CardAcceptorID);

                        refundsResponse = null;
                    }
                }
                else
                {
                    refundsResponse = null;
                }
            }

            return refundsResponse;
        }


        //////////////////////////  INIT PAYLANE CLIENT /////////////////////////////////                

        public void InitHttpClient(string saferPayUsername, string saferPayPassword)
        {
            // Basic authentication sends Base64 of UTF-8 "username:password"; for example "a:b"
            // encodes to "YTpi".
            var APIauthorizationData = string.Format("{0}:{1}", saferPayUsername, saferPayPassword);

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(
                     Encoding.UTF8.GetBytes(APIauthorizationData)));
        }
    }
}
