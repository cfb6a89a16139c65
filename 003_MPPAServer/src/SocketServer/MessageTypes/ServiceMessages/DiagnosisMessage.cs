/*
 * Builds and answers Diagnosis service requests for a workstation. GenerateRequest fills
 * ServiceRequest with the two IDs, an online diagnosis method and a UTC timestamp, then returns it
 * serialized as XML. HandleRequestOperation runs its checks in a fixed order: certificate
 * thumbprint, then CardAcceptorID presence, then the terminal lookup through CheckTerminal, then
 * the SMA pool entry. It reports Success only when the pooled entry for the IDs is bound to the
 * calling socket, and in that case it also restarts that entry's timer.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using System;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using System.Net.Security;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.ServiceMessages
{
    public class DiagnosisMessage : ServiceMessageHandler
    {
        /// <summary>
        /// The parameterless constructor creates empty request and response objects, so
        /// GenerateRequest can fill ServiceRequest directly.
        /// </summary>
        public DiagnosisMessage()
        {
            this.ServiceRequest = new ServiceRequest();
            this.ServiceResponse = new ServiceResponse();
        }

        /// <summary>
        /// Wraps a request that has already been received, so that HandleRequestOperation can be
        /// run on it.
        /// </summary>
        public DiagnosisMessage(ServiceRequest serviceRequest)
        {
            this.ServiceRequest = serviceRequest;
        }

        /// <summary>
        /// Overwrites RequestType, both IDs and POSData on the current ServiceRequest object and
        /// returns its XML form.
        /// </summary>
        public string GenerateRequest(string cardAcceptorId, string workstationId)
        {
            this.ServiceRequest.RequestType = ServiceRequestType.Diagnosis;
            this.ServiceRequest.CardAcceptorID = cardAcceptorId;
            this.ServiceRequest.WorkstationID = workstationId;

            var serviceRequestPosData = new ServiceRequestPOSData();

            serviceRequestPosData.DiagnosisMethod = ServiceRequestPOSDataDiagnosisMethod.OnLine;
            serviceRequestPosData.POSTimeStamp = DateTime.UtcNow;

            this.ServiceRequest.POSData = serviceRequestPosData;

            Log.Socket.Info("Diagnosis Response:  CardAcceptorID:" + ServiceRequest.CardAcceptorID + " WorkstationID:" + ServiceRequest.WorkstationID);

            return XmlTools.SerializeToXML(this.ServiceRequest);
        }

        public override void HandleRequestOperation(System.Net.Sockets.Socket socket, SslStream ssl, string CertificateThumbprint)
        {
            Result = new Result();

            TLSCertificateHelper tlsHelper = new TLSCertificateHelper();
            // A thumbprint mismatch sets Failure with an explanatory ActionCodeText and skips
            // every later check, including the pool lookup.
            if (!tlsHelper.ThumbprintIsValid(ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID, CertificateThumbprint))
            {
                Log.Socket.Error(String.Format("Certificate thumbprint for machine with WorkstationID = {0} belonging to station with CardAcceptorID = {1} is not valid.", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID));
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = String.Format("Certificate thumbprint for machine with WorkstationID = {0} and CardAcceptorID = {1} is not valid.", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID);
            }else

            {

                Result = new Result();

                // A request without a CardAcceptorID stops here, before any database or pool
                // access.
                if (this.ServiceRequest.CardAcceptorID == null)
                {
                    Result.OverallResult = RequestResultType.Failure;
                    Result.ActionCodeText = "CardAcceptorID is missing.";
                    return;
                }

                Terminal terminal = null;
                bool isLoggedIn = false;

                using (var context = new MPPAEntities())
                {
                    // If CheckTerminal returns null, the method returns with OverallResult not
                    // assigned by this method and no ActionCodeText set here.
                    terminal = CheckTerminal(ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID, context);
                    if (terminal == null)
                        return;
                }



                // The pool is keyed by CardAcceptorID plus WorkstationID, and the entry must hold
                // this very socket for the diagnosis to count as logged in.
                var sma = SiteMobileApplicationPoolSSL.Get(ServiceRequest.CardAcceptorID, ServiceRequest.WorkstationID);
                if (sma != null)
                {
                    // An entry bound to another socket means a different connection owns the
                    // login, so this request fails and leaves that entry's timer alone.
                    if (sma.Socket != socket)
                    {
                        isLoggedIn = false;
                        Log.Socket.Debug(string.Format("SMA with WorkstationID {0} and CardAcceptorID = {1} is already logged in on another socket.", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID));
                    }
                    else
                    {
                        // Only the connection that owns the entry restarts its timer.
                        sma.ResetTimer();
                        isLoggedIn = true;
                    }

                }
                else
                {
                    isLoggedIn = false;
                    Log.Socket.Debug(String.Format("No SMA can be found in the SMA Pool with workstationID = {0} and CardAcceptorID = {1}", ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID));
                }

                // Example: an entry found on this socket gives Success, while a missing entry or
                // one on another socket gives Failure with no ActionCodeText.
                Result.OverallResult = isLoggedIn ? RequestResultType.Success : RequestResultType.Failure;

            }

        }
    }
}
