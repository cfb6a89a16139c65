/*
 * Handles a logoff request from a mobile application session. It checks the card acceptor ID,
 * looks up the terminal, and stops if the pooled session for this workstation and card acceptor is
 * bound to a different socket. Otherwise it marks the terminal logged out and saves, then updates
 * two cached station views: when no terminal of the station is still logged in, both views go
 * offline with products cleared; otherwise only this terminal's pumps are removed from the JSON
 * station info. Only the terminal save decides success; errors in the view updates are logged and
 * ignored.
 */
namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.ServiceMessages
{
  using System;
  using System.Collections.Generic;
  using System.Data.Entity.Validation;
  using System.Linq;
  using System.Net.Security;
  using System.Net.Sockets;
  using businessLayer.Models.StationViewModel;
  using Newtonsoft.Json;
  using datamodel;
  using Assets;
  using core.Sockets.MessageTypes.CommonMessages;
  using SocketServer;
  using SocketServer.Helpers;
  using SocketServer.SmaPool;
  using Pump = datamodel.Pump;

  public class LogoffMessage : ServiceMessageHandler
  {
    public LogoffMessage(ServiceRequest serviceRequest)
    {
      ServiceRequest = serviceRequest;
    }

    public override void HandleRequestOperation(Socket socket, SslStream ssl, string CertificateThumbprint)
    {
      Result = new Result();

      if (ServiceRequest.CardAcceptorID == null)
      {
        Result.OverallResult = RequestResultType.Failure;
        Result.ActionCodeText = "CardAcceptorID is missing.";
        return;
      }

      Terminal terminal = null;
      bool saveResult = true;

      using (var db = new MPPAEntities())
      {
        terminal = CheckTerminal(ServiceRequest.WorkstationID, ServiceRequest.CardAcceptorID, db);

        // No outcome is assigned on this path; Result is returned as CheckTerminal left it.
        if (terminal == null)
        {
          return;
        }

        var sma = SiteMobileApplicationPoolSSL.Get(ServiceRequest.CardAcceptorID, ServiceRequest.WorkstationID);
        // Logoff continues when no pooled session exists or when the pooled session uses this same
        // socket.
        if (sma != null)
        {
          if (sma.Socket != socket)
          {
            Result.OverallResult = RequestResultType.Failure;
            Result.Terminal = terminal;
            Log.Socket.Debug($"SMA with WorkstationID {ServiceRequest.WorkstationID} and CardAcceptorID = {ServiceRequest.CardAcceptorID} is already logged in on another socket.");

            return;
          }
        }

        terminal.LogOffTimeStamp = DateTime.UtcNow;
        terminal.IsLoggedIn = false;
        try
        {
          db.SaveChanges();
        }
        catch (DbEntityValidationException dbEx)
        {
          // A failed save makes the final result Failure, but the station view updates below still
          // run.
          saveResult = false;
          Log.Socket.Error("There was an error when updating the database: " + dbEx);
          ExceptionHelper.LogDbEntityValidationException(dbEx);
        }
        catch (Exception generalEx)
        {
          saveResult = false;
          Log.Socket.Error(generalEx);
        }
        try
        {
          var stationViewForMantro = db.StationViews.Where(x => x.StationGuid == terminal.StationGuid).FirstOrDefault();
          var stationViewForApp = db.StationViewApps.Where(x => x.Guid == terminal.StationGuid).FirstOrDefault();
          if (stationViewForApp != null)
          {
            // The terminal is tracked by the same context, so the IsLoggedIn = false set above is
            // counted here even if the earlier save failed; the station goes offline when this was
            // its last logged-in terminal.
            if (!terminal.Station.Terminals.Any(x => x.IsLoggedIn))
            {
              stationViewForApp.StationStatus = "offline";
              stationViewForApp.Products = string.Empty;
            }
            db.SaveChanges();
          }
          if (stationViewForMantro != null)
          {
            var stationV = JsonConvert.DeserializeObject<StationModelForMantro>(stationViewForMantro.StationInfo);
            if (!terminal.Station.Terminals.Any(x => x.IsLoggedIn))
            {
              stationV.IsLoggedIn = "false";
              stationV.Pmp = new List<PumpModelForMantro>();
              stationViewForMantro.StationInfo = JsonConvert.SerializeObject(stationV);
              stationViewForMantro.StationStatus = "offline";
              stationViewForMantro.Products = string.Empty;
            }
            else
            {
              // Example: terminal A logs off with pumps P1 and P2 while terminal B stays logged
              // in, so P1 and P2 leave Pmp and B's pumps remain; a pump not in the list gives
              // null, and removing null changes nothing.
              foreach (Pump pump in terminal.Pumps)
              {
                var pumpFromMantro = stationV.Pmp.Where(x => x.PId == pump.Guid.ToString()).FirstOrDefault();
                stationV.Pmp.Remove(pumpFromMantro);
              }
              stationViewForMantro.StationInfo = JsonConvert.SerializeObject(stationV);
            }
            db.SaveChanges();
          }
        }
        catch (Exception ex)
        {
          Log.Socket.Error("Error logging off StationView: " + ex);
        }
      }
      // Reflects only the terminal save, not the station view updates.
      Result.OverallResult = (saveResult) ? RequestResultType.Success : RequestResultType.Failure;
      Result.Terminal = terminal;
    }
  }
}
