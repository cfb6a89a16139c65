/*
 * Runs the merchant side of a TWINT payment for fuel stations over a certificate-secured SOAP
 * client. It enrolls a cash register and stores the returned QR string on the station and its
 * pumps. It starts a deferred order and then polls that order in the background until the customer
 * approves or it fails. After approval it authorizes the pump through MPPAServices, and the order
 * is later confirmed or cancelled. Every public method opens a new MPPAEntities context, rebuilds
 * the client, creates a fresh header and reads the service agent id from the station's mandator.
 * Failed confirmations are stored in TWINTConfirmOrders and resent later by ResendConfirmOrder.
 */
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.TWINT;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace com.selvenex.services.mppa.core.Assets
{
    /// <summary>
    /// Wraps one TWINT merchant client plus one database context; the calls are built to be
    /// sequenced as StartOrder, then MonitorOrderAsync, then ConfirmOrder or CancelOrder, with the
    /// order id carried between them through the Transaction row rather than through instance
    /// state.
    /// </summary>
    public class TWINTClass
    {
        #region Private Fields
        /// <summary>
        /// Reassigned by every public method, so an instance only ever works against the context of
        /// its latest call; StartOrder avoids sharing it with the monitoring loop by running that
        /// loop on a separate TWINTClass instance.
        /// </summary>
        private MPPAEntities context;
        #endregion Private Fields
        #region Public Properties
        /// <summary>
        /// Replaced on each InitializeClient call, so any configuration set on a previous client
        /// does not carry over to the next request.
        /// </summary>
        public TWINTMerchantPortClient Client { get; set; }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Creates the client from the WCF endpoint configuration named "TWINTMerchantIntPort" and
        /// attaches the client certificate; every request method calls this first, so the
        /// certificate file is read again for each TWINT operation.
        /// </summary>
        public void InitializeClient()
        {
            this.Client = new TWINTMerchantPortClient("TWINTMerchantIntPort");
            Log.Socket.Debug("TWINT - Loading client certificate");
            // The certificate is loaded from the file path and password held in GeneralSettings; a
            // missing file or wrong password throws here, outside any try block of the calling
            // methods.
            X509Certificate2 cert = new X509Certificate2(GeneralSettings.TWINTCertificate, GeneralSettings.TWINTCertificatePassword);
            this.Client.ClientCredentials.ClientCertificate.Certificate = cert;
        }

        /// <summary>
        /// Builds the SOAP request header that each TWINT call needs; the software name and version
        /// are fixed strings, while the message id changes per call.
        /// </summary>
        public RequestHeaderType CreateHeader()
        {
            RequestHeaderType header = new RequestHeaderType();
            // A new GUID per header gives every outgoing message its own id, even when the same
            // order is polled many times.
            header.MessageId = Guid.NewGuid().ToString();
            header.ClientSoftwareName = "Adyen Client Java";
            header.ClientSoftwareVersion = "1.0";
            return header;
        }

        /// <summary>
        /// Registers the station's cash register with TWINT and turns the returned beacon init
        /// string into QR codes for the station and for every pump under its terminals; returns the
        /// TWINT response, or null if the call or the save fails.
        /// </summary>
        public async Task<EnrollCashRegisterResponse> EnrollCashRegister(string MerchantId, string CashRegisterId)
        {
            this.InitializeClient();
            var header = this.CreateHeader();
            this.context = new MPPAEntities();
            // The station is matched by CardAcceptorID equal to CashRegisterId, and its mandator
            // supplies the service agent id; these lookups run before the try block, so a failure
            // here reaches the caller instead of being logged.
            var station = this.context.Stations.Where(s => s.CardAcceptorID == CashRegisterId).FirstOrDefault();
            var mandator = this.context.Mandators.Where(m => m.Guid == station.MandatorGuid).FirstOrDefault();

            EnrollCashRegisterRequestType enroll = new EnrollCashRegisterRequestType();
            enroll.MerchantInformation = new MerchantInformationType();
            enroll.MerchantInformation.ServiceAgentUuid = mandator.TwintServiceAgentID;
            enroll.MerchantInformation.CashRegisterId = CashRegisterId;
            // Every register enrolled through this method is declared as a self-service POS.
            enroll.CashRegisterType = CashRegisterType.POSSelfservice;
            // ItemElementName is the XmlSerializer choice identifier that tells the serializer the
            // Item value below is written as the MerchantUuid element; the same pairing is
            // repeated in every request in this class.
            enroll.MerchantInformation.ItemElementName = ItemChoiceType.MerchantUuid;
            enroll.MerchantInformation.Item = MerchantId;
            Log.Socket.Debug(string.Format("TWINT - EnrollCashRegister for Merchant: {0}", MerchantId));
            try
            {
                EnrollCashRegisterResponse enrollResp = await Client.EnrollCashRegisterAsync(header, enroll);
                // The beacon init string returned by TWINT becomes the station-level QR code and
                // also the prefix of each pump's QR code.
                string twintQRCode = enrollResp.EnrollCashRegisterResponseElement.BeaconSecurity.BeaconInitString;
                station.TwintStationQRCode = twintQRCode;
                station.MerchantID = MerchantId;

                foreach (var terminal in station.Terminals)
                {
                    foreach (var pump in terminal.Pumps)
                    {
                        // Pump codes are the station code, "#", the card acceptor id, "&" and the
                        // pump number; for example a station code X, acceptor S1 and pump 3 give
                        // "X#S1&3".
                        pump.TwintPumpQRCode = twintQRCode + "#" + station.CardAcceptorID + "&" + pump.PumpNumber;
                    }
                }

                Log.Socket.Debug(string.Format("TWINT - BeaconInitString: {0} for CashRegisterId: {1}", twintQRCode, CashRegisterId));
                // One SaveChanges call persists the station fields and all pump codes together,
                // and it happens only after a successful TWINT response, so a failed enroll leaves
                // the stored codes unchanged.
                context.SaveChanges();
                return enrollResp;
            }
            catch (Exception ex)
            {
                // Any exception, whether from TWINT or from saving, is only logged at debug level
                // and turned into a null result that callers have to check.
                Log.Socket.Debug("TWINT - There was an exception at EnrollCashRegister: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Opens a TWINT order for a pump transaction; on a FAILURE status it aborts the
        /// transaction and returns failure, otherwise it saves the order id, arms the monitor
        /// timeout, starts background monitoring and returns success with the TWINT token;
        /// exceptions yield null.
        /// </summary>
        public async Task<ResponseStatus> StartOrder(
            string MerchantId,
            string CashRegisterId,
            decimal Amount,
            string PairingUuid,
            Guid TransactionGuid,
            string OrderURL,
            bool? StationQR
        )
        {
            this.InitializeClient();
            this.context = new MPPAEntities();
            var station = this.context.Stations.Where(s => s.CardAcceptorID == CashRegisterId).FirstOrDefault();
            var mandator = this.context.Mandators.Where(m => m.Guid == station.MandatorGuid).FirstOrDefault();
            var header = this.CreateHeader();
            var resp = new ResponseStatus();
            StartOrderRequestType startOrder = new StartOrderRequestType();
            startOrder.MerchantInformation = new MerchantInformationType();
            startOrder.MerchantInformation.ServiceAgentUuid = mandator.TwintServiceAgentID;
            startOrder.MerchantInformation.CashRegisterId = CashRegisterId;
            startOrder.MerchantInformation.ItemElementName = ItemChoiceType.MerchantUuid;
            startOrder.MerchantInformation.Item = MerchantId;
            startOrder.Order = new OrderRequestType();
            // Any non-null TwintPreAmount on the mandator switches the order to pre-authorization;
            // only the presence of the value is checked, not the value itself.
            if (mandator.TwintPreAmount != null)
            {
                // XmlSerializer writes an optional value element only when its matching Specified
                // flag is true, so without this line PaymentAuthorizationType would not be sent.
                startOrder.Order.PaymentAuthorizationTypeSpecified = true;
                startOrder.Order.PaymentAuthorizationType = PaymentAuthorizationType.PRE_AUTH;
            }
            
            startOrder.Order.PostingType = PostingType.GOODS;
            startOrder.Order.RequestedAmount = new CurrencyAmountType();
            // The currency is fixed to CHF here and in every other amount this class sends.
            startOrder.Order.RequestedAmount.Currency = "CHF";
            startOrder.Order.RequestedAmount.Amount = Amount;
            // The transaction GUID is sent as the merchant reference, which links the TWINT order
            // back to the local Transaction row.
            startOrder.Order.MerchantTransactionReference = TransactionGuid.ToString();
            startOrder.Order.OrderDetailsUrl = OrderURL;
            // A deferred payment with confirmationNeeded set means TWINT only reserves the amount;
            // the money is settled later by ConfirmOrder with the final amount.
            startOrder.Order.type = OrderKindType.PAYMENT_DEFERRED;
            startOrder.Order.confirmationNeeded = true;
            // The customer is marked as unidentified, with the Item value set to false for that
            // choice.
            startOrder.ItemElementName = ItemChoiceType5.UnidentifiedCustomer;
            startOrder.Item = false;
            StringWriter sw = new StringWriter();

            // The request is serialized to XML only so its full content can be written to the
            // debug log; the SOAP call sends the object itself.
            var serializer = new XmlSerializer(startOrder.GetType());
            serializer.Serialize(sw, startOrder);

            Log.Socket.Debug("TWINT - StartOrder: " + sw.ToString());
            // The active status row supplies card acceptor, workstation and pump values for
            // logging and for aborting; the Transaction row later receives the TWINT order id.
            var activeTrans = this.context.TransactionActiveStatus.Where(t => t.TransactionGuid == TransactionGuid).FirstOrDefault();
            Transaction transaction = this.context.Transactions.Where(t => t.Guid == TransactionGuid).FirstOrDefault();
            Log.Socket.Debug("TWINT - Start Order Request:");
            Log.Socket.Debug("PairingUuid: " + PairingUuid);
            Log.Socket.Debug("MerchantId: " + MerchantId);
            Log.Socket.Debug("Amount: " + Amount);
            Log.Socket.Debug("TransactionGuid: " + TransactionGuid);
            Log.Socket.Debug("CardAcceptorId: " + activeTrans.CardAcceptorID);
            Log.Socket.Debug("WorkstationId: " + activeTrans.WorkstationID);
            Log.Socket.Debug("PumpNumber: " + activeTrans.PumpNumber);
            Log.Socket.Debug("OrderURL: " + OrderURL);

            try
            {
                StartOrderResponse response = await Client.StartOrderAsync(header, startOrder);
                Log.Socket.Debug("TWINT - Start Order Response:");
                Log.Socket.Debug("MerchantId: " + MerchantId);
                Log.Socket.Debug("PairingUuid: " + PairingUuid);
                Log.Socket.Debug("TransactionGuid: " + TransactionGuid);
                Log.Socket.Debug("PairingStatus: " + response.StartOrderResponseElement.PairingStatus);
                Log.Socket.Debug("OrderStatus: " + response.StartOrderResponseElement.OrderStatus.Reason.Value);
                Log.Socket.Debug("OrderUuid: " + response.StartOrderResponseElement.OrderUuid);
                Log.Socket.Debug("Token: " + response.StartOrderResponseElement.Token);

                // The status is compared as a plain string; only the exact value "FAILURE" takes
                // the abort path, and any other value is treated as a started order.
                if (response.StartOrderResponseElement.OrderStatus.Status.Value == "FAILURE")
                {
                    //If Twint fails we abort the transaction.
                    TWINTReservePumpTimeoutTimerPool.RemoveElement(activeTrans.Guid);

                    // The abort passes "TWINT" and the returned order uuid; it comes after the
                    // reserve-pump timer is removed so that timer does not also fire for this
                    // transaction.
                    MPPAServices services = new MPPAServices();
                    services.AbortTransactionAcq(
                        activeTrans.CardAcceptorID,
                        activeTrans.WorkstationID,
                        Convert.ToInt32(activeTrans.PumpNumber),
                        activeTrans.TransactionGuid.ToString(),
                        "TWINT",
                        response.StartOrderResponseElement.OrderUuid);
                    resp.Status = ResponseStatusEnum.failure;
                }
                else
                {
                    // The order uuid is stored on the transaction and saved before monitoring
                    // starts, because ConfirmOrder and CancelOrder read it from there rather than
                    // receiving it as a parameter.
                    transaction.TWINTOrderId = response.StartOrderResponseElement.OrderUuid;
                    this.context.SaveChanges();

                    resp.Status = ResponseStatusEnum.success;
                    resp.Token = response.StartOrderResponseElement.Token.ToString();
                    // Starts a timeout timer keyed by order uuid, cash register and transaction,
                    // whose length in the setting bounds how long monitoring waits for the
                    // customer.
                    TWINTMonitorOrderTimeoutTimerPool.AddElement(
                        response.StartOrderResponseElement.OrderUuid,
                        CashRegisterId, TransactionGuid,
                        Convert.ToInt32(GeneralSettings.TWINTMonitorOrderRequestTimer)); //Timeout Timer to monitor the orders.

                    // Monitoring runs on a thread-pool task that is not awaited, so StartOrder
                    // returns the token right away; a new TWINTClass instance keeps the loop's
                    // context and client apart from this instance's.
                    Task.Run(async () =>
                    {
                        await new TWINTClass().MonitorOrderAsync(MerchantId, CashRegisterId, response.StartOrderResponseElement.OrderUuid, TransactionGuid, Amount, StationQR);
                    });
                }

                return resp;
            }
            catch (Exception ex)
            {
                Log.Socket.Debug("TWINT - There was an exception at StartOrder: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Polls TWINT for the order state until the customer approves, the order fails, or the
        /// registered request is completed from outside; after approval, while the pump is still
        /// reserved, it builds a payment with the approved amount and authorizes the pump,
        /// cancelling the order if authorization fails.
        /// </summary>
        public async Task MonitorOrderAsync(string MerchantId, string CashRegisterId, string OrderUuid, Guid TransactionGuid, decimal Amount, bool? StationQR)
        {
            RequestModelTWINTMonitorOrder request = new RequestModelTWINTMonitorOrder(
                OrderUuid,
                CashRegisterId,
                TransactionGuid.ToString());

            // Registering the request exposes its TaskCompletionSource, so other code can end this
            // loop by setting a result; the loop itself also completes it through SetResult.
            TWINTMonitorOrderRequests.AddElement(request);

            bool doMonitor = true;

            context = new MPPAEntities();
            var station = context.Stations.Where(s => s.CardAcceptorID == CashRegisterId).FirstOrDefault();
            var mandator = context.Mandators.Where(m => m.Guid == station.MandatorGuid).FirstOrDefault();
            this.InitializeClient();
            var header = this.CreateHeader();
            var resp = new ResponseStatus();
            MonitorOrderRequestType monitorOrder = new MonitorOrderRequestType();
            monitorOrder.MerchantInformation = new MerchantInformationType();
            monitorOrder.MerchantInformation.ServiceAgentUuid = mandator.TwintServiceAgentID;
            monitorOrder.MerchantInformation.CashRegisterId = CashRegisterId;
            monitorOrder.MerchantInformation.ItemElementName = ItemChoiceType.MerchantUuid;
            monitorOrder.MerchantInformation.Item = MerchantId;
            monitorOrder.ItemElementName = ItemChoiceType7.OrderUuid;
            monitorOrder.Item = OrderUuid;
            // Active status and transaction rows are read once before polling, so status changes
            // made elsewhere during the loop are not seen in activeTrans.
            var activeTrans = context.TransactionActiveStatus.Where(t => t.TransactionGuid == TransactionGuid).FirstOrDefault();
            Transaction transaction = context.Transactions.Where(t => t.Guid == TransactionGuid).FirstOrDefault();

            Log.Socket.Debug("TWINT - Monitor Order Request:");
            Log.Socket.Debug("OrderUuid: " + OrderUuid);
            Log.Socket.Debug("MerchantId: " + MerchantId);
            Log.Socket.Debug("TransactionGuid: " + TransactionGuid);
            Log.Socket.Debug("CardAcceptorId: " + activeTrans.CardAcceptorID);
            Log.Socket.Debug("WorkstationId: " + activeTrans.WorkstationID);
            Log.Socket.Debug("PumpNumber: " + activeTrans.PumpNumber);


            try
            {
                MonitorOrderResponse response = new MonitorOrderResponse();
                // Each pass makes one MonitorOrder call with the same header and request object,
                // so every poll repeats the same message id.
                while (doMonitor)
                {
                    response = await Client.MonitorOrderAsync(header, monitorOrder);
                    Log.Socket.Debug("PairingStatus: " + response.MonitorOrderResponseElement.PairingStatus);
                    Log.Socket.Debug("OrderStatus: " + response.MonitorOrderResponseElement.Order.Status.Status.Value);
                    Log.Socket.Debug("OrderReason: " + response.MonitorOrderResponseElement.Order.Status.Reason.Value);

                    Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                    Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(GeneralSettings.ReservePumpTimeoutInSeconds * 10)));
                    // If the registered request was already completed elsewhere, its status
                    // decides the exit: failure cancels the order on a new instance, and any other
                    // status just ends polling without authorizing.
                    if (taskResult.IsCompleted)
                    {
                        if (taskResult.Result.Status == ResponseStatusEnum.failure)
                        {
                            new TWINTClass().CancelOrder(MerchantId, CashRegisterId, TransactionGuid);
                        }
                        break;
                    }

                    // ORDER_CONFIRMATION_PENDING means the customer approved in the app; the
                    // monitor timer is stopped, waiters get success and the loop exits to the
                    // authorization step below.
                    if (response.MonitorOrderResponseElement.Order.Status.Reason.Value == "ORDER_CONFIRMATION_PENDING")
                    {
                        TWINTMonitorOrderTimeoutTimerPool.RemoveElement(TransactionGuid);
                        ResponseStatus status = new ResponseStatus();
                        status.Status = ResponseStatusEnum.success;
                        TWINTMonitorOrderRequests.SetResult(OrderUuid, CashRegisterId, TransactionGuid.ToString(), status);
                        doMonitor = false;
                        break;
                    }
                    else
                    {
                        // On a FAILURE status both timers are removed and the request is completed
                        // with a success status to release any waiters; the transaction is then
                        // aborted, and the loop ends at its next condition check after one more
                        // sleep.
                        if (response.MonitorOrderResponseElement.Order.Status.Status.Value == "FAILURE")
                        {
                            TWINTMonitorOrderTimeoutTimerPool.RemoveElement(TransactionGuid);
                            TWINTReservePumpTimeoutTimerPool.RemoveElement(activeTrans.Guid);

                            MPPAServices mppa = new MPPAServices();
                            ResponseStatus status = new ResponseStatus();
                            status.Status = ResponseStatusEnum.success;
                            TWINTMonitorOrderRequests.SetResult(OrderUuid, CashRegisterId, TransactionGuid.ToString(), status);
                            doMonitor = false;

                            mppa.AbortTransactionAcq(
                                                activeTrans.CardAcceptorID,
                                                activeTrans.WorkstationID,
                                                Convert.ToInt32(activeTrans.PumpNumber),
                                                activeTrans.TransactionGuid.ToString(),
                                                "TWINT",
                                                OrderUuid);
                        }
                    }
                    // Thread.Sleep blocks the pool thread between polls for the configured number
                    // of seconds; a setting of 2, for example, gives one MonitorOrder call about
                    // every 2 seconds.
                    Thread.Sleep(TimeSpan.FromSeconds(Convert.ToInt64(GeneralSettings.TWINTMonitorOrderRequestPoolingTimer)));
                }

                Log.Socket.Debug("TWINT - Monitor Order Response:");
                Log.Socket.Debug("MerchantId: " + response.MonitorOrderResponseElement.MerchantInformation.Item);
                Log.Socket.Debug("CashRegisterId: " + response.MonitorOrderResponseElement.MerchantInformation.CashRegisterId);
                Log.Socket.Debug("ServiceAgentId: " + response.MonitorOrderResponseElement.MerchantInformation.ServiceAgentUuid);
                Log.Socket.Debug("PairingStatus: " + response.MonitorOrderResponseElement.PairingStatus);
                Log.Socket.Debug("TransactionGuid: " + TransactionGuid);
                Log.Socket.Debug("OrderId: " + response.MonitorOrderResponseElement.Order.Uuid);
                Log.Socket.Debug("OrderStatus: " + response.MonitorOrderResponseElement.Order.Status.Status.Value);
                Log.Socket.Debug("AuthorizedAmount: " + response.MonitorOrderResponseElement.Order.AuthorizedAmount.Amount);
                Log.Socket.Debug("PaymentAmount: " + response.MonitorOrderResponseElement.Order.PaymentAmount.FirstOrDefault().Amount.Amount);
                Log.Socket.Debug("PaymentMethod: " + response.MonitorOrderResponseElement.Order.PaymentAmount.FirstOrDefault().PaymentMethod);

                // Authorization happens only when the loop ended on approval and the active
                // transaction is still PUMP_RESERVED; an exit through the external completion or a
                // failure skips it.
                if (response.MonitorOrderResponseElement.Order.Status.Reason.Value == "ORDER_CONFIRMATION_PENDING")
                {
                    //Order is Pending to be confirmed
                    if (activeTrans.Status == TransactionStatusEnum.PUMP_RESERVED.ToString())
                    {
                        MPPAServices mppaServices = new MPPAServices();
                        ResponseStatus serverResponseStatus = new ResponseStatus();
                        try
                        {
                            //Execute authorization
                            PaymentModel payment = new PaymentModel();
                            // The authorized limit is the first payment amount less the mandator's
                            // DecreasingAmount when one is set; for example 50.00 paid with 1.50
                            // configured gives a MaxAmount of 48.50, and with no DecreasingAmount
                            // it stays 50.00.
                            var amount = mandator.DecreasingAmount == null
                                ? response.MonitorOrderResponseElement.Order.PaymentAmount.FirstOrDefault().Amount.Amount
                                : response.MonitorOrderResponseElement.Order.PaymentAmount.FirstOrDefault().Amount.Amount - mandator.DecreasingAmount;
                            payment.MaxAmount = amount ?? 0;
                            payment.Currency = "CHF";
                            payment.PaymentToken = "123456";
                            payment.PaymentMethodID = "TWINT";
                            payment.PaymentTimeStamp = DateTime.UtcNow;
                            // The token and group code are saved to the transaction before the
                            // authorization call, so they are stored even if that call fails.
                            transaction.PaymentToken = payment.PaymentToken;
                            transaction.GroupCode = "TWINT";
                            context.SaveChanges();

                            // Authorization passes the active transaction's pump data, the payment
                            // built above, the TWINT order uuid and the StationQR flag through to
                            // MPPAServices.
                            serverResponseStatus = await mppaServices.AuthorizCardAcq(
                                                                                activeTrans.CardAcceptorID,
                                                                                activeTrans.WorkstationID,
                                                                                Convert.ToInt32(activeTrans.PumpNumber),
                                                                                String.Empty,
                                                                                -1,
                                                                                activeTrans.ThirdParty,
                                                                                activeTrans.TransactionGuid.ToString(),
                                                                                payment,
                                                                                null,
                                                                                null,
                                                                                OrderUuid,
                                                                                StationQR);
                        }
                        catch (Exception ex)
                        {
                            // An exception during authorization is only logged, and the status
                            // then remains the one of the ResponseStatus created before the try
                            // block.
                            Log.Socket.Info("There was an exception when sending message to the server at Authorize Card" + ex.Message);
                        }
                        // A failed authorization cancels the TWINT order so the reserved amount is
                        // not left open.
                        if (serverResponseStatus.Status == ResponseStatusEnum.failure)
                        {
                            new TWINTClass().CancelOrder(MerchantId, CashRegisterId, TransactionGuid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error in polling or in the final logging ends monitoring silently apart from
                // this log line; nothing is returned to StartOrder.
                Log.Socket.Debug("TWINT - There was an exception at MonitorOrder: " + ex.Message);
            }
        }

        /// <summary>
        /// Confirms the deferred TWINT order for the final amount, using the order id saved on the
        /// transaction by StartOrder; TWINT errors are queued for resend and reported as success,
        /// except when the order was already completed or the queue entry cannot be saved.
        /// </summary>
        public async Task<ResponseStatus> ConfirmOrder(
            string MerchantId,
            string CashRegisterId,
            decimal Amount,
            string PairingUuid,
            Guid TransactionGuid)
        {
            context = new MPPAEntities();
            var station = context.Stations.Where(s => s.CardAcceptorID == CashRegisterId).FirstOrDefault();
            var mandator = context.Mandators.Where(m => m.Guid == station.MandatorGuid).FirstOrDefault();            
            Transaction transaction = context.Transactions.Where(t => t.Guid == TransactionGuid).FirstOrDefault();
            this.InitializeClient();
            var header = this.CreateHeader();
            var resp = new ResponseStatus();
            ConfirmOrderRequestType confirm = new ConfirmOrderRequestType();
            confirm.MerchantInformation = new MerchantInformationType();
            confirm.MerchantInformation.ServiceAgentUuid = mandator.TwintServiceAgentID;
            confirm.MerchantInformation.CashRegisterId = CashRegisterId;
            confirm.MerchantInformation.ItemElementName = ItemChoiceType.MerchantUuid;
            confirm.MerchantInformation.Item = MerchantId;
            confirm.ItemElementName = ItemChoiceType9.OrderUuid;
            confirm.Item = transaction?.TWINTOrderId; //Order Id can be null when we want to confirm the order but the app was closed before getting a response from StartOrder method
            confirm.RequestedAmount = new CurrencyAmountType();
            confirm.RequestedAmount.Amount = Amount;
            confirm.RequestedAmount.Currency = "CHF";
            Log.Socket.Debug("TWINT - Confirm Order Request:");
            Log.Socket.Debug("ServiceAgentUuid: " + mandator.TwintServiceAgentID);
            Log.Socket.Debug("PairingUuid: " + PairingUuid);
            Log.Socket.Debug("MerchantId: " + MerchantId);
            Log.Socket.Debug("Amount: " + Amount);
            Log.Socket.Debug("TransactionGuid: " + TransactionGuid);
            Log.Socket.Debug("OrderId: " + transaction?.TWINTOrderId);
            Log.Socket.Debug("CardAcceptorId: " + CashRegisterId);

            try
            {
                ConfirmOrderResponse response = await Client.ConfirmOrderAsync(header, confirm);
                Log.Socket.Debug("TWINT - Confirm Order Response:");
                Log.Socket.Debug("MerchantId: " + response.ConfirmOrderResponseElement.MerchantInformation.Item);
                Log.Socket.Debug("CashRegisterId: " + response.ConfirmOrderResponseElement.MerchantInformation.CashRegisterId);
                Log.Socket.Debug("ServiceAgentId: " + response.ConfirmOrderResponseElement.MerchantInformation.ServiceAgentUuid);
                Log.Socket.Debug("PairingUuid: " + PairingUuid);
                Log.Socket.Debug("TransactionGuid: " + TransactionGuid);
                Log.Socket.Debug("OrderId: " + response.ConfirmOrderResponseElement.Order.Uuid);
                Log.Socket.Debug("OrderStatus: " + response.ConfirmOrderResponseElement.Order.Status.Status.Value);
                Log.Socket.Debug("AuthorizedAmount: " + response.ConfirmOrderResponseElement.Order.AuthorizedAmount.Amount);
                Log.Socket.Debug("Fee: " + response.ConfirmOrderResponseElement.Order.Fee.Amount);
                Log.Socket.Debug("PaymentAmount: " + response.ConfirmOrderResponseElement.Order.PaymentAmount.FirstOrDefault().Amount.Amount);
                Log.Socket.Debug("PaymentMethod: " + response.ConfirmOrderResponseElement.Order.PaymentAmount.FirstOrDefault().PaymentMethod);

                // Only the exact string "FAILURE" maps to failure; any other order status,
                // including unexpected ones, counts as success.
                if (response.ConfirmOrderResponseElement.Order.Status.Status.Value == "FAILURE")
                {
                    resp.Status = ResponseStatusEnum.failure;
                }
                else
                {
                    resp.Status = ResponseStatusEnum.success;
                }
                return resp;
            }
            catch (Exception ex)
            {
                Log.Socket.Debug("TWINT - There was an exception at ConfirmOrder: " + ex.Message);
                // Except for "has already been completed", any exception stores the confirmation
                // in TWINTConfirmOrders and returns success, because ResendConfirmOrder will retry
                // it; an already-completed order is reported as failure and nothing is queued.
                if (!ex.Message.Contains("has already been completed"))
                {
                    //Add the order to the TWINTConfirmOrders table to resend latter in case the PosAgent is closed.
                    TWINTConfirmOrder confirmOrder = new TWINTConfirmOrder();
                    confirmOrder.Guid = Guid.NewGuid();
                    confirmOrder.ServiceAgentUuid = mandator.TwintServiceAgentID;
                    confirmOrder.CashRegisterId = CashRegisterId;
                    confirmOrder.MerchantId = MerchantId;
                    // The queued row copies the transaction's order id, and its TerminalGuid takes
                    // the transaction's Guid.
                    confirmOrder.OrderId = transaction.TWINTOrderId;
                    confirmOrder.Amount = Amount;
                    confirmOrder.TerminalGuid = transaction.Guid;
                    try
                    {
                        context.TWINTConfirmOrders.Add(confirmOrder);
                        context.SaveChanges();
                    }
                    catch (Exception savingException)
                    {
                        Log.Socket.Debug("TWINT - There was an exception at saving the ConfirmOrder: " + savingException.Message);
                        // If the queue row cannot be saved, the confirmation is neither sent nor
                        // stored, so the caller gets failure.
                        resp.Status = ResponseStatusEnum.failure;
                        return resp;
                    }
                    resp.Status = ResponseStatusEnum.success;
                    return resp;
                }
                else
                {
                    resp.Status = ResponseStatusEnum.failure;
                    return resp;
                }
            }
        }

        /// <summary>
        /// Retries every stored confirmation; a row is deleted after a successful call or when
        /// TWINT reports it as already completed, and any other error leaves it for the next run;
        /// as async void, callers cannot await it or see its errors.
        /// </summary>
        public async void ResendConfirmOrder()
        {
            try
            {
            context = new MPPAEntities();
            // ToList loads all rows before the loop, so removing rows inside the loop does not
            // change the sequence being enumerated.
            var confirmOrders = context.TWINTConfirmOrders.ToList();
            foreach(var confirmOrder in confirmOrders)
            {
                Log.Socket.Debug("TWINT - Resending ConfirmOrder for OrderId: " + confirmOrder.OrderId);

                // The client and header are rebuilt for each row, so each resent confirmation gets
                // its own message id.
                this.InitializeClient();
                var header = this.CreateHeader();
                var resp = new ResponseStatus();
                ConfirmOrderRequestType confirm = new ConfirmOrderRequestType();
                confirm.MerchantInformation = new MerchantInformationType();
                confirm.MerchantInformation.ServiceAgentUuid = confirmOrder.ServiceAgentUuid;
                confirm.MerchantInformation.CashRegisterId = confirmOrder.CashRegisterId;
                confirm.MerchantInformation.ItemElementName = ItemChoiceType.MerchantUuid;
                confirm.MerchantInformation.Item = confirmOrder.MerchantId;
                confirm.ItemElementName = ItemChoiceType9.OrderUuid;
                confirm.Item = confirmOrder.OrderId;
                confirm.RequestedAmount = new CurrencyAmountType();
                // The stored amount is converted with Convert.ToDecimal before being sent, again
                // in CHF.
                confirm.RequestedAmount.Amount = Convert.ToDecimal(confirmOrder.Amount);
                confirm.RequestedAmount.Currency = "CHF";

                try
                {
                    ConfirmOrderResponse response = await Client.ConfirmOrderAsync(header, confirm);
                    Log.Socket.Debug("TWINT - Resend ConfirmOrder Response:");
                    Log.Socket.Debug("MerchantId: " + response.ConfirmOrderResponseElement.MerchantInformation.Item);
                    Log.Socket.Debug("CashRegisterId: " + response.ConfirmOrderResponseElement.MerchantInformation.CashRegisterId);
                    Log.Socket.Debug("ServiceAgentId: " + response.ConfirmOrderResponseElement.MerchantInformation.ServiceAgentUuid);
                    Log.Socket.Debug("OrderId: " + response.ConfirmOrderResponseElement.Order.Uuid);
                    Log.Socket.Debug("OrderStatus: " + response.ConfirmOrderResponseElement.Order.Status.Status.Value);
                    Log.Socket.Debug("AuthorizedAmount: " + response.ConfirmOrderResponseElement.Order.AuthorizedAmount.Amount);
                    Log.Socket.Debug("Fee: " + response.ConfirmOrderResponseElement.Order.Fee.Amount);
                    Log.Socket.Debug("PaymentAmount: " + response.ConfirmOrderResponseElement.Order.PaymentAmount.FirstOrDefault().Amount.Amount);
                    Log.Socket.Debug("PaymentMethod: " + response.ConfirmOrderResponseElement.Order.PaymentAmount.FirstOrDefault().PaymentMethod);

                    // The row is removed and saved per order, so a later failure in the loop does
                    // not undo confirmations that already succeeded.
                    context.TWINTConfirmOrders.Remove(confirmOrder);
                    context.SaveChanges();
                }
                catch(Exception ex)
                {
                    Log.Socket.Debug("TWINT - There was an exception at  resending the ConfirmOrder: " + ex.Message);
                    // The same "has already been completed" text as in ConfirmOrder marks an order
                    // as done, so its row is dropped instead of being retried again.
                    if (ex.Message.Contains("has already been completed"))
                    {
                        context.TWINTConfirmOrders.Remove(confirmOrder);
                        context.SaveChanges();
                    }
                }
            }
            }
            catch (Exception ex)
            {
                // The outer catch covers loading the rows and errors thrown while removing or
                // saving them, which ends the remaining resends for this run.
                Log.Socket.Debug("TWINT - There was an exception at ResendConfirmOrder: " + ex.Message);
            }
        }

        /// <summary>
        /// Cancels the TWINT order recorded on the transaction and, once TWINT accepts, marks the
        /// transaction ABORTED and deletes its active status row; returns a new ResponseStatus on
        /// success or null on any exception.
        /// </summary>
        public async Task<ResponseStatus> CancelOrder(string MerchantId, string CashRegisterId, Guid TransactionGuid)
        {
            context = new MPPAEntities();
            var station = context.Stations.Where(s => s.CardAcceptorID == CashRegisterId).FirstOrDefault();
            var mandator = context.Mandators.Where(m => m.Guid == station.MandatorGuid).FirstOrDefault();            
            var activeTrans = context.TransactionActiveStatus.Where(t => t.TransactionGuid == TransactionGuid).FirstOrDefault();
            Transaction transaction = context.Transactions.Where(t => t.Guid == TransactionGuid).FirstOrDefault();
            this.InitializeClient();
            var header = this.CreateHeader();
            var resp = new ResponseStatus();
            CancelOrderRequestType cancel = new CancelOrderRequestType();
            cancel.MerchantInformation = new MerchantInformationType();
            cancel.MerchantInformation.ServiceAgentUuid = mandator.TwintServiceAgentID;
            cancel.MerchantInformation.CashRegisterId = CashRegisterId;
            cancel.MerchantInformation.ItemElementName = ItemChoiceType.MerchantUuid;
            cancel.MerchantInformation.Item = MerchantId;
            cancel.ItemElementName = ItemChoiceType10.OrderUuid;
            // The order id comes only from the transaction row, so a transaction without a stored
            // TWINTOrderId sends a null order uuid.
            cancel.Item = transaction?.TWINTOrderId;
            Log.Socket.Debug("TWINT - Cancel Order Request:");
            Log.Socket.Debug("MerchantId: " + MerchantId);
            Log.Socket.Debug("TransactionGuid: " + TransactionGuid);
            // The active status row may already be gone, so its values are logged only when it
            // exists.
            if (activeTrans != null)
            {
                Log.Socket.Debug("CardAcceptorId: " + activeTrans.CardAcceptorID);
                Log.Socket.Debug("WorkstationId: " + activeTrans.WorkstationID);
                Log.Socket.Debug("PumpNumber: " + activeTrans.PumpNumber);
            }
            try
            {
                CancelOrderResponse response = await Client.CancelOrderAsync(header, cancel);
                // Local changes are made only after the TWINT cancel call returns; if that call
                // throws, the transaction and active status stay as they were.
                if (transaction != null)
                {
                    transaction.Status = TransactionStatusEnum.ABORTED.ToString();
                    transaction.EndDateTime = DateTime.UtcNow;
                }
                if (activeTrans !=  null)
                {
                    context.TransactionActiveStatus.Remove(activeTrans);
                }
                
                // Marking the transaction aborted and removing the active row are saved together
                // in one SaveChanges call.
                context.SaveChanges();

                Log.Socket.Debug("TWINT - Cancel Order Response:");
                Log.Socket.Debug("MerchantId: " + MerchantId);
                Log.Socket.Debug("CashRegisterId: " + CashRegisterId);
                Log.Socket.Debug("TransactionGuid: " + TransactionGuid);
                Log.Socket.Debug("OrderId: " + response.CancelOrderResponseElement.Order.Uuid);
                Log.Socket.Debug("OrderStatus: " + response.CancelOrderResponseElement.Order.Status.Status.Value);
                Log.Socket.Debug("OrderStatus: " + response.CancelOrderResponseElement.Order.Status.Reason.Value);
                Log.Socket.Debug("AuthorizedAmount: " + response.CancelOrderResponseElement.Order.AuthorizedAmount.Amount);
                Log.Socket.Debug("Fee: " + response.CancelOrderResponseElement.Order.Fee.Amount);
                Log.Socket.Debug("PaymentAmount: " + response.CancelOrderResponseElement.Order.PaymentAmount.FirstOrDefault().Amount.Amount);
                Log.Socket.Debug("PaymentMethod: " + response.CancelOrderResponseElement.Order.PaymentAmount.FirstOrDefault().PaymentMethod);

                return resp;
            }
            catch (Exception ex)
            {
                Log.Socket.Debug("TWINT - There was an exception at CancelOrder: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends a check-in request for a customer relation with loyalty program, reference and
        /// extended description, logs the notification returned by TWINT, and returns a new
        /// ResponseStatus, or null on any exception.
        /// </summary>
        public async Task<ResponseStatus> RequestCheckin(
            string MerchantId,
            string CashRegisterId,
            string CustomerRelationId,
            string LoyaltyProgram,
            string LoyaltyReference,
            string LoyaltyExtendedReference)
        {
            context = new MPPAEntities();
            var station = context.Stations.Where(s => s.CardAcceptorID == CashRegisterId).FirstOrDefault();
            var mandator = context.Mandators.Where(m => m.Guid == station.MandatorGuid).FirstOrDefault();            
            this.InitializeClient();
            var header = this.CreateHeader();
            var resp = new ResponseStatus();
            RequestCheckInRequestType checkin = new RequestCheckInRequestType();
            checkin.MerchantInformation = new MerchantInformationType();
            checkin.MerchantInformation.ServiceAgentUuid = mandator.TwintServiceAgentID;
            checkin.MerchantInformation.CashRegisterId = CashRegisterId;
            checkin.MerchantInformation.ItemElementName = ItemChoiceType.MerchantUuid;
            checkin.MerchantInformation.Item = MerchantId;
            // The ItemChoiceType1 identifier makes Item serialize as the CustomerRelationUuid
            // element.
            checkin.ItemElementName = ItemChoiceType1.CustomerRelationUuid;
            checkin.Item = CustomerRelationId;
            LoyaltyType loyalty = new LoyaltyType();
            loyalty.Program = LoyaltyProgram;
            loyalty.Reference = LoyaltyReference;
            loyalty.ExtendedReferenceDescription = LoyaltyExtendedReference;
            checkin.LoyaltyInformation = loyalty;

            Log.Socket.Debug("TWINT - Request Checkin Request:");
            Log.Socket.Debug("MerchantId: " + MerchantId);
            Log.Socket.Debug("CashRegisterId: " + CashRegisterId);
            Log.Socket.Debug("ServiceAgentUuid: " + mandator.TwintServiceAgentID);
            Log.Socket.Debug("CustomerRelationUuid: " + CustomerRelationId);
            Log.Socket.Debug("LoyaltyProgram: " + LoyaltyProgram);
            Log.Socket.Debug("LoyaltyReference: " + LoyaltyReference);
            Log.Socket.Debug("LoyaltyExtendedReference: " + LoyaltyExtendedReference);

            try
            {
                // Only the first loyalty entry in the response is logged; the response fields are
                // logged but not copied into the returned status.
                RequestCheckInResponse response = await Client.RequestCheckInAsync(header, checkin);
                Log.Socket.Debug("TWINT - Request Checkin Response:");
                Log.Socket.Debug("CashRegisterId: " + response.RequestCheckInResponseElement.CheckInNotification.MerchantInformation.CashRegisterId);
                Log.Socket.Debug("ServiceAgentId: " + response.RequestCheckInResponseElement.CheckInNotification.MerchantInformation.ServiceAgentUuid);
                Log.Socket.Debug("CustomerRelationId: " + response.RequestCheckInResponseElement.CheckInNotification.CustomerInformation.CustomerRelationUuid);
                Log.Socket.Debug("LoyaltyProgram: " + response.RequestCheckInResponseElement.CheckInNotification.CustomerInformation.Loyalty.FirstOrDefault().Program);
                Log.Socket.Debug("Addendum: " + response.RequestCheckInResponseElement.CheckInNotification.CustomerInformation.Addendum);
                Log.Socket.Debug("PairingId: " + response.RequestCheckInResponseElement.CheckInNotification.PairingUuid);
                Log.Socket.Debug("PairingStatus: " + response.RequestCheckInResponseElement.CheckInNotification.PairingStatus);
                Log.Socket.Debug("Token: " + response.RequestCheckInResponseElement.Token);

                return resp;
            }
            catch (Exception ex)
            {
                Log.Socket.Debug("TWINT - There was an exception at RequestCheckin: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Queries TWINT for the check-in state of one customer relation, only logs the returned
        /// notification, and returns a new ResponseStatus, or null on any exception.
        /// </summary>
        public async Task<ResponseStatus> MonitorCheckin(string MerchantId, string CashRegisterId, string CustomerRelationId)
        {
            context = new MPPAEntities();
            var station = context.Stations.Where(s => s.CardAcceptorID == CashRegisterId).FirstOrDefault();
            var mandator = context.Mandators.Where(m => m.Guid == station.MandatorGuid).FirstOrDefault();            
            this.InitializeClient();
            var header = this.CreateHeader();
            var resp = new ResponseStatus();
            MonitorCheckInRequestType checkin = new MonitorCheckInRequestType();
            checkin.MerchantInformation = new MerchantInformationType();
            checkin.MerchantInformation.ServiceAgentUuid = mandator.TwintServiceAgentID;
            checkin.MerchantInformation.CashRegisterId = CashRegisterId;
            checkin.MerchantInformation.ItemElementName = ItemChoiceType.MerchantUuid;
            checkin.MerchantInformation.Item = MerchantId;
            // The check-in is identified by customer relation uuid through the ItemChoiceType2
            // choice identifier.
            checkin.ItemElementName = ItemChoiceType2.CustomerRelationUuid;
            checkin.Item = CustomerRelationId;

            Log.Socket.Debug("TWINT - Monitor Checkin Request:");
            Log.Socket.Debug("MerchantId: " + MerchantId);
            Log.Socket.Debug("CashRegisterId: " + CashRegisterId);
            Log.Socket.Debug("ServiceAgentUuid: " + mandator.TwintServiceAgentID);
            Log.Socket.Debug("CustomerRelationUuid: " + CustomerRelationId);

            try
            {
                MonitorCheckInResponse response = await Client.MonitorCheckInAsync(header, checkin);
                Log.Socket.Debug("TWINT - Monitor Checkin Response:");
                Log.Socket.Debug("CashRegisterId: " + response.MonitorCheckInResponseElement.CheckInNotification.MerchantInformation.CashRegisterId);
                Log.Socket.Debug("ServiceAgentId: " + response.MonitorCheckInResponseElement.CheckInNotification.MerchantInformation.ServiceAgentUuid);
                Log.Socket.Debug("CustomerRelationId: " + response.MonitorCheckInResponseElement.CheckInNotification.CustomerInformation.CustomerRelationUuid);
                Log.Socket.Debug("LoyaltyProgram: " + response.MonitorCheckInResponseElement.CheckInNotification.CustomerInformation.Loyalty.FirstOrDefault().Program);
                Log.Socket.Debug("Addendum: " + response.MonitorCheckInResponseElement.CheckInNotification.CustomerInformation.Addendum);
                Log.Socket.Debug("PairingId: " + response.MonitorCheckInResponseElement.CheckInNotification.PairingUuid);
                Log.Socket.Debug("PairingStatus: " + response.MonitorCheckInResponseElement.CheckInNotification.PairingStatus);
                return resp;
            }
            catch (Exception ex)
            {
                Log.Socket.Debug("TWINT - There was an exception at MonitorCheckin: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Cancels the check-in of one customer relation with the reason PAYMENT_ABORT; the
        /// returned status is only logged, and the result is a new ResponseStatus or null on any
        /// exception.
        /// </summary>
        public async Task<ResponseStatus> CancelCheckin(string MerchantId, string CashRegisterId, string CustomerRelationId)
        {
            context = new MPPAEntities();
            var station = context.Stations.Where(s => s.CardAcceptorID == CashRegisterId).FirstOrDefault();
            var mandator = context.Mandators.Where(m => m.Guid == station.MandatorGuid).FirstOrDefault();
            this.InitializeClient();
            var header = this.CreateHeader();
            var resp = new ResponseStatus();
            CancelCheckInRequestType checkin = new CancelCheckInRequestType();
            checkin.MerchantInformation = new MerchantInformationType();
            checkin.MerchantInformation.ServiceAgentUuid = mandator.TwintServiceAgentID;
            checkin.MerchantInformation.CashRegisterId = CashRegisterId;
            checkin.MerchantInformation.ItemElementName = ItemChoiceType.MerchantUuid;
            checkin.MerchantInformation.Item = MerchantId;
            // The cancel reason is fixed to PAYMENT_ABORT for every call made through this method.
            checkin.Reason = CancelCheckinReason.PAYMENT_ABORT;
            checkin.ItemElementName = ItemChoiceType3.CustomerRelationUuid;
            checkin.Item = CustomerRelationId;

            Log.Socket.Debug("TWINT - Cancel Checkin Request:");
            Log.Socket.Debug("MerchantId: " + MerchantId);
            Log.Socket.Debug("CashRegisterId: " + CashRegisterId);
            Log.Socket.Debug("ServiceAgentUuid: " + mandator.TwintServiceAgentID);
            Log.Socket.Debug("CustomerRelationUuid: " + CustomerRelationId);

            try
            {
                CancelCheckInResponse response = await Client.CancelCheckInAsync(header, checkin);
                Log.Socket.Debug("TWINT - Cancel Checkin Response:");
                Log.Socket.Debug("Status: " + response.CancelCheckInResponseElement.Status);
                return resp;
            }
            catch (Exception ex)
            {
                Log.Socket.Debug("TWINT - There was an exception at CancelCheckin: " + ex.Message);
                return null;
            }
        }
        #endregion Public Methods
    }
}
