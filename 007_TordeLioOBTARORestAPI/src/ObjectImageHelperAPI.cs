/*
 * Moves pictures of stop objects between the local disk and the REST server, using APICallHelper
 * against VirtualRestPath. UploadImage streams a local file as octet-stream and returns a flag
 * with a resource message. GetImageList fetches the pointers for a route and date range and points
 * each ImageURL into the Images folder beside the program; DownloadImage then writes each
 * pointer's file to that path. userName is set only by GetImageList and is reused in
 * DownloadImage's error feedback, so it is empty until a list call has run. Failures are caught,
 * sent through Messenger and returned as failed results.
 */
using Newtonsoft.Json.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using TordeLio.OBTARO.RestAPI.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace TordeLio.OBTARO.RestAPI
{
    /// <summary>
    /// Uploads, lists and downloads the pictures taken of stop objects, as TicketImageHelperAPI does for
    /// ticket images. Downloaded pictures go to the Images folder beside the program.
    /// </summary>
    public class ObjectImageHelperAPI : BaseHttpClient, IObjectImageService
    {
        /// <summary>
        /// Messenger token for API error feedback; it is also passed to HTTPUtils when an error
        /// message is built.
        /// </summary>
        string feedbackName = "RestoreAPIError";
        string userName = "";

        public Tuple<bool, string> UploadImage(ObjectImagePointer objImgPtr)
        {
            // Starts as failure, so the exception path returns this default and only a success
            // status sets true.
            Tuple<bool, string> fileUploadStatus = new Tuple<bool, string>(false, Resources.RA_UploadFailedTxt);
            Stream imageFile = null;
            string filename = string.Empty;
            try
            {
                // Backslashes are turned into slashes so the last path segment is taken with
                // either separator; for example "C:\Images\a.jpg" gives "a.jpg". The escaped name
                // goes into the query and the raw name into Content-Disposition.
                filename = Path.GetFileName(objImgPtr.ImageURL.Replace('\\', '/'));
                var apiStr = string.Format("{0}{1}?id={2}&type={3}&filename={4}", VirtualRestPath, "/api/rpc/ObjectImage/UploadImage",
                                           objImgPtr.StopObjectID, objImgPtr.StopObjectTypeID, Uri.EscapeDataString(filename));

                // Opened inside the try so a missing or locked file ends in the catch; the finally
                // block disposes it whatever the outcome.
                imageFile = new FileStream(objImgPtr.ImageURL, FileMode.Open, FileAccess.Read);
                var imageContent = new StreamContent(imageFile);
                imageContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                imageContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = filename };
                var apiResponse = new APICallHelper().AsynPostCall(apiStr, imageContent);
                if (apiResponse.IsSuccessStatusCode)
                {
                    fileUploadStatus = new Tuple<bool, string>(true, Resources.RA_UploadSuccessfulTxt);
                    Logger.Log("Uploaded Image --> " + filename, EventLogEntryType.Information);
                }
                else if (apiResponse.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                    fileUploadStatus = new Tuple<bool, string>(false, Resources.RA_SessionInvalid);
                else
                {
                    // Any other failed status also sends "SyncFailed" with the creator, reason
                    // phrase, creation time and file name.
                    fileUploadStatus = new Tuple<bool, string>(false, Resources.RA_SyncFailedTxt);
                    Messenger.Default.Send(new Tuple<string, string, string, string>(objImgPtr.CreatedBy.ToString(), apiResponse.ReasonPhrase, objImgPtr.CreatedOn.ToString(), filename), "SyncFailed");
                    Logger.Log("Failed to upload image --> " + filename, EventLogEntryType.Warning);
                }
            }
            catch (Exception ex)
            {
                // Same "SyncFailed" message as a failed status, but carrying the full exception
                // text instead of a reason phrase.
                Messenger.Default.Send(new Tuple<string, string, string, string>(objImgPtr.CreatedBy.ToString(), ex.ToString(), objImgPtr.CreatedOn.ToString(), filename), "SyncFailed");
                Logger.Log("Upload exception --> ", EventLogEntryType.Error, ex);
            }
            finally
            {
                if (imageFile != null)
                    imageFile.Dispose();
            }
            return fileUploadStatus;
        }

        public OBTAROApiResult<IEnumerable<ObjectImagePointer>> GetImageList(long routeID, DateTime lastSyncDate, DateTime toDate, string uName)
        {
            OBTAROApiResult<IEnumerable<ObjectImagePointer>> retVal = null;
            List<ObjectImagePointer> pointers = null;
            // Kept so that DownloadImage's error feedback can name the same user.
            userName = uName;
            try
            {
                // Both dates are sent as yyyy-MM-dd, so any time of day is dropped.
                var apiStr = string.Format("{0}{1}?routeID={2}&lastsyncdate={3}&todate={4}", VirtualRestPath, "/api/rpc/objectImage/objectImages",
                                           routeID, lastSyncDate.ToString("yyyy-MM-dd"), toDate.ToString("yyyy-MM-dd"));
                var apiResp = new APICallHelper().AsyncGetCall(apiStr);
                // Returns a failed result with a null list and the message HTTPUtils builds from
                // the response.
                if (!apiResp.IsSuccessStatusCode)
                    return ApiResultHelper.GetResult(false, HTTPUtils.GetAPIResponseErrorMessage(apiResp, userName, feedbackName), (List<string>)null, (IEnumerable<ObjectImagePointer>)pointers);

                // Only a plain file name is taken from the server, kept inside the Images folder.
                string imageFolder = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "Images");
                // Maps each item of the "Result" array, passing 0 as the default for missing IDs.
                // If "Result" is absent, SelectToken yields null, Select throws, and the catch
                // returns a failure. ModifiedBy is the signed-in UserID, not a value from the
                // server.
                pointers = JObject.Parse(apiResp.Content.ReadAsStringAsync().Result).SelectToken("Result").Select(item => new ObjectImagePointer()
                {
                    RouteID = JsonStaticHelpers.GetValue<long>(item, "RouteID", 0),
                    StopID = JsonStaticHelpers.GetValue<long>(item, "StopID", 0),
                    StopObjectID = JsonStaticHelpers.GetValue<long>(item, "ObjectID", 0),
                    StopObjectTypeID = JsonStaticHelpers.GetValue<long>(item, "ObjectTypeID", 0),
                    StopObjectType = JsonStaticHelpers.GetValue<string>(item, "ObjectType"),
                    ImageURL = Path.Combine(imageFolder, Path.GetFileName(JsonStaticHelpers.GetValue<string>(item, "ImageURL"))),
                    ModifiedBy = UserID,
                    CreatedOn = JsonStaticHelpers.GetValue<DateTime>(item, "CreatedOn"),
                    ModifiedOn = JsonStaticHelpers.GetValue<DateTime>(item, "ModifiedOn")
                }).ToList();
                // Success carries empty message fields.
                retVal = ApiResultHelper.GetResult(true, string.Empty, string.Empty, (IEnumerable<ObjectImagePointer>)pointers);
            }
            catch (Exception ex)
            {
                string errMsg = Resources.RA_ObjectImageAPIErrTxt;
                Messenger.Default.Send(new Tuple<string, string, Exception>(userName, errMsg, ex), feedbackName);
                // Returns the resource message together with the exception message.
                retVal = ApiResultHelper.GetResult(false, errMsg, ex.Message, (IEnumerable<ObjectImagePointer>)pointers);
            }
            return retVal;
        }

        public OBTAROApiResult<bool> DownloadImage(ObjectImagePointer objImgPtr)
        {
            try
            {
                // Only the file name of the local path is sent, matching how GetImageList builds
                // ImageURL.
                var apiStr = string.Format("{0}{1}?id={2}&filename={3}", VirtualRestPath, "/api/rpc/ObjectImage/objectDownload",
                                           objImgPtr.StopObjectID, Uri.EscapeDataString(Path.GetFileName(objImgPtr.ImageURL)));
                var apiResp = new APICallHelper().AsyncGetCall(apiStr);
                if (!apiResp.IsSuccessStatusCode)
                    return ApiResultHelper.GetResult(false, string.Empty, (List<string>)null, false);
                // Any body that is not octet-stream is routed to the catch as an error, so no file
                // is written for it.
                if (!apiResp.Content.Headers.ContentType.MediaType.Equals("application/octet-stream"))
                    throw new Exception(Resources.RA_InvalidContentType);

                // Creates the Images folder if it does not exist; File.Create then replaces any
                // earlier copy of the file.
                Directory.CreateDirectory(Path.GetDirectoryName(objImgPtr.ImageURL));
                using (var imageFile = File.Create(objImgPtr.ImageURL))
                    apiResp.Content.ReadAsStreamAsync().Result.CopyTo(imageFile);
                return ApiResultHelper.GetResult(true, string.Empty, string.Empty, true);
            }
            catch (Exception ex)
            {
                string errMsg = Resources.RA_ObjectImageDownloadAPIErrTxt;
                Messenger.Default.Send(new Tuple<string, string, Exception>(userName, errMsg, ex), feedbackName);
                return ApiResultHelper.GetResult(false, errMsg, ex.Message, false);
            }
        }
    }
}
