using com.selvenex.services.mppa.businessLayer;
using com.selvenex.services.mppa.businessLayer.Models.Models.WEATModels;
using com.selvenex.services.mppa.core.Assets.WEAT;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.Assets.WEAT
{
    /// <summary>
    /// Instances are registered in WEATWebSocketPool under CardAcceptorID after a successful login,
    /// and removed on a successful logoff or when the connection fails; the fields hold that
    /// connection's state, and several of them are reset when Connect retries.
    /// </summary>
    public class WEATWebSocket
    {

        #region properties
        /// <summary>
        /// Client Web Socket Connection
        /// </summary>
        public bool connected = false;

        /// <summary>
        /// Client Web Socket
        /// </summary>
        public ClientWebSocket webSocket = new ClientWebSocket();
        /// <summary>
        /// LockObject
        /// </summary>
        private object consoleLock = new object();
        /// <summary>
        /// The number of tries needed to connect to the websocket
        /// </summary>
        private int connectionTries = 0;
        /// <summary>
        /// If the websocket has been closed during the connection
        /// </summary>
        private bool isWSDisconnected = false;
        /// <summary>
        /// One time call to generate diagnosis
        /// </summary>
        private bool _oneTimeDiagnosis = false;
        /// <summary>
        /// CardAcceptor ID of the station
        /// </summary>
        private string _cardAcceptorID;
        /// <summary>
        /// The number of seconds to wait for relogin
        /// </summary>
        private int secondsToWaitForRelogin = 1;
        /// <summary>
        /// The database context
        /// </summary>
        private MPPAEntities db = new MPPAEntities();
        /// <summary>
        /// The timer diagnosis
        /// </summary>
        private System.Timers.Timer diagnosisTimer = new System.Timers.Timer();
        /// <summary>
        /// The pump numbers for which the stop is received
        /// </summary>
        private List<string> stopList = new List<string>();
        /// <summary>
        /// The pump numbers for which the payment clearing was received
        /// </summary>
        private List<string> paymentSettlementList = new List<string>();
        /// <summary>
        /// The last status variable
        /// </summary>
        private string __lastCheckDeviceStatus = string.Empty;
        /// <summary>
        /// The retries for the diagnosis
        /// </summary>
        private int diagnosisRetries = 0;
        /// <summary>
        /// The timer reconciliation
        /// </summary>
        System.Timers.Timer reconciliationTimer = new System.Timers.Timer();

        /// <summary>
        /// Lock so that only one send runs on the websocket at a time
        /// </summary>
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The wait time to do reconciliation again if do not get response
        /// </summary>
        private int secondsToWaitForReconciliation = 6;

        /// <summary>
        /// The cancellation token because the diagnosis message is being send in a different Thread
        /// </summary>
        private CancellationTokenSource source = new CancellationTokenSource();

        /// <summary>
        /// The time span until the next expected diagnosis request
        /// </summary>
        private TimeSpan nextExpectedDiagnosisReq;

        /// <summary>
        /// Payment Setlement session ids for which Payment Settlement response was received
        /// </summary>
        private List<string> sessionIdsForReceivedPaymentSettlement = new List<string>();

        /// <summary>
        /// The Dictionary linking the timer for the payment settlement and the sessionId
        /// </summary>
        private Dictionary<System.Timers.Timer,string> paymentSettlementSessionTimer = new Dictionary<System.Timers.Timer, string>();

        /// <summary>
        /// The Dictionary linking the sessionId and the retries for each payment settlement
        /// </summary>
        private Dictionary<string, int> paymentSettlementSessionRetries = new Dictionary<string, int>();

        /// <summary>
        /// Bool for accepting websocket to be closed
        /// </summary>
        private bool toClose = false;

        /// <summary>
        /// cardAcceptorID atribute getter and setter
        /// </summary>
        public string CardAcceptorID
        {
            // Holds the identifier that queries match against Stations.WEATStationID and that
            // every outgoing message carries as siteId. It must be set before Connect, WEATLogIn
            // or any message builder runs, because each of them reads it directly. It is not the
            // same value as Stations.CardAcceptorID, which the device-status and reservation code
            // looks up separately to find active transactions.
            get
            {
                return _cardAcceptorID;
            }
            set
            {
                _cardAcceptorID = value;
            }
        }
        #endregion


        #region WEAT SPECIFIC METHODS

        /// <summary>
        /// Helper method that Converts a string containing a number to DotDecimal format
        /// The requirements specify the DotDecimal format
        /// </summary>
        /// <param name="number"> The number to convert</param>
        /// <returns> Returns the string in the new format</returns>
        public string WEATConvertionToDotDecimal(string number)
        {
            //Clean the string
            number = number.Replace(" ", string.Empty);

            //Check the format cases
            if (number.IndexOf(".") < number.IndexOf(","))
                number = number.Replace(".", string.Empty);
            else if (number.Contains(",") && number.Contains(".") && number.IndexOf(',') < number.IndexOf('.'))
                number = number.Replace(",", string.Empty);

            // By this point one separator kind has been dropped where both appear. With "1.234,56"
            // the dot comes first, so the dots go, giving "1234,56"; with "1,234.56" the comma
            // comes first, so the commas go, giving "1234.56". A lone comma such as "12,5" passes
            // the first test because IndexOf returns -1 for the absent dot, but then nothing is
            // removed. A lone dot such as "12.5" matches neither test and is left as it is.
            if (System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("en-US") ||
                System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("en-GB"))
            {
                // Under these two English cultures and the three European cultures below, the
                // result is the same: "1234,56" becomes "1234.56". Under any other current culture
                // a remaining comma stays in place.
                number = number.Replace(',', '.');
            }
            else if (System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("de-DE") ||
                    System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("fr-FR") ||
                    System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("de-AT"))
            {
                number = number.Replace(',', '.');
            }

            //After assignment check if the number has any decimal numbers
            if (!number.Contains(".") && !number.Contains(","))
            {
                // Whole numbers get a fixed two-digit fraction, so "12" becomes "12.00". A value
                // that already has a separator, such as "12.5", is returned without padding to two
                // digits.
                number += ".00";
            }

            return number;
        }

        /// <summary>
        /// Helper by-pass method to modify Restricted headers for Http Request
        /// </summary>
        public void ChangeHeadersRestriction()
        {
            // get the HttpWebRequest assembly
            var httpWebAssembly = typeof(System.Net.HttpWebRequest).Assembly;
            // Walks every type in the assembly that defines HttpWebRequest to find the internal
            // header table by its name. The search relies on non-public framework member names, so
            // on a runtime where those names differ, no type or field matches and the method
            // returns without changing anything. When the table is found, the change is
            // process-wide, because the table is static. Connect calls this before
            // HttpRequestKeepAlive and before it sets Host and the other upgrade headers.
            foreach (var type in httpWebAssembly.GetTypes())
            {
                // target the internal  System.Net.HeaderInfoTable type
                if (type.FullName == "System.Net.HeaderInfoTable")
                {
                    // Get the private static member HeaderHashTable
                    foreach (var m in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                    {
                        if (m.Name == "HeaderHashTable")
                        {
                            // The field is static, so GetValue takes null as the instance. Each
                            // value in the hashtable is an object of the internal HeaderInfo type,
                            // and its instance flag is changed below.
                            Hashtable ht = m.GetValue(null) as Hashtable;
                            // for each internal key/value pair in the hashtable
                            foreach (var key in ht.Keys)
                            {
                                // get the value
                                var headerInfo = ht[key];

                                // getting it's type
                                foreach (var m2 in httpWebAssembly.GetType("System.Net.HeaderInfo").GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                                {
                                    // we need to get the IsRequestRestricted member variable
                                    // and set it's value to false
                                    if (m2.Name == "IsRequestRestricted")
                                    {
                                        // Only entries flagged as restricted are written; entries
                                        // that are already false are left alone, so calling this
                                        // again on later connection attempts has no further
                                        // effect.
                                        bool value = (bool)m2.GetValue(headerInfo);
                                        if (value)
                                        {
                                            m2.SetValue(headerInfo, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method that simulates a call from the Web Browser to keep the WebSocket open
        /// </summary>
        public void HttpRequestKeepAlive()
        {
            // Sends one plain HTTP GET that carries WebSocket upgrade headers to the configured
            // host, before the real handshake. The status code is only logged, and nothing in this
            // class reads the response afterwards.
            Log.Socket.Info("WEAT - Send HTTP Request to KEEP ALIVE the WEB-SOCKET connection");

            // A new HttpClient is created on each call, and Connect makes this call once per
            // connection attempt, retries included.
            var httpClient = new HttpClient();

            // The scheme follows the configured WebSocket URI: a "wss" scheme gives an https
            // request to WEATHost, and any other scheme gives a plain http request to the same
            // host.
            var httpRequest = new HttpRequestMessage
            {
                Version = System.Net.HttpVersion.Version11,
                Method = HttpMethod.Get,
                RequestUri = new Uri((new Uri(GeneralSettings.WEATWebSocketUri).Scheme == "wss" ? "https://" : "http://") + GeneralSettings.WEATHost),
                Headers = {
                                    { "Host", GeneralSettings.WEATHost },
                                    { "Upgrade", "websocket" },
                                    { "Sec-WebSocket-Version", "13" },
                                    { "Sec-WebSocket-Extensions", "permessage-deflate; client_max_window_bits" },
                                    { "Sec-WebSocket-Protocol", "site" },
                }
            };

            // Blocks the calling thread until the response arrives. An unreachable host throws
            // here, and in Connect this happens before its try block, so the exception leaves
            // Connect instead of reaching the retry logic in its finally block.
            var httpResponse = httpClient.SendAsync(httpRequest).Result;
            Log.Socket.Info($"WEAT - Response of the HTTP Request: {httpResponse.StatusCode}");
        }

        /// <summary>
        /// Helper method that sends a JSON string to the WEAT WEB-SOCKET Server
        /// </summary>
        /// <param name="Json"> The JSON to send</param>
        public async Task SendJSONToWEAT(string Json)
        {

            // Set the data to be the bytes of the string in JSON format.
            var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(Json));

            // Send the data as one complete message.
            await sendLock.WaitAsync();
            // The semaphore admits one sender at a time, because ClientWebSocket supports only one
            // outstanding send, while timers, Task.Run handlers and the receive loop all call this
            // method. Callers in this class call it without await, so they continue before the
            // frame is written and do not observe a failed send.
            try
            {
                // The whole payload goes out as a single text frame with EndOfMessage set to true.
                // There is no cancellation token, so a stalled send holds the semaphore until the
                // socket completes the send or fails it.
                await webSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                // Released in finally, so a send that throws, for instance on a closed socket,
                // does not block every later send on this instance.
                sendLock.Release();
            }
        }

        /// <summary>
        /// MEthod that adapts a response message
        /// </summary>
        /// <param name="response">The response JSON to adapt</param>
        /// <returns>Return the adapted message</returns>
        public string WEATResponseMessageAdaption(string response)
        {
            //Replace new line 
            response = response.Replace("\n", string.Empty);

            //Replace spaces
            response = response.Replace(" ", string.Empty);

            //Replace the pattern
            response = response.Replace("{\"MOBILE_PAYMENT_RESPONSE\":", string.Empty);

            // Every newline and space is removed, not only whitespace between tokens, so string
            // values that contain spaces lose them too. Removing the wrapper prefix leaves the
            // wrapper's own closing brace at the end of the text. Callers then cut that brace by
            // shortening a run of closing braces whose length matches the nesting of the payload
            // they expect.
            return response;
        }

        /// <summary>
        /// MEthod that adapts a request message
        /// </summary>
        /// <param name="request">The request JSON to adapt</param>
        /// <returns>Return the adapted message</returns>
        public string WEATRequestMessageAdaption(string request)
        {
            //Replace new line 
            request = request.Replace("\n", string.Empty);

            //Replace spaces
            request = request.Replace(" ", string.Empty);

            //Replace the pattern
            request = request.Replace("{\"MOBILE_PAYMENT_REQUEST\":", string.Empty);

            // Follows the same steps as the response helper, for messages that arrive as requests.
            // The reserve-pump and device-status callers then trim the leftover outer brace, for
            // example by cutting "}}}}" down to "}}}".
            return request;
        }

        /// <summary>
        /// Method that opens the connection to server Web
        /// </summary>
        public async Task Connect()
        {
            // Runs the whole life of one connection: permission checks, handshake, login, site
            // information, and then a receive loop that lasts while the socket is open. The
            // returned task completes only after the finally block has run, and that block may
            // sleep and then start a fresh Connect on a new socket. That nested Connect is not
            // awaited, so the outer task completes while the new attempt carries on by itself.
            Exception ex = null;

            db = new MPPAEntities();
            var station = db.Stations.Where(s => s.WEATStationID == _cardAcceptorID).FirstOrDefault();

            // A connection needs both lookups to succeed: the station row must exist, and its
            // mandator must have a MandatorFunctions link to the Functions row named "WEAT". When
            // no station matches, Connect returns without connecting, logging or retrying. That
            // Functions row is read with FirstOrDefault().Id, so if the row is absent the read
            // throws out of Connect instead of logging a missing permission.
            if (station != null)
            {
                //First verify if the mandator owning the station has permission for WEAT
                var funcId = db.Functions.Where(func => func.FunctionName == "WEAT").FirstOrDefault().Id;
                var mandatorGuid = station.MandatorGuid;

                var mandatorFunction = db.MandatorFunctions.Where(mandatorFunc => mandatorFunc.FunctionId == funcId && mandatorFunc.MandatorGuid == mandatorGuid).FirstOrDefault();

                if (mandatorFunction != null)
                {
                    Log.Socket.Info("WEAT - Connect to WebSocket");

                    //Relax the reserved http words 
                    ChangeHeadersRestriction();
                    //Send automatic KEEP_ALIVE http request
                    HttpRequestKeepAlive();

                    // Everything from the handshake through the receive loop runs inside this try
                    // block. Any exception ends the loop, including one from a handler that runs
                    // inline in the loop, such as a deserialization error. The catch then tears
                    // down the timers, and the finally block decides whether to reconnect.
                    try
                    {
                        //Set the http headers 
                        string uri = GeneralSettings.WEATWebSocketUri;
                        // Host is one of the headers that the framework restricts by default, and
                        // ChangeHeadersRestriction has already cleared those restrictions in this
                        // process.
                        webSocket.Options.SetRequestHeader("Host", GeneralSettings.WEATHost);
                        webSocket.Options.SetRequestHeader("User-Agent", "SecureBlackbox");
                        webSocket.Options.SetRequestHeader("Accept-Encoding", "gzip, deflate");
                        // The subprotocol header is set by hand to "site", the same value that the
                        // keep-alive request sends.
                        webSocket.Options.SetRequestHeader("Sec-WebSocket-Protocol", "site");

                        //Open web socket client connection
                        await webSocket.ConnectAsync(new Uri(uri), CancellationToken.None);

                        //If the connection is Open then send a message for login and for site-information
                        if (webSocket.State == WebSocketState.Open)
                        {
                            Log.Socket.Info("WEAT - Connection to WebSocket is open");

                            //First LOGIN the station
                            var loginCall = Task.Run(() => WEATLogIn());
                            // Waits synchronously on the login task. WEATLogIn does the first
                            // receive on the socket itself, so the receive loop below starts only
                            // after the login reply has been read. The task's result is either the
                            // next diagnosis delay in seconds, as text, or "FAILURE".
                            loginCall.Wait();

                            // After the site information goes out, the login result is parsed with
                            // int.Parse. A successful login reply that carries a fractional or
                            // non-numeric delay therefore throws into the catch below, and this
                            // connection ends.
                            if (loginCall.Result != "FAILURE")
                            {
                                //Add the socket to the pool
                                WEATWebSocketPool.Insert(this, _cardAcceptorID);

                                // Call the elapsed function where we check the response for reconciliation
                                reconciliationTimer.Elapsed -= WEATReconciliationNoResponse;
                                // Removing the handler before adding it keeps exactly one handler
                                // attached across reconnects. Every successful login passes here,
                                // and -= on a handler that is not attached does nothing.
                                reconciliationTimer.Elapsed += WEATReconciliationNoResponse;

                                var siteInfoCall = Task.Run(() => WEATSiteInformation());
                                // Site information is sent synchronously before the receive loop
                                // starts. Its reply arrives later through the loop, where a
                                // SITE-INFORMATION reply with SUCCESS starts diagnosis, group-code
                                // import, reconciliation and the resending of stored settlements.
                                siteInfoCall.Wait();

                                //Periodic diagnosis TimeSpan next expected
                                nextExpectedDiagnosisReq = TimeSpan.FromSeconds(int.Parse(loginCall.Result));
                                // The try counter and the relogin backoff exponent go back to
                                // their start values only after a successful login. Consecutive
                                // failures therefore keep lengthening the wait until the finally
                                // block stops retrying.
                                connectionTries = 0;
                                secondsToWaitForRelogin = 1;

                                connected = true;
                            }
                            else
                            {
                                //If the login wasn't succefull then we shouln't send any info
                                toClose = false;
                                // toClose stays false, so the finally block treats this as a
                                // dropped connection and schedules a new attempt. The close is
                                // started without being awaited, and the socket is disposed right
                                // after.
                                webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                                webSocket?.Dispose();
                            }

                            Log.Socket.Info("WEAT - RESULT FROM LOGIN FOR CardAcceptorId: " + _cardAcceptorID + " IS: " + loginCall.Result);

                            // Each pass reads exactly one complete message and then runs it
                            // through every branch below, in order. Matching uses Contains on the
                            // message text, so one message can satisfy several branches. Branches
                            // that reassign response with the adaption helpers change the text
                            // that later branches test.
                            while (webSocket.State == WebSocketState.Open)
                            {
                                //The connection has reset therefore it was closed
                                connected = true;

                                // buffer to store all the pieces of the received message
                                byte[] receiveBuffer = new byte[200000];

                                // offset of the receivebuffer
                                int offset = 0;

                                // amount of data per packet
                                int dataPerPacket = 10;

                                // bytes to recieve
                                while (true)
                                {
                                    // Reads at most 10 bytes per call into the next free slice of
                                    // one 200000-byte buffer, and loops until EndOfMessage. A
                                    // message that does not fit in the buffer makes the
                                    // ArraySegment constructor throw, which ends the connection
                                    // through the catch below.
                                    var bytesReceived = new ArraySegment<byte>(receiveBuffer, offset, dataPerPacket);
                                    // A close frame from the server also returns here, with
                                    // EndOfMessage true and a Count of zero. The branches below
                                    // then see an empty message, and the while condition fails
                                    // afterwards because the state is no longer Open.
                                    var result = await webSocket.ReceiveAsync(bytesReceived, CancellationToken.None);
                                    offset += result.Count;

                                    // EndOfMessage is boolean
                                    if (result.EndOfMessage)
                                    {
                                        break;
                                    }
                                }

                                // Decodes only the filled part of the buffer, and treats the bytes
                                // as UTF-8 text whatever the frame type was.
                                string response = Encoding.UTF8.GetString(receiveBuffer, 0, offset);

                                Log.Socket.Info("WEAT - Message received FOR CardAcceptorId: " + _cardAcceptorID + " IS: " + response);

                                //Send Diagnosis
                                //One Time Diagnosis
                                if (response != null && response.Contains("SITE-INFORMATION"))
                                {
                                    //Here set the one time diagnosis, because on this operation is closed

                                    if (response.Contains("SUCCESS"))
                                    {
                                        db = new MPPAEntities();

                                        // The periodic diagnosis chain is started only on the
                                        // first accepted site information of a connection. Later
                                        // SITE-INFORMATION successes skip it, for example those
                                        // that follow WEATLogOff resending site information while
                                        // terminals are still logged in. The flag is cleared in
                                        // catch, and in finally when the socket is no longer open.
                                        if (!_oneTimeDiagnosis)
                                        {
                                            _oneTimeDiagnosis = true;
                                            // The returned task is kept in a local and not
                                            // awaited, so the delay and the first DIAGNOSIS
                                            // request run on their own. PeriodicDiagnosis waits on
                                            // source, which the reconnect path cancels and
                                            // replaces.
                                            var timer = PeriodicDiagnosis(nextExpectedDiagnosisReq, source);
                                        }

                                        // Passes the raw message; AddNewGroupCode does its own
                                        // unwrapping and catches its own errors.
                                        AddNewGroupCode(response).ConfigureAwait(false);

                                        //Verify if there are any reconciliations to do
                                        var now = DateTime.UtcNow;
                                        // A RECONCILIATION request goes out on every accepted site
                                        // information and arms the reconciliation backoff timer.
                                        // Its reply is handled by the RECONCILIATION branch
                                        // further down.
                                        WEATReconciliation(now).ConfigureAwait(false);

                                        //Check to see if there are any payment settlements to send
                                        var existingPaymentSettlements = db.WEATPaymentSettlements.Where(ps => ps.WEATCardAcceptorId == _cardAcceptorID);

                                        if(existingPaymentSettlements != null)
                                        {
                                            // A settlement row that is still stored for this site
                                            // has not had its acknowledgement processed, because
                                            // processing an acknowledgement deletes the row. Each
                                            // such row is resent from its saved JSON and gets its
                                            // own retry timer.
                                            foreach(WEATPaymentSettlement paymentSettlement in existingPaymentSettlements)
                                            {
                                                ToSendPaymentSettlements(paymentSettlement);
                                            }
                                        }

                                    }
                                }

                                //Logout
                                if (response.Contains("LOGOFF"))
                                {
                                    // A successful LOGOFF is the one place that sets toClose, and
                                    // that flag stops the finally block from reconnecting. The
                                    // instance also leaves the pool before the socket closes.
                                    if (response.Contains("SUCCESS"))
                                    {
                                        isWSDisconnected = true;

                                        Log.Socket.Info("WEAT - To close : " + _cardAcceptorID);

                                        WEATWebSocketPool.Remove(_cardAcceptorID);

                                        toClose = true;


                                        // After the close and dispose, the remaining branches
                                        // below still run for this same message. The loop ends at
                                        // the next check of the while condition, because the state
                                        // is no longer Open.
                                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                                        webSocket?.Dispose();

                                    }
                                }

                                //Receive Diagnosis //set response to instant message content
                                //Deserialize and Verify Diagnosis Response

                                if (response.Contains("DIAGNOSIS"))
                                {
                                    // The text is unwrapped before the SUCCESS test, so SUCCESS is
                                    // looked for in the stripped text. Later branches also see
                                    // this reassigned text.
                                    response = WEATResponseMessageAdaption(response);

                                    if (response.Contains("SUCCESS"))
                                    {
                                        // Drops the wrapper's leftover closing brace by cutting a
                                        // run of four closing braces down to three, which matches
                                        // the nesting of the diagnosis reply.
                                        response = response.Replace("}}}}", "}}}");

                                        //Stop the Timer because the response was receprived the cancel the periodic diagnosis
                                        diagnosisTimer.Stop();

                                        // A successful reply resets the retry count that
                                        // OnTimedEvent uses. After the reset, four retries are
                                        // made before a fifth missed deadline recycles the
                                        // connection.
                                        diagnosisRetries = 0;

                                        //Deserialize Object
                                        var diagnosisResponseModel = JsonConvert.DeserializeObject<WEATDiagnosisResponseModel>(response);

                                        //Periodic diagnosis TimeSpan next expected
                                        try
                                        {
                                            // Both the next delay and the watchdog come from the
                                            // reply's nextExpectedDiagnosisReq, given in seconds,
                                            // and the watchdog waits 10 seconds longer. For
                                            // example, a value of "60" schedules the next request
                                            // 60 seconds from now and sets the timer interval to
                                            // 70000 ms.
                                            nextExpectedDiagnosisReq = TimeSpan.FromSeconds(double.Parse(diagnosisResponseModel.Content.Diagnosis.nextExpectedDiagnosisReq));
                                            diagnosisTimer.Interval = (double.Parse(diagnosisResponseModel.Content.Diagnosis.nextExpectedDiagnosisReq) + 10) * 1000;
                                            var timer = PeriodicDiagnosis(nextExpectedDiagnosisReq, source);
                                            // Removing the handler before adding it keeps a single
                                            // OnTimedEvent handler on the shared timer, even
                                            // though this branch runs on every successful reply.
                                            diagnosisTimer.Elapsed -= OnTimedEvent;
                                            diagnosisTimer.Elapsed += OnTimedEvent;
                                        }
                                        catch (Exception diagnosisException)
                                        {
                                            // A null or non-numeric delay lands here. The
                                            // diagnosis timer has already been stopped and no new
                                            // PeriodicDiagnosis was started, so no further
                                            // diagnosis is scheduled from this point.
                                            Log.Socket.Error("WEAT - Cannot send another Diagnosis request: " + diagnosisException);
                                        }
                                    }
                                    else
                                    {
                                        // A diagnosis reply without SUCCESS recycles the
                                        // connection at once: the old socket is closed without
                                        // waiting, a new one replaces it, and a new Connect runs
                                        // unawaited alongside the rest of this loop. webSocket now
                                        // points at the new socket, so the while condition of this
                                        // loop reads the new socket's state.
                                        response = response.Replace("}}", "}");
                                        //Stop the Timer because the response was not receprived the cancel the periodic diagnosis
                                        diagnosisTimer.Stop();
                                        webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "No response to diagnosis message", CancellationToken.None).ConfigureAwait(false);
                                        webSocket = new ClientWebSocket();
                                        Connect();
                                    }
                                }

                                //Receive command - Device Status
                                //ONCE

                                if (response != null && response.Contains("DEVICE-STATUS"))
                                {
                                    // ONCE is tested first, then ON-EVENT, then STOP, so a message
                                    // whose text contains more than one of these words is handled
                                    // by the first match. A DEVICE-STATUS message that contains
                                    // none of them gets no reply.
                                    if (response.Contains("ONCE"))
                                    {
                                        // The handlers are started without awaiting, so the
                                        // receive loop goes on reading while each one runs.
                                        // ON-EVENT and STOP can start long polling loops in
                                        // CheckTransactionStatus.
                                        WEATDeviceStatus("ONCE", response).ConfigureAwait(false);
                                    }
                                    else if (response.Contains("ON-EVENT"))
                                    {
                                        WEATDeviceStatus("ON-EVENT", response).ConfigureAwait(false);
                                    }
                                    else if (response.Contains("STOP"))
                                    {
                                        WEATDeviceStatus("STOP", response).ConfigureAwait(false);
                                    }
                                }

                                //Reserve Pump
                                if (response.Contains("RESERVE-PUMP"))
                                {

                                    // Uses the request helper, because the server sends
                                    // RESERVE-PUMP as a request and this side answers it with a
                                    // response.
                                    response = WEATRequestMessageAdaption(response);
                                    // Cuts the wrapper's leftover brace from a run of four closing
                                    // braces. A deserialization error on the next step is not
                                    // caught locally and ends the connection through the outer
                                    // catch.
                                    response = response.Replace("}}}}", "}}}");

                                    //Deserialize the request
                                    var reservePumpRequestModel = JsonConvert.DeserializeObject<WEATReservePumpRequestModel>(response);

                                    //Call the functions to reserve pump and to send response
                                    WEATReservePump(reservePumpRequestModel).ConfigureAwait(false);
                                }

                                //Reconciliation 
                                if (response.Contains("RECONCILIATION"))
                                {
                                    // Any message that mentions RECONCILIATION stops the backoff
                                    // timer, and the content of the reply is not read.
                                    // secondsToWaitForReconciliation keeps its current value, so
                                    // the next reconciliation on this connection continues from
                                    // where the backoff stopped.
                                    response = WEATResponseMessageAdaption(response);
                                    response = response.Replace("}}", "}");

                                    //Stop the timer
                                    reconciliationTimer.Stop();
                                }

                                //Verify the Payment Settlement 
                                if (response.Contains("PAYMENT-SETTLEMENT"))
                                {
                                    db = new MPPAEntities();

                                    if (response.Contains("SUCCESS"))
                                    {
                                        // Only SUCCESS replies that contain a Content part are
                                        // processed here. Other replies leave the retry timer
                                        // running, so the settlement is sent again when the timer
                                        // elapses.
                                        response = WEATResponseMessageAdaption(response);

                                        if (response.Contains("Content"))
                                        {
                                            response = response.Replace("}}}}", "}}}");

                                            var paymentSettlementResponseModel = JsonConvert.DeserializeObject<WEATPaymentSettlementResponseModel>(response);

                                            // Recording the session lets the retry handlers stop
                                            // instead of resending if their timer fires before it
                                            // is removed below. The handlers look the session up
                                            // by their timer and then check this list.
                                            sessionIdsForReceivedPaymentSettlement.Add(paymentSettlementResponseModel.sessionId);

                                            Log.Socket.Info($"WEAT - Added the sessionId {paymentSettlementResponseModel.sessionId} to the received payment settlement list");

                                            // Timers are the keys and sessions the values, so the
                                            // timer is found by scanning for the value. When no
                                            // timer matches, FirstOrDefault on KeyValuePair
                                            // entries gives a default pair whose Key is null.
                                            var timerToStop = paymentSettlementSessionTimer.FirstOrDefault(x => x.Value == paymentSettlementResponseModel.sessionId).Key;

                                            if (timerToStop != null)
                                            {
                                                Log.Socket.Info("WEAT - Stop the timer for payment settlement for the session id " + paymentSettlementResponseModel.sessionId);
                                                timerToStop.Stop();
                                                paymentSettlementSessionTimer.Remove(timerToStop);

                                                //Remove also the retries
                                                if (paymentSettlementSessionRetries.ContainsKey(paymentSettlementResponseModel.sessionId))
                                                {
                                                    paymentSettlementSessionRetries.Remove(paymentSettlementResponseModel.sessionId);
                                                }

                                            }

                                            // The transaction is matched by the session id from
                                            // the reply. CheckTransactionReceipt later reloads the
                                            // same transaction by Guid to store the reply's card
                                            // and authorisation details.
                                            var transaction = db.Transactions.Where(t => t.WEATSessionID == paymentSettlementResponseModel.sessionId).FirstOrDefault();
                                            var paymSettlement = db.WEATPaymentSettlements.Where(pset => pset.WEATSessionId == transaction.WEATSessionID).FirstOrDefault();
                                            // The stored settlement is deleted once it is
                                            // acknowledged, so a later SITE-INFORMATION success
                                            // does not resend it. If the save fails, only a log
                                            // entry is written and the row remains, to be resent.
                                            if (paymSettlement != null)
                                            {
                                                db.WEATPaymentSettlements.Remove(paymSettlement);
                                                try
                                                {
                                                    db.SaveChanges();
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Socket.Error("WEAT - Error at deleting the payment settlement for session id: " + paymSettlement.WEATSessionId);
                                                }
                                            }

                                            // Runs unawaited: it stores the reply's card details
                                            // on the transaction, waits until the receipt exists
                                            // and then sends a RECEIPT request, while this loop
                                            // keeps reading.
                                            CheckTransactionReceipt(transaction.Guid, paymentSettlementResponseModel).ConfigureAwait(false);
                                        }
                                    }
                                }

                                //To close socket because the site was logged off successfully
                                if (response == "Weat WebSocket closed.")
                                {
                                    // Matches only a message whose whole text equals this string.
                                    // The close is started without awaiting, and the loop ends
                                    // once the state leaves Open.
                                    webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Station has been logged off", CancellationToken.None).ConfigureAwait(false);
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Reached on handshake failures, socket errors and exceptions from any
                        // step of the loop that runs inline. The socket is closed, the instance
                        // leaves the pool, and the timers and retry state are cleared.
                        ex = e;

                        //in case any exception occur, set onetimediagnosis to false and close the web socket connection
                        _oneTimeDiagnosis = false;
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        WEATWebSocketPool.Remove(_cardAcceptorID);

                        Log.Socket.Error($"WEAT - Exception when trying to connect to Weat Web Socket: {ex.Message}");

                        //Flush all the timers and clear all the variables from the static dictionaries
                        //so that we get the same start as when restarting the mppa server and the station connects again
                        diagnosisTimer.Stop();
                        diagnosisRetries = 0;

                        // This cleanup matches the one in the reconnect path of the finally block.
                        // Every settlement timer is stopped and all three settlement collections
                        // are emptied, so settlements still stored in the database are resent only
                        // after the next SITE-INFORMATION success.
                        foreach(var paymentSettlementTimer in paymentSettlementSessionTimer)
                        {
                            paymentSettlementTimer.Key.Stop();
                        }
                        paymentSettlementSessionTimer.Clear();
                        paymentSettlementSessionRetries.Clear();
                        sessionIdsForReceivedPaymentSettlement.Clear();

                        reconciliationTimer.Stop();

                        // Resets the reconciliation exponent to its start value, so the first wait
                        // after the next login is again 2^6 seconds, which is 64000 ms.
                        secondsToWaitForReconciliation = 6;
                    }
                    finally
                    {
                        // Runs after the loop ends for any reason. connected is recomputed from
                        // the socket's state, and after a logoff, a failed login or a dropped
                        // connection that state is not Open, so connected becomes false.
                        Log.Socket.Info("WEAT - Finally block");
                        if (webSocket != null && webSocket?.State == WebSocketState.Open)
                        {
                            connected = true;
                        }
                        else
                        {
                            connected = false;
                            _oneTimeDiagnosis = false;
                            Log.Socket.Info("WEAT - WebSocket closed for siteId: " + _cardAcceptorID);
                        }


                        // Exponential relogin backoff. The exponent starts at 1 and grows after
                        // each wait, giving 2000 ms, 4000 ms, 8000 ms and so on, up to 2^12
                        // seconds (4096000 ms) for the twelfth wait. Once the exponent reaches 13,
                        // no further retries are made from here until a successful login resets
                        // it.
                        if (!connected && secondsToWaitForRelogin < 13)
                        {
                            var x = 2.0;

                            //Here make the delay in miiliseconds
                            var milliseconds = (int)Math.Pow(x, secondsToWaitForRelogin++) * 1000;

                            // Thread.Sleep blocks the thread that runs this continuation for the
                            // whole wait, which at the top of the range is more than an hour.
                            Thread.Sleep(milliseconds);



                            Log.Socket.Info($"WEAT - Inside if for cardAccId =  {_cardAcceptorID} with state = {webSocket.State}");
                            connectionTries++;
                            // A new socket is made only when the current one is closed or aborted
                            // and was not closed on purpose after a LOGOFF. A socket left in
                            // another state, such as CloseSent, gets no retry here.
                            if (!toClose && (webSocket == null || webSocket.State == WebSocketState.Aborted || webSocket.State == WebSocketState.Closed))
                            {
                                Log.Socket.Info($"WEAT - Inside if for retry for cardAccId =  {_cardAcceptorID} with state = {webSocket.State}");
                                try
                                {
                                    if (!connected)
                                    {
                                        Log.Socket.Info("WEAT - Retry WebSocket handshake");

                                        diagnosisTimer.Stop();
                                        diagnosisRetries = 0;

                                        foreach (var paymentSettlementTimer in paymentSettlementSessionTimer)
                                        {
                                            paymentSettlementTimer.Key.Stop();
                                        }
                                        paymentSettlementSessionTimer.Clear();
                                        paymentSettlementSessionRetries.Clear();
                                        sessionIdsForReceivedPaymentSettlement.Clear();

                                        // Cancelling the old token ends any PeriodicDiagnosis that
                                        // is still waiting, so no diagnosis from the old
                                        // connection goes out on the new socket. A new source is
                                        // then created for the new connection.
                                        source.Cancel();

                                        webSocket = new ClientWebSocket();
                                        source = new CancellationTokenSource();

                                        // Started without await: this call returns when the new
                                        // attempt reaches its first await. The new attempt then
                                        // continues independently, and its own finally block
                                        // decides on any further retries.
                                        Connect();
                                    }
                                }
                                catch (Exception)
                                {
                                    Log.Socket.Info("WEAT - Retry WebSocket handshake");
                                }
                            }
                        }
                            
                    }

                }
                else
                {
                    // A station whose mandator lacks the function is neither connected nor retried
                    // by this call.
                    Log.Socket.Info($"WEAT - The mandator {mandatorGuid} does not have permission for WEAT");
                }
            }
        }

        
        /// <summary>
        /// The method that sends a send an existing non-sent before Payment Settlement if db case the station was still logged in
        /// after the server has restarted
        /// </summary>
        /// <param name="paymentSettlement">The payment settlement from DB that has not been sent before</param>
        private void ToSendPaymentSettlements(WEATPaymentSettlement paymentSettlement)
        {
            // Resends a stored settlement unchanged from its saved JSON after a reconnect. Its
            // retry timer uses PaymentSettlementOnTimedEvent2, which resends the same stored JSON
            // instead of rebuilding it from the transaction.
            Log.Socket.Info($"Inside toSendPaymentSettlement after the station was logged in for SessionId {paymentSettlement.WEATSessionId} and cardAcceptorId = {paymentSettlement.WEATCardAcceptorId}");

            Log.Socket.Info("Send the following Payment Settlement that was not sent before " + paymentSettlement.WEATJsonPS);

            // The message is sent before the timer is registered. If the acknowledgement arrives
            // before registration, no timer is found to stop, but the recorded session id sends
            // the first elapse into the stop branch of the handler.
            SendJSONToWEAT(paymentSettlement.WEATJsonPS);

            System.Timers.Timer timerToAdd = new System.Timers.Timer();

            if (!paymentSettlementSessionTimer.ContainsKey(timerToAdd))
            {
                // The retry spacing comes from
                // GeneralSettings.WEATRetryPaymentSettlementIntervalMillisecond. The timer repeats
                // at that interval until a handler stops it, because AutoReset is left at its
                // default of true.
                timerToAdd.Interval = GeneralSettings.WEATRetryPaymentSettlementIntervalMillisecond;
                timerToAdd.Elapsed += PaymentSettlementOnTimedEvent2;
                // The timer object is the key because the Elapsed handler receives only the timer
                // as sender and needs it to find the session.
                paymentSettlementSessionTimer.Add(timerToAdd, paymentSettlement.WEATSessionId);

                Log.Socket.Info($"WEAT - Started the PaymentSettlement Timer because the filling is completed for sessionId {paymentSettlement.WEATSessionId}");

                timerToAdd.Start();
            }

        }

        /// <summary>
        /// The method to call when the retries have been made
        /// </summary>
        /// <param name="source">The timer</param>
        /// <param name="e">The event</param>
        private void PaymentSettlementOnTimedEvent2(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Retry handler for resent stored settlements: while the session is unacknowledged and
            // its row still exists, each elapse resends the stored JSON. Attempts are counted per
            // session in paymentSettlementSessionRetries.
            Log.Socket.Info($"WEAT - Inside PaymentSettlementOnTimedEvent2");

            // Uses its own local context instead of the shared db field that other handlers
            // replace.
            MPPAEntities db = new MPPAEntities();
            string sessionId;
            // A timer that has already been removed from the dictionary leaves sessionId null
            // here.
            paymentSettlementSessionTimer.TryGetValue((System.Timers.Timer)source, out sessionId);

            //Verify if PaymentSettlement with given sessionId
            if(sessionId != String.Empty && !sessionIdsForReceivedPaymentSettlement.Contains(sessionId))
            {
                var paymentSettlement = db.WEATPaymentSettlements.FirstOrDefault(x => x.WEATSessionId == sessionId);

                if (paymentSettlement != null)
                {
                    var currentTimer = (System.Timers.Timer)source;

                    int retriesNumber;

                    paymentSettlementSessionRetries.TryGetValue(sessionId, out retriesNumber);
                    // The count starts at 0 when the session has no entry, so the values 0 through
                    // 10 each trigger a resend. That gives eleven resends after the first send,
                    // and the twelfth elapse stops the timer and removes it from the dictionary.
                    if (retriesNumber <= 10)
                    {
                        Log.Socket.Info($"WEAT - Inside PaymentSettlementOnTimedEvent for the retry with number {retriesNumber} for sessionId {sessionId}");

                        retriesNumber++;
                        paymentSettlementSessionRetries[sessionId] = retriesNumber;

                        currentTimer.Start();
                        //Send the last Payment Settlement if the Payment Settlement response was not received
                        SendJSONToWEAT(paymentSettlement.WEATJsonPS);
                        Log.Socket.Info("Send again the payment settlement " + paymentSettlement.WEATJsonPS);
                    }
                    else
                    {
                        Log.Socket.Info($"WEAT - Inside PaymentSettlementOnTimedEvent the 3 retries was excedeed for sessionId {sessionId}");
                        currentTimer.Stop();
                        // The retry count for the session stays in
                        // paymentSettlementSessionRetries. It is cleared when an acknowledgement
                        // arrives or when the connection is reset.
                        paymentSettlementSessionTimer.Remove(currentTimer);
                    }
                }
            }

            else
            {
                // Reached once the session has been acknowledged: the timer stops, and the session
                // is removed from the acknowledged list.
                System.Timers.Timer timerToStop = (System.Timers.Timer)source;

                timerToStop.Stop();

                if (sessionIdsForReceivedPaymentSettlement.Contains(sessionId))
                {
                    sessionIdsForReceivedPaymentSettlement.Remove(sessionId);
                }
            }
        }

        /// <summary>
        /// Method that retries tthe diagnosis if response wasn't received
        /// </summary>
        /// <param name="source">The timer</param>
        /// <param name="e">The event</param>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Diagnosis watchdog. WEATDiagnosis starts it, and it fires when no successful reply
            // has stopped it within nextExpectedDiagnosisReq plus 10 seconds. Retry counts 0 to 3
            // each schedule another delayed diagnosis, four retries in all, and that diagnosis
            // starts the timer again when it is sent. The fifth elapse without a successful reply
            // recycles the connection.
            if (diagnosisRetries <= 3)
            {
                diagnosisTimer.Stop();
                //Retry a diagnosis messages after the timeout 
                PeriodicDiagnosis(nextExpectedDiagnosisReq, this.source).ConfigureAwait(false);
                diagnosisRetries++;
                diagnosisTimer.Elapsed -= OnTimedEvent;
                diagnosisTimer.Elapsed += OnTimedEvent;
            }
            else
            {
                diagnosisTimer.Stop();
                // Recycling replaces webSocket before the old close completes, and the unawaited
                // Connect starts a new handshake on the new socket. The old connection's loop
                // reads this field, so from then on it checks the new socket's state.
                webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "No response to diagnosis message", CancellationToken.None).ConfigureAwait(false);
                webSocket = new ClientWebSocket();
                Connect();
            }
        }

        /// <summary>
        /// The method to call when the retries have been made
        /// </summary>
        /// <param name="source">The timer</param>
        /// <param name="e">The event</param>
        private void PaymentSettlementOnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Retry handler for settlements built by WEATPaymentSettlement. While the session is
            // unacknowledged, it clears the transaction's WEATPaymentSettlement flag and rebuilds
            // and resends the settlement from the transaction. The rebuild finds the session
            // already in paymentSettlementSessionTimer, so it creates no second timer, and this
            // same timer keeps counting retries.
            Log.Socket.Info($"WEAT - Inside PaymentSettlementOnTimedEvent");

            MPPAEntities db = new MPPAEntities();
            string sessionId;
            paymentSettlementSessionTimer.TryGetValue((System.Timers.Timer)source, out sessionId);

            //Verify if PaymentSettlement with given sessionId
            if (sessionId != String.Empty && !sessionIdsForReceivedPaymentSettlement.Contains(sessionId))
            {
                var transaction = db.Transactions.FirstOrDefault(x => x.WEATSessionID == sessionId);

                // Clearing the flag marks the settlement as not yet delivered. The STOP handling
                // in WEATDeviceStatus starts a settlement only while this flag is false or null.
                transaction.WEATPaymentSettlement = false;
                try
                {
                    db.SaveChanges();   
                }
                catch(Exception ex)
                {
                    Log.Socket.Error("WEAT Error at saving the weatpaymentfield " + sessionId + " " + ex.Message);
                }

                var currentTimer = (System.Timers.Timer)source;

                int retriesNumber;

                paymentSettlementSessionRetries.TryGetValue(sessionId, out retriesNumber);
                // Same limit as the stored-settlement retries: counts 0 through 10 rebuild and
                // resend, eleven times in all, before the timer is stopped and removed.
                if (retriesNumber <= 10)
                {
                    Log.Socket.Info($"WEAT - Inside PaymentSettlementOnTimedEvent for the retry with number {retriesNumber} for sessionId {sessionId}");

                    retriesNumber++;
                    paymentSettlementSessionRetries[sessionId] = retriesNumber;

                    //Send the last Payment Settlement if the Payment Settlement response was not received
                    WEATPaymentSettlement(transaction.Guid).ConfigureAwait(false);
                    // Calling Start on a timer that is already running leaves it running. The
                    // rebuild above runs unawaited and, inside, waits until the transaction has
                    // SUCCEEDED before it sends.
                    currentTimer.Start();
                }
                else
                {
                    Log.Socket.Info($"WEAT - Inside PaymentSettlementOnTimedEvent the 3 retries was excedeed for sessionId {sessionId}");
                    currentTimer.Stop();
                    paymentSettlementSessionTimer.Remove(currentTimer);
                }
            }

            else
            {
                System.Timers.Timer timerToStop = (System.Timers.Timer)source;

                timerToStop.Stop();

                if (sessionIdsForReceivedPaymentSettlement.Contains(sessionId))
                {
                    sessionIdsForReceivedPaymentSettlement.Remove(sessionId);
                }
            }
        }

        /// <summary>
        /// Method that logs in a station with WEAT third party
        /// </summary>
        public async Task<string> WEATLogIn()
        {
            // Sends LOGIN and reads the reply itself, so it must run before anything else receives
            // on the socket; Connect ensures this by waiting on it before its receive loop starts.
            // It returns the reply's nextExpectedDiagnosisReq text on SUCCESS, and "FAILURE" for a
            // failed, empty or unparsable reply.
            db = new MPPAEntities();

            Log.Socket.Info($"WEAT - LogIn for CardAcceptorId: {_cardAcceptorID}");
            WEATLoginRequestModel loginModel = new WEATLoginRequestModel();
            WEATLoginRequestContentModel loginContent = new WEATLoginRequestContentModel();
            WEATLoginRequestPasswordModel loginPasswordModel = new WEATLoginRequestPasswordModel();

            // The password is a configured word followed by the last WEATStationPasswordNo
            // characters of the site id. A site id shorter than that count makes Substring throw,
            // which faults this task and makes Connect's wait throw into its catch.
            var pass = GeneralSettings.WEATStationPasswordWord + _cardAcceptorID.Substring(_cardAcceptorID.Length - GeneralSettings.WEATStationPasswordNo);
            loginPasswordModel.password = pass;
            loginContent.Login = loginPasswordModel;
            loginModel.requestType = "LOGIN";
            loginModel.version = GeneralSettings.WEATVersion;
            loginModel.sender = GeneralSettings.WEATSender;
            loginModel.requestId = System.Guid.NewGuid().ToString();
            // Timestamps are UTC now, formatted with WEATTimeFormat, the same pattern every other
            // request here uses.
            DateTimeOffset currentDate = new DateTimeOffset(DateTime.UtcNow);
            string dateFormat = GeneralSettings.WEATTimeFormat;
            loginModel.timeStamp = (currentDate.ToString(dateFormat));
            loginModel.siteId = _cardAcceptorID;
            loginModel.Content = loginContent;

            string json = JsonConvert.SerializeObject(loginModel);

            String toSendJson = "{ \"MOBILE_PAYMENT_REQUEST\": " + json + " }";

            Log.Socket.Info($"WEAT - Send the next JSON for LogIn request: {toSendJson}");
            // Sent without awaiting. The receive below can start before the send finishes, which
            // ClientWebSocket allows, since one send and one receive may be outstanding at the
            // same time.
            SendJSONToWEAT(toSendJson);

            // buffer to store all the pieces of the received message
            byte[] receiveBuffer = new byte[200000];

            // offset of the receivebuffer
            int offset = 0;

            // amount of data per packet
            int dataPerPacket = 10;

            // bytes to recieve
            while (true)
            {
                // Uses the same 10-byte chunked read as the main loop, into its own 200000-byte
                // buffer. Only the first complete message is read, whatever its type.
                var bytesReceived = new ArraySegment<byte>(receiveBuffer, offset, dataPerPacket);
                var result = await webSocket.ReceiveAsync(bytesReceived, CancellationToken.None);
                offset += result.Count;

                // EndOfMessage is boolean
                if (result.EndOfMessage)
                {
                    break;
                }
            }

            string response = Encoding.UTF8.GetString(receiveBuffer, 0, offset);

            // A failed login reply nests one level less than a successful one. The wrapper's
            // leftover brace is therefore cut from a run of two braces on failure and from a run
            // of three on success.
            if (response.Contains("FAILURE"))
            {
                response = WEATResponseMessageAdaption(response);
                response = response.Replace("}}", "}");
            }
            else
            {
                response = WEATResponseMessageAdaption(response);
                response = response.Replace("}}}", "}}");
            }

            try
            {
                // A reply that cannot be parsed after trimming is reported as FAILURE through the
                // catch. So is a SUCCESS reply without Content.Diagnosis, because reading it
                // throws.
                WEATLoginResponseModel responseModel = JsonConvert.DeserializeObject<WEATLoginResponseModel>(response);

                //If it is success send the string with time for first diagnosis
                if (responseModel != null && responseModel.overallResult == "SUCCESS")
                {
                    return responseModel.Content.Diagnosis.nextExpectedDiagnosisReq;
                }
                else
                    return "FAILURE";
            }
            catch (Exception e)
            {
                Log.Socket.Error($"WEAT - Catch case LOGIN error: {e.Message}");
                return "FAILURE";
            }
        }

        /// <summary>
        /// Method that sends the site information message
        /// </summary>
        public async Task WEATSiteInformation()
        {
            // Publishes the site's address and, for every logged-in terminal not marked INDOOR,
            // each pump with the product codes it offers, plus one price entry per code. Nothing
            // is sent when the station row is absent or has no GPS latitude.
            db = new MPPAEntities();

            Log.Socket.Info($"WEAT - SiteInformation for CardAcceptorId: {_cardAcceptorID}");
            var station = db.Stations.Where(s => s.WEATStationID == _cardAcceptorID).FirstOrDefault();
            if (station != null && station.GPSLat != null)
            {
                WEATSiteInformationRequestModel requestModel = new WEATSiteInformationRequestModel();
                requestModel.requestType = "SITE-INFORMATION";
                requestModel.version = GeneralSettings.WEATVersion;
                requestModel.sender = GeneralSettings.WEATSender;
                requestModel.requestId = System.Guid.NewGuid().ToString();
                requestModel.siteId = _cardAcceptorID;

                //Date converstion
                DateTimeOffset currentDate = new DateTimeOffset(DateTime.UtcNow);
                string dateFormat = GeneralSettings.WEATTimeFormat;
                requestModel.timeStamp = (currentDate.ToString(dateFormat));

                WEATSiteInformationRequestContentModel content = new WEATSiteInformationRequestContentModel();
                //Create site location object
                WEATSiteInformationLocationRequestModel location = new WEATSiteInformationLocationRequestModel();
                WEATSiteInformationAddressRequestModel address = new WEATSiteInformationAddressRequestModel();
                // Text fields that are null are sent as empty strings, so every address property
                // is serialized as a string.
                address.siteName = station.Name != null ? station.Name : "";
                address.street1 = station.Street1 != null ? station.Street1 : "";
                address.city = station.Town != null ? station.Town : "";
                address.country = station.Country != null ? station.Country : "";
                address.postCode = station.PostCode != null ? station.PostCode : "";
                address.phone = station.Phone != null ? station.Phone : "";
                address.fax = station.Fax != null ? station.Fax : "";
                address.email = station.Email != null ? station.Email : "";
                address.gpsLat = station.GPSLat.ToString();
                address.gpsLong = station.GPSLong.ToString();

                location.Address = address;
                content.Location = location;

                //Pump Products
                var terminals = db.Terminals.Where(t => t.StationGuid == station.Guid && t.IsLoggedIn == true);
                if (terminals != null)
                {
                    Dictionary<string, string> productsDetailsDictionary = new Dictionary<string, string>();
                    List<WEATSiteInformationFuelProductsRequestModel> productsDetails = new List<WEATSiteInformationFuelProductsRequestModel>();
                    List<WEATSiteInformationPumpProductsRequestModel> PumpProductsList = new List<WEATSiteInformationPumpProductsRequestModel>();

                    foreach (Terminal t in terminals)
                    {
                        // Only terminals whose EnviromentInUse is not INDOOR contribute pumps, and
                        // every pump is reported with mode OUTDOOR.
                        if (t.EnviromentInUse != "INDOOR")
                        {
                            var pumps = db.Pumps.Where(p => p.TerminalGuid == t.Guid);

                            foreach (Pump p in pumps)
                            {
                                WEATSiteInformationPumpProductsRequestModel pumpProductsModel = new WEATSiteInformationPumpProductsRequestModel();

                                pumpProductsModel.pumpNumber = p.PumpNumber.ToString();
                                pumpProductsModel.mode = "OUTDOOR"; //gonna be always outdoor according to requirements

                                var productPumps = db.ProductPumpLinks.Where(pp => pp.PumpGuid == p.Guid);

                                List<string> availableGoodsGroupCodes = new List<string>();

                                foreach (ProductPumpLink pp in productPumps)
                                {
                                    var product = db.Products.Where(prod => prod.Guid == pp.ProductGuid).FirstOrDefault();

                                    // A product without both a WEAT code and a WEAT description is
                                    // left out of both the pump's code list and the price list.
                                    if (product != null && !string.IsNullOrEmpty(product.WEATProductCode) && !string.IsNullOrEmpty(product.WEATProductInfo))
                                    {
                                        // Every run of digits in the code is padded to three
                                        // digits, so "F7" becomes "F007" and "12A3" becomes
                                        // "012A003". A digit run too large for int makes int.Parse
                                        // throw, which faults this task.
                                        string productCodeUpdated = Regex.Replace(product.WEATProductCode, @"\d+", me => int.Parse(me.Value).ToString("000"));

                                        // The per-pump list skips duplicates. The dictionary below
                                        // keeps one price entry per code for the whole site, taken
                                        // from the first product seen with that code, so a later
                                        // product with the same code but a different price is not
                                        // reported.
                                        if (!availableGoodsGroupCodes.Contains(productCodeUpdated))
                                        {
                                            availableGoodsGroupCodes.Add(productCodeUpdated);
                                        }

                                        if (!productsDetailsDictionary.ContainsKey(productCodeUpdated))
                                        {
                                            productsDetailsDictionary.Add(productCodeUpdated, product.WEATProductInfo);
                                            WEATSiteInformationFuelProductsRequestModel productDetailsModel = new WEATSiteInformationFuelProductsRequestModel();
                                            productDetailsModel.goodsGroupCode = productCodeUpdated;
                                            // Unit mapping: LTR becomes LT, KGM becomes KG and EA
                                            // becomes PC; any other unit passes through unchanged.
                                            // WEATPaymentSettlement applies the same mapping to
                                            // sale items.
                                            switch (product.UnitMeasure)
                                            {
                                                case "LTR":
                                                    productDetailsModel.unitOfMeasure = "LT";
                                                    break;
                                                case "KGM":
                                                    productDetailsModel.unitOfMeasure = "KG";
                                                    break;
                                                case "EA":
                                                    productDetailsModel.unitOfMeasure = "PC";
                                                    break;
                                                default:
                                                    productDetailsModel.unitOfMeasure = product.UnitMeasure;
                                                    break;
                                            }
                                            // UnitPrice.ToString follows the current culture, and
                                            // WEATConvertionToDotDecimal turns the result into dot
                                            // form. For example, a price shown as "1,659" under
                                            // de-DE becomes "1.659".
                                            productDetailsModel.unitPrice = WEATConvertionToDotDecimal(product.UnitPrice.ToString());
                                            productDetailsModel.goodGroupClearText = product.WEATProductInfo;
                                            DateTimeOffset date = new DateTimeOffset(DateTime.UtcNow);
                                            // The price validity start is the request's own
                                            // timestamp.
                                            productDetailsModel.priceValidFrom = currentDate.ToString(dateFormat);

                                            productsDetails.Add(productDetailsModel);
                                        }
                                    }
                                }

                                pumpProductsModel.availableGoodsGroupCodes = availableGoodsGroupCodes;
                                PumpProductsList.Add(pumpProductsModel);
                            }
                        }
                    }

                    content.PumpProducts = PumpProductsList;
                    content.FuelProducts = productsDetails;
                }

                requestModel.Content = content;

                string json = JsonConvert.SerializeObject(requestModel);

                String toSendJson = "{ \"MOBILE_PAYMENT_REQUEST\": " + json + " }";

                Log.Socket.Info($"WEAT - Send the next JSON for SiteInformation request: {toSendJson}");

                // Sent without awaiting; the reply is handled in Connect's loop by the
                // SITE-INFORMATION branch.
                SendJSONToWEAT(toSendJson);
            }
        }

        /// <summary>
        /// Method that sends diagnosis message to WEAT SERVER
        /// </summary>
        public async Task WEATDiagnosis()
        {
            // Builds and sends one DIAGNOSIS request. The watchdog timer is started before the
            // send, so its interval counts from here. A successful reply stops the timer in
            // Connect and sets the next interval there.
            Log.Socket.Info($"WEAT - Diagnosis with siteId: {_cardAcceptorID}");

            DateTimeOffset currentDate = new DateTimeOffset(DateTime.UtcNow);
            string dateFormat = GeneralSettings.WEATTimeFormat;
            string requestDate = currentDate.ToString(dateFormat);

            WEATDiagnosisRequestModel diagnosisRequestModel = new WEATDiagnosisRequestModel()
            {
                requestType = "DIAGNOSIS",
                version = GeneralSettings.WEATVersion,
                sender = GeneralSettings.WEATSender,
                requestId = System.Guid.NewGuid().ToString(),
                timeStamp = requestDate,
                siteId = _cardAcceptorID
            };

            string jsonModel = JsonConvert.SerializeObject(diagnosisRequestModel);
            string requestJson = "{ \"MOBILE_PAYMENT_REQUEST\": " + jsonModel + " }";


            //Start the timer so that we can retry if no response is received in the valid depending on the received timespan
            diagnosisTimer.Start();
            SendJSONToWEAT(requestJson);
            Log.Socket.Info($"WEAT - Send the next JSON for DIAGNOSIS request: {requestJson}");
        }

        /// <summary>
        /// Method that starts a task for the diagnosis to wait untill make the diagnosis request
        /// </summary>
        /// <param name="interval">The Timespan that we must delay the diagnosis request</param>
        /// <param name="cancellationToken"> So that we can cancel the task if a diagnosis response was received now be initiated from there</param>
        public async Task PeriodicDiagnosis(TimeSpan interval, CancellationTokenSource cancellationToken)
        {
            // Waits the given interval and then sends a diagnosis, but only while the station
            // still has a logged-in terminal; with none, it logs the site off instead of waiting.
            // Cancelling the token source during the wait makes Task.Delay throw, so the task ends
            // cancelled and no diagnosis is sent.
            db = new MPPAEntities();

            //Check if the stations have any terminals logged in
            var station = db.Stations.Where(s => s.WEATStationID == _cardAcceptorID).FirstOrDefault();
            // The station row must exist; with a null station this query throws when it is
            // evaluated, and the unawaited task faults.
            var terminals = db.Terminals.Where(t => t.StationGuid == station.Guid && t.IsLoggedIn == true);

            if (terminals != null && terminals.Any())
            {
                Log.Socket.Info($"WEAT - The station: {_cardAcceptorID} has some terminals logged in and the next diagnosis request is in: {interval.TotalSeconds} seconds");

                await Task.Delay(interval, cancellationToken.Token);

                // A diagnosis is sent while connected is true, or while no successful LOGOFF has
                // been seen. The logoff flag stops diagnosis only when connected is also false.
                if (connected || !isWSDisconnected)
                {
                    var diagnosis = Task.Run(() => WEATDiagnosis());
                }
            }
            else
            {
                Log.Socket.Info($"WEAT - The station: {_cardAcceptorID} has all terminals logged off -> LOG OFF");
                var logOff = Task.Run(() => WEATLogOff());
            }
        }

        /// <summary>
        /// Method to log off the station
        /// </summary>
        public async Task WEATLogOff()
        {
            // Logs off only when no terminal of the station is still logged in; otherwise it
            // resends site information, which keeps the pump list current while terminals remain.
            // Nothing happens when the station row is absent. The server's LOGOFF SUCCESS reply is
            // what closes the socket, in Connect's loop.
            db = new MPPAEntities();

            Log.Socket.Info($"WEAT - LogOFF with cardAcceptorId: {_cardAcceptorID}");

            var station = db.Stations.Where(s => s.WEATStationID == _cardAcceptorID).FirstOrDefault();

            if (station != null)
            {
                var terminals = db.Terminals.Where(t => t.StationGuid == station.Guid && t.IsLoggedIn == true);

                //If there are still logged in terminal then go to Site Information 
                if (terminals != null && terminals.Any())
                {
                    var siteInfoCall = Task.Run(() => WEATSiteInformation());
                    siteInfoCall.Wait();
                }
                else
                {
                    DateTimeOffset currentDate = new DateTimeOffset(DateTime.UtcNow);
                    string dateFormat = GeneralSettings.WEATTimeFormat;
                    string requestDate = currentDate.ToString(dateFormat);

                    WEATLogOffRequestModel requestModel = new WEATLogOffRequestModel()
                    {
                        requestType = "LOGOFF",
                        version = GeneralSettings.WEATVersion,
                        sender = GeneralSettings.WEATSender,
                        requestId = System.Guid.NewGuid().ToString(),
                        timeStamp = requestDate,
                        siteId = _cardAcceptorID
                    };

                    string jsonModel = JsonConvert.SerializeObject(requestModel);
                    string requestJson = "{ \"MOBILE_PAYMENT_REQUEST\": " + jsonModel + " }";

                    SendJSONToWEAT(requestJson);
                    Log.Socket.Info($"WEAT - Send the next JSON for LogOFF request: {requestJson}");
                }
            }
        }

        /// <summary>
        /// Method for responding to a Device Status Request message
        /// </summary>
        /// <param name="conditionType">The type of Device Status message, i.e once, on event, stop</param>
        /// <param name="response">The response to be deserialized depending on the message </param>
        public async Task WEATDeviceStatus(string conditionType, string response)
        {
            // Answers the three kinds of DEVICE-STATUS request. ONCE reports every pump of every
            // logged-in terminal as BUSY or LOCKED. ON-EVENT and STOP report one pump from its
            // active transaction, and may start CheckTransactionStatus to keep reporting until the
            // fueling ends.
            db = new MPPAEntities();

            if (conditionType == "ONCE")
            {
                response = WEATRequestMessageAdaption(response);
                response = response.Replace("}}}}", "}}}");
                
                // Errors in the ONCE path are logged, and no reply is sent.
                try
                {
                    //Deserialize Request
                    var responseModel = JsonConvert.DeserializeObject<WEATDeviceStatusONCERequestModel>(response);

                    var station = db.Stations.FirstOrDefault(s => s.WEATStationID == responseModel.siteId);
                    if (station != null)
                    {
                        // Unlike site information, this includes terminals marked INDOOR, so their
                        // pumps are listed here too.
                        var terminals = db.Terminals.Where(ter => ter.StationGuid == station.Guid && ter.IsLoggedIn == true);

                        if (terminals != null)
                        {
                            db = new MPPAEntities();

                            List<WEATDeviceStatusPumpStatus> pumpStatuses = new List<WEATDeviceStatusPumpStatus>();

                            foreach (Terminal t in terminals)
                            {
                                db = new MPPAEntities();
                                // Active transactions are stored under the station's
                                // CardAcceptorID, not under the WEAT station id held in
                                // _cardAcceptorID, so the former is looked up again for each
                                // terminal.
                                string testCardAcc = db.Stations.FirstOrDefault(s => s.WEATStationID == _cardAcceptorID).CardAcceptorID;
                                var pumps = db.Pumps.Where(p => p.TerminalGuid == t.Guid);

                                if (pumps != null && pumps.Any())
                                {
                                    foreach (Pump pump in pumps)
                                    {
                                        db = new MPPAEntities();
                                        // Takes all active transactions for the pump at this
                                        // station, whatever their ThirdParty; the STOP path, by
                                        // contrast, filters on WEAT.
                                        var activeTransaction = db.TransactionActiveStatus.Where(tr => tr.PumpNumber == pump.PumpNumber && tr.CardAcceptorID == testCardAcc);

                                        WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                                        weatPumpModel.pumpNumber = pump.PumpNumber.ToString();
                                        //Default pump status is locked 
                                        weatPumpModel.pumpStatus = "LOCKED";
                                        //default mode is OUTDOOR
                                        weatPumpModel.mode = "OUTDOOR";

                                        // A pump is BUSY when any of its active transactions is in
                                        // one of the listed reservation, authorization or fueling
                                        // states. Otherwise it stays LOCKED, including when its
                                        // transactions are completed or aborted.
                                        if (activeTransaction != null)
                                        {
                                            foreach (TransactionActiveStatu acTr in activeTransaction)
                                            {
                                                Log.Socket.Info($"WEAT - Active TRANSACTION  pump {acTr.PumpNumber} session id {acTr.WEATSessionID} guid {acTr.Guid} cardaccid {acTr.CardAcceptorID} test card {testCardAcc} _cardd {_cardAcceptorID}");
                                                if (acTr != null &&
                                                    (acTr.Status == TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.PUMP_RESERVED.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.WAITING_FOR_MILEAGEAUTH_RESPONSE.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.STARTED.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.TRIGGER_PULLED.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.WAITING_FOR_POST_PAYMENT.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.INDOOR_RESERVED.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.WAITING_FOR_CARD_TRANSACTION.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.WAITING_FOR_INDOOR_AUTH.ToString() ||
                                                    acTr.Status == TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE.ToString()))
                                                {
                                                    weatPumpModel.pumpStatus = "BUSY";
                                                    Log.Socket.Info("WEAT - ONCE 4 " + pump.PumpNumber);
                                                    break;
                                                }
                                            }                                           
                                        }  

                                        pumpStatuses.Add(weatPumpModel);
                                    }
                                }
                            }

                            //Create response to send
                            WEATDeviceStatusResponseModel responseDeviceStatus = new WEATDeviceStatusResponseModel();
                            responseDeviceStatus.requestType = "DEVICE-STATUS";
                            responseDeviceStatus.version = GeneralSettings.WEATVersion;
                            responseDeviceStatus.sender = GeneralSettings.WEATSender;
                            // The reply echoes the request's ids and site id, and reports SUCCESS
                            // even when no pumps were found.
                            responseDeviceStatus.requestId = responseModel.requestId;
                            responseDeviceStatus.sessionId = responseModel.sessionId;
                            responseDeviceStatus.siteId = responseModel.siteId;
                            responseDeviceStatus.overallResult = "SUCCESS";

                            WEATDeviceStatusContent content = new WEATDeviceStatusContent();
                            content.PumpStatus = pumpStatuses;

                            responseDeviceStatus.Content = content;

                            try
                            {
                                //Send the response
                                string json = JsonConvert.SerializeObject(responseDeviceStatus);
                                String toSendJson = "{ \"MOBILE_PAYMENT_RESPONSE\": " + json + " }";
                                Log.Socket.Info($"WEAT - Send the next DEVICE STATUS response: {toSendJson}");

                                SendJSONToWEAT(toSendJson);
                            }
                            catch (Exception ex)
                            {
                                Log.Socket.Error($"WEAT - Exception at sending ONCE response: {ex.Message}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Socket.Error($"WEAT - Exception at ONCE response processing: {ex.Message}");
                }  
            }
            else if (conditionType == "ON-EVENT")
            {
                response = WEATRequestMessageAdaption(response);
                response = response.Replace("}}}}", "}}}");

                try
                {
                    //Deserialize the response and obtain the pump number and station
                    var responseModel = JsonConvert.DeserializeObject<WEATDeviceStatusOnEventRequestModel>(response);
                    // A null Content or PumpStatus, or a non-numeric pump number, throws here; the
                    // catch below logs it and no reply is sent.
                    var pumpNumber = responseModel.Content.PumpStatus.pumpNumber;
                    var siteId = responseModel.siteId;
                    var status = responseModel.Content.PumpStatus.responseConditionType;
                    var pumpNo = int.Parse(pumpNumber);

                    string testCardAcc = db.Stations.FirstOrDefault(s => s.WEATStationID == _cardAcceptorID).CardAcceptorID;
                    // The first active transaction for this pump at this station decides the
                    // status; no ThirdParty filter is applied here.
                    var activeTransaction = db.TransactionActiveStatus.FirstOrDefault(t => t.PumpNumber == pumpNo && t.CardAcceptorID == testCardAcc);

                    WEATDeviceStatusResponseModel responseDeviceStatus = new WEATDeviceStatusResponseModel();
                    responseDeviceStatus.requestType = "DEVICE-STATUS";
                    responseDeviceStatus.version = GeneralSettings.WEATVersion;
                    responseDeviceStatus.sender = GeneralSettings.WEATSender;
                    responseDeviceStatus.requestId = responseModel.requestId;
                    responseDeviceStatus.sessionId = responseModel.sessionId;
                    responseDeviceStatus.siteId = responseModel.siteId;
                    responseDeviceStatus.overallResult = "SUCCESS";

                    List<WEATDeviceStatusPumpStatus> pumpStatuses = new List<WEATDeviceStatusPumpStatus>();

                    // Status mapping for one pump: no active transaction gives LOCKED; reservation
                    // or mobile-authorization stages give FREE; aborted gives CANCELED; completed
                    // or receipt-received gives LOCKED once the transaction has SUCCEEDED and BUSY
                    // before that; any other state gives BUSY. Every branch adds exactly one
                    // entry, so pumpStatuses[0] below exists.
                    if (activeTransaction == null)
                    {
                        WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                        weatPumpModel.pumpNumber = pumpNo.ToString();
                        //Default pump status is locked 
                        weatPumpModel.pumpStatus = "LOCKED";
                        //default mode is OUTDOOR
                        weatPumpModel.mode = "OUTDOOR";

                        pumpStatuses.Add(weatPumpModel);
                        // __lastCheckDeviceStatus records the last state reported by ON-EVENT;
                        // WEATReservePump clears it when a new reservation arrives.
                        __lastCheckDeviceStatus = "LOCKED";
                        Log.Socket.Info($"WEAT - ON-EVENT Locked {weatPumpModel.pumpNumber} session id {responseDeviceStatus.sessionId}");
                    }
                    else
                    {
                        if (activeTransaction.Status == TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE.ToString() ||
                            activeTransaction.Status == TransactionStatusEnum.PUMP_RESERVED.ToString() || 
                            activeTransaction.Status == TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString())
                        {
                            WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                            weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();
                            weatPumpModel.pumpStatus = "FREE";
                            weatPumpModel.mode = "OUTDOOR";

                            pumpStatuses.Add(weatPumpModel);
                            __lastCheckDeviceStatus = "FREE";
                            Log.Socket.Info($"WEAT - ON-EVENT Free {weatPumpModel.pumpNumber} session id {responseDeviceStatus.sessionId}");
                        }
                        else if (activeTransaction.Status != TransactionStatusEnum.COMPLETED.ToString() &&
                            activeTransaction.Status != TransactionStatusEnum.RECEIPT_RECEIVED.ToString() &&
                            activeTransaction.Status != TransactionStatusEnum.ABORTED.ToString())
                        {
                            WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                            weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();
                            weatPumpModel.pumpStatus = "BUSY";
                            weatPumpModel.mode = "OUTDOOR";

                            pumpStatuses.Add(weatPumpModel);
                            __lastCheckDeviceStatus = "BUSY";
                            Log.Socket.Info($"WEAT - ON-EVENT Busy{weatPumpModel.pumpNumber} session id {responseDeviceStatus.sessionId}");
                        }
                        else if (activeTransaction.Status == TransactionStatusEnum.ABORTED.ToString())
                        {
                            WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                            weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();
                            weatPumpModel.pumpStatus = "CANCELED";
                            weatPumpModel.mode = "OUTDOOR";

                            __lastCheckDeviceStatus = "CANCELED";
                            pumpStatuses.Add(weatPumpModel);

                            Log.Socket.Info($"WEAT - ON-EVENT Canceled{weatPumpModel.pumpNumber} session id {responseDeviceStatus.sessionId}");
                        }
                        else if(activeTransaction.Status == TransactionStatusEnum.COMPLETED.ToString() ||
                            activeTransaction.Status == TransactionStatusEnum.RECEIPT_RECEIVED.ToString())
                        {
                            var transaction = db.Transactions.Where(t => t.WEATSessionID == activeTransaction.WEATSessionID).FirstOrDefault();
                            
                            if(transaction != null && transaction.Status == "SUCCEEDED")
                            {
                                WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                                weatPumpModel.pumpNumber = pumpNo.ToString();
                                weatPumpModel.pumpStatus = "LOCKED";
                                weatPumpModel.mode = "OUTDOOR";

                                __lastCheckDeviceStatus = "LOCKED";
                                pumpStatuses.Add(weatPumpModel);

                                Log.Socket.Info($"WEAT - ON-EVENT Locked {weatPumpModel.pumpNumber} session id {responseDeviceStatus.sessionId} active transaction status {activeTransaction.Status}");
                            }
                            else
                            {
                                WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                                weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();
                                weatPumpModel.pumpStatus = "BUSY";
                                weatPumpModel.mode = "OUTDOOR";
                                
                                __lastCheckDeviceStatus = "BUSY";
                                pumpStatuses.Add(weatPumpModel);

                                Log.Socket.Info($"WEAT - ON-EVENT Busy {weatPumpModel.pumpNumber} session id {responseDeviceStatus.sessionId} active transaction status {activeTransaction.Status}");
                            }
                        }
                    }
                    
                    WEATDeviceStatusContent content = new WEATDeviceStatusContent();
                    content.PumpStatus = pumpStatuses;

                    responseDeviceStatus.Content = content;
                    
                    try
                    {
                        //Send the response
                        string json = JsonConvert.SerializeObject(responseDeviceStatus);
                        String toSendJson = "{ \"MOBILE_PAYMENT_RESPONSE\": " + json + " }";
                        Log.Socket.Info($"WEAT - Send the next DEVICE STATUS ON EVENT response1: {toSendJson}");

                        SendJSONToWEAT(toSendJson);
                        
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Error($"WEAT - Exception at sending ON EVENT response: {ex.Message}");
                    }

                    //Go through the verification process
                    if (pumpStatuses != null && pumpStatuses.Any() && pumpStatuses[0].pumpStatus == "BUSY" || pumpStatuses[0].pumpStatus == "FREE")
                    {
                        // BUSY or FREE means the fueling is not finished, so
                        // CheckTransactionStatus keeps polling and reporting until the fueling
                        // completes, aborts or the pump is stopped. It runs unawaited.
                        CheckTransactionStatus(pumpNo, siteId, responseModel.sessionId, responseModel.requestId).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    Log.Socket.Error($"WEAT - Error at deserialization of Device Status Request ON EVENT {e.Message}");
                }
            }
            else if (conditionType == "STOP")
            {
                // STOP asks for a final pump state. The reply is built from the WEAT active
                // transaction for the pump and from the transaction matched by session id, and a
                // finished fueling triggers the payment settlement.
                response = WEATRequestMessageAdaption(response);
                response = response.Replace("}}}}", "}}}");

                List<WEATDeviceStatusPumpStatus> pumpStatuses = new List<WEATDeviceStatusPumpStatus>();
                
                try
                {
                    //Deserialize the response and obtain the pump number and station
                    WEATDeviceStatusOnEventRequestModel responseModel = JsonConvert.DeserializeObject<WEATDeviceStatusOnEventRequestModel>(response);

                    WEATDeviceStatusResponseModel responseDeviceStatus = new WEATDeviceStatusResponseModel();
                    responseDeviceStatus.requestType = "DEVICE-STATUS";
                    responseDeviceStatus.version = GeneralSettings.WEATVersion;
                    responseDeviceStatus.sender = GeneralSettings.WEATSender;
                    responseDeviceStatus.requestId = responseModel.requestId;
                    responseDeviceStatus.sessionId = responseModel.sessionId;
                    responseDeviceStatus.siteId = responseModel.siteId;
                    responseDeviceStatus.overallResult = "SUCCESS";

                    var pumpNumber = responseModel.Content.PumpStatus.pumpNumber;
                    string testCardAcc = db.Stations.FirstOrDefault(s => s.WEATStationID == _cardAcceptorID).CardAcceptorID;
                    int pumpNb = int.Parse(responseModel.Content.PumpStatus.pumpNumber);
                    // Unlike ON-EVENT, the active transaction must belong to ThirdParty WEAT; the
                    // transaction itself is found by the session id in the request.
                    var activeTransaction = db.TransactionActiveStatus.Where(t => t.PumpNumber == pumpNb && t.CardAcceptorID == testCardAcc && t.ThirdParty == "WEAT").FirstOrDefault();
                    var transaction = db.Transactions.Where(t => t.WEATSessionID == responseModel.sessionId).FirstOrDefault();
                    // First STOP for a pump whose fueling is done: the reply is LOCKED and the
                    // pump is remembered in stopList. If no settlement has been sent for the pump
                    // and the transaction's flag is not set, the flag is set and the settlement
                    // starts. A second STOP for the same pump skips this branch, because the pump
                    // is already in stopList.
                    if (!stopList.Contains(pumpNumber) &&
                        ((activeTransaction != null && (activeTransaction.Status == TransactionStatusEnum.COMPLETED.ToString() || activeTransaction.Status == TransactionStatusEnum.RECEIPT_RECEIVED.ToString())) ||
                        (transaction != null && transaction.Status == "SUCCEEDED")))
                    {
                        if(transaction != null)
                        {
                            WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                            weatPumpModel.pumpNumber = transaction.PumpNumber.ToString();
                            weatPumpModel.pumpStatus = "LOCKED";
                            weatPumpModel.mode = "OUTDOOR";

                            pumpStatuses.Add(weatPumpModel);

                            Log.Socket.Info($"WEAT - STOP Locked {weatPumpModel.pumpNumber} session id {responseDeviceStatus.sessionId} active transaction status {activeTransaction?.Status}");

                            if (!stopList.Contains(pumpNumber))
                            {
                                stopList.Add(pumpNumber);
                            }

                            if (!paymentSettlementList.Contains(pumpNumber))
                            {
                                // The nullable flag is set and saved before the settlement starts.
                                // This branch sends only while the flag is false or null, and
                                // PaymentSettlementOnTimedEvent resets it to false when it
                                // retries.
                                if (false == transaction.WEATPaymentSettlement || null == transaction.WEATPaymentSettlement)
                                {
                                    transaction.WEATPaymentSettlement = true;
                                    try
                                    {
                                        db.SaveChanges();
                                    }
                                    catch(Exception e)
                                    {
                                        Log.Socket.Error($"WEAT - Error at saving the weatpaymentfield {transaction.WEATSessionID} {e.Message}");
                                    }

                                    Log.Socket.Info($"WEAT - Call WEATPaymentSettlement 1 {weatPumpModel.pumpNumber} session id {responseDeviceStatus.sessionId}");

                                    // Unawaited. WEATPaymentSettlement polls every 2 seconds until
                                    // the transaction has SUCCEEDED, then adds the pump to
                                    // paymentSettlementList and, when it builds a sale item,
                                    // removes the pump from stopList.
                                    WEATPaymentSettlement(transaction.Guid).ConfigureAwait(false);
                                }
                            }
                        }
                        else
                        {
                            // When no transaction matches, the reply still goes out, but its pump
                            // list is empty.
                            Log.Socket.Error($"WEAT - The transaction searched by SessionId {responseModel.sessionId} is null");
                        }
                    }
                    else if (activeTransaction?.Status == TransactionStatusEnum.ABORTED.ToString())
                    {
                        WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                        weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();
                        weatPumpModel.pumpStatus = "CANCELED";
                        weatPumpModel.mode = "OUTDOOR";

                        pumpStatuses.Add(weatPumpModel);
                    }
                    else if(activeTransaction?.Status == TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE.ToString() ||
                        activeTransaction?.Status == TransactionStatusEnum.PUMP_RESERVED.ToString() ||
                        activeTransaction?.Status == TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString())
                        {
                            WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                            weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();
                            weatPumpModel.pumpStatus = "FREE";
                            weatPumpModel.mode = "OUTDOOR";

                            pumpStatuses.Add(weatPumpModel);
                        }
                        else if (activeTransaction == null && transaction?.Status != "SUCCEEDED")
                        {
                            // No active transaction and no SUCCEEDED transaction: the pump is
                            // reported as CANCELED under the number given in the request.
                            WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                            weatPumpModel.pumpNumber = pumpNumber;
                            weatPumpModel.pumpStatus = "CANCELED";
                            weatPumpModel.mode = "OUTDOOR";

                            pumpStatuses.Add(weatPumpModel);
                        }
                        else
                        {
                            // Remaining cases, such as a fueling still in progress: the reply is
                            // LOCKED only when the pump was already stopped and the transaction
                            // has SUCCEEDED. Otherwise it is BUSY, and a CheckTransactionStatus
                            // poll starts that keeps reporting.
                            WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                            weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();

                            if (stopList.Contains(pumpNumber) && transaction != null && transaction.Status == "SUCCEEDED")
                            {
                                weatPumpModel.pumpStatus = "LOCKED";
                            }
                            else
                            {
                                weatPumpModel.pumpStatus = "BUSY";
                                Log.Socket.Info($"WEAT - Special case {responseModel.sessionId}");
                                CheckTransactionStatus(pumpNb, responseModel.siteId, responseModel.sessionId, responseModel.requestId).ConfigureAwait(false);
                            }

                            weatPumpModel.mode = "OUTDOOR";

                            pumpStatuses.Add(weatPumpModel);
                        }

                    // Every STOP that gets this far records the pump, which changes how
                    // CheckTransactionStatus loops and how the next STOP for this pump is
                    // answered. WEATReservePump and WEATPaymentSettlement remove the pump again.
                    if (!stopList.Contains(pumpNumber))
                        {
                            stopList.Add(pumpNumber);
                        }

                    WEATDeviceStatusContent content = new WEATDeviceStatusContent();
                    content.PumpStatus = pumpStatuses;

                    responseDeviceStatus.Content = content;

                    try
                    {
                        //Send the response
                        string json = JsonConvert.SerializeObject(responseDeviceStatus);
                        String toSendJson = "{ \"MOBILE_PAYMENT_RESPONSE\": " + json + " }";
                        Log.Socket.Info($"WEAT - Send the next DEVICE STATUS ON STOP response: {toSendJson}");

                        SendJSONToWEAT(toSendJson);
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Error($"WEAT - Exception at sending ON EVENT response: {ex.Message}");
                    }
                    
                }
                catch (Exception e)
                {
                    Log.Socket.Error($"WEAT - Error at processing STOP Device Status message: {e.Message}");
                }
            }
        }


        /// <summary>
        /// Method that verifies the active transaction status before sending the response for the on event device status response
        /// </summary>
        /// <param name="pumpNumber">The pump number</param>
        /// <param name="siteId">The site id</param>
        /// <param name="sessionId">The session id</param>
        /// <param name="requestId">teh request id</param>
        public async Task CheckTransactionStatus(int pumpNumber, string siteId, string sessionId, string requestId)
        {
            // Polls the WEAT active transaction for one pump every 10 seconds and sends
            // DEVICE-STATUS updates under the same request and session ids until the fueling ends.
            // It then sends a final LOCKED, CANCELED, FREE or BUSY, and may start the payment
            // settlement. Both the ON-EVENT and the STOP handlers start it unawaited, so more than
            // one poll for the same pump can run at once.
            MPPAEntities db = new MPPAEntities();
            //Create response to send
            WEATDeviceStatusResponseModel responseDeviceStatus = new WEATDeviceStatusResponseModel();
            responseDeviceStatus.requestType = "DEVICE-STATUS";
            responseDeviceStatus.version = GeneralSettings.WEATVersion;
            responseDeviceStatus.sender = GeneralSettings.WEATSender;
            responseDeviceStatus.requestId = requestId;
            responseDeviceStatus.sessionId = sessionId;
            responseDeviceStatus.siteId = siteId;
            responseDeviceStatus.overallResult = "SUCCESS";

            string testCardAcc = db.Stations.FirstOrDefault(s => s.WEATStationID == _cardAcceptorID).CardAcceptorID;
            // Filters on ThirdParty WEAT, as STOP does. When no such row exists, the method skips
            // polling and goes to the final else, which reports LOCKED.
            var activeTransaction = db.TransactionActiveStatus.Where(t => t.PumpNumber == pumpNumber && t.CardAcceptorID == testCardAcc && t.ThirdParty == "WEAT")
                                                                              .FirstOrDefault();

            if (activeTransaction != null)
            {
                string status = activeTransaction.Status;
                // Polling continues while the status is not COMPLETED, RECEIPT_RECEIVED or
                // ABORTED, and either the pump has not been stopped or the fueling is actively
                // running. For example, once STOP has put the pump in stopList, a status of
                // WAITING_FOR_POST_PAYMENT ends the loop, while STARTED, TRIGGER_PULLED or
                // IN_PROGRESS keeps it going.
                while (status != TransactionStatusEnum.COMPLETED.ToString() &&
                    status != TransactionStatusEnum.RECEIPT_RECEIVED.ToString() &&
                    status != TransactionStatusEnum.ABORTED.ToString() &&
                    (!stopList.Contains(activeTransaction.PumpNumber.ToString()) ||
                    status == TransactionStatusEnum.TRIGGER_PULLED.ToString() ||
                    status == TransactionStatusEnum.STARTED.ToString() ||
                    status == "IN_PROGRESS"))
                {
                    db = new MPPAEntities();

                    List<WEATDeviceStatusPumpStatus> pumpStatuses = new List<WEATDeviceStatusPumpStatus>();

                    //Verify if the current status is not RESERVED or REQUESTED
                    if (activeTransaction.Status != TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE.ToString() &&
                    activeTransaction.Status != TransactionStatusEnum.PUMP_RESERVED.ToString() &&
                    activeTransaction.Status != TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString() )
                    {
                        // BUSY is sent again on every pass, except while the transaction is still
                        // in a reservation or mobile-authorization stage; in that case nothing is
                        // sent for the pass.
                        WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                        weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();
                        weatPumpModel.pumpStatus = "BUSY";
                        weatPumpModel.mode = "OUTDOOR";

                        pumpStatuses.Add(weatPumpModel);

                        try
                        {
                            WEATDeviceStatusContent content = new WEATDeviceStatusContent();
                            content.PumpStatus = pumpStatuses;

                            responseDeviceStatus.Content = content;

                            //Send the response
                            string json = JsonConvert.SerializeObject(responseDeviceStatus);
                            String toSendJson = "{ \"MOBILE_PAYMENT_RESPONSE\": " + json + " }";
                            Log.Socket.Info($"WEAT - Send the next DEVICE STATUS ON EVENT response2: {toSendJson}");

                            SendJSONToWEAT(toSendJson);
                        }
                        catch (Exception ex)
                        {
                            Log.Socket.Error($"WEAT - Exception at sending the Device Status Busy: {ex.Message}");
                        }
                    }

                    // Ten-second poll interval. The loop has no limit on the number of passes, so
                    // it ends only through a status change, a stop, or the row disappearing.
                    await Task.Delay(10000);

                    // Re-read through the context created at the top of this pass, which has not
                    // yet loaded this row, so the status reflects the database after the wait.
                    activeTransaction = db.TransactionActiveStatus.Where(t => t.PumpNumber == pumpNumber && t.CardAcceptorID == testCardAcc && t.ThirdParty == "WEAT").FirstOrDefault();

                    

                    if (activeTransaction != null)
                    {
                        status = activeTransaction.Status;
                    }
                    else
                    {
                        // The row is gone: CANCELED is added to this pass's list, which already
                        // holds a BUSY entry if one was sent above, and polling stops.
                        WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                        weatPumpModel.pumpNumber = pumpNumber.ToString();
                        weatPumpModel.pumpStatus = "CANCELED";
                        weatPumpModel.mode = "OUTDOOR";

                        pumpStatuses.Add(weatPumpModel);

                        try
                        {
                            WEATDeviceStatusContent content = new WEATDeviceStatusContent();
                            content.PumpStatus = pumpStatuses;

                            responseDeviceStatus.Content = content;

                            //Send the response
                            string json = JsonConvert.SerializeObject(responseDeviceStatus);
                            String toSendJson = "{ \"MOBILE_PAYMENT_RESPONSE\": " + json + " }";
                            Log.Socket.Info($"WEAT - Send the next DEVICE STATUS ON EVENT response: {toSendJson}");

                            SendJSONToWEAT(toSendJson);
                        }
                        catch (Exception ex)
                        {
                            Log.Socket.Error($"WEAT - Exception at sending the Device Status Busy: {ex.Message}");
                        }

                        break;
                    }
                }

                // A final re-read after the loop decides the closing message: a completed fueling
                // gets LOCKED and a settlement, and a stopped pump gets its final state. A pump
                // that is neither completed nor stopped gets no closing message here.
                activeTransaction = db.TransactionActiveStatus.Where(t => t.PumpNumber == pumpNumber && t.CardAcceptorID == testCardAcc && t.ThirdParty == "WEAT").FirstOrDefault();

                if (activeTransaction != null && (activeTransaction.Status == TransactionStatusEnum.COMPLETED.ToString() || activeTransaction.Status == TransactionStatusEnum.RECEIPT_RECEIVED.ToString()))
                {
                    List<WEATDeviceStatusPumpStatus> pumpStatuses = new List<WEATDeviceStatusPumpStatus>();

                    var transaction = db.Transactions.Find((Guid)activeTransaction.TransactionGuid);
                    if (transaction != null)
                    {
                        WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                        weatPumpModel.pumpNumber = transaction.PumpNumber.ToString();
                        weatPumpModel.pumpStatus = "LOCKED";
                        weatPumpModel.mode = "OUTDOOR";

                        pumpStatuses.Add(weatPumpModel);

                        try
                        {
                            WEATDeviceStatusContent content = new WEATDeviceStatusContent();
                            content.PumpStatus = pumpStatuses;

                            responseDeviceStatus.Content = content;

                            //Send the response
                            string json = JsonConvert.SerializeObject(responseDeviceStatus);
                            String toSendJson = "{ \"MOBILE_PAYMENT_RESPONSE\": " + json + " }";
                            Log.Socket.Info($"WEAT - Send the next DEVICE STATUS ON EVENT Completed response: {toSendJson}");

                            SendJSONToWEAT(toSendJson);

                            //Send payment settlement just if was not sent before
                            if(!paymentSettlementList.Contains(pumpNumber.ToString()))
                            {
                                // A settlement is started only when the pump is not yet in
                                // paymentSettlementList, which WEATPaymentSettlement fills and
                                // WEATReservePump clears; the persisted flag is set first.
                                transaction.WEATPaymentSettlement = true;
                                try
                                {
                                    db.SaveChanges();
                                }
                                catch (Exception e)
                                {
                                    Log.Socket.Error($"WEAT - Error at saving the weatpaymentfield {transaction.WEATSessionID} {e.Message}");
                                }

                                Log.Socket.Info($"WEAT - Call WEATPaymentSettlement 2 for pump number {weatPumpModel.pumpNumber} session id {responseDeviceStatus.sessionId}");
                                WEATPaymentSettlement(transaction.Guid).ConfigureAwait(false);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Socket.Error($"WEAT - Exception at sending the Device Status Busy: {ex.Message}");
                        }

                    }
                }
                else if(stopList.Contains(pumpNumber.ToString()))
                {
                    Log.Socket.Info($"WEAT - Stop List contains the pumpNumber {pumpNumber}");

                    List<WEATDeviceStatusPumpStatus> pumpStatuses = new List<WEATDeviceStatusPumpStatus>();
                    // The pump leaves stopList here, so a later poll or STOP for it starts from
                    // the unstopped state.
                    stopList.Remove(pumpNumber.ToString());
                    // Same mapping as ON-EVENT: no row or an aborted one gives CANCELED,
                    // reservation stages give FREE, completed or receipt-received gives LOCKED
                    // when the transaction exists, and anything else gives BUSY. A completed row
                    // whose transaction is not found adds no entry.
                    if (activeTransaction == null || activeTransaction.Status == TransactionStatusEnum.ABORTED.ToString())
                    {
                        WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                        weatPumpModel.pumpNumber = pumpNumber.ToString();
                        weatPumpModel.pumpStatus = "CANCELED";
                        weatPumpModel.mode = "OUTDOOR";

                        pumpStatuses.Add(weatPumpModel);
                    }
                    else if (activeTransaction.Status == TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE.ToString() || 
                        activeTransaction.Status == TransactionStatusEnum.PUMP_RESERVED.ToString() ||
                        activeTransaction.Status == TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString())
                        {
                            WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                            weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();
                            weatPumpModel.pumpStatus = "FREE";
                            weatPumpModel.mode = "OUTDOOR";

                            pumpStatuses.Add(weatPumpModel);
                        }
                        else if (activeTransaction != null && 
                       (activeTransaction.Status == TransactionStatusEnum.COMPLETED.ToString() ||
                        activeTransaction.Status == TransactionStatusEnum.RECEIPT_RECEIVED.ToString()))
                        {
                            var transaction = db.Transactions.Find((Guid)activeTransaction.TransactionGuid);
                            if (transaction != null)
                            {
                                WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                                weatPumpModel.pumpNumber = transaction.PumpNumber.ToString();
                                weatPumpModel.pumpStatus = "LOCKED";
                                weatPumpModel.mode = "OUTDOOR";

                                pumpStatuses.Add(weatPumpModel);
                            }
                        }
                        else
                        {
                            WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                            weatPumpModel.pumpNumber = activeTransaction.PumpNumber.ToString();
                            weatPumpModel.pumpStatus = "BUSY";
                            weatPumpModel.mode = "OUTDOOR";

                            pumpStatuses.Add(weatPumpModel);
                        }

                    try
                    {
                        WEATDeviceStatusContent content = new WEATDeviceStatusContent();
                        content.PumpStatus = pumpStatuses;

                        responseDeviceStatus.Content = content;

                        //Send the response
                        string json = JsonConvert.SerializeObject(responseDeviceStatus);
                        String toSendJson = "{ \"MOBILE_PAYMENT_RESPONSE\": " + json + " }";
                        Log.Socket.Info($"WEAT - Send the next DEVICE STATUS ON EVENT response: {toSendJson}");

                        SendJSONToWEAT(toSendJson);
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Error($"WEAT - Exception at sending the Device Status: {ex.Message}");
                    }
                }
            }
            else
            {
                // No WEAT active transaction existed for the pump at the start, so the pump is
                // taken off stopList and reported as LOCKED.
                List<WEATDeviceStatusPumpStatus> pumpStatuses = new List<WEATDeviceStatusPumpStatus>();

                stopList.Remove(pumpNumber.ToString());

                WEATDeviceStatusPumpStatus weatPumpModel = new WEATDeviceStatusPumpStatus();
                weatPumpModel.pumpNumber = pumpNumber.ToString();
                weatPumpModel.pumpStatus = "LOCKED";
                weatPumpModel.mode = "OUTDOOR";

                pumpStatuses.Add(weatPumpModel);
                try
                {
                    WEATDeviceStatusContent content = new WEATDeviceStatusContent();
                    content.PumpStatus = pumpStatuses;

                    responseDeviceStatus.Content = content;

                    //Send the response
                    string json = JsonConvert.SerializeObject(responseDeviceStatus);
                    String toSendJson = "{ \"MOBILE_PAYMENT_RESPONSE\": " + json + " }";
                    Log.Socket.Info($"WEAT - Send the next DEVICE STATUS ON EVENT response: {toSendJson}");

                    SendJSONToWEAT(toSendJson);
                    
                }
                catch (Exception ex)
                {
                    Log.Socket.Error($"WEAT - Exception at sending the Device Status Busy: {ex.Message}");
                }
            }
        }
        /// <summary>
        /// Method that sends the payment settlement response
        /// </summary>
        /// <param name="transactionGuid"> Transaction identifier to be used in payment settlement </param>
        public async Task WEATPaymentSettlement(Guid transactionGuid)
        {
            try
            {
                // Waits until the transaction has SUCCEEDED, then builds a PAYMENT-SETTLEMENT with
                // the total, one fuel sale item and the payment token. It stores the message for
                // resending after a reconnect, registers a retry timer for its session and sends
                // it. It returns without sending when the transaction is not found, or is removed
                // or aborted while waiting.
                Log.Socket.Info($"WEAT - Inside Payment settlement for transaction with Guid = {transactionGuid}");

                MPPAEntities db = new MPPAEntities();

                var transaction = db.Transactions.Where(t => t.Guid == transactionGuid).FirstOrDefault();

                var activeTransaction = db.TransactionActiveStatus.FirstOrDefault(t => t.TransactionGuid == transactionGuid);

                if (transaction == null)
                {
                    Log.Socket.Error($"WEAT - The transaction with Guid {transactionGuid} was not found");
                }

                //Verify the transaction at every 2 seconds, until it succeeded or ended without payment
                else if (transaction != null)
                {
                    // Checks every 2 seconds with Thread.Sleep, which holds a thread for the whole
                    // wait. There is no limit, so a transaction that stays in another state keeps
                    // this loop running.
                    while (transaction.Status != "SUCCEEDED")
                    {
                        System.Threading.Thread.Sleep(2000);
                        
                        db = new MPPAEntities();
                        transaction = db.Transactions.Where(t => t.Guid == transactionGuid).FirstOrDefault();
                        if (transaction == null || transaction.Status == TransactionStatusEnum.ABORTED.ToString())
                        {
                            Log.Socket.Error($"WEAT - The transaction with Guid {transactionGuid} was aborted or removed: no payment settlement is sent");
                            return;
                        }
                    }

                    WEATPaymentSettlementRequestModel paymentSettlement = new WEATPaymentSettlementRequestModel();
                    paymentSettlement.requestType = "PAYMENT-SETTLEMENT";
                    paymentSettlement.version = GeneralSettings.WEATVersion;
                    paymentSettlement.sender = GeneralSettings.WEATSender;
                    paymentSettlement.requestId = System.Guid.NewGuid().ToString();
                    paymentSettlement.sessionId = transaction.WEATSessionID;
                    DateTimeOffset currentDate = new DateTimeOffset(DateTime.UtcNow);
                    string dateFormat = GeneralSettings.WEATTimeFormat;
                    paymentSettlement.timeStamp = (currentDate.ToString(dateFormat));
                    paymentSettlement.siteId = _cardAcceptorID;

                    WEATPaymentSettlementContentModel content = new WEATPaymentSettlementContentModel();
                    WEATPaymentSettlementCardValuesModel cardValues = new WEATPaymentSettlementCardValuesModel();
                    cardValues.paymentToken = transaction.PaymentToken;
                    content.CardValues = cardValues;

                    WEATPaymentSettlementTotalAmountModel totalAmount = new WEATPaymentSettlementTotalAmountModel();
                    // The amount is formatted with two decimals in the current culture and then
                    // put into dot form: 12.5 under de-DE gives "12,50", which becomes "12.50". A
                    // null TotalAmount throws on .Value, and the exception ends in the catch at
                    // the bottom.
                    totalAmount.amount = WEATConvertionToDotDecimal(transaction.TotalAmount.Value.ToString("0.00"));
                    totalAmount.currency = transaction.Currency;
                    totalAmount.fiscalReceipt = transaction.WEATFiscalReceipt.ToString();

                    content.TotalAmount = totalAmount;

                    //Sale item only when the amount is more than 0
                    if (transaction.TotalAmount >= 0)
                    {
                        // Zero counts: a sale item is added whenever TotalAmount is zero or more.
                        List<WEATPaymentSettlementSaleItemModel> siteItemList = new List<WEATPaymentSettlementSaleItemModel>();

                        WEATPaymentSettlementSaleItemModel siteItem = new WEATPaymentSettlementSaleItemModel();

                        // The WEAT product code is used when it is set, and the general
                        // ProductCode when it is null; digit runs are padded to three digits, as
                        // in site information.
                        string productCodeUpdated = Regex.Replace(transaction.WEATProductCode != null ? transaction.WEATProductCode : transaction.ProductCode, @"\d+", me => int.Parse(me.Value).ToString("000"));

                        // itemId is fixed at F001, and the transaction Guid serves as the fueling
                        // index.
                        siteItem.itemId = "F001";
                        siteItem.pumpNumber = transaction.PumpNumber.ToString();
                        siteItem.indexOfFuelingProcess = transaction.Guid.ToString();
                        siteItem.goodsGroupCode = productCodeUpdated;
                        siteItem.amount = WEATConvertionToDotDecimal(transaction.TotalAmount.Value.ToString("0.00"));
                        switch (transaction.ProductUnitMeasure)
                        {
                            case "LTR":
                                siteItem.unitOfMeasure = "LT";
                                break;
                            case "KGM":
                                siteItem.unitOfMeasure = "KG";
                                break;
                            case "EA":
                                siteItem.unitOfMeasure = "PC";
                                break;
                            default:
                                siteItem.unitOfMeasure = transaction.ProductUnitMeasure;
                                break;
                        }
                        siteItem.unitPrice = WEATConvertionToDotDecimal(transaction.ProductUnitPrice.ToString());
                        // Quantity is the total divided by the unit price, formatted to two
                        // decimals and put into dot form; for example, 50.00 / 1.659 gives
                        // "30.14". A null or zero price yields "0", which the converter pads to
                        // "0.00".
                        siteItem.quantity = WEATConvertionToDotDecimal(((transaction.TotalAmount != null && transaction.ProductUnitPrice != null && transaction.ProductUnitPrice != 0) ? (transaction.TotalAmount.Value / transaction.ProductUnitPrice.Value).ToString("0.00") : 0.ToString()));

                        Product product = new Product();
                        // The product description comes from the pump's linked products: the first
                        // linked product whose ProductCode equals the transaction's is used. With
                        // no pump or no match, the empty Product leaves the description as "-".
                        var pump = db.Pumps.Where(p => p.TerminalGuid == transaction.TerminalGuid && p.PumpNumber == transaction.PumpNumber).FirstOrDefault();

                        if (pump != null)
                        {
                            var prodlink = db.ProductPumpLinks.Where(l => l.PumpGuid == pump.Guid);

                            foreach (ProductPumpLink prod in prodlink)
                            {
                                var productLink = db.Products.AsQueryable().Where(p => p.Guid == prod.ProductGuid).FirstOrDefault();

                                if (productLink.ProductCode == transaction.ProductCode)
                                {
                                    product = productLink;
                                    break;
                                }
                            }
                        }

                        siteItem.goodsGroupClearText = product.WEATProductInfo != null ? product.WEATProductInfo : "-";

                        siteItemList.Add(siteItem);

                        content.SaleItem = siteItemList;

                        //Once the payment settlement has been sent delete the pump from the Stop list
                        stopList.Remove(transaction.PumpNumber.ToString());

                    }


                    paymentSettlement.Content = content;

                    string json = JsonConvert.SerializeObject(paymentSettlement);

                    String toSendJson = "{ \"MOBILE_PAYMENT_REQUEST\": " + json + " }";

                    //Persist the payment settlement in DB
                    WEATPaymentSettlement wEATPaymentSettlementTOSave = new WEATPaymentSettlement();
                    // The stored row keeps the exact JSON that is sent, which
                    // ToSendPaymentSettlements resends after a reconnect. The acknowledgement
                    // branch in Connect deletes the row.
                    wEATPaymentSettlementTOSave.Guid = Guid.NewGuid();
                    wEATPaymentSettlementTOSave.WEATCardAcceptorId = _cardAcceptorID;
                    wEATPaymentSettlementTOSave.WEATSessionId = transaction.WEATSessionID;
                    wEATPaymentSettlementTOSave.WEATJsonPS = toSendJson;

                    try
                    {
                        // At most one row per site and session is stored. A rebuild by the retry
                        // handler finds the existing row and adds no other, so the JSON stored
                        // first is kept.
                        var existingPaymentSettlement = db.WEATPaymentSettlements.FirstOrDefault(ps => ps.WEATCardAcceptorId == _cardAcceptorID && ps.WEATSessionId == transaction.WEATSessionID);
                        if(existingPaymentSettlement == null)
                        {
                            db.WEATPaymentSettlements.Add(wEATPaymentSettlementTOSave);
                            db.SaveChanges();
                        }
                        
                    }
                    catch(Exception e)
                    {
                        Log.Socket.Error($"Error saving the payment settlement in the database " + toSendJson);
                    }

                    if (!paymentSettlementList.Contains(transaction.PumpNumber.ToString()))
                    {
                        // A pump in this list makes CheckTransactionStatus and the STOP handler
                        // skip starting another settlement. A transaction without a pump number is
                        // recorded as an empty string.
                        paymentSettlementList.Add(transaction.PumpNumber.HasValue ? transaction.PumpNumber.ToString() : "");
                    }

                    //Instantiate the time fo retries for payment settlement
                    //Should be done here because if we do it after the Payment Settlement send then if the response is received faster than the time to instantiate the response will 
                    //not be found in the dictionary resulting in a lot of retries
                    System.Timers.Timer timerToAdd = new System.Timers.Timer();

                    // One timer per session: a rebuild from PaymentSettlementOnTimedEvent finds
                    // its session already present and reuses the running timer, which keeps the
                    // retry count going.
                    if (!paymentSettlementSessionTimer.ContainsValue(transaction.WEATSessionID))
                    {
                        timerToAdd.Interval = GeneralSettings.WEATRetryPaymentSettlementIntervalMillisecond;
                        timerToAdd.Elapsed += PaymentSettlementOnTimedEvent;
                        paymentSettlementSessionTimer.Add(timerToAdd, transaction.WEATSessionID);

                        Log.Socket.Info($"WEAT - Started the PaymentSettlement Timer because the filling is completed for sessionId {transaction.WEATSessionID}");

                        timerToAdd.Start();
                    }

                    Log.Socket.Info($"WEAT - Send the next Payment Settlement response: {toSendJson}");
                    SendJSONToWEAT(toSendJson);
                }
            }
            catch (Exception e)
            {
                // Any failure while building, storing or sending is only logged. No timer is
                // registered if the failure happens before that step.
                Log.Socket.Error("WEAT - Error in Payment Settlement: " + e.Message);
            }

        }

        /// <summary>
        /// Method for reserving a pump
        /// </summary>
        /// <param name="reservePumpRequestModel"></param>
        public async Task WEATReservePump(WEATReservePumpRequestModel reservePumpRequestModel)
        {
            // Handles a RESERVE-PUMP request: it reserves the pump through MPPAServices, then
            // authorizes the card, and answers either SUCCESS with the pump FREE or FAILURE with
            // an action code. Both service calls run on the thread pool and are waited on
            // synchronously, so this handler blocks one thread until they return.
            db = new MPPAEntities();

            // A new reservation starts a new fueling on the pump, so the pump's stop and
            // settlement markers are cleared first; both markers change how later device-status
            // requests and settlements for the pump are handled.
            stopList.Remove(reservePumpRequestModel.Content.unlockPumpNumber);
            paymentSettlementList.Remove(reservePumpRequestModel.Content.unlockPumpNumber);

            __lastCheckDeviceStatus = string.Empty;

            //Authorize the sale - send also the card values only
            MPPAServices mppaServices = new MPPAServices();
            var cardAcceptorReserve = db.Stations.FirstOrDefault(s => s.WEATStationID == _cardAcceptorID).CardAcceptorID;

            WEATReservePumpResponseModel reservePumpResponseModel = new WEATReservePumpResponseModel();
            // int.Parse on unlockPumpNumber throws for a non-numeric pump number; the exception
            // faults this unawaited task, and no reply is sent.
            var reservePumpCall = Task.Run(() => mppaServices.WEATReservePump(cardAcceptorReserve, reservePumpRequestModel.sessionId, int.Parse(reservePumpRequestModel.Content.unlockPumpNumber), reservePumpRequestModel.Content.CardValues, "WEAT", reservePumpRequestModel.Content.TotalAmount));
            reservePumpCall.Wait();

            if (reservePumpCall.Result.Status == ResponseStatusEnum.success)
            {
                //In case of Reserve Pump success send the Authorized Card message
                string newTotalAmount = reservePumpRequestModel.Content.TotalAmount.amount.Replace(".", ",");
                // The amount is rewritten with a decimal comma before authorization, so "25.00"
                // becomes "25,00". The change is made on the request model itself.
                reservePumpRequestModel.Content.TotalAmount.amount = newTotalAmount;
                var authorizeCardCall = Task.Run(() => mppaServices.WEATAuthorizCard(cardAcceptorReserve, int.Parse(reservePumpRequestModel.Content.unlockPumpNumber), 
                    reservePumpRequestModel.Content.CardValues, reservePumpRequestModel.Content.TotalAmount, reservePumpRequestModel.Content.GoodsGroupRestrictions, "WEAT"));

                authorizeCardCall.Wait();



                if (authorizeCardCall.Result.Status == ResponseStatusEnum.success)
                {

                    reservePumpResponseModel.requestType = "RESERVE-PUMP";
                    reservePumpResponseModel.version = GeneralSettings.WEATVersion;
                    reservePumpResponseModel.sender = GeneralSettings.WEATSender;
                    reservePumpResponseModel.requestId = reservePumpRequestModel.requestId;
                    reservePumpResponseModel.sessionId = reservePumpRequestModel.sessionId;
                    reservePumpResponseModel.siteId = reservePumpRequestModel.siteId;
                    reservePumpResponseModel.overallResult = "SUCCESS";
                    reservePumpResponseModel.Content = new WEATReservePumpResponseContentModel() { PumpStatus = new List<WEATPumpStatusModel>() { new WEATPumpStatusModel() { pumpNumber = reservePumpRequestModel.Content.unlockPumpNumber, pumpStatus = "FREE", mode = "OUTDOOR" } } };
                }
                else
                {
                    int actionCode;
                    // Action codes from the services are kept when they parse to a value from 390
                    // through 999, and any other number becomes 909: "100" gives 909, while "502"
                    // stays 502. A code that does not parse leaves actionCode at 0 from TryParse,
                    // and it is sent as "0".
                    if (int.TryParse(authorizeCardCall.Result.Code, out actionCode))
                    {
                        if (actionCode < 390 || actionCode > 999)
                        {
                            Log.Socket.Info($"WEAT - The actionCode received from Reserve PUMP is: {actionCode}");
                            actionCode = 909;
                        }
                    }

                    reservePumpResponseModel.requestType = "RESERVE-PUMP";
                    reservePumpResponseModel.version = GeneralSettings.WEATVersion;
                    reservePumpResponseModel.sender = GeneralSettings.WEATSender;
                    reservePumpResponseModel.requestId = reservePumpRequestModel.requestId;
                    reservePumpResponseModel.sessionId = reservePumpRequestModel.sessionId;
                    reservePumpResponseModel.siteId = reservePumpRequestModel.siteId;
                    reservePumpResponseModel.overallResult = "FAILURE";
                    reservePumpResponseModel.actionCode = actionCode.ToString();
                }
            }
            else
            {
                int actionCode;
                // The same action-code rule applies to a failed reservation, in which case
                // authorization is not attempted.
                if (int.TryParse(reservePumpCall.Result.Code, out actionCode))
                {
                    if(actionCode < 390 || actionCode > 999)
                    {
                        Log.Socket.Info($"WEAT - The actionCode received from Reserve PUMP is: {actionCode}");
                        actionCode = 909;
                    }
                }
                
                reservePumpResponseModel.requestType = "RESERVE-PUMP";
                reservePumpResponseModel.version = GeneralSettings.WEATVersion;
                reservePumpResponseModel.sender = GeneralSettings.WEATSender;
                reservePumpResponseModel.requestId = reservePumpRequestModel.requestId;
                reservePumpResponseModel.sessionId = reservePumpRequestModel.sessionId;
                reservePumpResponseModel.siteId = reservePumpRequestModel.siteId;
                reservePumpResponseModel.overallResult = "FAILURE";
                reservePumpResponseModel.actionCode = actionCode.ToString();
            }

            string jsonModel = JsonConvert.SerializeObject(reservePumpResponseModel);
            string responseJSON = "{ \"MOBILE_PAYMENT_RESPONSE\": " + jsonModel + " }";
            SendJSONToWEAT(responseJSON);
            Log.Socket.Info($"WEAT - Send the next JSON for RESERVE-PUMP response: {responseJSON}");
        }

        /// <summary>
        /// Method that is used to reconcile the fueling process of a station
        /// The requirement specifies that the reconciliation process should be initiated in case at boot, in case a fueling was terminated 
        /// by the server or in case a logon/logoff wasn't responded
        /// </summary>
        public async Task WEATReconciliation(DateTime now)
        {
            // Sends one RECONCILIATION request for the station and arms the reconciliation timer.
            // The timer's handler, WEATReconciliationNoResponse, resends until a RECONCILIATION
            // message stops it. Nothing is sent when the station row is absent.
            db = new MPPAEntities();

            Log.Socket.Info($"WEAT - Starting RECONCILIATION");

            DateTimeOffset currentDate = new DateTimeOffset(DateTime.UtcNow);
            string dateFormat = GeneralSettings.WEATTimeFormat;

            var station = db.Stations.FirstOrDefault(s => s.WEATStationID == _cardAcceptorID);
            if (station != null)
            {
                WEATReconciliationRequestModel reconciliationModel = new WEATReconciliationRequestModel()
                {
                    requestType = "RECONCILIATION",
                    version = GeneralSettings.WEATVersion,
                    sender = GeneralSettings.WEATSender,
                    requestId = System.Guid.NewGuid().ToString(),
                    timeStamp = (currentDate.ToString(dateFormat)),
                    siteId = _cardAcceptorID
                };

                string jsonModel = JsonConvert.SerializeObject(reconciliationModel);
                string responseJSON = "{ \"MOBILE_PAYMENT_REQUEST\": " + jsonModel + " }";

                //Start the timer
                try
                {
                    SendJSONToWEAT(responseJSON);
                    Log.Socket.Info($"WEAT - Send the next JSON for RECONCILIATION request: {responseJSON}");

                    // The backoff exponent starts at 6, so the first wait is 2^6 seconds, which is
                    // 64000 ms, and each arming raises the exponent by one. Once the exponent is
                    // above 13, it resets to 6 and the timer is not started for this request.
                    if (secondsToWaitForReconciliation <= 13)
                    {
                        Log.Socket.Info($"WEAT - Inside the timer for RECONCILIATION for station with CardAcceptorId {station.CardAcceptorID} and weatStationId {_cardAcceptorID}");

                        reconciliationTimer.Interval = (Math.Pow(2, secondsToWaitForReconciliation++) * 1000);
                        reconciliationTimer.Start();
                    }
                    else
                    {
                        secondsToWaitForReconciliation = 6;
                    }
                }
                catch (Exception ex)
                {
                    Log.Socket.Error($"WEAT - Error at reconciliation timer or saving in the database {ex.Message}");
                }

            }

        }

        /// <summary>
        /// Method to DELETE the correct trasnaction for reententa from non succefull reconcliaiton messages in cases when the server got a debaleubt with websocket
        /// where no response was received from the WEAT Server for 6-12-24-48 seconds
        /// </summary>
        /// <param name="source">The timer sender</param>
        /// <param name="e">The event</param>
        public void WEATReconciliationNoResponse(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed handler of the reconciliation timer: each firing resends RECONCILIATION and
            // doubles the wait. Starting from the first wait of 64 seconds, the waits go 128 and
            // 256 seconds and so on, up to 8192 seconds. The firing after that resends once more,
            // stops the timer and resets the exponent to 6.
            Log.Socket.Info($"WEAT - inside WEAT no response reconciliation method for _weatStation: {_cardAcceptorID}");

            db = new MPPAEntities();

            string dateFormat = GeneralSettings.WEATTimeFormat;

            var station = db.Stations.FirstOrDefault(s => s.WEATStationID == _cardAcceptorID);
            //For reconciliation we only need the sessionId and siteId

            DateTimeOffset currentDate = new DateTimeOffset(DateTime.UtcNow);

            if (station != null)
            {
                WEATReconciliationRequestModel reconciliationModel = new WEATReconciliationRequestModel()
                {
                    requestType = "RECONCILIATION",
                    version = GeneralSettings.WEATVersion,
                    sender = GeneralSettings.WEATSender,
                    requestId = System.Guid.NewGuid().ToString(),
                    timeStamp = (currentDate.ToString(dateFormat)),
                    siteId = _cardAcceptorID
                };

                string jsonModel = JsonConvert.SerializeObject(reconciliationModel);
                string responseJSON = "{ \"MOBILE_PAYMENT_REQUEST\": " + jsonModel + " }";

                try
                {
                    SendJSONToWEAT(responseJSON);
                    Log.Socket.Info($"WEAT - Send the following JSON for reconciliation : {responseJSON}");

                    //If reconciliation hasn't been received after 4 retries then stop the timer
                    if (secondsToWaitForReconciliation <= 13)
                    {
                        reconciliationTimer.Interval = Math.Pow(2, secondsToWaitForReconciliation++) * 1000;
                    }
                    
                    else
                    {
                        secondsToWaitForReconciliation = 6;
                        reconciliationTimer.Stop();
                        db.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    Log.Socket.Error($"Error at sending RECONCILIATION at LogIn" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Method that sends the receipt to WEAT when the receipt of the transaction is not completed
        /// after the Payment Settlement message has been sent to WEAT
        /// </summary>
        /// <param name="transactionGuid">The transaction guid to be checked if the receipt is ready to be sent</param>
        /// <param name="paymentSettlementResponseModel">The payment settlement response </param>
        public async Task CheckTransactionReceipt(Guid transactionGuid, WEATPaymentSettlementResponseModel paymentSettlementResponseModel)
        {
            // After a settlement is acknowledged, stores the card and authorisation details from
            // the reply on the transaction. It then waits for the transaction's receipt and sends
            // it as a RECEIPT request, followed by the receipt lines supplied in the reply.
            try
            {
                var db = new MPPAEntities();

                var transaction = db.Transactions.FirstOrDefault(t => t.Guid == transactionGuid);

                if (transaction != null)
                {
                    // If the reply has no Content, CardValues or AuthorisationDetails, this throws
                    // and ends in the outer catch, so no receipt is sent.
                    transaction.WEATApplicationLabel = paymentSettlementResponseModel.Content.CardValues.applicationLabel;
                    transaction.WEATCardNumber = paymentSettlementResponseModel.Content.CardValues.cardNumber;
                    transaction.WEATReceiptNumber = paymentSettlementResponseModel.Content.AuthorisationDetails.receiptNumber;
                    transaction.WEATTerminalId = paymentSettlementResponseModel.Content.AuthorisationDetails.terminalId;
                    transaction.WEATTraceNr = paymentSettlementResponseModel.Content.AuthorisationDetails.traceNumber;
                    transaction.WEATWalletId = paymentSettlementResponseModel.Content.CardValues.walletIdentifier;
                    transaction.WEATWalletName = paymentSettlementResponseModel.Content.CardValues.walletName;

                    try
                    {
                        db.SaveChanges();
                    }
                    catch(Exception e)
                    {
                        Log.Socket.Error($"WEAT - Exception at saving PaymentSettlement details in transaction table : {e.Message}");
                    }

                    db = new MPPAEntities();
                    // Each check reloads the transaction in a fresh context so that a receipt
                    // saved meanwhile becomes visible. The loop checks every 5 seconds with
                    // Thread.Sleep and has no limit.
                    transaction = db.Transactions.FirstOrDefault(t => t.Guid == transactionGuid);
                    //Verify if the transaction has a receipt. If not then wait until the receipt is created then send a message with the reciept
                    while (transaction.Receipt == null)
                    {
                        System.Threading.Thread.Sleep(5000); //Wait five seconds for transaction receipt

                        db = new MPPAEntities();
                        transaction = db.Transactions.FirstOrDefault(t => t.Guid == transactionGuid);
                    }

                    if (transaction.Receipt != null && !string.IsNullOrEmpty(transaction.Receipt))
                    {
                        // The acknowledged session is removed from the list once its receipt is
                        // ready, unless a retry handler has already removed it.
                        if (sessionIdsForReceivedPaymentSettlement.Contains(paymentSettlementResponseModel.sessionId))
                        {
                            sessionIdsForReceivedPaymentSettlement.Remove(paymentSettlementResponseModel.sessionId);
                        }

                        WEATReceiptRequestModel request = new WEATReceiptRequestModel();
                        request.requestType = "RECEIPT";
                        request.version = GeneralSettings.WEATVersion;
                        request.sender = GeneralSettings.WEATSender;
                        request.requestId = System.Guid.NewGuid().ToString();
                        request.siteId = _cardAcceptorID;
                        request.sessionId = transaction.WEATSessionID;
                        DateTimeOffset date = new DateTimeOffset(DateTime.UtcNow);
                        string dateFormat = GeneralSettings.WEATTimeFormat;
                        request.timeStamp = (date.ToString(dateFormat));

                        ReferenceModel reference = new ReferenceModel();
                        reference.paymentToken = transaction.PaymentToken;
                        request.Reference = reference;

                        ReceiptContentModel content = new ReceiptContentModel();

                        CustomerReceiptModel customerReceipt1 = new CustomerReceiptModel();
                        // Receipt lines are sent with a fixed line width of 42 characters, and
                        // each line is left-aligned in normal, single-size text unless it is a QR
                        // line.
                        customerReceipt1.lineWidth = 42;

                        List<TextlineModel> textLines = new List<TextlineModel>();

                        //Split lines of transaction Receipt
                        List<string> receiptLines = new List<string>();
                        // Splitting only on '\n' leaves any '\r' at the end of a line in place.
                        receiptLines = transaction.Receipt.Split(new char[] { '\n' }).ToList();
                        for (int i = 0; i < receiptLines.Count; i++)
                        {
                            TextlineModel textline = new TextlineModel();

                            textline.alignment = "LEFT";
                            textline.charstyle = "NORMAL";
                            textline.height = "SINGLE";
                            textline.width = "SINGLE";

                            //Replace &#x0A; from the string of each line
                            textline.text = receiptLines[i].ToString().Replace("&#x0A;", "");

                            // Lines longer than five characters may be markup. A line starting
                            // with "{QR" becomes a QR entry whose text loses the braces and its
                            // first three characters, so "{QR:abc}" gives "abc". A line starting
                            // with "{FONT" is dropped. Lines of five characters or fewer are
                            // copied as they are.
                            if (textline.text.Length > 5)
                            {
                                if (textline.text.Substring(0, 3) == "{QR")
                                {
                                    textline.alignment = "QR";
                                    string trimmedData = textline.text.TrimStart(new char[] { '{' }).TrimEnd(new char[] { '}' }).Substring(3);
                                    textline.text = trimmedData;
                                    textLines.Add(textline);
                                }
                                else if (textline.text.Substring(0, 5) == "{FONT")
                                {
                                    //Do no add any data just remove the thing if it says FONT
                                }
                                else
                                {
                                    textLines.Add(textline);
                                }
                            }
                            else
                            { 
                                textLines.Add(textline);
                            }
                        }

                        // A fixed heading line separates the station's receipt from the lines that
                        // came in the settlement reply; those lines are appended with only their
                        // alignment and text.
                        TextlineModel line16 = new TextlineModel();

                        line16.alignment = "LEFT";
                        line16.charstyle = "NORMAL";
                        line16.height = "SINGLE";
                        line16.width = "SINGLE";
                        line16.text = "WEAT-Information";

                        textLines.Add(line16);

                        // Requires Content.TransactionReceipt.Textline in the reply; without it
                        // this line throws and the RECEIPT is not sent.
                        foreach (WEATPaymentSettlementTransactionReceiptLineResponseModel receiptWeatLine in paymentSettlementResponseModel.Content.TransactionReceipt.Textline)
                        {
                            TextlineModel textLine = new TextlineModel();

                            textLine.alignment = receiptWeatLine.alignment;
                            textLine.text = receiptWeatLine.text;

                            textLines.Add(textLine);
                        }

                        customerReceipt1.Textline = textLines;
                        content.CustomerReceipt = customerReceipt1;

                        request.Content = content;

                        string json = JsonConvert.SerializeObject(request);

                        String toSendJson = "{ \"MOBILE_PAYMENT_REQUEST\": " + json + " }";

                        Log.Socket.Info($"WEAT - Send the next RECEIPT response: {toSendJson}");

                        SendJSONToWEAT(toSendJson);

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error($"WEAT - Error at Receipt Request: {ex.Message}");
            }
        }

        /// <summary>
        /// This method adds the group codes of the third party that does not exist in the DB
        /// </summary>
        /// <param name="response">The response after log on where we receive the wallets</param>
        public async Task AddNewGroupCode(string response)
        {
            // Imports the payment apps announced in the SITE-INFORMATION reply. Every wallet
            // identifier that has no GroupCodeMappings row, compared case-insensitively, gets a
            // new mapping with GroupCode and ThirdParty set to WEAT and Status false. All new rows
            // are saved in one SaveChanges call, and any error is only logged.
            db = new MPPAEntities();
            try
            {
                //Create a list of added group codes
                var addedGroupCodesPM = new List<string>();

                response = WEATResponseMessageAdaption(response);

                // The site-information reply is unwrapped by cutting each run of two closing
                // braces down to one.
                response = response.Replace("}}", "}");
                
                //Deserialize the object
                WEATSiteInformationResponseModel responseModel = JsonConvert.DeserializeObject<WEATSiteInformationResponseModel>(response);

                if(responseModel != null && responseModel.Content != null)
                {
                    foreach (var wallet in responseModel.Content.SupportedPaymentApps)
                    {
                        var existingGroupCode = db.GroupCodeMappings.Where(g => g.PaymentMethod.ToLower() == wallet.walletIdentifier.ToLower()).FirstOrDefault();

                        // The local list stops one reply from adding the same identifier twice,
                        // because rows added to this context but not yet saved are not returned by
                        // the database query. The list compares case-sensitively, unlike the
                        // database check.
                        if (existingGroupCode == null && !addedGroupCodesPM.Contains(wallet.walletIdentifier))
                        {
                            GroupCodeMapping groupCodeMap = new GroupCodeMapping();
                            groupCodeMap.Guid = Guid.NewGuid();
                            groupCodeMap.PaymentMethod = wallet.walletIdentifier;
                            groupCodeMap.GroupCode = "WEAT";
                            groupCodeMap.Description = wallet.walletName;
                            groupCodeMap.ThirdParty = "WEAT";
                            groupCodeMap.Status = false;

                            db.GroupCodeMappings.Add(groupCodeMap);
                            addedGroupCodesPM.Add(wallet.walletIdentifier);
                        }
                    }
                    db.SaveChanges();
                }
                
            }
            catch(Exception)
            {
                Log.Socket.Error("WEAT - Error at adding the group code mapping");
            }
            
        }

        /// <summary>
        /// Method that closes the connection to websocket if the station still has the mandator function but the mandator function for the station has been disabled
        /// </summary>
        public async Task WEATLogOffNoFunctionPermission()
        {
            // Sends LOGOFF at once, without the check for logged-in terminals that WEATLogOff
            // makes. The socket closes when Connect's loop sees the LOGOFF SUCCESS reply.
            Log.Socket.Info($"WEAT - LogOFF with cardAcceptorId: {_cardAcceptorID} because then mandator doesn't have anymore the permission to use the WEAT 3rd party");
            
            DateTimeOffset currentDate = new DateTimeOffset(DateTime.UtcNow);
            string dateFormat = GeneralSettings.WEATTimeFormat;
            string requestDate = currentDate.ToString(dateFormat);

            WEATLogOffRequestModel requestModel = new WEATLogOffRequestModel()
            {
                requestType = "LOGOFF",
                version = GeneralSettings.WEATVersion,
                sender = GeneralSettings.WEATSender,
                requestId = System.Guid.NewGuid().ToString(),
                timeStamp = requestDate,
                siteId = _cardAcceptorID
            };

            string jsonModel = JsonConvert.SerializeObject(requestModel);
            string requestJson = "{ \"MOBILE_PAYMENT_REQUEST\": " + jsonModel + " }";

            SendJSONToWEAT(requestJson);
            Log.Socket.Info($"WEAT - Send the next JSON for LogOFF request: {requestJson}");
        }
        #endregion
    }

}
