using System;
using System.Net;
using System.Net.Http;
using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTARO.RestAPI.CommonUtils
{
    /// <summary>
    /// Turns a failed server answer into the message shown to the user, and reports it on the
    /// caller's feedback channel (as the RestAPI reports its other errors).
    /// </summary>
    public static class HTTPUtils
    {
        public static string GetAPIResponseErrorMessage(HttpResponseMessage response, string userName, string feedbackName)
        {
            string message;
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.PreconditionFailed)
            {
                message = Properties.Resources.RA_SessionExpiredTxt;
            }
            else if (response.StatusCode == HttpStatusCode.RequestTimeout || (int)response.StatusCode >= 500)
            {
                message = Properties.Resources.RA_ServerNotRespondingTxt;
            }
            else
            {
                message = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
            }
            Messenger.Default.Send(Tuple.Create(userName, message,
                (Exception)new HttpRequestException(string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase))), feedbackName);
            return message;
        }
    }
}
