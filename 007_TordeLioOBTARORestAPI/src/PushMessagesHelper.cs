/*
 * Sends notification status updates to a REST RPC endpoint and fetches a user's notifications from
 * it, wrapping each outcome in an OBTAROApiResult. PostNotifications takes the sssid value from
 * the shared HTTP client's default headers and sends one POST per notification, collecting the IDs
 * whose calls succeed. GetNotificationsForRoutes sends one GET for a user and date, maps the JSON
 * "Result" array into UserNotification objects and converts timestamps to local time. Both methods
 * catch exceptions, log them and return a failed result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.RestAPI.Interfaces;

namespace TordeLio.OBTARO.RestAPI
{
    public class PushMessagesHelper :BaseHttpClient, IPushMessagesHelper
    {
        /// <summary>
        /// The success flag is true whenever the loop completes, even if some POSTs fail, so
        /// callers must check the returned ID list to see which updates were applied. For example,
        /// with three notifications where the second gets a 500 response, the list holds the first
        /// and third IDs and the flag is still true.
        /// </summary>
        public OBTAROApiResult<List<long>> PostNotifications(IEnumerable<UserNotification> modifiedNotifications)
        {
            OBTAROApiResult<List<long>> apiResult = null;

            List<long> updatedMessageIdlist = new List<long>();
            List<string> actionMessages = null;

            try {
                // First throws if no header named sssid exists (matched case-insensitively), which
                // sends control to the catch with an empty list. Reading the header once before
                // the loop reuses the same value for every request.
                var sssid = BaseHttpClient.Instance.DefaultRequestHeaders.First(x => x.Key.Equals("sssid",StringComparison.CurrentCultureIgnoreCase)).Value.First();

                foreach (UserNotification notification in modifiedNotifications)
                {
                    
                 
                    // The dismissal state is sent as the statusid parameter, and each value is
                    // interpolated as it is, so a null nullable value becomes empty text in the
                    // query.
                    var myURI = $"{VirtualRestPath}/api/rpc/PushNotification/updateOBTAROMessage?msgid={notification.MessageID}&statusid={notification.IsDismissed}&sssid={sssid}";
                    var pm = new APICallHelper();
                    // The body is empty because every parameter travels in the query string.
                    HttpResponseMessage response = pm.AsynPostCall(myURI, new StringContent(string.Empty, Encoding.UTF8));

                    // MessageID.Value throws when MessageID is null, which skips the remaining
                    // notifications and ends in the catch.
                    if (response.IsSuccessStatusCode)
                        updatedMessageIdlist.Add(notification.MessageID.Value);                  


                }

                apiResult = ApiResultHelper.GetResult<List<long>>(true, string.Empty, actionMessages, updatedMessageIdlist);
            }
            catch (Exception ex) {
                Logger.Log("Exception while posting notifications", EventLogEntryType.Error, ex);

                // The failed result still carries the IDs that succeeded before the exception, so
                // partial progress is reported.
                apiResult = ApiResultHelper.GetResult<List<long>>(false, string.Empty, actionMessages, updatedMessageIdlist);
            }

            return apiResult;

        }

        /// <summary>
        /// When forDate is omitted, the current local time is used.
        /// </summary>
        public OBTAROApiResult<IEnumerable<UserNotification>> GetNotificationsForRoutes(long userID, DateTime? forDate=default(DateTime?))
        {

            OBTAROApiResult<IEnumerable<UserNotification>> apiResult = null;

            IEnumerable<UserNotification> userNotifications = null;
            List<string> actionMessages = null;

            if (!forDate.HasValue)
                forDate = DateTime.Now;


            try {

             
                // The date is formatted with the invariant culture and escaped, so the format sent
                // does not depend on the client's regional settings.
                var myURI = $"{VirtualRestPath}/api/rpc/PushNotification/OBTAROMessages?id={userID}&fromDate={Uri.EscapeDataString(forDate.Value.ToString("d", CultureInfo.InvariantCulture))}";

                var pm = new APICallHelper();
                HttpResponseMessage response = pm.AsyncGetCall(myURI);
                // A non-success status returns a failed result with null notifications, and the
                // body is never read.
                if (!response.IsSuccessStatusCode)
                {
                    apiResult = ApiResultHelper.GetResult<IEnumerable<UserNotification>>(false, string.Empty, actionMessages, userNotifications);
                    return apiResult;
                }

                Task<string> data = response.Content.ReadAsStringAsync();
                // Result blocks until the body has been read. Parse throws on text that is not a
                // JSON object, and the outer catch handles it. If "Result" is absent, SelectToken
                // yields null and Select throws. Stored timestamps are converted to local time,
                // and a DateTime.MinValue timestamp is replaced with the current time.
                JObject json = JObject.Parse(data.Result.ToString());
                
                //Casting only the result object from the Json response
                 try
                {
                // The mapping is materialized here, so a malformed record throws inside this
                // try/catch and the DateTime.Now fallbacks are stamped once.
                userNotifications = json.SelectToken("Result")
                  .Select(pushMessageResult => new UserNotification
                  {
                      MessageID = JsonStaticHelpers.GetValue<long>(pushMessageResult, "AlertHistoryID"),
                      AlertTypeName = JsonStaticHelpers.GetValue<string>(pushMessageResult, "AlertTypeName"),
                      RouteID = JsonStaticHelpers.GetValue<long>(pushMessageResult, "rutid"),
                      StopID = JsonStaticHelpers.GetValue<long>(pushMessageResult, "stpid"),
                      StopObjectID = JsonStaticHelpers.GetValue<long>(pushMessageResult, "objid"),
                      StopObjectTypeID = JsonStaticHelpers.GetValue<long>(pushMessageResult, "obtid"),
                      PriorityID = JsonStaticHelpers.GetValue<long>(pushMessageResult, "priid"),
                      IsSeen = JsonStaticHelpers.GetValue<long>(pushMessageResult, "IsDismissed"),
                      IsDismissed = JsonStaticHelpers.GetValue<long>(pushMessageResult, "IsDismissed"),
                      Message = JsonStaticHelpers.GetValue<string>(pushMessageResult, "Text"),
                      ReturnMessage = JsonStaticHelpers.GetValue<string>(pushMessageResult, "Response"),
                      XID = JsonStaticHelpers.GetValue<long>(pushMessageResult, "xid"),
                      ToUser = JsonStaticHelpers.GetValue<long>(pushMessageResult, "uid"),
                      FromUser = JsonStaticHelpers.GetValue<long>(pushMessageResult, "crby"),
                      ReceivedOn = (JsonStaticHelpers.GetValue<DateTime>(pushMessageResult, "rcon"))
                      .Equals(DateTime.MinValue) ? DateTime.Now : JsonStaticHelpers.GetValue<DateTime>(pushMessageResult, "rcon").ToLocalTime(),
                      CreatedOn = (JsonStaticHelpers.GetValue<DateTime>(pushMessageResult, "cron")).Equals(DateTime.MinValue) ? DateTime.Now : JsonStaticHelpers.GetValue<DateTime>(pushMessageResult, "cron").ToLocalTime(),
                      ModifiedOn = (JsonStaticHelpers.GetValue<DateTime>(pushMessageResult, "mdon")).Equals(DateTime.MinValue) ? DateTime.Now : JsonStaticHelpers.GetValue<DateTime>(pushMessageResult, "mdon").ToLocalTime()
                  }).ToList();

                // create api result response
                apiResult = ApiResultHelper.GetResult<IEnumerable<UserNotification>>(true, string.Empty, string.Empty, userNotifications);
                 }
                catch (Exception ex)
                {
                    Logger.Log("Throwing new exception in GetNotificationsForRoutes", EventLogEntryType.Error, ex);
                    // Rethrowing passes the exception to the outer catch, so a mapping failure is
                    // logged twice: here as an Error and there as Information.
                    throw ex;
                }
              

               
            }//end of try
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                // userNotifications holds data here only if the failure came after mapping
                // completed.
                apiResult = ApiResultHelper.GetResult<IEnumerable<UserNotification>>(false, string.Empty, string.Empty, userNotifications);

            }

            // On success this holds the mapped list. On any failure it holds a false result.
            return apiResult;
        }


    }
}
