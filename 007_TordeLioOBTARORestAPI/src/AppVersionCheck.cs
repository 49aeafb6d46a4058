/*
 * Fetches the newest app version from the REST API and returns it as a dictionary with version,
 * url and isMajorRelease keys, falling back to empty strings and false when anything throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.BL.Interfaces;

namespace TordeLio.OBTARO.RestAPI
{
    public class AppVersionCheck : BaseHttpClient, IAppVersionCheck
    {
        public IDictionary<string, object> GetLatestVersionDetails()
        {
            string requestUri = string.Format("{0}{1}", VirtualRestPath, "/api/rpc/OBTAROAppVersion/getLatestOBTAROAppVersion");

            try
            {
                var response = new APICallHelper().AsyncGetCall(requestUri);
                var vcontent = response.Content.ReadAsStringAsync();
                if (vcontent != null)
                {
                    // Blocks on the read; a body that is not JSON throws here and lands in the
                    // catch below.
                    JObject jResult = JObject.Parse(vcontent.Result.ToString());
                    // Only the last element of the Result array is used. A field it lacks yields
                    // null for version and url, and false for isMajorRelease.
                    return new Dictionary<string, object>
                    {
                        {"version", JsonStaticHelpers.GetValue<string>(jResult.SelectToken("Result").Last, "version", null)},
                        {"url", JsonStaticHelpers.GetValue<string>(jResult.SelectToken("Result").Last, "url", null)},
                        { "isMajorRelease", JsonStaticHelpers.GetValue<bool>(jResult.SelectToken("Result").Last, "ismajorrelease", false) }
                    };
                }

                return new Dictionary<string, object> { { "version", "" }, { "url", "" }, { "isMajorRelease", false } };
            }
            catch (Exception err)
            {               
                // The error is logged at Information level and swallowed, and the caller gets the
                // empty defaults.
                Logger.Log(err.ToString(), EventLogEntryType.Information);
                return new Dictionary<string, object> { { "version", "" }, { "url", "" }, { "isMajorRelease", false } };
            }
           
        }
    }
}
