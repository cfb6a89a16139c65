using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models.HuthModels;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Web socket client of the HUTH forecourt controller (GeneralSettings.HuthWebSocketUri).
    /// The session is opened with the TS number and the authentication token; the answers of the controller
    /// complete the waiting HuthRequest of the user (or TS number for a third party) and pump that opened the session or paid
    /// </summary>
    public class HuthWebSocket
    {
        /// <summary>
        /// The session of each TS number
        /// </summary>
        private static ConcurrentDictionary<string, HuthWebSocket> _sessions = new ConcurrentDictionary<string, HuthWebSocket>();

        /// <summary>
        /// The web socket of the session to the forecourt controller
        /// </summary>
        private ClientWebSocket webSocket;

        /// <summary>
        /// The user, pump and third party of the current request (each call its own; the session's messages see those of the call that opened it)
        /// </summary>
        private static AsyncLocal<string> _user = new AsyncLocal<string>();
        private static AsyncLocal<int> _pump = new AsyncLocal<int>();
        private static AsyncLocal<string> _thirdParty = new AsyncLocal<string>();

        /// <summary>
        /// The last pump status of the session's station, and the user (or TS number for a third party) whose payment waits at each pump
        /// </summary>
        private PumpStatus _pumpStatus;
        private ConcurrentDictionary<int, string> _payers = new ConcurrentDictionary<int, string>();

        private string _sessionTSNumber;
        private string _authToken;
        private string _sessionUser = _user.Value;

        public HuthWebSocket(string TSNumber, string AuthToken)
        {
            _sessionTSNumber = TSNumber;
            _authToken = AuthToken;
        }

        public static void setUser(string user)
        {
            _user.Value = user;
        }

        public static void setPump(int pump)
        {
            _pump.Value = pump;
        }

        public static void setThirdParty(string thirdParty)
        {
            _thirdParty.Value = thirdParty;
        }

        /// <summary>
        /// Opens the connection to the forecourt controller and handles its messages until it is closed
        /// </summary>
        public async Task Connect()
        {
            ClientWebSocket currentWebSocket = new ClientWebSocket();
            webSocket = currentWebSocket;
            _sessions[_sessionTSNumber] = this;

            await currentWebSocket.ConnectAsync(new Uri(GeneralSettings.HuthWebSocketUri), CancellationToken.None);
            Log.Socket.Info("HUTH - Connected to the WebSocket for TSNumber: " + _sessionTSNumber);

            try
            {
                while (currentWebSocket.State == WebSocketState.Open)
                {
                    string message = await Receive(currentWebSocket);
                    if (message == null)
                    {
                        break;
                    }

                    Log.Socket.Info("HUTH - Message received: " + message);
                    try
                    {
                        HandleMessage(message);
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Error("HUTH - Error at handling the message: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("HUTH - Error at receiving from the WebSocket: " + ex.Message);
            }

            HuthSmaPool.Remove(_sessionTSNumber);
            Log.Socket.Info("HUTH - WebSocket closed for TSNumber: " + _sessionTSNumber);
        }

        /// <summary>
        /// Opens the session for the TS number with the authentication token
        /// </summary>
        public async Task SendLogin()
        {
            NewSessionRequestModel request = new NewSessionRequestModel
            {
                SessionRequest = new NewSessionRequest { TSNummer = _sessionTSNumber, AuthToken = _authToken }
            };

            await Send(JsonConvert.SerializeObject(request));
        }

        /// <summary>
        /// Sends the payment of the last fueling of the pump with the card of the user, in the session of the user's transaction (or the session the user opened)
        /// </summary>
        public static void SendPaymentIndoor(int pump, string userId, string encPIN)
        {
            MPPAEntities db = new MPPAEntities();
            var card = new CardClass(db).GetCardForUser(userId);
            var TSNumber = db.TransactionActiveStatus.Where(t => t.UserId == userId).Select(t => t.WorkstationID).FirstOrDefault()
                ?? _sessions.Values.Where(s => s._sessionUser == userId).Select(s => s._sessionTSNumber).FirstOrDefault();

            _sessions[TSNumber].SendPayment(pump, card.PAN, userId);
        }

        /// <summary>
        /// Sends the payment of the last fueling of the pump for the third party
        /// </summary>
        public static void SendPaymentIndoorForThirdParty(int pump, string TSNumber, string thirdParty)
        {
            Log.Socket.Info("HUTH - Payment for the third party " + thirdParty + " at TSNumber " + TSNumber + " and pump " + pump);

            _sessions[TSNumber].SendPayment(pump, thirdParty, TSNumber);
        }

        private void SendPayment(int pump, string pan, string payer)
        {
            _payers[pump] = payer;
            var fueling = _pumpStatus?.Pumps?.FirstOrDefault(p => p.PumpNo == pump)?.Fuelings?.OrderByDescending(f => f.Timestamp).FirstOrDefault();

            PaymentRequestModel request = new PaymentRequestModel
            {
                PaymentRequest = new PaymentRequest
                {
                    Mode = "INDOOR",
                    PumpNo = pump,
                    IndexNo = fueling != null ? int.Parse(fueling.IndexNo) : 0,
                    PAN = pan
                }
            };

            Send(JsonConvert.SerializeObject(request)).Wait();
        }

        /// <summary>
        /// Session response: completes the session request; pump status: kept for the payment; payment response: completes the payment request
        /// </summary>
        private void HandleMessage(string message)
        {
            JObject json = JObject.Parse(message);
            string requestUser = _user.Value ?? _sessionTSNumber;

            if (json["SessionResponse"] != null)
            {
                SessionResponse sessionResponse = json.ToObject<SessionResponseModel>().SessionResponse;

                if (sessionResponse.State == "OK")
                {
                    HuthRequest.SetResult(requestUser, _pump.Value, new ResponseStatus { Status = ResponseStatusEnum.success });
                }
                else
                {
                    Log.Socket.Info("HUTH - Session failed: " + sessionResponse.Message);
                    HuthRequest.SetResult(requestUser, _pump.Value, new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.ServiceUnavailable).ToString() });
                }
            }
            else if (json["PumpStatus"] != null)
            {
                _pumpStatus = json.ToObject<PumpStatusModel>().PumpStatus;
            }
            else if (json["PaymentResponse"] != null)
            {
                PaymentResponse paymentResponse = json.ToObject<PaymentResponseModel>().PaymentResponse;
                _payers.TryGetValue(paymentResponse.PumpNo, out requestUser);

                if (paymentResponse.State == "OK")
                {
                    HuthRequest.SetResult(requestUser, paymentResponse.PumpNo, new ResponseStatus { Status = ResponseStatusEnum.success });
                }
                else
                {
                    Log.Socket.Info("HUTH - Payment failed for " + _thirdParty.Value + " pump " + paymentResponse.PumpNo + ": " + paymentResponse.Message);
                    HuthRequest.SetResult(requestUser, paymentResponse.PumpNo, new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ServerResponseCodesEnum.StartPaymentWSFailed.GetHashCode().ToString() });
                }
            }
        }

        private async Task Send(string json)
        {
            Log.Socket.Info("HUTH - Send: " + json);
            await webSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private static async Task<string> Receive(ClientWebSocket socket)
        {
            byte[] buffer = new byte[8192];
            using (MemoryStream message = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        return null;
                    }
                    message.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);

                return Encoding.UTF8.GetString(message.ToArray());
            }
        }
    }
}
