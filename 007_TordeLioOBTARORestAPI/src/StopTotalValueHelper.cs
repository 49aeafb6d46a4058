/*
 * Fetches stop totals for a route over a date range from a REST endpoint and turns the JSON reply
 * into StopTotalValue entities. GetStopTotals builds the query URL, performs the GET through
 * APICallHelper, and returns a failure result for a non-success status. The reply's "Result" array
 * is mapped item by item, with missing numbers defaulting to 0. Parse and mapping errors are sent
 * through Messenger.Default with the user name and also returned as failure results.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using RA = TordeLio.OBTARO.RestAPI.Interfaces;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Common.Responses;
using e = TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Utils;
using RestAPIProperties = TordeLio.OBTARO.RestAPI.Properties;
using RestAPIUtils = TordeLio.OBTARO.RestAPI.CommonUtils;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.RestAPI
{
    public class StopTotalValueHelper : BaseHttpClient, RA.IStopTotalHelper
    {
        /// <summary>
        /// Set from ctx.Mode on each call and used as the first item of every error message sent.
        /// </summary>
        string userName = "";
        /// <summary>
        /// Used as the Messenger token on both error paths and passed to the HTTP error helper.
        /// </summary>
        private string feedbackName = RestAPIProperties.Resources.RA_STAPIErrTxt;

        public OBTAROApiResult<IEnumerable<e.StopTotalValue>> GetStopTotals(
            RequestContext ctx)
        {
            OBTAROApiResult<IEnumerable<e.StopTotalValue>> apiResult = null;
            IEnumerable<e.StopTotalValue> notesDetail = null;
            List<string> messages = null;
            string apiPath = string.Empty;
            string apiError = string.Empty;

            try
            {
                userName = ctx.Mode;

                apiPath = string.Format("{0}{1}", VirtualRestPath, "api/rpc/stoptotals/get");
                // RouteID, FromDate and ToDate must have values, because .Value on a null one
                // throws and lands in the outer catch. Only the date part is sent, written as
                // year-month-day with the time of day dropped. stopID and fieldID are fixed at -1.
                apiPath += "?routeID=" + ctx.RouteID.Value.ToString() +
                        "&startDate=" + ctx.FromDate.Value.Date.ToString("yyyy-MM-dd") +
                        "&endDate=" + ctx.ToDate.Value.Date.ToString("yyyy-MM-dd") +
                        "&stopID=-1&fieldID=-1";

                APICallHelper httpHelper = new APICallHelper();
                var response = httpHelper.AsyncGetCall(apiPath);

                // A non-success status returns at once with the message from HTTPUtils; messages
                // and notesDetail are still null at this point.
                if (!response.IsSuccessStatusCode)
                {
                    apiResult = ApiResultHelper.GetResult<IEnumerable<e.StopTotalValue>>(
                                    false, 
                                    RestAPIUtils.HTTPUtils.GetAPIResponseErrorMessage(response, userName, feedbackName), 
                                    messages, 
                                    notesDetail);
                    return apiResult;
                }

                // Result blocks until the body is read. JObject.Parse runs outside the inner try,
                // so a body that is not a JSON object reaches the outer catch and is reported with
                // the URL rather than the response.
                var result = response.Content.ReadAsStringAsync();
                var stResult = JObject.Parse(result.Result.ToString());

                try
                {
                    // The items are converted here, inside the try, so an error in any item is
                    // caught below, as a missing "Result" token is.
                    notesDetail = ((JToken)stResult).SelectToken("Result").Select(dynamicRouteResult => new e.StopTotalValue()
                    {
                        StopID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "StopID", 0),
                        AttributeID = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "StopTotalCalculationsID", 0),
                        Value = JsonStaticHelpers.GetValue<long>(dynamicRouteResult, "Value", 0),
                        StopTotalDate = JsonStaticHelpers.GetValue<DateTime>(dynamicRouteResult, "Date")
                    }).ToList();

                    // Distinct relies on StopTotalValue's equality, so repeats are dropped only if
                    // that type compares by value; otherwise every item is kept.
                    apiResult = ApiResultHelper.GetResult<IEnumerable<e.StopTotalValue>>(true, string.Empty, string.Empty, notesDetail.Distinct());

                }
                catch (Exception ex)
                {
                    // A failure here logs the response text and returns with notesDetail still
                    // null, since the assignment never completed.
                    apiError = RestAPIProperties.Resources.RA_ErrorParsingSTTxt;
                    Messenger.Default.Send<Tuple<string, string, Exception>>(Tuple.Create(userName,
                                                                            apiError + response.ToString(),
                                                                            ex), feedbackName);
                    apiResult = ApiResultHelper.GetResult<IEnumerable<e.StopTotalValue>>(false,
                                                                             apiError,
                                                                             messages,
                                                                             notesDetail);
                    return apiResult;
                }

            }
            catch (Exception ex)
            {
                // The outer catch logs the URL built so far, which is empty if the failure came
                // before it was set.
                apiError = RestAPIProperties.Resources.RA_STAPIErrTxt;
                Messenger.Default.Send<Tuple<string, string, Exception>>(Tuple.Create(userName,
                                                                            apiError + apiPath,
                                                                            ex), feedbackName);
                apiResult = ApiResultHelper.GetResult<IEnumerable<e.StopTotalValue>>(false,
                                                                        apiError,
                                                                        messages,
                                                                        notesDetail);
            }

            return apiResult;
        }
    }
}
