/*
 * Sends locally recorded field data to the server's REST routes under VirtualRestPath and turns
 * each HTTP outcome into a result the caller can show. SyncData, SyncCustomStopSequence and
 * SyncDynamicRoutingEventsStatus share one pipeline. Each serializes its argument with Json.NET,
 * rewrites the JSON text with a fixed chain of string replacements, and sends it as UTF-8
 * "text/json" through a new APICallHelper. The status code then maps to success, to
 * session-invalid for 412 Precondition Failed, or to a generic failure. UploadEventData runs the
 * same pipeline with one extra replacement and, on success, parses the server's "Result" object
 * back into a RestModels.ReadingType with a list per reading kind. SyncData and UploadEventData
 * also announce failures on Messenger.Default under a string key.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Model.ModelExt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using System.Collections.Generic;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.RestAPI.Json;
using TordeLio.OBTARO.RestAPI.RestModels;
using TordeLio.OBTARO.RestAPI.CommonUtils;


namespace TordeLio.OBTARO.RestAPI
{
    /// <summary>
    /// Sends field data to the central server over the REST API and reports each result as a status
    /// tuple or an OBTAROApiResult. The sync methods never throw: an exception is caught, logged and
    /// returned as a failure.
    /// </summary>
    public class SyncServerAPI : BaseHttpClient, ISyncData
    {
        /// <summary>
        /// This is to sync the data to server
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Tuple<bool, string> SyncData(SyncDataRequest data)
        {
            // Starts as the generic failure, so the caller still gets a failed tuple with the
            // sync-failed text if an exception is caught before a response is examined.
            Tuple<bool, string> syncStatus = new Tuple<bool, string>(false, Properties.Resources.RA_SyncFailedTxt);
            // Declared outside the try block so the catch branch can attach whatever JSON had been
            // built so far, possibly still empty, to the SyncFailed message.
            string jsonToPost = string.Empty;
            try
            {
                //Construct Route Stops Upload URI Request
                string postDataUri = $"{VirtualRestPath}/api/rpc/ReadingDataUpload/routestop";
                // The serialized text is rewritten next by plain string replacement, not through a
                // JSON API. The escaped line breaks are removed before the lone backslashes; in
                // the reverse order the letters "rn" would be left behind. Stripping every
                // backslash unescapes string values that themselves hold JSON. Deleting the
                // opening "UploadData":" and "SyncData":" text then splices that inner JSON into
                // the outer document. Every occurrence of the letters null, including inside other
                // text, becomes an empty quoted string.
                jsonToPost = JsonConvert.SerializeObject(data);

                //TO JSON Convert everything but the SyncData value
                jsonToPost = jsonToPost.Replace("\\r\\n  \\", "").Replace("\\r\\n", "").Replace("\\", "").Replace("\"UploadData\":\"", "").Replace(",]}\"", "]}").Replace("null", "\"\"").Replace("\"SyncData\":\"", "").Replace("\"}]\"", "\"}]");
                // Removes a closing quote left over from a spliced string value. Example: if the
                // rewritten text ends in ]"} the character two from the end is a quote, and
                // removing it gives ]}.
                if (jsonToPost[jsonToPost.Length - 2].Equals('"'))
                    jsonToPost = jsonToPost.Remove(jsonToPost.Length - 2, 1);

                // Every backslash was stripped above, so any uXXXX escape in the text survives
                // only as bare letters. These replacements turn the five listed ones into an
                // escaped quote, an apostrophe, the two angle brackets and an ampersand.
                jsonToPost = jsonToPost.Replace("u0022", "\\\"").Replace("u0027", "\'").Replace("u003c", "<").Replace("u003e", ">").Replace("u0026", "&");
                // The full rewritten payload is logged before sending; the later success or
                // failure entry only says "above json" and relies on this line.
                Logger.Log("Sync attempting for json data --> " + jsonToPost, System.Diagnostics.EventLogEntryType.Information);
                // The endpoint receives exactly the rewritten text, labelled text/json.
                StringContent stringPayload = new StringContent(jsonToPost, System.Text.Encoding.UTF8, "text/json");

                APICallHelper apicallHelpers = new APICallHelper();
                // POST to the routestop upload route; the helper hands back the
                // HttpResponseMessage itself, so the status checks below run on the server's
                // answer.
                HttpResponseMessage response = apicallHelpers.AsynPostCall(postDataUri, stringPayload);

                // Any 2xx status counts as success; the body is not read.
                if (response.IsSuccessStatusCode)
                {
                    syncStatus = new Tuple<bool, string>(true, Properties.Resources.RA_SyncSuccessfulTxt);
                    Logger.Log("Sync Successful for above json", System.Diagnostics.EventLogEntryType.Information);
                }
                //User Session Expired
                else
                {
                    // 412 Precondition Failed is treated as an expired user session: the caller
                    // gets the session-invalid text, and nothing is logged or broadcast, unlike
                    // other failures.
                    if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                    {
                        syncStatus = new Tuple<bool, string>(false, Properties.Resources.RA_SessionInvalid);
                    }
                    else
                    {
                        syncStatus = new Tuple<bool, string>(false, Properties.Resources.RA_SyncFailedTxt);
                        // Any other non-success status is broadcast under the "SyncFailed" key as
                        // a four-item tuple of user name, HTTP reason phrase, start date and the
                        // posted JSON, so a subscriber receives both what was sent and why it was
                        // rejected.
                        Messenger.Default.Send(Tuple.Create(data.UserName, response.ReasonPhrase, data.StartDate, jsonToPost), "SyncFailed");

                        Logger.Log($"Sync failed for above json", System.Diagnostics.EventLogEntryType.Warning);
                    }
                }
            }
            catch (Exception dbex)
            {
                // Exceptions from serialization, the string rewriting or the HTTP call all end
                // here; the method returns whatever tuple was last assigned, the initial failure
                // unless a later step had already replaced it.
                Logger.Log("Sync exception --> ", System.Diagnostics.EventLogEntryType.Error, dbex);
                // Uses the same SyncFailed tuple shape as the status failure above, with the full
                // exception text in place of the reason phrase.
                Messenger.Default.Send(Tuple.Create(data.UserName, dbex.ToString(), data.StartDate, jsonToPost), "SyncFailed");
            }

            // Callers read Item1 for success and Item2 for the resource text to display.
            return syncStatus;
        }

        /// <summary>
        /// Uploads a custom stop sequence list to the stop/customSequence route through the same
        /// rewrite-and-POST pipeline as SyncData. The list serializes to a JSON array, yet the same
        /// UploadData, SyncData, backslash and null replacements are applied to it. Unlike SyncData
        /// it sends no Messenger notification on failure, and it logs the JSON only once the
        /// response is known.
        /// </summary>
        public Tuple<bool, string> SyncCustomStopSequence(List<CustomStopSequence> custStopSeqList)
        {
            // Default failure result, returned as is when an exception is caught.
            Tuple<bool, string> syncStatus = new Tuple<bool, string>(false, Properties.Resources.RA_SyncFailedTxt);
            string jsonToPost = string.Empty;
            try
            {
                //Construct Route Stops Upload URI Request
                string postDataUri = $"{VirtualRestPath}/api/rpc/stop/customSequence";
                jsonToPost = JsonConvert.SerializeObject(custStopSeqList);

                //TO JSON Convert everything but the SyncData value
               jsonToPost = jsonToPost.Replace("\\r\\n  \\", "").Replace("\\r\\n", "").Replace("\\", "").Replace("\"UploadData\":\"", "").Replace(",]}\"", "]}").Replace("null", "\"\"").Replace("\"SyncData\":\"", "").Replace("\"}]\"", "\"}]");
                // Same trailing-quote trim as in SyncData; for an array payload it changes the
                // text only when the second-last character is a quote.
                if (jsonToPost[jsonToPost.Length - 2].Equals('"'))
                    jsonToPost = jsonToPost.Remove(jsonToPost.Length - 2, 1);

                jsonToPost = jsonToPost.Replace("u0022", "\\\"").Replace("u0027", "\'").Replace("u003c", "<").Replace("u003e", ">").Replace("u0026", "&");
                StringContent stringPayload = new StringContent(jsonToPost, Encoding.UTF8, "text/json");

                APICallHelper apicallHelpers = new APICallHelper();
                // POST, like SyncData; the response decides between the three outcomes below.
                HttpResponseMessage response = apicallHelpers.AsynPostCall(postDataUri, stringPayload);

                if (response.IsSuccessStatusCode)
                {
                    syncStatus = new Tuple<bool, string>(true, Properties.Resources.RA_SyncSuccessfulTxt);

                    // The JSON is logged only after the server accepted it, so a successful upload
                    // leaves one information entry.
                    Logger.Log($"Synced data --> {jsonToPost}", System.Diagnostics.EventLogEntryType.Information);
                }
                //User Session Expired
                else
                {
                    // A 412 maps to the session-invalid text without logging; any other status
                    // maps to the generic failure, with the JSON kept in a warning.
                    if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                    {
                        syncStatus = new Tuple<bool, string>(false, Properties.Resources.RA_SessionInvalid);
                    }
                    else
                    {
                         syncStatus = new Tuple<bool, string>(false, Properties.Resources.RA_SyncFailedTxt);
                        Logger.Log($"Sync failed for this json --> {jsonToPost}" , System.Diagnostics.EventLogEntryType.Warning);
                    }
                }
            }
            catch (Exception dbex)
            {
                // Only logged: this method broadcasts nothing, so failures reach other code only
                // through the returned tuple.
                Logger.Log("Sync exception --> ", System.Diagnostics.EventLogEntryType.Error, dbex);
            }

            return syncStatus;
        }

        /// <summary>
        /// Sends dynamic-routing event status records to the Event/putEvents route with the shared
        /// rewrite pipeline, but as a PUT instead of a POST. The mapping of results matches
        /// SyncCustomStopSequence: success, session-invalid on 412, otherwise generic failure, with
        /// errors only logged.
        /// </summary>
        public Tuple<bool, string> SyncDynamicRoutingEventsStatus(List<DynamicRoutingStatus> syncableDREventsStatus)
        {
            // Default failure result, kept when an exception is caught.
            Tuple<bool, string> syncStatus = new Tuple<bool, string>(false, Properties.Resources.RA_SyncFailedTxt);
            string jsonToPost = string.Empty;
            try
            {
                //Construct Route Stops Upload URI Request
                string postDataUri = $"{VirtualRestPath}/api/rpc/Event/putEvents";
                jsonToPost = JsonConvert.SerializeObject(syncableDREventsStatus);

                //TO JSON Convert everything but the SyncData value
                jsonToPost = jsonToPost.Replace("\\r\\n  \\", "").Replace("\\r\\n", "").Replace("\\", "").Replace("\"UploadData\":\"", "").Replace(",]}\"", "]}").Replace("null", "\"\"").Replace("\"SyncData\":\"", "").Replace("\"}]\"", "\"}]");
                if (jsonToPost[jsonToPost.Length - 2].Equals('"'))
                    jsonToPost = jsonToPost.Remove(jsonToPost.Length - 2, 1);

                jsonToPost = jsonToPost.Replace("u0022", "\\\"").Replace("u0027", "\'").Replace("u003c", "<").Replace("u003e", ">").Replace("u0026", "&");
                StringContent stringPayload = new StringContent(jsonToPost, Encoding.UTF8, "text/json");

                APICallHelper apicallHelpers = new APICallHelper();
                // The only PUT in this class; the rest of the method mirrors
                // SyncCustomStopSequence.
                HttpResponseMessage response = apicallHelpers.AsynPutCall(postDataUri, stringPayload);

                if (response.IsSuccessStatusCode)
                {
                    syncStatus = new Tuple<bool, string>(true, Properties.Resources.RA_SyncSuccessfulTxt);

                    Logger.Log($"Synced data --> {jsonToPost}", System.Diagnostics.EventLogEntryType.Information);
                }
                //User Session Expired
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                    {
                        // 412 again means an expired session and is returned without logging.
                        syncStatus = new Tuple<bool, string>(false, Properties.Resources.RA_SessionInvalid);
                    }
                    else
                    {
                        syncStatus = new Tuple<bool, string>(false, Properties.Resources.RA_SyncFailedTxt);
                        Logger.Log($"Sync failed for this json --> {jsonToPost}", System.Diagnostics.EventLogEntryType.Warning);
                    }
                }
            }
            catch (Exception dbex)
            {
                // Logged only; no SyncFailed broadcast is sent for event status uploads.
                Logger.Log("Sync exception --> ", System.Diagnostics.EventLogEntryType.Error, dbex);
            }

            return syncStatus;
        }

        /// <summary>
        /// This is to sync the event data to server
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public OBTAROApiResult<RestModels.ReadingType> UploadEventData(BulkAddEventData data)
        {
            // Each path below, whether non-success, success or the catch branch, assigns this
            // before the return.
            OBTAROApiResult<RestModels.ReadingType> result = null;
            // Created before the try so that even failure results carry a ReadingType; on success
            // its lists are filled from the server's response.
            ReadingType targetList = new RestModels.ReadingType();
            JObject jObject = null;
            // Never assigned; it is passed as the error-model argument on every failure path.
            List<string> errorModelOut = null;
            string jsonToPost = string.Empty;

            //Construct Route Stops Upload URI Request
            string postDataUri = $"{VirtualRestPath}/api/rpc/readingdataupload/bulkadd";

            // postDataUri is declared before this try so the catch branch can include the route in
            // its error message.
            try
            {
                // Followed by the same rewriting as SyncData plus one extra replacement that drops
                // a quote after a closing }}. Example: text ending in }}"} becomes }}}, so a
                // nested object held as a string value is spliced in as raw JSON.
                jsonToPost = JsonConvert.SerializeObject(data);

                //TO JSON Convert everything but the SyncData value
                jsonToPost = jsonToPost.Replace("\\r\\n  \\", "").Replace("\\r\\n", "").Replace("\\", "").Replace("\"UploadData\":\"", "").Replace(",]}\"", "]}").Replace("null", "\"\"").Replace("\"SyncData\":\"", "").Replace("\"}]\"", "\"}]").Replace("}}\"", "}}");
                // Trims a leftover quote in the second-last position, as in SyncData.
                if (jsonToPost[jsonToPost.Length - 2].Equals('"'))
                    jsonToPost = jsonToPost.Remove(jsonToPost.Length - 2, 1);

                // Restores the listed escapes that lost their backslash, as in SyncData.
                jsonToPost = jsonToPost.Replace("u0022", "\\\"").Replace("u0027", "\'").Replace("u003c", "<").Replace("u003e", ">").Replace("u0026", "&");
                Logger.Log($"Event Upload attempting for json data --> {jsonToPost}", System.Diagnostics.EventLogEntryType.Information);
                StringContent stringPayload = new StringContent(jsonToPost, System.Text.Encoding.UTF8, "text/json");

                APICallHelper apicallHelpers = new APICallHelper();
                // POST to the bulkadd route. The response body is read only on success, or for
                // logging on a failure other than 412.
                HttpResponseMessage response = apicallHelpers.AsynPostCall(postDataUri, stringPayload);

                //Response errors
                if (!response.IsSuccessStatusCode)
                {
                    //User SESSION Expired
                    if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                    {
                        // An expired session (412) gets a warning with a fixed suffix and no
                        // Messenger broadcast.
                        Logger.Log($"{Properties.Resources.RA_EventUploadFailedTxt}: Precondition failure", System.Diagnostics.EventLogEntryType.Warning);

                        // The message text comes from HTTPUtils using the response and the
                        // reading's user name; targetList is still empty at this point.
                        result = ApiResultHelper.GetResult<RestModels.ReadingType>(false, HTTPUtils.GetAPIResponseErrorMessage(response, data.Reading.UserName, "RestoreAPIError"), errorModelOut, targetList);
                    }
                    else
                    {
                        // Other failures are broadcast under "EventUploadFailed" as a three-item
                        // tuple of user name, reason phrase and posted JSON, without the start
                        // date that SyncFailed carries.
                        Messenger.Default.Send(Tuple.Create(data.Reading.UserName, response.ReasonPhrase, jsonToPost), "EventUploadFailed");

                        Logger.Log($"{Properties.Resources.RA_EventUploadFailedTxt}: {response.ReasonPhrase}", System.Diagnostics.EventLogEntryType.Warning);
                        // Blocks on Result to read the body synchronously, so the server's error
                        // detail reaches the warning log.
                        Logger.Log($"{Properties.Resources.RA_EventUploadFailedTxt}: {response.Content.ReadAsStringAsync().Result.ToString()}", System.Diagnostics.EventLogEntryType.Warning);

                        result = ApiResultHelper.GetResult<RestModels.ReadingType>(false, HTTPUtils.GetAPIResponseErrorMessage(response, data.Reading.UserName, "RestoreAPIError"), errorModelOut, targetList);
                    }
                }
                else
                {
                    // On success the body is read synchronously. A body that does not parse as a
                    // JSON object makes JObject.Parse throw, which ends in the catch branch.
                    var getReadingObject = response.Content.ReadAsStringAsync();

                    jObject = JObject.Parse(getReadingObject.Result.ToString());

                    // Walks each child of the "Result" token. Example: for "LWellReading": {
                    // "EntityID": 7, "Readings": [r1, r2] } the path is "Result.LWellReading". Its
                    // Children() yield the one object value, and r1 and r2 are both deserialized
                    // and appended to targetList.WellReadings. If Result is absent, SelectToken
                    // returns null and the foreach throws into the catch branch.
                    foreach (var resultItem in jObject.SelectToken("Result"))
                    {
                        if (resultItem.Path != null)
                        {
                            // Sections are told apart only by the suffix "L" plus the
                            // ReadingObjectType name. Each if below is independent, so a section
                            // matching none of them is ignored. This comparison is
                            // culture-sensitive and case-sensitive.
                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.WellReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                // An empty section is skipped and the later sections are still
                                // parsed. This check, and the First call, assume the section has
                                // at least one child.
                                if (chld == null || chld.First().HasValues == false) continue;

                                // The explicit long cast throws if EntityID is absent or not
                                // numeric, which ends the whole upload in the catch branch.
                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                // SingleOrDefault expects the section's Children() to yield
                                // exactly one token, the section object; each element of its
                                // Readings array is deserialized on its own.
                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    // Each element is deserialized with a JsonSpecsConvertor built
                                    // for the matching ReadingObjectType; every section below
                                    // follows this pattern with its own type.
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.WellReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.WellReading));

                                    targetList.WellReadings.Add(wellReading);
                                });
                            }
                            // The DownTimeEvent suffix is the one match made with
                            // CurrentCultureIgnoreCase, so a differently cased section name is
                            // still accepted here but not for the other kinds.
                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.DownTimeEvent.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var dtreading = JsonConvert.DeserializeObject<RestModels.DownTimeEvent>(item.ToString(),
                                           new JsonSpecsConvertor(ReadingObjectType.DownTimeEvent));

                                    targetList.DownTimeEvents.Add(dtreading);
                                });
                            }

                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.WellTestReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.WellTestReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.WellTestReading));
                                    // Only WellTestReading, TankRunTicket, MeterLactTicket and
                                    // CustomReading items are stamped IsSyncedToServer = 1 here;
                                    // the other kinds are added exactly as deserialized.
                                    wellReading.IsSyncedToServer = 1;
                                    targetList.WellTestReadings.Add(wellReading);
                                });
                            }

                            // Oil tank, water tank and dual-phase tank sections use the same
                            // single-object, Readings-array layout as well readings.
                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.SinglePhaseOilTankReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.SinglePhaseOilTankReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.SinglePhaseOilTankReading));

                                    targetList.SinglePhaseOilTankReadings.Add(wellReading);
                                });
                            }

                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.SinglePhaseWaterTankReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.SinglePhaseWaterTankReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.SinglePhaseWaterTankReading));

                                    targetList.SinglePhaseWaterTankReadings.Add(wellReading);
                                });
                            }

                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.DualPhaseOilWaterTankReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.DualPhaseOilWaterTankReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.DualPhaseOilWaterTankReading));

                                    targetList.DualPhaseOilWaterTankReadings.Add(wellReading);
                                });
                            }

                            // Run tickets are read from the same layout and, like well tests, are
                            // marked as synced.
                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.TankRunTicket.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.TankRunTicket>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.TankRunTicket));
                                    wellReading.IsSyncedToServer = 1;


                                    if (ConfigurationManager.AppSettings.AllKeys.Contains("FillSealForTicket") && (ConfigurationManager.AppSettings["FillSealForTicket"]).Equals("True", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        targetList.TankRunTickets.Add(wellReading);
                                    }
                                    else
                                    {
                                        targetList.TankRunTickets.Add(wellReading);
                                    }

                                });
                            }

                            // Equipment, digital meter, LACT meter and odometer sections repeat
                            // the layout and are added without touching the synced flag.
                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.EquipmentReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.EquipmentReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.EquipmentReading));

                                    targetList.EquipmentReadings.Add(wellReading);
                                });
                            }

                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.DigitalMeterGASReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.DigitalMeterGASReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.DigitalMeterGASReading));

                                    targetList.DigitalMeterGasReadings.Add(wellReading);
                                });
                            }

                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.DigitalMeterOilWaterReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.DigitalMeterOilWaterReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.DigitalMeterOilWaterReading));

                                    targetList.DigitalMeterOilWaterReadings.Add(wellReading);
                                });
                            }

                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.LACTMeterReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.LACTMeterReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.LACTMeterReading));

                                    targetList.LACTMeterReadings.Add(wellReading);
                                });
                            }

                            // Meter LACT tickets are stamped as synced before being added.
                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.MeterLactTicket.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.MeterLactTicket>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.MeterLactTicket));
                                    wellReading.IsSyncedToServer = 1;
                                    targetList.MeterLactTickets.Add(wellReading);
                                });
                            }

                            if (resultItem.Path.EndsWith("L" + ReadingObjectType.OdometerMeterReading.ToString()))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                var entityId = (long)chld.SingleOrDefault()["EntityID"];

                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.OdometerMeterReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.OdometerMeterReading));

                                    targetList.OdometerMeterReadings.Add(wellReading);
                                });
                            }

                            // The custom entity section holds both the custom readings and their
                            // typed values under "custo". Its suffix is the literal
                            // "LCustomEntity" rather than a ReadingObjectType name, and no
                            // EntityID is read from it.
                            if (resultItem.Path.EndsWith("LCustomEntity"))
                            {
                                var chld = resultItem.Children().ToArray();

                                if (chld == null || chld.First().HasValues == false) continue;

                                // Custom readings are collected first because every typed-value
                                // loop below keeps a value only if its ReadingID matches one of
                                // these IDs.
                                chld.SingleOrDefault()["Readings"].ToList().ForEach(item =>
                                {
                                    var wellReading = JsonConvert.DeserializeObject<RestModels.CustomReading>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.CustomReading));
                                    wellReading.IsSyncedToServer = 1;
                                    targetList.CustomReadings.Add(wellReading);
                                });

                                // Example: if CustomReadings hold IDs 10 and 11, a decimal with
                                // ReadingID 10 is kept and one with ReadingID 12 is dropped. A
                                // missing "custo" or "decs" token makes this line throw, ending in
                                // the catch branch.
                                chld.SingleOrDefault()["custo"]["decs"].ToList().ForEach(item =>
                                {
                                    var dc = JsonConvert.DeserializeObject<RestModels.ReadingDecimal>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.ReadingDecimal));

                                    // Exists scans all of CustomReadings for each value, so the
                                    // work grows with the number of readings times the number of
                                    // values.
                                    if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                        targetList.DecimalReadings.Add(dc);
                                });

                                chld.SingleOrDefault()["custo"]["txts"].ToList().ForEach(item =>
                                {
                                    var dc = JsonConvert.DeserializeObject<RestModels.ReadingText>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.ReadingText));

                                    if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                        targetList.TextReadings.Add(dc);
                                });

                                //Note 
                                //For old Mobile Apps/coud instances/some users that updated to latest app version but not backend release upgrade
                                // For handling null conversion to Entities with Bits objects
                                if (chld.SingleOrDefault()["custo"]["bits"] != null)
                                {
                                    chld.SingleOrDefault()["custo"]["bits"].ToList().ForEach(item =>
                                    {
                                        var dc = JsonConvert.DeserializeObject<RestModels.ReadingBit>(item.ToString(),
                                                new JsonSpecsConvertor(ReadingObjectType.ReadingBit));

                                        if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                            targetList.BitReadings.Add(dc);
                                    });
                                }

                                // Unlike bits, the ints, strs and dts arrays are read without a
                                // null check; if any of them is absent, ToList throws and the
                                // upload is reported as failed through the catch branch.
                                chld.SingleOrDefault()["custo"]["ints"].ToList().ForEach(item =>
                                {
                                    var dc = JsonConvert.DeserializeObject<RestModels.ReadingInteger>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.ReadingInteger));

                                    if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                        targetList.IntegerReadings.Add(dc);
                                });

                                chld.SingleOrDefault()["custo"]["strs"].ToList().ForEach(item =>
                                {
                                    var dc = JsonConvert.DeserializeObject<RestModels.ReadingString>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.ReadingString));

                                    if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                        targetList.StringReadings.Add(dc);
                                });

                                // Datetime values close the custom section; the typed lists can be
                                // read in any order since each depends only on CustomReadings.
                                chld.SingleOrDefault()["custo"]["dts"].ToList().ForEach(item =>
                                {
                                    var dc = JsonConvert.DeserializeObject<RestModels.ReadingDatetime>(item.ToString(),
                                            new JsonSpecsConvertor(ReadingObjectType.ReadingDatetime));

                                    if (targetList.CustomReadings.Exists(a => a.ID.Value.Equals(dc.ReadingID)))
                                        targetList.DateTimeReadings.Add(dc);
                                });
                            }
                        }
                    }

                    // Success is reported with whatever targetList gathered, which may be nothing
                    // if no section matched a known suffix.
                    result = ApiResultHelper.GetResult<RestModels.ReadingType>(true, string.Empty, string.Empty, targetList);

                    Logger.Log(Properties.Resources.RA_EventUploadSuccessfulTxt, System.Diagnostics.EventLogEntryType.Information);
                }
            }
            catch (Exception dbex)
            {
                // Any exception in serializing, sending, parsing or deserializing lands here,
                // possibly after targetList was partly filled.
                string ErrMessage = Properties.Resources.RA_EventUploadFailedTxt;

                // Broadcast under "RestoreAPIError" with the failure text joined directly to the
                // route, plus the exception object itself.
                Messenger.Default.Send(Tuple.Create(data.Reading.UserName, $"{ErrMessage}{postDataUri}", dbex), "RestoreAPIError");

                Logger.Log($"{ErrMessage} --> ", System.Diagnostics.EventLogEntryType.Error, dbex);

                // The failure result still carries targetList, so readings parsed before the
                // exception travel with it.
                result = ApiResultHelper.GetResult<RestModels.ReadingType>(false, ErrMessage, errorModelOut, targetList);
            }

            // Callers check the result's success flag before using the ReadingType lists.
            return result;
        }
    }
}
