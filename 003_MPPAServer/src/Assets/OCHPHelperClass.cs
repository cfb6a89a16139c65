/*
 * Keeps the local station database in step with remote OCHP SOAP services and queries those
 * services on demand. Each service method first calls InitializeClient to build fresh WCF clients
 * and a security header. It then opens an OperationContextScope on one client's channel, adds the
 * header and sends the request. DbUpdate pulls the charge point changes since the stored timestamp
 * and then creates, updates or deletes stations, charging points, connectors and operating-time
 * rows. After that it saves a new timestamp and calls MixedStation to link nearby stations.
 * UpdateOchpStations and UpdateChargingPoints loop without end on timers from GeneralSettings. A
 * settings row is read once into a static field, and its credentials feed both the SOAP header and
 * the direct operator client.
 */
#region

using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.selvenex.services.mppa.core.OCHPDirect;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.Repositories;

#endregion

namespace com.selvenex.services.mppa.core.Assets
{
    /// <summary>
    /// Every service method reassigns the client, header and scope properties, so calls running at
    /// the same time on one instance share and overwrite them.
    /// </summary>
    internal class OCHPHelperClass
    {
        /// <summary>
        /// Each method assigns this in a using block, so the scope is disposed when that block
        /// ends; the property still refers to the disposed scope afterwards.
        /// </summary>
        public OperationContextScope Scope { get; set; }
        /// <summary>
        /// Used for the charge point list and list-update calls.
        /// </summary>
        public OCHP_13Client Client { get; set; }
        /// <summary>
        /// Used for registering and reading service endpoints.
        /// </summary>
        public OCHP_13directClient DirectClient { get; set; }
        public OCHP_13liveClient LiveClient { get; set; }
        /// <summary>
        /// Built anew in GetEvseStatus for each call, with a binding and address taken from stored
        /// endpoint rows rather than from configuration.
        /// </summary>
        public Operator_OCHPdirect_01Client OperatorDirect { get; set; }
        public Provider_OCHPdirect_01Client ProviderDirect { get; set; }
        /// <summary>
        /// Added to the outgoing headers inside each scope; its user name and password come from
        /// the static settings row.
        /// </summary>
        public SoapSecurityHeader SoapHeader { get; set; }
        /// <summary>
        /// Builds new client objects on every call, so each request uses fresh channels. If the
        /// static settings row is null because the settings table was empty, reading its
        /// credentials throws NullReferenceException.
        /// </summary>
        public void InitializeClient()
        {
            // The string passed to each generated client selects a named endpoint configuration
            // from the application config.
            Client = new OCHP_13Client("eCHS_Q-System2");
            DirectClient = new OCHP_13directClient("eCHS_Q-System-direct1");
            LiveClient = new OCHP_13liveClient("eCHS_Q-System-live");
            SoapHeader = new SoapSecurityHeader("id", settings.SmartLabUserName, settings.SmartLabPassword);
        }

        /// <summary>
        /// Static initializers run in declaration order, so the context must come before the
        /// repository, and the repository before settings.
        /// </summary>
        private static MPPAEntities context = new MPPAEntities();
        private static SettingsRepository settingsRepository = new SettingsRepository(context);
        /// <summary>
        /// FirstOrDefault yields null when the settings table is empty. The value is read once when
        /// the type initializes and is not reassigned anywhere in this class, so later edits to the
        /// row are not seen here.
        /// </summary>
        private static SettingsForAdmin settings = settingsRepository.GetAll().FirstOrDefault();

        /// <summary>
        /// Returns the service call's task without awaiting it; the caller awaits it. The scope is
        /// disposed as soon as this method returns, and the header is attached before the call
        /// starts.
        /// </summary>
        public Task<GetChargePointListResponse> GetChargePointListAsync()
        {
            InitializeClient();

            // The scope makes OperationContext.Current refer to this channel's context, so the
            // header added next applies to calls made through Client.
            using (Scope = new OperationContextScope(Client.InnerChannel))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(SoapHeader);

                var request = new GetChargePointListRequest();

                var chargePointList = Client.GetChargePointListAsync(request);

                return chargePointList;
            }
        }
        /// <summary>
        /// Runs synchronously and registers up to two new provider endpoints, one valid until 01:00
        /// UTC tomorrow and one until 01:00 UTC the day after. How many it sends depends on how
        /// many stored "HEC" provider endpoints are still valid tomorrow. It returns the service's
        /// Result, or an empty Result if the call throws.
        /// </summary>
        public Result AddServiceEndpointAsync()
        {
            InitializeClient();
            using (Scope = new OperationContextScope(DirectClient.InnerChannel))
            {
                var result = new Result();
                // A separate context from the static one, so the endpoint query reads the current
                // database state.
                var context = new MPPAEntities();
                var repository = new OCHPEndpointRepository(context);

                // Both days come from UtcNow. The check values are built without a DateTimeKind
                // and stay Unspecified, matching how the ValidTo values are compared.
                var tomorrow = DateTime.UtcNow.AddDays(1);
                var afterTomorrow = DateTime.UtcNow.AddDays(2);
                // Example: at 22:30 UTC on day D, checkNextDay is D+1 01:00 and checkNextDayPlus
                // is D+2 01:00.
                var checkNextDay = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 1, 00, 00);
                var checkNextDayPlus = new DateTime(afterTomorrow.Year, afterTomorrow.Month, afterTomorrow.Day, 1, 00, 00);


                // checkNextDayPlus is later than checkNextDay, so any row passing the second test
                // also passes the first. The filter keeps provider "HEC" rows valid until at least
                // 01:00 tomorrow.
                var listEndpoints = repository.GetAll()
                    .Where(
                        y =>
                            y.EndpointType == "Provider" && y.EndpointName == "HEC" &&
                            (y.ValidTo.Value >= checkNextDay || y.ValidTo.Value >= checkNextDayPlus)).ToList();

                // The header is added after the database query, while the scope is active and
                // before the service call.
                OperationContext.Current.OutgoingMessageHeaders.Add(SoapHeader);

                var whiteList = new[] { "YYHECE%" };

                // Fixed two-slot arrays: slot 0 is the tomorrow endpoint and slot 1 the day-after
                // endpoint. The operator array is never filled, so it is always sent empty.
                var operatorEndpointArray = new OperatorEndpoint[2];
                var providerEndpointArray = new ProviderEndpoint[2];

                // With no valid stored endpoint, both this block and the next one run, so slots 0
                // and 1 are both filled.
                if (listEndpoints.Count() == 0)

                {
                    // Each new endpoint gets its own token from
                    // OCHPSynchronizeHelper.GenerateNewToken, so the two endpoints sent in one
                    // call carry different tokens.
                    var newEndPointProvider = new ProviderEndpoint
                    {
                        url = "https://ochp.example/ochpendpoint",
                        accessToken = OCHPSynchronizeHelper.GenerateNewToken()
                    };

                    // The DateTime has Utc kind and a fixed 01:00 time. In this custom format, T
                    // and Z are copied as literal characters, giving text of the form
                    // yyyy-MM-ddT01:00:00Z.
                    var validTo = new DateTimeType
                    {
                        DateTime = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 1, 00, 00, DateTimeKind.Utc)
                            .ToString("yyyy-MM-ddTHH:mm:ssZ")
                    };

                    // Providers on this endpoint are limited by the fixed whitelist pattern.
                    newEndPointProvider.whitelist = new[] { "YYHECC%" };
                    newEndPointProvider.validUntil = validTo;

                    providerEndpointArray[0] = newEndPointProvider;
                }

