using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models.HuthModels;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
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
    /// complete the waiting HuthRequest of the current user (or TS number for a third party) and pump
    /// </summary>
    public class HuthWebSocket
    {
        /// <summary>
        /// The web socket to the forecourt controller
        /// </summary>
        private static ClientWebSocket webSocket;

        /// <summary>
        /// The user, pump and third party of the current request
        /// </summary>
        private static string _user;
        /// <summary>
        /// These fields are static and shared by every session, so only one request context at a
        /// time exists across all instances.
        /// </summary>
        private static int _pump;
        private static string _thirdParty;

        /// <summary>
        /// The last pump status sent by the forecourt controller
        /// </summary>
        private static PumpStatus _pumpStatus;

        private string _sessionTSNumber;
        private string _authToken;

        public HuthWebSocket(string TSNumber, string AuthToken)
        {
            _sessionTSNumber = TSNumber;
            _authToken = AuthToken;
        }

        public static void setUser(string user)
        {
            _user = user;
        }

        public static void setPump(int pump)
        {
            _pump = pump;
        }

        public static void setThirdParty(string thirdParty)
        {
            _thirdParty = thirdParty;
        }

        /// <summary>
        /// Opens the connection to the forecourt controller and handles its messages until it is closed
        /// </summary>
        public async Task Connect()
        {
            // The static socket is replaced on every Connect, so Send always writes to the most
            // recently opened session.
            ClientWebSocket currentWebSocket = new ClientWebSocket();
            webSocket = currentWebSocket;

            await currentWebSocket.ConnectAsync(new Uri(GeneralSettings.HuthWebSocketUri), CancellationToken.None);
            Log.Socket.Info("HUTH - Connected to the WebSocket for TSNumber: " + _sessionTSNumber);

            try
            {
                // The loop ends on a close frame (Receive returns null) or on a receive exception.
                // A failure while handling one message is logged and the loop continues.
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

            // Runs after every exit from the loop, so a closed session is no longer offered by the
            // pool.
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
        /// Sends the payment of the last fueling of the pump with the card of the user
        /// </summary>
        public static void SendPaymentIndoor(int pump, string userId, string encPIN)
        {
            MPPAEntities db = new MPPAEntities();
            var card = new CardClass(db).GetCardForUser(userId);

            SendPayment(pump, card.PAN);
        }

        /// <summary>
        /// Sends the payment of the last fueling of the pump for the third party
        /// </summary>
        public static void SendPaymentIndoorForThirdParty(int pump, string TSNumber, string thirdParty)
        {
            Log.Socket.Info("HUTH - Payment for the third party " + thirdParty + " at TSNumber " + TSNumber + " and pump " + pump);

            SendPayment(pump, thirdParty);
        }

        private static void SendPayment(int pump, string pan)
        {
            // Takes the newest fueling of the pump, by Timestamp, from the last pump status.
            // Without a status, pump or fueling the index is 0. int.Parse throws on a non-numeric
            // IndexNo.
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

            // Blocks the caller until the frame has been sent.
            Send(JsonConvert.SerializeObject(request)).Wait();
        }

        /// <summary>
        /// Session response: completes the session request; pump status: kept for the payment; payment response: completes the payment request
        /// </summary>
        private void HandleMessage(string message)
        {
            JObject json = JObject.Parse(message);
            // Results are keyed by the current user, or by the session TS number when no user is
            // set.
            string requestUser = _user ?? _sessionTSNumber;

            if (json["SessionResponse"] != null)
            {
                SessionResponse sessionResponse = json.ToObject<SessionResponseModel>().SessionResponse;

                if (sessionResponse.State == "OK")
                {
                    // A session result uses the pump set beforehand, while a payment result uses
                    // the pump number from the response.
                    HuthRequest.SetResult(requestUser, _pump, new ResponseStatus { Status = ResponseStatusEnum.success });
                }
                else
                {
                    Log.Socket.Info("HUTH - Session failed: " + sessionResponse.Message);
                    HuthRequest.SetResult(requestUser, _pump, new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.ServiceUnavailable).ToString() });
                }
            }
            else if (json["PumpStatus"] != null)
            {
                // Only the latest status is kept; each one replaces the previous one.
                _pumpStatus = json.ToObject<PumpStatusModel>().PumpStatus;
            }
            else if (json["PaymentResponse"] != null)
            {
                PaymentResponse paymentResponse = json.ToObject<PaymentResponseModel>().PaymentResponse;

                if (paymentResponse.State == "OK")
                {
                    HuthRequest.SetResult(requestUser, paymentResponse.PumpNo, new ResponseStatus { Status = ResponseStatusEnum.success });
                }
                else
                {
                    Log.Socket.Info("HUTH - Payment failed for " + _thirdParty + " pump " + paymentResponse.PumpNo + ": " + paymentResponse.Message);
                    // For an enum, GetHashCode gives its underlying value, so Code holds the
                    // numeric code.
                    HuthRequest.SetResult(requestUser, paymentResponse.PumpNo, new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ServerResponseCodesEnum.StartPaymentWSFailed.GetHashCode().ToString() });
                }
            }
        }

        private static async Task Send(string json)
        {
            Log.Socket.Info("HUTH - Send: " + json);
            await webSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private static async Task<string> Receive(ClientWebSocket socket)
        {
            // Messages longer than 8192 bytes arrive in several parts and are joined until
            // EndOfMessage.
            byte[] buffer = new byte[8192];
            using (MemoryStream message = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // A close frame is answered with a normal closure, and null tells Connect
                        // to stop.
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
