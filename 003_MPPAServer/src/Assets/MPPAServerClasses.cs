/*
 * A static helper runs an endless minute-by-minute loop that checks the UTC clock against three
 * fixed times of day. On a match it runs one of three jobs: it deletes expiring OCHP endpoint
 * records, uploads this server's endpoint when a setting allows it, or downloads partner endpoints
 * into the database. SynchronizeEndpoints drives the loop through OchpSynchronizeCheck and
 * VerifyTimestamp. Each database job builds its own MPPAEntities context and
 * OCHPEndpointRepository. RandomString supplies 13-character tokens for GenerateNewToken.
 */
using System;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Syndication;
using System.Data;
using System.ServiceModel;
using Microsoft.AspNet.Identity;   
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using System.Linq;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.Repositories;
using log4net;
using System.Security.Principal;
using System.Web.Http;
using System.IO;
using System.Runtime.Serialization.Json;

#pragma warning disable 1591

namespace com.selvenex.services.mppa.core.Assets
{                                                                 
    public static class OCHPSynchronizeHelper
    {

        public static async void VerifyTimestamp()
        {
            try
            {
            // Only hour and minute are compared, so any tick that lands inside the matching minute
            // fires the job. For example, 00:30:45 UTC gives "00:30" and runs InvalidateTokens.
            string timeNow = DateTime.UtcNow.ToString("HH:mm");
            if(timeNow == "00:30")
            {
                await Task.Run(() => InvalidateTokens());
            }
            else if(timeNow ==  "11:50")
            {
                await Task.Run(() => UploadNewTokens());
            }
            else if(timeNow == "12:10")
            {
                await Task.Run(() => DownloadNewTokens());
            }
            }
            catch (Exception ex)
            {
                // Exceptions from all three jobs end up here and are logged, not rethrown.
                Log.Socket.Error(ex);
            }

        }

        public static void InvalidateTokens()
        {
            MPPAEntities dB = new MPPAEntities();
            OCHPEndpointRepository repository = new OCHPEndpointRepository(dB);

            try
            {
                DateTime utc = DateTime.UtcNow;
                // The cutoff is 01:00 UTC today. Run at 00:30, this also removes records that
                // expire within the next half hour.
                DateTime invalidateDay = new DateTime(
                    utc.Year, utc.Month, utc.Day, 1, 0 , 0, DateTimeKind.Utc
                );

                var lstToInvalidate =
                    repository.GetAll().Where(x => x.ValidTo.Value <= invalidateDay);

                // The deletes take effect only after the SaveChanges below; an exception in either
                // step is logged, and nothing is saved.
                repository.DeleteAll(lstToInvalidate);

                dB.SaveChanges();

            }
            catch (Exception ex)
            {
                Log.Socket.Error(ex);
            }
          
        }

        public static string GenerateNewToken()
        {
            return RandomString();
        }

        public static void UploadNewTokens()
        {
             OCHPHelperClass helper = new OCHPHelperClass();

            // When the setting is off, the 11:50 tick does nothing.
            if (GeneralSettings.DoOCHPEndpointUpload)
            {
                helper.AddServiceEndpointAsync();
            }

        }

