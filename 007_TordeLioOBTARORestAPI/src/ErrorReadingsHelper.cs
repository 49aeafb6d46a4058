/*
 * Fetches route exception readings from the REST service and turns the JSON reply into
 * ErrorReading objects wrapped in an OBTAROApiResult. GetErrorRecords builds the query URL from
 * the request context and performs a blocking GET through APICallHelper. It then maps each element
 * of the reply's Result array field by field and returns a success result with duplicates removed.
 * A non-success status, a parsing error or any other exception is turned into a failed result
 * rather than thrown. The two exception paths also post a report through Messenger under
 * feedbackName.
 */
using Newtonsoft.Json.Linq;
using Polly;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using TordeLio.OBTARO.RestAPI.Interfaces;
using TordeLio.OBTARO.RestAPI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace TordeLio.OBTARO.RestAPI
{
    /// <summary>
    /// Retrieves error readings.
    /// </summary>
    public class ErrorReadingsHelper : BaseHttpClient, IErrorReadingsHelper
    {
        /// <summary>
        /// Holds ctx.Mode from the most recent call and is passed as the user in error messages and
        /// Messenger reports.
        /// </summary>
        private string userName = "";
        /// <summary>
        /// Message token under which Messenger error reports are sent; HTTPUtils also receives it
        /// when building the message for a non-success response.
        /// </summary>
        private string feedbackName = "RestoreAPIError";

        /// <summary>
        /// Gets the error reading records for the given date range and teamId.
        /// </summary>
        /// <param name="ctx">The route details context.</param>
        /// <param name="teamId">The team Identifier.</param>
        /// <returns>Lists of error readings.</returns>
        public OBTAROApiResult<IEnumerable<ErrorReading>> GetErrorRecords(RequestContext ctx, long teamId = -1)
        {
            OBTAROApiResult<IEnumerable<ErrorReading>> retVal = null;
            IEnumerable<ErrorReading> errorRecords = null;
            List<string> allErrorMessages = null;
            string apiStr = string.Empty;
            string errMsg = string.Empty;
            // Adds the team filter only when a team is given. The default -1 means no filter,
            // while teamId 42 appends "&teamId=42".
            string optionalParams = teamId != -1 ? "&teamId=" + teamId : "";
                
            try
            {
                // Assigned inside the try so that a null ctx ends in the outer catch instead of
                // escaping the method.
                userName = ctx.Mode;
                apiStr = String.Format("{0}{1}", VirtualRestPath, "api/rpc/readingdata/routeExceptions");
                // forDate is written month first with the invariant culture, and only the date
                // part of FromDate is sent. A FromDate without a value throws here and is reported
                // through the outer catch.
                apiStr = apiStr +
                         "?routeIDs=" + ctx.RouteIDsString +
                         "&forDate=" + ctx.FromDate.Value.Date.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) +
                         "&forDays=" + ctx.NumDays + optionalParams;
                APICallHelper apiCallHelper = new APICallHelper();
                HttpResponseMessage apiResp = apiCallHelper.AsyncGetCall(apiStr);
                // A non-success status returns at once with the message HTTPUtils derives from the
                // response, with no records and no error list.
                if (!apiResp.IsSuccessStatusCode)
                {
                    retVal = ApiResultHelper.GetResult(false, HTTPUtils.GetAPIResponseErrorMessage(apiResp, userName, feedbackName), allErrorMessages, errorRecords);
                    return retVal;
                }
                Task<string> responseString = apiResp.Content.ReadAsStringAsync();
                // Malformed JSON fails here, outside the inner try, so it is reported with the
                // generic API error text and the request URL rather than the parsing message.
                JObject dynRouteResponse = JObject.Parse(responseString.Result.ToString());
                try
                {
                    // ToList forces the projection inside the inner try, so a missing Result token
                    // or a value that cannot be converted is caught here. Ids are read with 0 as
                    // the default argument, and IsFixed always starts at 0. Distinct then relies
                    // on ErrorReading's own equality to decide what counts as a duplicate.
                    errorRecords = (from dynamicRouteResult in dynRouteResponse.SelectToken("Result")
                                   select new ErrorReading
                                   {
                                       RouteID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "rutid", 0),
                                       StopID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "stpid", 0),
                                       StopObjectID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "objid", 0),
                                       ObjectTypeID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "obtid", 0),
                                       ReadingTypeID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "eid", 0),
                                       ReadingViewID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "envid", 0),
                                       AttributeID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "id", 0),
                                       RouteName = JsonStaticHelpers.GetValue<String>(dynamicRouteResult, "rutn"),
                                       AttributeName = JsonStaticHelpers.GetValue<String>(dynamicRouteResult, "n"),
                                       StopName = JsonStaticHelpers.GetValue<String>(dynamicRouteResult, "stpn"),
                                       StopObjectName = JsonStaticHelpers.GetValue<String>(dynamicRouteResult, "stpobj"),
                                       ExceptionName = JsonStaticHelpers.GetValue<String>(dynamicRouteResult, "excpnm"),
                                       ReadingTypeName = JsonStaticHelpers.GetValue<String>(dynamicRouteResult, "envdn"),
                                       ExceptionID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "excpcd", 0),
                                       ReadingID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "rid", 0),
                                       ReadingDate = JsonStaticHelpers.GetValue<DateTime>(dynamicRouteResult, "frd"),
                                       IsFixed = 0 
                                   }).ToList();
                    //Remove Duplicates
                    retVal = ApiResultHelper.GetResult(true, string.Empty, string.Empty, errorRecords.Distinct());
                }
                catch (Exception ex)
                {
                    // The report appends the whole HTTP response text so the failing reply can be
                    // inspected. errorRecords is still null here because ToList did not complete.
                    errMsg = Resources.RA_ErrParsingExceptionRecTxt;
                    Messenger.Default.Send(
                        new Tuple<string, string, Exception>(userName, errMsg + apiResp.ToString(), ex), feedbackName);
                    retVal = ApiResultHelper.GetResult(false, errMsg, allErrorMessages, errorRecords);
                    return retVal;
                }

            }
            catch (Exception ex)
            {
                // Covers URL building, the HTTP call and JSON parsing; the report carries the
                // request URL.
                errMsg = Resources.RA_ExcAPIErrTxt;
                Messenger.Default.Send(
                    new Tuple<string, string, Exception>(userName, errMsg + apiStr, ex), feedbackName);
                retVal = ApiResultHelper.GetResult(false, errMsg, allErrorMessages, errorRecords);
            }
            return retVal;
        }

    }
}
