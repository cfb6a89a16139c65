/*
 * Base class for service-message handlers on the socket server, plus static helpers for raw
 * request XML. A subclass implements HandleRequestOperation, fills ServiceRequest and Result, and
 * then calls CreateResponse to turn that Result into a ServiceResponse. CheckTerminal writes its
 * failure details into Result, so Result must be assigned before it is called. XMLValidation
 * checks for the three header attributes, and CreateDeserializationErrorResponse builds a failure
 * reply with action code 904 from those same attributes.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.ServiceMessages;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.datamodel;
using log4net;
using System;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Xml.Linq;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.ServiceMessages
{
  public abstract class ServiceMessageHandler
  {
    #region Message process

    /// <summary>
    /// CreateResponse treats ServiceRequest as optional, but Result is mandatory.
    /// </summary>
    public ServiceRequest ServiceRequest { get; set; }
    public ServiceResponse ServiceResponse { get; set; }
    public Result Result { get; set; }

    public abstract void HandleRequestOperation(Socket socket, SslStream ssl, string CertificateThumbprint);

    public ServiceResponse CreateResponse()
    {
      // A null Result means no processing has happened, so this throws instead of returning an
      // empty response.
      if (Result == null)
      {
        Log.Socket.Error("Message must pe proccessed first");

        throw new Exception("Message must pe proccessed first");
      }

      ServiceResponse response = new ServiceResponse();

      // Without a request, the response header fields keep their default values.
      if (ServiceRequest != null)
      {
        // inherit the header values
        response.RequestType = ServiceRequest.RequestType;
        response.RequestID = ServiceRequest.RequestID;
        response.WorkstationID = ServiceRequest.WorkstationID;
        // CardAcceptorID is copied only when present, so a null request value never overwrites the
        // response default.
        if (ServiceRequest.CardAcceptorID != null)
          response.CardAcceptorID = ServiceRequest.CardAcceptorID;
      }

      // set overall result based on the given processing result
      response.OverallResult = Result.OverallResult;

      if (Result.OverallResult == RequestResultType.Success)
      {
        // On success, an empty Terminal element is created only when Result.Terminal is set; none
        // of its values are copied here.
        if (Result.Terminal != null)
        {
          response.Terminal = new ServiceResponseTerminal();
        }
      }
      else
      {
        // DiagnosisResult is created only when a code or a text exists, and the two checks below
        // depend on that. For example, an unknown terminal in CheckTerminal sets only the text, so
        // DiagnosisActionCode stays unset.
        if (Result.ActionCode != null || Result.ActionCodeText != null)
        {
          response.DiagnosisResult = new ServiceResponseDiagnosisResult();
        }
        if (Result.ActionCode != null)
        {
          response.DiagnosisResult.DiagnosisActionCode = Result.ActionCode;
        }
        if (Result.ActionCodeText != null)
        {
          response.DiagnosisResult.DiagnosisActionCodeText = Result.ActionCodeText;
        }
      }
      
      // The result is logged at Info level only for Login requests.
      if (response.RequestType == ServiceRequestType.Login)
      {
        Log.Socket.Info($"Device:  The OverallResult of the response message is set to '{response.OverallResult.ToString()}' for CardAcceptorId: {response.CardAcceptorID}.");
      }

      return response;
    }

    /// <summary>
    /// Each missing attribute is logged before returning, rather than stopping at the first one.
    /// Only presence on the root element is checked, not the values. Malformed XML makes
    /// XElement.Parse throw.
    /// </summary>
    static public bool XMLValidation(string xmlMessage)
    {
        bool validationresult = true;
      XElement xml_doc = XElement.Parse(xmlMessage);

      XAttribute xRequestType = xml_doc.Attribute("RequestType");
      XAttribute xWorkstationID = xml_doc.Attribute("WorkstationID");
      XAttribute xRequestID = xml_doc.Attribute("RequestID");

      if (xRequestType == null)
      {
        validationresult = false;
        Log.Socket.Error("RequestType missing.");
      }

      if (xWorkstationID == null)
      {
        validationresult = false;
        Log.Socket.Error("WorkstationID missing.");
      }

      if (xRequestID == null)
      {
        validationresult = false;
        Log.Socket.Error("RequestID missing.");
      }

      return validationresult;
    }

    /// <summary>
    /// Reads the header attributes straight from the raw text, so it expects them to exist, as
    /// XMLValidation checks.
    /// </summary>
    static public ServiceResponse CreateDeserializationErrorResponse(string xmlMessage)
    {
      ServiceResponse response = new ServiceResponse();

      XElement xml_doc = XElement.Parse(xmlMessage);

      XAttribute xRequestType = xml_doc.Attribute("RequestType");
      XAttribute xWorkstationID = xml_doc.Attribute("WorkstationID");
      XAttribute xRequestID = xml_doc.Attribute("RequestID");


      ServiceRequestType requestType;
      // RequestType is set only when the attribute text parses as a ServiceRequestType; otherwise
      // it keeps its default.
      if (Enum.TryParse(xRequestType.Value, out requestType))
        response.RequestType = requestType;

      response.OverallResult = RequestResultType.Failure;
      response.WorkstationID = xWorkstationID.Value;
      response.RequestID = xRequestID.Value;
      response.DiagnosisResult = new ServiceResponseDiagnosisResult();
      response.DiagnosisResult.DiagnosisActionCode = "904";
      response.DiagnosisResult.DiagnosisActionCodeText = "Deserialization failed. Incorrect xml format.";

      Log.Socket.Debug($"The OverallResult of the response message is set to '{response.OverallResult.ToString()}'.");

      return response;
    }


    public Terminal CheckTerminal(string workstationID, string cardAcceptorID, MPPAEntities db)
    {
      // A terminal matches only when both its WorkstationID and its station's CardAcceptorID
      // match.
      Terminal terminal = db.Terminals.FirstOrDefault(t => t.WorkstationID == workstationID && t.Station.CardAcceptorID == cardAcceptorID);

      if (terminal == null)
      {
        Result.OverallResult = RequestResultType.Failure;
        Result.ActionCodeText = string.Format("There is no terminal with WorkstationID = {0} belonging to station with CardAcceptorID = {1} in database.", workstationID, cardAcceptorID);

        Log.Socket.Debug(string.Format("There is no terminal with WorkstationID = {0} belonging to station with CardAcceptorID = {1} in database.", workstationID, cardAcceptorID));

        return null;
      }
      // A terminal that exists but is logged out fails with action code 949, and null is returned
      // as in the not-found case.
      if (terminal.IsLoggedIn == false)
      {
        Result.OverallResult = RequestResultType.Failure;
        Result.ActionCode = "949";
        Result.ActionCodeText = "Terminal is not logged in.";

        Log.Socket.Debug(string.Format("The terminal with WorkStatioID = {0} and CardAcceptorID = {1} is not logged in.", workstationID, cardAcceptorID));

        return null;
      }

      return terminal;
    }

    #endregion
  }
}