        public static void DownloadNewTokens()
        {
            var provider = new System.Globalization.CultureInfo("en-US");

            MPPAEntities dB = new MPPAEntities();
            OCHPEndpointRepository repository = new OCHPEndpointRepository(dB);

            OCHPHelperClass helper = new OCHPHelperClass();
            // Operator and provider lists from this one response are stored, and all additions are
            // saved together at the end.
            OCHPDirect.GetServiceEndpointsResponse endpoint = helper.GetServiceEndpointsAsync();
            
            foreach(OCHPDirect.OperatorEndpoint op in endpoint.operatorEndpointArray)
            {
                // validUntil is parsed with en-US rules and converted to UTC, so it can be
                // compared with the stored ValidTo values.
                DateTime validTo = DateTime.Parse(op.validUntil.DateTime, provider).ToUniversalTime();

                // An operator endpoint counts as already present only if token, URL, expiry, the
                // empty name and the type all match. A change in any of them adds a new row.
                OCHPEndpoint endpointItem = repository.GetAll().Where(opEnd => opEnd.AccessToken == op.accessToken && opEnd.EndpointName == string.Empty &&
                  opEnd.EndpointURL == op.url && opEnd.ValidTo == validTo && opEnd.EndpointType == "Operator").FirstOrDefault();

                if (endpointItem == null)
                {
                    string whitelist = string.Empty;

                    foreach(String item in op.whitelist)
                    {
                        // Items are joined with a leading space each. For example, ["A","B"]
                        // becomes " A B".
                        whitelist = whitelist + " " + item;
                    }

                    repository.Add(new OCHPEndpoint
                    {
                        Guid = Guid.NewGuid(),
                        AccessToken = op.accessToken,
                        EndpointName = string.Empty,
                        EndpointType = "Operator",
                        EndpointURL = op.url,
                        ValidTo = validTo,
                        Whitelist = whitelist,
                    });

                }
            }

            foreach(OCHPDirect.ProviderEndpoint pe in endpoint.providerEndpointArray)
            {
                DateTime validTo = DateTime.Parse(pe.validUntil.DateTime, provider).ToUniversalTime();

                // Provider endpoints are matched and stored under the name "HEC" and type
                // "Provider", which keeps them apart from operator rows.
                OCHPEndpoint endpointItem = repository.GetAll().Where(opEnd => opEnd.AccessToken == pe.accessToken && opEnd.EndpointName == 
                    "HEC" && opEnd.EndpointURL == pe.url && opEnd.ValidTo == validTo && opEnd.EndpointType == "Provider").FirstOrDefault();

                if (endpointItem == null)
                {
                    string whitelist = string.Empty;

                    foreach (String item in pe.whitelist)
                    {
                        whitelist = whitelist + " " + item;
                    }

                    repository.Add(new OCHPEndpoint
                    {
                        Guid = Guid.NewGuid(),
                        AccessToken = pe.accessToken,
                        EndpointName = "HEC",
                        EndpointType = "Provider",
                        EndpointURL = pe.url,
                        ValidTo = validTo,
                        Whitelist = whitelist,
                    });

                }
            }

            try
            {
                // Only saving is guarded here. A parse or lookup failure above is not caught in
                // this method.
                dB.SaveChanges();
            }
            catch(Exception ex)
            {
                Log.Socket.Error("There was an error saving the endpoints. " + ex.Message);
            }

        }

        public static async Task SynchronizeEndpoints()
        {
            while (true)
            {
                // The loop waits a minute before every check, and its task never completes.
                await Task.Delay(TimeSpan.FromMinutes(1));
                // OchpSynchronizeCheck is async void, so this Task.Run finishes as soon as that
                // method reaches its first await. The loop therefore does not wait for a job to
                // end.
                await Task.Run(() => OchpSynchronizeCheck());
            }
        }

        public static async void OchpSynchronizeCheck()
        {
            await Task.Run(() => VerifyTimestamp());
        }

        public static string RandomString()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789-";
            char[] result = new char[13];
            byte[] buffer = new byte[1];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < result.Length; )
                {
                    rng.GetBytes(buffer);
                    // The 37 allowed characters divide 222 evenly (256 - 256 % 37 = 222). Bytes
                    // 0–221 are accepted, giving each character exactly 6 byte values, and bytes
                    // 222–255 are drawn again.
                    if (buffer[0] < 256 - 256 % chars.Length)
                    {
                        // i advances only when a byte is accepted, so rejected draws never leave a
                        // slot empty.
                        result[i++] = chars[buffer[0] % chars.Length];
                    }
                }
            }
            return new string(result);
        }
    }
}