                // Runs for zero or one stored endpoints. Trace: count 0 fills slots 0 and 1; count
                // 1 fills only slot 1; count 2 or more fills neither, and the call is still made
                // with two empty arrays.
                if (!(listEndpoints.Count() > 1))
                {
                    var newEndPointProvider = new ProviderEndpoint
                    {
                        url = "https://ochp.example/ochpendpoint",
                        accessToken = OCHPSynchronizeHelper.GenerateNewToken()
                    };

                    var validTo = new DateTimeType
                    {
                        DateTime = new DateTime(afterTomorrow.Year, afterTomorrow.Month, afterTomorrow.Day, 1, 00, 00, DateTimeKind.Utc)
                            .ToString("yyyy-MM-ddTHH:mm:ssZ")
                    };

                    newEndPointProvider.whitelist = new[] { "YYHECC%" };
                    newEndPointProvider.validUntil = validTo;

                    providerEndpointArray[1] = newEndPointProvider;
                }


                try
                {
                    // Null slots are removed, so the provider array sent holds between zero and
                    // two endpoints.
                    result = DirectClient.AddServiceEndpoints(providerEndpointArray.Where(p => p != null).ToArray(), operatorEndpointArray.Where(o => o != null).ToArray());
                }
                catch (Exception e)
                {
                    // Only the exception message is logged. The method then returns the empty
                    // Result created at the start, so callers can't tell a failure from an empty
                    // reply by an exception.
                    Log.Socket.Error("Error to OCHP upload endpoint. " + e.Message);
                }

