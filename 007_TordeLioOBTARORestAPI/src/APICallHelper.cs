/*
 * Sends GET, POST and PUT requests through the shared HttpClient instances inherited from
 * BaseHttpClient, blocking on each task's Result and handing the HttpResponseMessage back to the
 * caller. Each method reads the CognitoAuthEnabled app setting on every call. When the setting
 * parses as true, the send runs inside the retry policy's Execute; otherwise it is sent once
 * directly. After the send, each method logs the request URI, the response Content-Length and the
 * elapsed milliseconds at Information level. POST and PUT buffer the body so that each attempt
 * under the policy sends its own copy built by CopyContent.
 */
using System.Configuration;
using System.Diagnostics;
using System.Net.Http;
using TordeLio.OBTARO.BL;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.RestAPI
{
    public class APICallHelper : BaseHttpClient
    {
        private readonly ILoginAuth _loginAuth = new LoginAuth();
        private readonly IRetryPolicy _httpRequestRetrPolicy;

        /// <summary>
        /// Each helper instance builds its own retry policy, so no policy object is shared between
        /// instances.
        /// </summary>
        public APICallHelper()
        {
            _httpRequestRetrPolicy = new HttpRequestRetryPolicy(null);
        }

        /// <summary>
        /// GET
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public HttpResponseMessage AsyncGetCall(string url)
        {
            bool isAuthenticationEnabled = false;
            // TryParse leaves the flag false when the setting is missing or is not a boolean, such
            // as "yes", so the request then goes out once without the policy.
            bool.TryParse(ConfigurationManager.AppSettings["CognitoAuthEnabled"], out isAuthenticationEnabled);
            var requestStopWatch = new Stopwatch();
            requestStopWatch.Start();
            // This placeholder lets the lambda below assign to a captured variable. After the send
            // it holds the response from the last call the lambda made.
            var response = new HttpResponseMessage();
            if (isAuthenticationEnabled)
            {
                _httpRequestRetrPolicy.Execute(() => { response = Instance.GetAsync(url).Result; });
            }
            else
            {
                response = Instance.GetAsync(url).Result;
            }
            requestStopWatch.Stop();
            
            // ContentLength is a nullable long, so a response without that header logs an empty
            // size. The stopwatch spans the whole send, including any repeated attempts under the
            // policy.
            Logger.Log(string.Format("URL : {0} | Response size in bytes : {1} | Time Taken in ms : {2}", response.RequestMessage.RequestUri?.ToString(), response.Content.Headers.ContentLength.ToString(), requestStopWatch.ElapsedMilliseconds.ToString()), EventLogEntryType.Information);

            return response;
        }

        /// <summary>
        /// POST
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public HttpResponseMessage AsynPostCall(string url, HttpContent content)
        {
            bool isAuthenticationEnabled = false;
            bool.TryParse(ConfigurationManager.AppSettings["CognitoAuthEnabled"], out isAuthenticationEnabled);
            var requestStopWatch = new Stopwatch();
            requestStopWatch.Start();
            var response = new HttpResponseMessage();
            if (isAuthenticationEnabled)
            {
                // The content is buffered once and a fresh copy of it is sent on every attempt.
                var body = content?.ReadAsByteArrayAsync().Result;
                _httpRequestRetrPolicy.Execute((() => { response = Instance.PostAsync(url, CopyContent(body, content)).Result; }));
            }
            else
            {
                // Without the flag, the caller's content object is sent as it is, with no
                // buffering or copying.
                response = Instance.PostAsync(url, content).Result;
            }
            requestStopWatch.Stop();

            Logger.Log(string.Format("URL : {0} | Response size in bytes : {1} | Time Taken in ms : {2}", response.RequestMessage.RequestUri?.ToString(), response.Content.Headers.ContentLength.ToString(), requestStopWatch.ElapsedMilliseconds.ToString()), EventLogEntryType.Information);
            return response;
        }

        /// <summary>
        /// PUT
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public HttpResponseMessage AsynPutCall(string url, HttpContent content)
        {
            bool isAuthenticationEnabled = false;
            bool.TryParse(ConfigurationManager.AppSettings["CognitoAuthEnabled"], out isAuthenticationEnabled);
            var requestStopWatch = new Stopwatch();
            requestStopWatch.Start();
            var response = new HttpResponseMessage();
            if (isAuthenticationEnabled)
            {
                // The content is buffered once and a fresh copy of it is sent on every attempt.
                var body = content?.ReadAsByteArrayAsync().Result;
                _httpRequestRetrPolicy.Execute((() => { response = Instance.PutAsync(url, CopyContent(body, content)).Result; }));
            }
            else
            {
                response = Instance.PutAsync(url, content).Result;
            }
            requestStopWatch.Stop();

            Logger.Log(string.Format("URL : {0} | Response size in bytes : {1} | Time Taken in ms : {2}", response.RequestMessage.RequestUri?.ToString(), response.Content.Headers.ContentLength.ToString(), requestStopWatch.ElapsedMilliseconds.ToString()), EventLogEntryType.Information);
            return response;
        }


        /// <summary>
        /// GET against the common user check API
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public HttpResponseMessage AsyncGetCallCommonUserCheck(string url)
        {
            bool isAuthenticationEnabled = false;
            bool.TryParse(ConfigurationManager.AppSettings["CognitoAuthEnabled"], out isAuthenticationEnabled);
            var requestStopWatch = new Stopwatch();
            requestStopWatch.Start();
            var response = new HttpResponseMessage();
            if (isAuthenticationEnabled)
            {
                // This follows the same flow as AsyncGetCall but uses the CommonUserCheckInstance
                // client, so a relative url resolves against the CommonUserAPIBaseURL setting
                // rather than RestAPIBaseURL.
                _httpRequestRetrPolicy.Execute(() => { response = CommonUserCheckInstance.GetAsync(url).Result; });
            }
            else
            {
                response = CommonUserCheckInstance.GetAsync(url).Result;
            }
            requestStopWatch.Stop();

            Logger.Log(string.Format("URL : {0} | Response size in bytes : {1} | Time Taken in ms : {2}", response.RequestMessage.RequestUri?.ToString(), response.Content.Headers.ContentLength.ToString(), requestStopWatch.ElapsedMilliseconds.ToString()), EventLogEntryType.Information);

            return response;
        }

        /// <summary>
        /// Builds a new request body from bytes buffered earlier. A null source gives null, which
        /// matches the null body that content?. produces in the callers. Otherwise the bytes are
        /// wrapped in a ByteArrayContent, and each header of the source, such as Content-Type, is
        /// copied without validation so its values carry over as given.
        /// </summary>
        private static HttpContent CopyContent(byte[] body, HttpContent source)
        {
            if (source == null)
            {
                return null;
            }
            var copy = new ByteArrayContent(body);
            foreach (var header in source.Headers)
            {
                copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return copy;
        }

    }
}
