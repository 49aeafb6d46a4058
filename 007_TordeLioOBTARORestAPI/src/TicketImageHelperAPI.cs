/*
 * Moves ticket images between the local disk and the REST service. UploadImage posts a local file,
 * GetImageList asks which images exist for a route and date range, and DownloadImage saves one
 * image to disk. GetImageList places each image under an Images folder beside the executable,
 * using GetImagePath to reject names that resolve outside it. Its pointers can therefore be passed
 * straight to DownloadImage, which writes to ImageURL. Upload outcomes come back as a flag and
 * message, while list and download outcomes come back as OBTAROApiResult values. Errors are
 * reported through Messenger and Logger rather than thrown.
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
using System.Threading.Tasks;

namespace TordeLio.OBTARO.RestAPI
{
    /// <summary>
    /// Helper class to upload and download ticket images
    /// </summary>
    public class TicketImageHelperAPI : BaseHttpClient, ITicketImageService
    {
        /// <summary>
        /// Message token for error reports from GetImageList and DownloadImage; upload failures use
        /// the SyncFailed token instead.
        /// </summary>
        string feedbackName = "RestoreAPIError";
        /// <summary>
        /// Set only by GetImageList, so DownloadImage reports with the name from the latest list
        /// call on this instance, or an empty name if there was none.
        /// </summary>
        string userName = "";


        /// <summary>
        /// Uploads the ticket images
        /// </summary>
        /// <param name="tktImgPtr">The tkt image pointer.</param>
        /// <returns>Tuple containing success as true or false and message if failed.</returns>
        public Tuple<bool, string> UploadImage(TicketImagePointer tktImgPtr)
        {
            // Outcome returned when an exception is caught before any status is set.
            Tuple<bool, string> fileUploadStatus = new Tuple<bool, string>(false, "Upload failed");
            Stream imageFileExam = null;

            string filename = string.Empty;
            try
            {
                // Keeps the text after the last backslash, so C:\Tickets\a.jpg gives a.jpg; a path
                // with no backslash is used whole.
                filename = tktImgPtr.ImageURL.Split('\\').Last().ToString();
                // TicketDate.Value throws when the date is missing, and the catch reports that as
                // SyncFailed. Only the date part is sent, as yyyy-MM-dd.
                var apiStr = string.Format("{0}{1}?id={2}&type={3}&tkNumber={4}&readingDate={5}&filename={6}",
                                                                                                                                    VirtualRestPath,
                                                                                                                                    "/api/rpc/TicketImage/UploadImage",
                                                                                                                                    tktImgPtr.StopObjectID.ToString(),
                                                                                                                                    tktImgPtr.TicketType,
                                                                                                                                    Uri.EscapeDataString(tktImgPtr.TicketNumber),
                                                                                                                                    tktImgPtr.TicketDate.Value.Date.ToString("yyyy-MM-dd"),
                                                                                                                                    filename
                                                                                                                                    );

                // Opened read-only and closed in the finally block whether or not the post
                // succeeds. A missing file throws here and goes to the catch.
                imageFileExam = new FileStream(tktImgPtr.ImageURL, FileMode.Open, FileAccess.Read);
                var imageExamContent = new StreamContent(imageFileExam);
                imageExamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                imageExamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                imageExamContent.Headers.ContentDisposition.FileName = filename;
                APICallHelper apiCallHelper = new APICallHelper();
                // Blocking POST of the raw bytes as an octet-stream attachment named after the
                // file.
                var apiResponse = apiCallHelper.AsynPostCall(apiStr, imageExamContent);
                //Check the API response
                if (apiResponse.IsSuccessStatusCode)
                {
                    fileUploadStatus = new Tuple<bool, string>(true, Resources.RA_UploadSuccessfulTxt);
                    Logger.Log("Uploaded Image --> " + filename, EventLogEntryType.Information);
                }
                else
                {
                    //HTTP 412 Precondition Failed
                    //Authentication Token Expired
                    if (apiResponse.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                        fileUploadStatus = new Tuple<bool, string>(false, Resources.RA_SessionInvalid);
                    else
                    {
                        // Other failures send the creator, the server's reason phrase, the ticket
                        // date and the file name on SyncFailed. A 412 gets only the session
                        // message and no report.
                        fileUploadStatus = new Tuple<bool, string>(false, Resources.RA_SyncFailedTxt);
                        //Send the ticket record that failed to upload
                        Messenger.Default.Send(
                        new Tuple<string, string, string, string>(tktImgPtr.CreatedBy.ToString(), apiResponse.ReasonPhrase, tktImgPtr.TicketDate.ToString(), filename), "SyncFailed");
                        Logger.Log("Failed to upload image --> " + filename, EventLogEntryType.Warning);
                    }

                }
            }
            catch (Exception ex)
            {
                // Uses the same SyncFailed tuple, with the full exception text in place of the
                // reason phrase, and leaves the default failure status.
                Messenger.Default.Send(
                       new Tuple<string, string, string, string>(tktImgPtr.CreatedBy.ToString(), ex.ToString(), tktImgPtr.TicketDate.ToString(), filename), "SyncFailed");
                Logger.Log("Upload exception --> ", EventLogEntryType.Error, ex);
            }
            finally
            {
                if (imageFileExam != null)
                    imageFileExam.Dispose();
            }
            return fileUploadStatus;
        }


        /// <summary>
        /// Gets the image list.
        /// </summary>
        /// <param name="routeID">The route identifier</param>
        /// <param name="lastSyncDate">The last sync date</param>
        /// <param name="uName">Name of the users</param>
        /// <returns>List of ticket images.</returns>
        public OBTAROApiResult<IEnumerable<TicketImagePointer>> GetImageList(long routeID, DateTime lastSyncDate, DateTime toDate, string uName)
        {
            OBTAROApiResult<IEnumerable<TicketImagePointer>> retVal = null;
            IEnumerable<TicketImagePointer> ticketPointerSet = null;
            // Saved before the try, so it is set even when the request fails.
            userName = uName;
            try
            {

                List<string> allErrorMessages = null;
                // Both dates are sent as yyyy-MM-dd, dropping any time part.
                var apiStr = string.Format(
                                            "{0}{1}?routeID={2}&lastsyncdate={3}&todate={4}",
                                            VirtualRestPath,
                                            "/api/rpc/ticketImage/ticketImages",
                                            routeID.ToString(),
                                            lastSyncDate.ToString("yyyy-MM-dd"),
                                            toDate.ToString("yyyy-MM-dd")
                                            );
                APICallHelper apiCallHelper = new APICallHelper();
                var apiResp = apiCallHelper.AsyncGetCall(apiStr);
                if (!apiResp.IsSuccessStatusCode)
                {
                    retVal = ApiResultHelper.GetResult(false, HTTPUtils.GetAPIResponseErrorMessage(apiResp, userName, feedbackName), allErrorMessages, ticketPointerSet);
                    return retVal;
                }
                {
                    // Local images live in an Images folder next to the executable, and each
                    // returned ImageURL becomes a path inside it.
                    string imageFolder = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "Images");
                    var responseString = apiResp.Content.ReadAsStringAsync();
                    JObject dynamicResponse = JObject.Parse(responseString.Result.ToString());
                    try
                    {

                        // ToList runs the whole projection here. One name that GetImagePath
                        // rejects, or a missing Result token, fails the entire list rather than
                        // skipping that entry. ModifiedBy takes the current UserID, not a value
                        // from the reply.
                        ticketPointerSet = (from tktImagePointer in dynamicResponse.SelectToken("Result")
                                           select new TicketImagePointer()
                                           {
                                               RouteID = JsonStaticHelpers.GetValue<long>(tktImagePointer, "RouteID", 0),
                                               StopID = JsonStaticHelpers.GetValue<long>(tktImagePointer, "StopID", 0),
                                               StopObjectID = JsonStaticHelpers.GetValue<long>(tktImagePointer, "ObjectID", 0),
                                               StopObjectType = JsonStaticHelpers.GetValue<String>(tktImagePointer, "ObjectType"),
                                               TicketID = JsonStaticHelpers.GetValue<long>(tktImagePointer, "TicketID", 0),
                                               TicketTypeID = JsonStaticHelpers.GetValue<long>(tktImagePointer, "TicketTypeID", 0),
                                               TicketDate = JsonStaticHelpers.GetValue<DateTime>(tktImagePointer, "TicketDate"),
                                               ImageURL = GetImagePath(imageFolder, JsonStaticHelpers.GetValue<String>(tktImagePointer, "ImageURL")),
                                               ModifiedBy = UserID,
                                               CreatedOn = JsonStaticHelpers.GetValue<DateTime>(tktImagePointer, "CreatedOn"),
                                               ModifiedOn = JsonStaticHelpers.GetValue<DateTime>(tktImagePointer, "ModifiedOn")
                                           }).ToList();
                        retVal = ApiResultHelper.GetResult(true, string.Empty, string.Empty, ticketPointerSet);
                    }
                    catch (Exception ex)
                    {
                        // Rethrown so that the outer catch reports it and returns a failed result
                        // carrying the exception message.
                        throw ex;
                    }
                }

            }
            catch (Exception ex)
            {
                // Every failure after the status check, including URL building and JSON parsing,
                // ends here.
                string errMsg = Resources.RA_TktImgDownloadAPIErrTxt;
                Messenger.Default.Send(
                      new Tuple<string, string, Exception>(userName, errMsg, ex), feedbackName);
                retVal = ApiResultHelper.GetResult(false, errMsg, ex.Message, ticketPointerSet);
            }
            return retVal;
        }

        /// <summary>
        /// Combines the images folder with an image name and makes sure the result stays inside that folder.
        /// </summary>
        private static string GetImagePath(string imageFolder, string imageName)
        {
            // Normalizes the folder to an absolute path ending in exactly one separator, so the
            // prefix test cannot match a sibling folder such as Images2.
            string baseFull = Path.GetFullPath(imageFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Path.Combine returns imageName unchanged when it is rooted, and GetFullPath resolves
            // any .. segments, so both kinds of escape show up in the check below.
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, imageName));
            // With folder C:\App\Images, a.jpg gives C:\App\Images\a.jpg and passes, while
            // ..\a.jpg resolves to C:\App\a.jpg and throws. The comparison ignores case.
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Image path is outside the images folder: " + imageName);
            // Returns the combined path as given, not the normalized fullPath.
            return Path.Combine(imageFolder, imageName);
        }

        /// <summary>
        /// Downloads the image.
        /// </summary>
        /// <param name="tktImgPtr">The pointer of the ticket information.</param>
        /// <returns>
        /// An object that contains result.
        /// </returns>
        public OBTAROApiResult<bool> DownloadImage(TicketImagePointer tktImgPtr)
        {
            OBTAROApiResult<bool> retVal = null;
            try
            {
                var apiStr = string.Format(
                                        "{0}{1}?ticketId={2}&ticketTypeID={3}",
                                        VirtualRestPath,
                                        "/api/rpc/TicketImage/ticketDownload",
                                        tktImgPtr.TicketID,
                                        tktImgPtr.TicketTypeID
                                        );
                List<string> allErrorMessages = null;
                APICallHelper apiCallHelper = new APICallHelper();
                var apiResp = apiCallHelper.AsyncGetCall(apiStr);
                if (!apiResp.IsSuccessStatusCode)
                {
                    // A non-success status gives a failed result with an empty message and sends
                    // no report.
                    retVal = ApiResultHelper.GetResult(false, string.Empty, allErrorMessages, false);
                    return retVal;
                }
                try
                {
                    // Only a content type of exactly application/octet-stream is written to disk.
                    // Other types throw with RA_InvalidContentType, and a reply without a content
                    // type throws a NullReferenceException; both end in the outer catch.
                    if (apiResp.Content.Headers.ContentType.MediaType.Equals("application/octet-stream"))
                    {
                        Task<Stream> apiResponseStream = apiResp.Content.ReadAsStreamAsync();
                        apiResponseStream.Wait();
                        Stream streamResponse = apiResponseStream.Result;
                        // persist to file for later usage
                        Directory.CreateDirectory(Path.GetDirectoryName(tktImgPtr.ImageURL));
                        // Missing parent folders are created beforehand. File.Create overwrites an
                        // existing file at the same path, so a repeated download replaces the
                        // image.
                        using (var imageFile = File.Create(tktImgPtr.ImageURL))
                        {
                            if(imageFile != null)
                            {
                                streamResponse.CopyTo(imageFile);
                            }
                        }
                        retVal = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true);
                    }
                    else
                        throw new Exception(Resources.RA_InvalidContentType);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Reports with the userName left by the last GetImageList call and returns false
                // together with the exception message.
                string errMsg = Resources.RA_TktImgDownloadAPIErrTxt;
                Messenger.Default.Send(
                      new Tuple<string, string, Exception>(userName, errMsg, ex), feedbackName);
                retVal = ApiResultHelper.GetResult(false, errMsg, ex.Message, false);

            }
            return retVal;
        }
    }
}
