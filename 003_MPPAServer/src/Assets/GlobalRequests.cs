/*
 * Holds one static, process-wide list pairing each CardServiceRequest with a user id string,
 * shared by all code that uses the field; List has no locking of its own.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using System.Web;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json;
using com.selvenex.services.mppa.businessLayer.Models;

namespace com.selvenex.services.mppa.core.Assets
{
    public class GlobalRequests
    {

        public static List<ResponseModelAuth> responseListGlobal = new List<ResponseModelAuth>();

        public class ResponseModelAuth
        {

            public CardServiceRequest request { get; set; }

            public string UserId { get; set; }

        }

    }
}