                return result;
            }
        }

        /// <summary>
        /// Runs synchronously despite its name. It reads both endpoint lists from the direct
        /// service and packs them into one response object.
        /// </summary>
        public GetServiceEndpointsResponse GetServiceEndpointsAsync()
        {
            InitializeClient();
            using (Scope = new OperationContextScope(DirectClient.InnerChannel))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(SoapHeader);

                var request = new GetServiceEndpointsRequest();

                // The empty arrays are replaced by the out parameters of GetServiceEndpoints; they
                // exist only so the variables have a type and an initial value.
                var providerEndpointArray = new ProviderEndpoint[0];
                var operatorEndpointArray = new OperatorEndpoint[0];

                var result = DirectClient.GetServiceEndpoints(out providerEndpointArray, out operatorEndpointArray);

                var output = new GetServiceEndpointsResponse();

                output.operatorEndpointArray = operatorEndpointArray;
                output.providerEndpointArray = providerEndpointArray;

                return output;
            }
        }

        /// <summary>
        /// Starts a list-update request since the last stored sync time and returns its task
        /// without awaiting it. It returns null when there is no settings row, and DbUpdate then
        /// fails on the null and logs the error.
        /// </summary>
        public Task<GetChargePointListUpdatesResponse> GetChargePointListUpdatesAsync()
        {
            InitializeClient();
            // A fresh context is used, so the timestamp written by the previous DbUpdate run is
            // read from the database and not from the static settings snapshot.
            var context = new MPPAEntities();
            var settingsRepository = new SettingsRepository(context);

            var stations = settingsRepository.GetAll().FirstOrDefault();


            if (stations != null)
            {
                // On the first sync no timestamp exists, so the request asks for updates since ten
                // years before now.
                if (!stations.OCHPTimeStamp.HasValue)
                {
                    using (Scope = new OperationContextScope(Client.InnerChannel))
                    {
                        OperationContext.Current.OutgoingMessageHeaders.Add(SoapHeader);

                        var request = new GetChargePointListUpdatesRequest();

                        // DateTime.Now is local time, and the format writes a literal Z after it.
                        var lastDate = new DateTimeType
                        {
                            DateTime = DateTime.Now.AddYears(-10).ToString("yyyy-MM-ddTHH:mm:ssZ")
                        };

                        request.lastUpdate = lastDate;

                        var chargePointListUpdates = Client.GetChargePointListUpdatesAsync(request);

                        return chargePointListUpdates;
                    }
                }
                else
                {
                    // Later syncs ask only for changes since the timestamp DbUpdate stored after
                    // its last successful run.
                    using (Scope = new OperationContextScope(Client.InnerChannel))
                    {
                        OperationContext.Current.OutgoingMessageHeaders.Add(SoapHeader);

                        var request = new GetChargePointListUpdatesRequest();

                        // The stored value comes from DateTime.Now. ToUniversalTime treats Local
                        // and Unspecified kinds as local time, so the value is shifted to UTC
                        // before the Z suffix is written.
                        var lastDate = new DateTimeType { DateTime = stations.OCHPTimeStamp.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") };

                        request.lastUpdate = lastDate;

                        var chargePointListUpdates = Client.GetChargePointListUpdatesAsync(request);

                        return chargePointListUpdates;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Joins the two tokens as "receiver:sender" and returns the Base64 of its UTF-8 bytes, the
        /// same shape as an HTTP Basic credential. Example: "abc" and "xyz" give "abc:xyz", which
        /// encodes to "YWJjOnh5eg==".
        /// </summary>
        public string GetAuthorizationToken(string receiverToken, string senderToken)
        {

            var stringToken = receiverToken + ":" + senderToken;

            // UTF-8 keeps non-ASCII token characters intact in the byte form that gets encoded.
            var codificationType = Encoding.UTF8;

            byte[] bytes;

            bytes = codificationType.GetBytes(stringToken);

            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Asks the operator's direct service for the status of the given EVSE ids. It returns the
        /// service's array, null if that call throws, or an empty EvseStatusType array when no
        /// matching endpoints exist or the endpoint lookup fails.
        /// </summary>
        public object[] GetEvseStatus(List<string> listEvseId)
        {
            var operatorEndpoint = new OCHPEndpoint();
            var providerEndpoint = new OCHPEndpoint();

            // The outer try covers the database lookups and client setup; the inner try covers
            // only the service call.
            try
            {
                var context = new MPPAEntities();
                var repository = new OCHPEndpointRepository(context);

                var now = DateTime.UtcNow;
                var tomorrow = now.AddDays(1);

                // Valid window for endpoints: ValidTo is after 01:00 today (UTC date) and at most
                // 01:00 tomorrow. Example: at 14:00 UTC on day D, ValidTo must fall in (D 01:00,
                // D+1 01:00].
                var validEndpointTime = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 1, 00, 00);
                var validEndpointTimeYesterday = new DateTime(now.Year, now.Month, now.Day, 1, 00, 00);

                providerEndpoint = repository.GetAll()
                                         .Where(x => x.ValidTo <= validEndpointTime && x.ValidTo > validEndpointTimeYesterday &&
                                                     x.EndpointType == "Provider" && x.EndpointName == "HEC")
                                         .FirstOrDefault();

                // Unlike the provider lookup, the operator lookup does not filter on EndpointName.
                // The first operator row in the window is used.
                operatorEndpoint = repository.GetAll().Where(x => x.ValidTo <= validEndpointTime && x.ValidTo > validEndpointTimeYesterday && x.EndpointType == "Operator")
                                        .FirstOrDefault();

                // Both endpoints are needed, because the token is built from both stored access
                // tokens.
                if (providerEndpoint != null && operatorEndpoint != null)
                {
                    // Argument order matters: the operator token comes first and the provider
                    // token second, giving "operator:provider" before encoding.
                    var token = GetAuthorizationToken(operatorEndpoint.AccessToken, providerEndpoint.AccessToken);

                    // The address comes from the stored operator row, not from application config.
                    var endpoint =
                        new EndpointAddress(operatorEndpoint.EndpointURL);

                    // Transport security means the channel runs over HTTPS, so the stored URL must
                    // use the https scheme.
                    var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);

                    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

                    OperatorDirect = new Operator_OCHPdirect_01Client(binding, endpoint);

                    // The Authorization header is set by hand with the token built from the
                    // endpoint tokens, so the request carries that Basic value.
                    var httpRequestProperty = new HttpRequestMessageProperty();

                    httpRequestProperty.Headers[HttpRequestHeader.Authorization] = "Basic " + token;

                    // The settings credentials are also set on the client, because the binding's
                    // Basic credential type expects a user name and password.
                    OperatorDirect.ClientCredentials.UserName.UserName = settings.SmartLabUserName;
                    OperatorDirect.ClientCredentials.UserName.Password = settings.SmartLabPassword;

                    // A context created directly on the channel is passed to the scope, so message
                    // properties set on context2 apply to the call made inside it.
                    var context2 = new OperationContext(OperatorDirect.InnerChannel);

                    object[] evseStatusType = null;

                    using (new OperationContextScope(context2))
                    {

                        // Registering the property under HttpRequestMessageProperty.Name is what
                        // makes WCF add these HTTP headers to the outgoing request.
                        context2.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = httpRequestProperty;

                        try
                        {
                            var currentUpdateDateTime = new DateTimeType();

                            var stringDateTime = string.Empty;

                            // The id list is copied to an array for the service call. A null list
                            // throws here, and that error is caught just below.
                            evseStatusType = OperatorDirect.GetEvseStatus(listEvseId.ToArray());
                        }
                        catch (Exception ex)
                        {
                            // A failed call is logged in full and leaves evseStatusType null,
                            // which is what the caller receives.
                            Log.Socket.Error(ex.ToString());
                        }

                        // Returning inside the using block disposes the scope after the value is
                        // taken.
                        return evseStatusType;
                    }
                }
                else
                {
                    Log.Socket.Error("There is no valid endpoint for provider or operator.");
                }
            }
            catch (Exception e)
            {
                Log.Socket.Error(
                    "There was an error getting the endpoints for evse status. " + e.Message);
            }

            // Reached only when the endpoints were missing or their lookup threw; callers then get
            // an empty array rather than null.
            return new EvseStatusType[0];
        }

        /// <summary>
        /// One sync pass. It awaits the remote list of changed charge points and walks it in
        /// latitude order, matching each entry to a stored ChargingPoint by EvseId. A matched entry
        /// marked Closed is deleted with its links. Any other matched entry has its connectors,
        /// operating times and station rebuilt, and an unmatched entry that isn't Closed is
        /// created. After the loop it saves the timestamp and runs MixedStation. Any exception is
        /// logged and skips the timestamp save, so the next run asks from the same point again.
        /// </summary>
        public async Task DbUpdate()
        {
            try
            {
                var result = await GetChargePointListUpdatesAsync();

                // A null result, when there is no settings row, or a null array throws here. The
                // catch at the end logs it, and nothing is changed.
                var chargePointList = result.chargePointInfoArray.OrderBy(c => c.chargePointLocation.lat);

                // Stations with an empty MandatorGuid are the ones this sync creates and matches;
                // MixedStation uses the same split.
                var guidEmpty = Guid.Empty;
                var context = new MPPAEntities();

                // The snapshot is taken once, before the loop. Points created during this pass are
                // not in it, so an EvseId repeated in the same response creates another point.
                // SingleOrDefault throws if two stored points share an EvseId.
                var chargingPoints = context.ChargingPoints.ToList();

                // All repositories share this context, so a SaveChanges call commits work queued
                // through any of them.
                var stationsRepository = new StationsRepository(context);
                var connectorsCPRepository = new ConnectorCPRepository(context);
                var chargingPointsRepository = new ChargingPointRepository(context);
                var connectors = new ConnectorsRepository(context);
                var exceptionalClosingRepository = new ExceptionalClosingRepository(context);
                var exceptionalOpeningRepository = new ExceptionalOpeningRepository(context);
                var operatingTimeRepository = new OperatingTimesRepository(context);
                var regularHourRepository = new RegularHourRepository(context);
                var regularHourOperatingTime = new RegularHourOperatingTimesRepository(context);
                var exClosingOperating = new ExClosingOperatingRepository(context);
                var exOpeningOperating = new ExOpeningOperatingRepository(context);

                // A fixed culture keeps the conversion independent of the server's regional
                // settings. A string coordinate such as "52.5" is then read with '.' as the
                // decimal separator.
                var culture = new CultureInfo("en-US");


                foreach (var chargePoint in chargePointList)
                {
                    var existingChargingPoint = chargingPoints.SingleOrDefault(c => c.EvseId == chargePoint.evseId);
                    // These decimals are also used for exact-equality station matches below, so a
                    // coordinate only matches when every digit is the same.
                    var latitude = Convert.ToDecimal(chargePoint.chargePointLocation.lat, culture);
                    var longitude = Convert.ToDecimal(chargePoint.chargePointLocation.lon, culture);


                    if (existingChargingPoint != null)
                    {
                        // The status enum is compared by its name text, so only the value named
                        // "Closed" takes the delete path.
                        if (chargePoint.status.ChargePointStatusType1.ToString().Equals("Closed"))
                        {
                            // Counts points from the start-of-run snapshot on the same station. If
                            // this is the only one, the station is removed after the point.
                            var listChargingPoints =
                                chargingPoints.Where(c => c.StationGuid == existingChargingPoint.StationGuid).ToList();

                            Station stationToDelete = null;
                            if (!(listChargingPoints.Count() > 1))
                            {
                                stationToDelete = existingChargingPoint.Station;
                            }

                            // The navigation collection is copied first, so the loop doesn't
                            // enumerate a collection that the deletes change.
                            var connectorsToDelete =
                                                existingChargingPoint.ChargePointConnectors.ToList();

                            foreach (var connector in connectorsToDelete)
                            {
                                connectorsCPRepository.Delete(connector);
                            }

                            var operatingTimes = existingChargingPoint.OperatingTime;

                            // Link rows are deleted before the OperatingTime they reference, and
                            // all of them before the charging point. That order keeps no row
                            // pointing at a deleted parent.
                            if (operatingTimes != null)
                            {
                                var exceptionalClosings = operatingTimes.ExceptionalClosingOperatingTimes.ToList();
                                var exceptionalOpenings = operatingTimes.ExceptionalOpeningOperatingTimes.ToList();
                                var regularHours = operatingTimes.RegularHoursOperatingTimes.ToList();

                                foreach (var excClosing in exceptionalClosings)
                                {
                                    exClosingOperating.Delete(excClosing);
                                }

                                foreach (var excOpening in exceptionalOpenings)
                                {
                                    exOpeningOperating.Delete(excOpening);
                                }

                                foreach (var regHour in regularHours)
                                {
                                    regularHourOperatingTime.Delete(regHour);
                                }

                                operatingTimeRepository.Delete(operatingTimes);

                            }

                            // The delete is only queued on the shared context. It is committed by
                            // the next SaveChanges, which is either the one after a newly created
                            // point or the final timestamp save.
                            chargingPointsRepository.Delete(existingChargingPoint);

                            if (stationToDelete != null)
                            {
                                stationsRepository.Delete(stationToDelete);
                            }


                        }
                        else
                        {
                            // delete connectors latest 

                            var connectorsToDelete =
                                existingChargingPoint.ChargePointConnectors.ToList();

                            // Every existing connector link is dropped and then rebuilt from the
                            // incoming list, so connectors no longer reported disappear.
                            foreach (var connector in connectorsToDelete)
                            {
                                connectorsCPRepository.Delete(connector);
                            }

                            if (chargePoint.connectors != null)
                            {
                                var connectorList = chargePoint.connectors.ToList();

                                foreach (var currentConnector in connectorList)
                                {
                                    // Looks up a stored Connector whose format and standard names
                                    // both match. If none exists, a new Connector tagged "OCHP" is
                                    // created with the link.
                                    var connector =
                                        context.Connectors.FirstOrDefault(
                                            c =>
                                                c.ConnectorFormat == currentConnector.connectorFormat.ConnectorFormat1.ToString() &&
                                                c.ConnectorStandard == currentConnector.connectorStandard.ConnectorStandard1.ToString());

                                    if (connector == null)
                                    {
                                        var chargepointConnector = new ChargePointConnector
                                        {
                                            Guid = Guid.NewGuid(),
                                            Connector = new Connector
                                            {
                                                Guid = Guid.NewGuid(),
                                                ConnectorFormat = currentConnector.connectorFormat.ConnectorFormat1.ToString(),
                                                ConnectorStandard = currentConnector.connectorStandard.ConnectorStandard1.ToString(),
                                                ProviderName = "OCHP"
                                            },
                                            ChargingPoint = existingChargingPoint
                                        };

                                        connectorsCPRepository.Add(chargepointConnector);
                                    }
                                    else
                                    {
                                        var chargepointConnector = new ChargePointConnector
                                        {
                                            Guid = Guid.NewGuid(),
                                            Connector = connector,
                                            ChargingPoint = existingChargingPoint
                                        };

                                        connectorsCPRepository.Add(chargepointConnector);
                                    }

                                }
                            }

                            // Picks the operating-time object to clear. It is the stored one if
                            // the point has one, a new one if the incoming data has operating
                            // times, and otherwise null, which skips the whole block below.
                            var operatingTime = new OperatingTime();

                            if (existingChargingPoint.OperatingTime != null)
                            {
                                operatingTime = existingChargingPoint.OperatingTime;
                            }
                            else
                            {
                                if (chargePoint.operatingTimes != null)
                                {
                                    operatingTime.Guid = Guid.NewGuid();
                                }
                                else
                                {
                                    operatingTime = null;
                                }

                            }

                            if (operatingTime != null)
                            {
                                // The stored exceptional closing and opening links are always
                                // removed before the incoming ones are added back.
                                var exceptionalClosings = operatingTime.ExceptionalClosingOperatingTimes.ToList();
                                var exceptionalOpenings = operatingTime.ExceptionalOpeningOperatingTimes.ToList();
                                var regularHours = operatingTime.RegularHoursOperatingTimes.ToList();

                                foreach (var excClosing in exceptionalClosings)
                                {
                                    exClosingOperating.Delete(excClosing);
                                }

                                foreach (var excOpening in exceptionalOpenings)
                                {
                                    exOpeningOperating.Delete(excOpening);
                                }

                                // Trace: with no regular hours, the OperatingTime is deleted and
                                // set to null only when twentyforseven has a value. A fresh object
                                // whose twentyforseven is null stays in place until it is replaced
                                // just below.
                                if (regularHours.Count() == 0)
                                {
                                    if (operatingTime.twentyforseven != null)
                                    {
                                        operatingTimeRepository.Delete(operatingTime);

                                        operatingTime = null;
                                    }
                                }
                                else
                                {
                                    // With regular hours present, the links and the OperatingTime
                                    // itself are deleted. Incoming data then always gets a
                                    // brand-new OperatingTime with a new Guid.
                                    foreach (var regHour in regularHours)
                                    {
                                        regularHourOperatingTime.Delete(regHour);
                                    }

                                    operatingTimeRepository.Delete(operatingTime);

                                    operatingTime = null;
                                }

                                if (chargePoint.operatingTimes != null)
                                {
                                    // Items is a mixed object list: a bool item sets the 24/7 flag
                                    // and a RegularHoursType item becomes a RegularHour. A null
                                    // item throws at the type test and is caught at the end of
                                    // DbUpdate.
                                    var operatingTimeItems = chargePoint.operatingTimes.Items.ToList();

                                    operatingTime = new OperatingTime()
                                    {
                                        Guid = Guid.NewGuid()
                                    };

                                    foreach (var item in operatingTimeItems)
                                    {
                                        // The type test is exact, so subclasses or other item
                                        // types are ignored.
                                        if (item.GetType() == typeof(bool))
                                        {
                                            operatingTime.twentyforseven = Convert.ToBoolean(item);
                                        }
                                        else if (item.GetType() == typeof(RegularHoursType))
                                        {
                                            var regularHour = new RegularHour()
                                            {
                                                Guid = Guid.NewGuid()
                                            };

                                            // Reads weekday, periodBegin and periodEnd by property
                                            // name through reflection; other properties are
                                            // ignored. A null period value throws at ToString.
                                            var properties = item.GetType().GetProperties();

                                            foreach (var property in properties)
                                            {
                                                if (property.Name == "weekday")
                                                {
                                                    regularHour.weekday = Convert.ToInt32(property.GetValue(item, null));
                                                }
                                                else if (property.Name == "periodBegin")
                                                {
                                                    regularHour.periodBegin = property.GetValue(item, null).ToString();
                                                }
                                                else if (property.Name == "periodEnd")
                                                {
                                                    regularHour.periodEnd = property.GetValue(item, null).ToString();
                                                }
                                            }

                                            regularHour.ProviderName = "OCHP";

                                            // RegularHour rows are shared across points. An
                                            // existing row with the same weekday and the same
                                            // begin and end text is reused instead of adding a
                                            // duplicate.
                                            var regularHourBD = regularHourRepository.GetAll().FirstOrDefault(
                                                regHour =>
                                                    regHour.weekday == regularHour.weekday &&
                                                    regHour.periodBegin == regularHour.periodBegin &&
                                                    regHour.periodEnd == regularHour.periodEnd);

                                            if (regularHourBD == null)
                                            {
                                                var regularHourOperatingTimeTmp = new RegularHoursOperatingTime()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    RegularHour = regularHour,
                                                    OperatingTime = operatingTime
                                                };

                                                // Only the brand-new RegularHour is added. In the
                                                // else branch, the reused row is linked through a
                                                // new join row only.
                                                operatingTimeRepository.Add(operatingTime);

                                                regularHourRepository.Add(regularHour);

                                                regularHourOperatingTime.Add(regularHourOperatingTimeTmp);
                                            }
                                            else if (regularHourBD != null)
                                            {
                                                var regularHourOperatingTimeTmp2 = new RegularHoursOperatingTime()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    RegularHour = regularHourBD,
                                                    OperatingTime = operatingTime
                                                };

                                                operatingTimeRepository.Add(operatingTime);

                                                regularHourOperatingTime.Add(regularHourOperatingTimeTmp2);
                                            }
                                        }
                                    }


                                    // Exceptional periods are matched on the exact begin and end
                                    // text from the feed. A matching stored period is reused;
                                    // otherwise a new one is created and linked to this operating
                                    // time.
                                    var exceptionalClosings2 = chargePoint.operatingTimes.exceptionalClosings;

                                    if (exceptionalClosings2 != null)
                                    {
                                        foreach (var eClosing in exceptionalClosings2)
                                        {
                                            var exceptionalperiod = exceptionalClosingRepository.GetAll().FirstOrDefault(eClosing2 =>
                                                   eClosing2.periodBegin == eClosing.periodBegin.DateTime &&
                                                   eClosing2.periodEnd == eClosing.periodEnd.DateTime);

                                            if (exceptionalperiod == null)
                                            {
                                                var exceptionalPeriodOpTime = new ExceptionalClosingOperatingTime()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    ExceptionalClosing = new ExceptionalClosing
                                                    {
                                                        Guid = Guid.NewGuid(),
                                                        periodBegin = eClosing.periodBegin.DateTime,
                                                        periodEnd = eClosing.periodEnd.DateTime
                                                    },
                                                    OperatingTime = operatingTime
                                                };

                                                exClosingOperating.Add(exceptionalPeriodOpTime);
                                            }
                                            else
                                            {
                                                var exceptionalPeriodOpTime = new ExceptionalClosingOperatingTime()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    ExceptionalClosing = exceptionalperiod,
                                                    OperatingTime = operatingTime
                                                };

                                                exClosingOperating.Add(exceptionalPeriodOpTime);
                                            }
                                        }
                                    }


                                    // Same reuse-or-create rule as closings, applied to
                                    // exceptional openings.
                                    var exceptionalOpenings2 = chargePoint.operatingTimes.exceptionalOpenings;

                                    if (exceptionalOpenings2 != null)
                                    {
                                        foreach (var eOpening in exceptionalOpenings2)
                                        {
                                            var exceptionalperiod = exceptionalOpeningRepository.GetAll().FirstOrDefault(
                                                   eOpening2 =>
                                                       eOpening2.periodBegin ==
                                                       eOpening.periodBegin.DateTime &&
                                                       eOpening2.periodEnd ==
                                                       eOpening.periodEnd.DateTime);

                                            if (exceptionalperiod == null)
                                            {
                                                var exceptionalPeriodOpTime = new ExceptionalOpeningOperatingTime()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    ExceptionalOpening = new ExceptionalOpening
                                                    {
                                                        Guid = Guid.NewGuid(),
                                                        periodBegin = eOpening.periodBegin.DateTime,
                                                        periodEnd = eOpening.periodEnd.DateTime
                                                    },
                                                    OperatingTime = operatingTime
                                                };

                                                exOpeningOperating.Add(exceptionalPeriodOpTime);
                                            }
                                            else
                                            {
                                                var exceptionalPeriodOpTime = new ExceptionalOpeningOperatingTime()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    ExceptionalOpening = exceptionalperiod,
                                                    OperatingTime = operatingTime
                                                };

                                                exOpeningOperating.Add(exceptionalPeriodOpTime);
                                            }
                                        }
                                    }
                                }
                            }

                            // Finds a non-mandator station at exactly these coordinates.
                            // SingleOrDefault throws if two such stations share the same
                            // coordinates.
                            var station =
                                stationsRepository.GetAll().SingleOrDefault(
                                    s => s.GPSLat == latitude && s.GPSLong == longitude && s.MandatorGuid == guidEmpty);

                            // No station sits at the reported coordinates, so the point's own
                            // station is updated in place, including a move to the new
                            // coordinates.
                            if (station == null)
                            {
                                var existingStation = existingChargingPoint.Station;

                                if (existingStation != null)
                                {
                                    existingStation.Name = chargePoint.locationName;
                                    existingStation.Street1 = chargePoint.address;
                                    existingStation.Town = chargePoint.city;
                                    existingStation.Country = chargePoint.country;
                                    existingStation.PostCode = chargePoint.zipCode;
                                    existingStation.Phone = chargePoint.telephoneNumber;

                                    // The station type is reset to ChargingStation only when the
                                    // coordinates change.
                                    if (existingStation.GPSLat != latitude || existingStation.GPSLong != longitude)
                                    {
                                        existingStation.GPSLat = latitude;

                                        existingStation.GPSLong = longitude;

                                        existingStation.StationType = StationTypeEnum.ChargingStation.ToString();
                                    }

                                    existingStation.Protocol = StationProtocolEnum.OCHP.ToString();

                                    // Clearing StationGuid removes any link to a mandator station.
                                    // MixedStation, run after the loop, sets it again for stations
                                    // within 200 m.
                                    existingStation.StationGuid = null;
                                }

                                existingChargingPoint.Status = chargePoint.status.ChargePointStatusType1.ToString();

                                // Null when the point has no operating times, or when its old ones
                                // were deleted and no new ones came in.
                                existingChargingPoint.OperatingTime = (operatingTime != null) ? operatingTime : null;

                                // A missing ratings block clears maximumPower rather than keeping
                                // the old value.
                                existingChargingPoint.maximumPower = (chargePoint.ratings != null)
                                    ? Convert.ToDecimal(chargePoint.ratings.maximumPower)
                                    : (decimal?)null;
                            }
                            else
                            {
                                // CHECK IF HAS TO DELETE CURRENT STATION 
                                var currentStation = new
                                {
                                    station = existingChargingPoint.Station

                                };

                                // Counts stored points on the current station from the database,
                                // to decide whether moving this point leaves that station empty.
                                var ListChargingPoints =
                                    chargingPointsRepository.GetAll().Where(c => c.StationGuid == currentStation.station.Guid).ToList();

                                // The old station is deleted only if this point is its sole member
                                // and it lies at other coordinates than the station found. A
                                // shared station, or one already at these coordinates, is kept.
                                if (ListChargingPoints.Count() <= 1 && (currentStation.station.GPSLat != latitude || currentStation.station.GPSLong != longitude))
                                {
                                    stationsRepository.Delete(currentStation.station);
                                }

                                // The navigation is cleared first, and then the foreign key and
                                // the navigation are both set to the found station, so they agree
                                // before the next save.
                                existingChargingPoint.Station = null;
                                existingChargingPoint.StationGuid = station.Guid;
                                existingChargingPoint.Station = station;
                                existingChargingPoint.Status = chargePoint.status.ChargePointStatusType1.ToString();

                                existingChargingPoint.OperatingTime = (operatingTime != null) ? operatingTime : null;

                                existingChargingPoint.maximumPower = (chargePoint.ratings != null)
                                    ? Convert.ToDecimal(chargePoint.ratings.maximumPower)
                                    : (decimal?)null;

                                // The target station is marked as an OCHP station because it now
                                // holds a point from this feed.
                                existingChargingPoint.Station.Protocol = StationProtocolEnum.OCHP.ToString();
                            }
                        }
                    }
                    else
                    {
                        // Unknown points reported as Closed are skipped, so no row is created for
                        // them.
                        if (!chargePoint.status.ChargePointStatusType1.ToString().Equals("Closed"))
                        {
                            // This Guid becomes the new ChargingPoint's Guid in most branches
                            // below and is stored as ChargingPointGuid on each new RegularHour.
                            // The branch that adds a point to an existing station with no
                            // operating times uses a fresh Guid instead.
                            var stationGuid = Guid.NewGuid();

                            var operatingTime = new OperatingTime();
                            if (chargePoint.operatingTimes != null)
                            {
                                // Guid.Empty on operatingTime is used later as the marker for "no
                                // operating times", so a real Guid is assigned only here.
                                operatingTime.Guid = Guid.NewGuid();
                                var operatingTimeItems = chargePoint.operatingTimes.Items.ToList();

                                foreach (var item in operatingTimeItems)
                                {
                                    // Null entries in the item list are skipped on this path.
                                    if (item != null)
                                    {


                                        if (item.GetType() == typeof(bool))
                                        {

                                            operatingTime.twentyforseven = Convert.ToBoolean(item);

                                        }
                                        else if (item.GetType() == typeof(RegularHoursType))
                                        {
                                            var regularHour = new RegularHour()
                                            {
                                                Guid = Guid.NewGuid()
                                            };

                                            var properties = item.GetType().GetProperties();

                                            foreach (var property in properties)
                                            {
                                                if (property.Name == "weekday")
                                                {
                                                    regularHour.weekday = Convert.ToInt32(property.GetValue(item, null));
                                                }
                                                else if (property.Name == "periodBegin")
                                                {
                                                    regularHour.periodBegin = property.GetValue(item, null).ToString();
                                                }
                                                else if (property.Name == "periodEnd")
                                                {
                                                    regularHour.periodEnd = property.GetValue(item, null).ToString();
                                                }
                                            }


                                            regularHour.ProviderName = "OCHP";
                                            regularHour.ChargingPointGuid = stationGuid;

                                            // Same reuse rule as in the update path: an existing
                                            // RegularHour with equal weekday and period text is
                                            // linked instead of adding a new one.
                                            var regularHourBD = regularHourRepository.GetAll().FirstOrDefault(
                                                regHour =>
                                                    regHour.weekday == regularHour.weekday &&
                                                    regHour.periodBegin == regularHour.periodBegin &&
                                                    regHour.periodEnd == regularHour.periodEnd);

                                            if (regularHourBD == null)
                                            {

                                                var regularHourOperatingTimeTmp = new RegularHoursOperatingTime()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    RegularHour = regularHour,
                                                    OperatingTime = operatingTime
                                                };

                                                regularHourRepository.Add(regularHour);

                                                regularHourOperatingTime.Add(regularHourOperatingTimeTmp);
                                            }
                                            else if (regularHourBD != null)
                                            {
                                                var regularHourOperatingTimeTmp2 = new RegularHoursOperatingTime()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    RegularHour = regularHourBD,
                                                    OperatingTime = operatingTime
                                                };

                                                regularHourOperatingTime.Add(regularHourOperatingTimeTmp2);
                                            }
                                        }
                                    }
                                }



                                // Exceptional closings are reused when a stored period has the
                                // same begin and end text; otherwise a new period is created, in
                                // both cases linked to operatingTime.
                                var exceptionalClosings2 = chargePoint.operatingTimes.exceptionalClosings;

                                if (exceptionalClosings2 != null)
                                {
                                    foreach (var exClosing in exceptionalClosings2)
                                    {
                                        var closingTime = exceptionalClosingRepository.GetAll().FirstOrDefault(c =>
                                                c.periodBegin == exClosing.periodBegin.DateTime &&
                                                c.periodEnd == exClosing.periodEnd.DateTime);

                                        if (closingTime == null)
                                        {
                                            var exceptionalPeriod = new ExceptionalClosingOperatingTime()
                                            {
                                                Guid = Guid.NewGuid(),
                                                ExceptionalClosing = new ExceptionalClosing
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    periodBegin = exClosing.periodBegin.DateTime,
                                                    periodEnd = exClosing.periodEnd.DateTime
                                                },
                                                OperatingTime = operatingTime
                                            };

                                            exClosingOperating.Add(exceptionalPeriod);
                                        }
                                        else
                                        {
                                            var exceptionalPeriodOpTime = new ExceptionalClosingOperatingTime()
                                            {
                                                Guid = Guid.NewGuid(),
                                                ExceptionalClosing = closingTime,
                                                OperatingTime = operatingTime
                                            };

                                            exClosingOperating.Add(exceptionalPeriodOpTime);
                                        }
                                    }
                                }


                                // The same reuse-or-create rule is applied to exceptional
                                // openings.
                                var exceptionalOpenings2 = chargePoint.operatingTimes.exceptionalOpenings;

                                if (exceptionalOpenings2 != null)
                                {
                                    foreach (var exOpening in exceptionalOpenings2)
                                    {
                                        var openingTime = exceptionalOpeningRepository.GetAll()
                                                .FirstOrDefault(
                                                    c => c.periodBegin == exOpening.periodBegin.DateTime &&
                                                         c.periodEnd == exOpening.periodEnd.DateTime);

                                        if (openingTime == null)
                                        {
                                            var exceptionalPeriod = new ExceptionalOpeningOperatingTime()
                                            {
                                                Guid = Guid.NewGuid(),
                                                ExceptionalOpening = new ExceptionalOpening
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    periodBegin = exOpening.periodBegin.DateTime,
                                                    periodEnd = exOpening.periodEnd.DateTime
                                                },
                                                OperatingTime = operatingTime
                                            };

                                            exOpeningOperating.Add(exceptionalPeriod);
                                        }
                                        else
                                        {
                                            var exceptionalPeriodOpTime = new ExceptionalOpeningOperatingTime()
                                            {
                                                Guid = Guid.NewGuid(),
                                                ExceptionalOpening = openingTime,
                                                OperatingTime = operatingTime
                                            };

                                            exOpeningOperating.Add(exceptionalPeriodOpTime);
                                        }
                                    }
                                }

                                // Added once, after all its links are built, so the whole
                                // operating-time graph is saved together.
                                operatingTimeRepository.Add(operatingTime);
                            }
                            else
                            {
                                // Marks that this point has no operating times; the object is
                                // never added to the context.
                                operatingTime.Guid = Guid.Empty;
                            }

                            // This queries the database. Because each new point is saved at the
                            // end of its iteration, a station created for an earlier point at the
                            // same coordinates is found here.
                            var station =
                                                context.Stations.FirstOrDefault(
                                                    s => s.MandatorGuid == guidEmpty && s.GPSLat == latitude && s.GPSLong == longitude);
                            // No non-mandator station exists at these coordinates, so a new
                            // station is built with the point attached.
                            if (station == null)
                            {

                                var newStation = new Station();

                                newStation.Guid = Guid.NewGuid();

                                newStation.Name = chargePoint.locationName;
                                newStation.Street1 = chargePoint.address;
                                newStation.Town = chargePoint.city;
                                newStation.Country = chargePoint.country;
                                newStation.PostCode = chargePoint.zipCode;
                                newStation.Phone = chargePoint.telephoneNumber;
                                newStation.GPSLat = Convert.ToDecimal(chargePoint.chargePointLocation.lat, culture);
                                newStation.GPSLong = Convert.ToDecimal(chargePoint.chargePointLocation.lon, culture);
                                newStation.StationType = StationTypeEnum.ChargingStation.ToString();
                                newStation.Protocol = StationProtocolEnum.OCHP.ToString();

                                var chargingPoint = newStation.ChargingPoints.FirstOrDefault(
                                    c =>
                                        c.EvseId == chargePoint.evseId);

                                if (chargingPoint == null)
                                {
                                    var newChargingPoint = new ChargingPoint();

                                    // The two branches differ only in whether OpeningTimesGuid is
                                    // set; it is left unset when the point has no operating times.
                                    if (operatingTime.Guid == Guid.Empty)
                                    {
                                        newChargingPoint.Guid = stationGuid;
                                        newChargingPoint.EvseId = chargePoint.evseId;
                                        newChargingPoint.Status = chargePoint.status.ChargePointStatusType1.ToString();
                                        newChargingPoint.StationGuid = newStation.Guid;


                                        newChargingPoint.maximumPower = (chargePoint.ratings != null)
                                            ? Convert.ToDecimal(chargePoint.ratings.maximumPower)
                                            : (decimal?)null;

                                        newChargingPoint.ProviderName = "OCHP";
                                    }
                                    else
                                    {
                                        newChargingPoint.Guid = stationGuid;
                                        newChargingPoint.EvseId = chargePoint.evseId;
                                        newChargingPoint.Status = chargePoint.status.ChargePointStatusType1.ToString();
                                        newChargingPoint.StationGuid = newStation.Guid;
                                        newChargingPoint.OpeningTimesGuid = operatingTime.Guid;

                                        newChargingPoint.maximumPower = (chargePoint.ratings != null)
                                            ? Convert.ToDecimal(chargePoint.ratings.maximumPower)
                                            : (decimal?)null;

                                        newChargingPoint.ProviderName = "OCHP";
                                    }

                                    // The point is attached through the station's collection, so
                                    // adding the station later also inserts the point.
                                    newStation.ChargingPoints.Add(newChargingPoint);

                                    var connectorList = chargePoint.connectors;

                                    if (connectorList != null)
                                    {
                                        foreach (var connector in connectorList)
                                        {
                                            // Reuses a stored Connector with matching format and
                                            // standard names; otherwise a new Connector tagged
                                            // "OCHP" is created for this point.
                                            var connector2 =
                                                         connectors.GetAll()
                                                             .FirstOrDefault(
                                                                 c =>
                                                                     c.ConnectorFormat ==
                                                                         connector.connectorFormat.ConnectorFormat1.ToString() &&
                                                                     c.ConnectorStandard ==
                                                                         connector.connectorStandard.ConnectorStandard1.ToString());

                                            if (connector2 == null)
                                            {
                                                var chargepointConnector = new ChargePointConnector
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    Connector = new Connector
                                                    {
                                                        Guid = Guid.NewGuid(),
                                                        ConnectorFormat = connector.connectorFormat.ConnectorFormat1.ToString(),
                                                        ConnectorStandard = connector.connectorStandard.ConnectorStandard1.ToString(),
                                                        ProviderName = "OCHP"
                                                    },
                                                    ChargingPoint = newChargingPoint
                                                };

                                                connectorsCPRepository.Add(chargepointConnector);
                                            }
                                            else
                                            {
                                                var chargepointConnector = new ChargePointConnector
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    Connector = connector2,
                                                    ChargingPoint = newChargingPoint
                                                };

                                                connectorsCPRepository.Add(chargepointConnector);
                                            }
                                        }
                                    }

                                }
                                else
                                {

                                    chargingPoint.EvseId = chargePoint.evseId;
                                    chargingPoint.Status = chargePoint.status.ChargePointStatusType1.ToString();
                                    chargingPoint.StationGuid = newStation.Guid;

                                    if (operatingTime.Guid == Guid.Empty)
                                    {
                                        chargingPoint.OpeningTimesGuid = operatingTime.Guid;
                                    }

                                    chargingPoint.maximumPower = (chargePoint.ratings != null)
                                        ? Convert.ToDecimal(chargePoint.ratings.maximumPower)
                                        : (decimal?)null;
                                }

                                // Adding the station queues it together with its new charging
                                // point; the connector links were queued separately above.
                                stationsRepository.Add(newStation);




                            }
                            else
                            {
                                // A station already exists at these coordinates, so only a new
                                // charging point is created and attached to it by StationGuid.
                                var chargingPoint = new ChargingPoint();

                                if (operatingTime.Guid == Guid.Empty)
                                {
                                    chargingPoint.Guid = Guid.NewGuid();
                                    chargingPoint.EvseId = chargePoint.evseId;
                                    chargingPoint.Status = chargePoint.status.ChargePointStatusType1.ToString();
                                    chargingPoint.StationGuid = station.Guid;

                                    chargingPoint.maximumPower = (chargePoint.ratings != null)
                                                               ? Convert.ToDecimal(chargePoint.ratings.maximumPower)
                                                               : (decimal?)null;

                                    chargingPoint.ProviderName = "OCHP";
                                }
                                else
                                {
                                    chargingPoint.Guid = stationGuid;
                                    chargingPoint.EvseId = chargePoint.evseId;
                                    chargingPoint.Status = chargePoint.status.ChargePointStatusType1.ToString();
                                    chargingPoint.StationGuid = station.Guid;
                                    chargingPoint.OpeningTimesGuid = operatingTime.Guid;

                                    chargingPoint.maximumPower = (chargePoint.ratings != null)
                                        ? Convert.ToDecimal(chargePoint.ratings.maximumPower)
                                        : (decimal?)null;

                                    chargingPoint.ProviderName = "OCHP";
                                }

                                // Connector links follow the same reuse-or-create rule as for a
                                // new station.
                                var connectorList = chargePoint.connectors;

                                if (connectorList != null)
                                {
                                    foreach (var connector in connectorList)
                                    {
                                        var connector2 =
                                                        context.Connectors.FirstOrDefault(
                                                            c =>
                                                                c.ConnectorFormat ==
                                                                    connector.connectorFormat.ConnectorFormat1.ToString() &&
                                                                c.ConnectorStandard ==
                                                                    connector.connectorStandard.ConnectorStandard1.ToString());

                                        if (connector2 == null)
                                        {
                                            var chargepointConnector = new ChargePointConnector
                                            {
                                                Guid = Guid.NewGuid(),
                                                Connector = new Connector
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    ConnectorFormat = connector.connectorFormat.ConnectorFormat1.ToString(),
                                                    ConnectorStandard = connector.connectorStandard.ConnectorStandard1.ToString(),
                                                    ProviderName = "OCHP"
                                                },
                                                ChargingPoint = chargingPoint
                                            };

                                            connectorsCPRepository.Add(chargepointConnector);
                                        }
                                        else
                                        {
                                            var chargepointConnector = new ChargePointConnector
                                            {
                                                Guid = Guid.NewGuid(),
                                                Connector = connector2,
                                                ChargingPoint = chargingPoint
                                            };

                                            connectorsCPRepository.Add(chargepointConnector);
                                        }
                                    }
                                }

                                chargingPointsRepository.Add(chargingPoint);
                            }

                            // A save after each new point makes its station visible to the
                            // database queries for later points. It also commits any updates and
                            // deletes queued by earlier iterations.
                            context.SaveChanges();
                        }
                    }
                }

                var settingsRepository = new SettingsRepository(context);

                // A missing settings row throws here. The timestamp is then not saved and
                // MixedStation does not run.
                var settings = settingsRepository.GetAll().FirstOrDefault();

                // Stored as local time; GetChargePointListUpdatesAsync converts it to UTC before
                // sending it.
                settings.OCHPTimeStamp = DateTime.Now;
                context.SaveChanges();

                // Runs only after a successful save and uses its own context, so it sees every
                // change from this pass.
                MixedStation();

            }
            catch (Exception ex)
            {
                Log.Socket.Error(ex.Message);
            }
        }

        /// <summary>
        /// Never returns normally. It runs one sync at once and then repeats after each wait.
        /// DbUpdate logs its own errors, so a failed pass doesn't stop the loop.
        /// </summary>
        public async Task UpdateOchpStations()
        {
            await DbUpdate();

            while (true)
            {
                // The interval is read again before each wait, so a changed OCHPTimer takes effect
                // on the next cycle. A value Convert.ToInt64 can't convert throws out of the loop
                // and faults the returned task.
                await Task.Delay(TimeSpan.FromMinutes(Convert.ToInt64(GeneralSettings.OCHPTimer)));
                await DbUpdate();
            }
        }

        /// <summary>
        /// Never returns normally. Unlike UpdateOchpStations, it waits one full interval before the
        /// first run.
        /// </summary>
        public async Task UpdateChargingPoints()
        {
            while (true)
            {
                await Task.Delay(TimeSpan.FromMinutes(Convert.ToInt64(GeneralSettings.UpdateChargePointTimer)));
                await ChargingPointUpdate();
            }
        }

        /// <summary>
        /// Opens a scope on the list client, attaches the header and builds a date from the stored
        /// ChargePointUpdateTimeStamp, or ten years back when none exists. It then records the
        /// current time as the new timestamp and saves it.
        /// </summary>
        private async Task ChargingPointUpdate()
        {
            var context = new MPPAEntities();

            // This call sits outside the try. If the static settings row is null, the exception
            // leaves this method and ends the UpdateChargingPoints loop.
            InitializeClient();

            var result = new GetStatusResponse();

            var settingsRepository = new SettingsRepository(context);

            var settings = settingsRepository.GetAll().FirstOrDefault();

            try
            {
                using (Scope = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(SoapHeader);

                    // A null settings row throws here and is caught and logged below, so the
                    // timestamp is left unchanged.
                    if (!settings.ChargePointUpdateTimeStamp.HasValue)
                    {

                        var date = new DateTimeType { DateTime = DateTime.Now.AddYears(-10).ToString("yyyy-MM-ddTHH:mm:ssZ") };
                    }
                    else
                    {
                        // Unlike the list-update request, the stored value is formatted as it
                        // stands, without a conversion to UTC.
                        var date = new DateTimeType { DateTime = settings.ChargePointUpdateTimeStamp.Value.ToString("yyyy-MM-ddTHH:mm:ssZ") };
                    }

                    // Stored as local time, and committed by the SaveChanges that follows.
                    settings.ChargePointUpdateTimeStamp = DateTime.Now;

                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("Error updating charge point status " + ex.ToString());
            }
        }

        /// <summary>
        /// Links each non-mandator station to a mandator station when the two are less than 200 m
        /// apart. The link sets StationGuid and marks the station type as mixed. Stations missing a
        /// coordinate are skipped. Errors are logged and end the pass, keeping links already saved.
        /// </summary>
        public void MixedStation()
        {
            var context = new MPPAEntities();
            // All stations are loaded once and split by whether MandatorGuid is empty; both
            // sequences are re-evaluated over this list when enumerated.
            var stations = context.Stations.ToList();

            var notMixedStations = stations.Where(s => s.MandatorGuid == Guid.Empty);
            var myHomeStations = stations.Where(s => s.MandatorGuid != Guid.Empty);

            try
            {
                if (notMixedStations != null && myHomeStations != null)
                {
                    foreach (var chargingPoint in notMixedStations)
                    {
                        foreach (var station in myHomeStations)
                        {
                            if (station.GPSLat.HasValue && station.GPSLong.HasValue && chargingPoint.GPSLat != null &&
                                chargingPoint.GPSLong != null)
                            {
                                // Decimal coordinates are cast to double for GeoCoordinate, which
                                // takes latitude first and then longitude.
                                var myHomeGeo = new GeoCoordinate((double)station.GPSLat.Value, (double)station.GPSLong.Value);

                                var otherStationGeo = new GeoCoordinate((double)chargingPoint.GPSLat.Value, (double)chargingPoint.GPSLong.Value);

                                // GetDistanceTo returns the great-circle distance in metres.
                                var distance = myHomeGeo.GetDistanceTo(otherStationGeo);

                                // Finds the same station in the context by its Guid, and that
                                // tracked entity is the one changed.
                                var updateStation =
                                    context.Stations.Where(s => s.Guid == chargingPoint.Guid)
                                        .SingleOrDefault();

                                if (updateStation != null)
                                {
                                    // Example: stations 150 m apart are linked and stations 250 m
                                    // apart are not. When several mandator stations are within 200
                                    // m, each match overwrites StationGuid, so the last one in
                                    // list order is kept.
                                    if (distance < 200)
                                    {
                                        updateStation.StationGuid = station.Guid;
                                        updateStation.StationType = StationTypeEnum.MixtStation.ToString();
                                        // Each link is saved at once, so links made before a later
                                        // exception stay in the database.
                                        context.SaveChanges();
                                    }

                                }
                            }

                        }

                    }
                }
            }
            catch (Exception ex)

            {
                // The whole exception object is passed to the logger, not just its message.
                Log.Socket.Error(ex);
            }
        }

        /// <summary>
        /// Fetches EVSE status for the given ids through GetEvseStatus, which handles its own
        /// errors and returns null or an empty array on failure. Anything thrown here is logged by
        /// message and not rethrown.
        /// </summary>
        public void UpdateEvseStatus(List<string> listEvseStatus)
        {
            try
            {
                var evseId = GetEvseStatus(listEvseStatus);

                var context = new MPPAEntities();

                var chargingPoints = context.ChargingPoints;

                context.SaveChanges();
            }
            catch (Exception e)
            {
                Log.Socket.Error(e.Message);
            }
        }
    }
}
