/*
 * Fetches tank strapping rows for one route over HTTP, turns the JSON response's "Result" array
 * into TankStrapping objects, and wraps the list in an OBTAROApiResult. A non-success status gives
 * a failed result with no data. Any exception during the call or parsing is caught, and its
 * message is put into a failed result. The request URL starts from VirtualRestPath, which comes
 * from the BaseHttpClient base.
 */
using TordeLio.OBTARO.Common.Enums;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace TordeLio.OBTARO.RestAPI
{
    public class TankObjects : BaseHttpClient
    {
        public OBTAROApiResult<IEnumerable<TankStrapping>> GetTankStrappingDetails(long routeID, long tankID, long teamId=-1)
        {
            var result = default(OBTAROApiResult<IEnumerable<TankStrapping>>);
            IEnumerable<TankStrapping> input = null;
            JObject o = null;
            List<string> strMessages = new List<string>();
            // A teamId of -1 means no team filter and adds nothing to the URL; otherwise a query
            // string is appended, so teamId 7 gives "?teamId=7".
            string appenteamid = teamId == -1 ? string.Empty : "?teamId=" + teamId.ToString();
            try
            {
                List<string> lstErrorMssg = null;
                // With routeID 12 and teamId 7, this builds VirtualRestPath +
                // "/api/TankStrappingDetail/12?teamId=7".
                var requestURI = string.Format("{0}{1}{2}{3}", VirtualRestPath, "/api/TankStrappingDetail/", routeID, appenteamid);


                var apihelper = new APICallHelper();
                var _response = apihelper.AsyncGetCall(requestURI);
                if (!_response.IsSuccessStatusCode)
                {
                    result = ApiResultHelper.GetResult<IEnumerable<TankStrapping>>(false, string.Empty, lstErrorMssg, input, 0, 0);
                    return result;
                }
                Task<string> apiResponse = _response.Content.ReadAsStringAsync();

                DateTime defaultTime = default(DateTime);
                DateTime? effectiveTo;


                List<TankStrapping> tankStrappinginput = new List<TankStrapping>();
                // Reading .Result blocks until the body is read. A body that is not a JSON object,
                // or one with no "Result" token, throws here or in the loop, and the catch below
                // handles it.
                o = JObject.Parse(apiResponse.Result.ToString());
                foreach (var item in o.SelectToken("Result"))
                {
                    // An EffectiveTo equal to default(DateTime) is stored as null, so such rows
                    // have no end date; EffectiveFrom keeps the default value instead.
                    if (JsonStaticHelpers.GetValue<DateTime>(item, "EffectiveTo", defaultTime).CompareTo(defaultTime) == 0)
                    { effectiveTo = null; }
                    else
                    { effectiveTo = JsonStaticHelpers.GetValue<DateTime>(item, "EffectiveTo", defaultTime); }
                    tankStrappinginput.Add(new TankStrapping()
                    {
                        RouteID = routeID,
                        StrappingID = JsonStaticHelpers.GetValue<long>(item, "ID", 0),
                        TankStrappingID = JsonStaticHelpers.GetValue<long>(item, "TankStrappingID", 0),
                        FromHeight = JsonStaticHelpers.GetValue<double>(item, "FromHeight", 0),
                        ToHeight = JsonStaticHelpers.GetValue<double>(item, "ToHeight", 0),
                        VolumePerInch = JsonStaticHelpers.GetValue<double>(item, "VolumePerInch", 0),
                        EffectiveFrom = JsonStaticHelpers.GetValue<DateTime>(item, "EffectiveFrom", defaultTime),
                        EffectiveTo = effectiveTo
                    });
                }
                input = tankStrappinginput;


                // The count is the number of parsed rows, so an empty "Result" array still
                // succeeds, with a count of 0.
                result = ApiResultHelper.GetResult<IEnumerable<TankStrapping>>(true, string.Empty, string.Empty, input, 0, input.ToList().Count);
            }
            catch (Exception e)
            {
                result = ApiResultHelper.GetResult<IEnumerable<TankStrapping>>(false, e.Message, e.Message, input, 0, 0);
            }
            return result;

        }

    }
}
