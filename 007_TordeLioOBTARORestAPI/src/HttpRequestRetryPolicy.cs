/*
 * Retries an HTTP operation through three Polly policies that are built once in the constructor.
 * On every call, Execute wraps them with the TaskCanceledException wait-and-retry policy
 * outermost, the HttpRequestException policy in the middle and the token refresh policy innermost.
 * Because of this nesting, each outer attempt reruns the inner policies with fresh retry counts.
 * Any other exception type, or an exception still thrown after a policy's retries are used up,
 * propagates to the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Polly;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.BL.Interfaces;

namespace TordeLio.OBTARO.RestAPI
{
    public class HttpRequestRetryPolicy : IRetryPolicy
    {
        Policy _refreshTokenPolicy;
        Policy _waitAndRetryPolicy;
        Policy _httpExceptionPolicy;
        Random jitterer = new Random();
        ILoginAuth _loginAuth = new LoginAuth();
        /// <summary>
        /// A supplied loginAuth replaces the default LoginAuth created by the field initializer.
        /// </summary>
        public HttpRequestRetryPolicy(ILoginAuth loginAuth = null)
        {

            if (loginAuth != null)
                _loginAuth = loginAuth;

            // Allows one extra attempt after an UnauthorizedAccessException and blocks on
            // RefreshToken first. The retry happens whether or not the refresh succeeded, and a
            // second failure is rethrown.
            _refreshTokenPolicy = Policy
                .Handle<UnauthorizedAccessException>()
                .Retry(1, (exception, retryCount) =>
                {
                    Logger.Log("UnauthorizedAccessException occurred while making Http request: " + exception.Message, System.Diagnostics.EventLogEntryType.Information);
                    var result = _loginAuth.RefreshToken().Result;
                    if (result)
                        Logger.Log("Successfully refreshed access token", System.Diagnostics.EventLogEntryType.Information);
                    else
                        Logger.Log("Failed to refresh access token", System.Diagnostics.EventLogEntryType.Information);
                });

            _waitAndRetryPolicy = Policy
                        .Handle<System.Threading.Tasks.TaskCanceledException>()
                        .WaitAndRetry(3, retryCount => TimeSpan.FromSeconds(Math.Pow(2, retryCount))
                            + TimeSpan.FromMilliseconds(jitterer.Next(0, 1000)), (exception, timeSpan, retryCount) =>
                    {
                        Logger.Log("TaskCanceledException occurred while making Http request: " + exception.Message, System.Diagnostics.EventLogEntryType.Information);
                    });

            _httpExceptionPolicy = Policy
                          .Handle<System.Net.Http.HttpRequestException>()
                          .WaitAndRetry(3, retryCount => TimeSpan.FromSeconds(Math.Pow(2, retryCount))
                            + TimeSpan.FromMilliseconds(jitterer.Next(0, 1000)), (exception, timeSpan, retryCount) =>
                          {
                              Logger.Log("HttpRequestException occurred while making Http request: " + exception.Message, System.Diagnostics.EventLogEntryType.Information);
                          });
        }

        public void Execute(Action operation)
        {
            // Because the nested policies multiply, one call can run the operation as many as 32
            // times (4 × 4 × 2) when the exception types alternate.
            _waitAndRetryPolicy
                .Wrap(_httpExceptionPolicy.Wrap(_refreshTokenPolicy))
                .Execute(() => operation());
        }
        public TResult Execute<TResult>(Func<TResult> operation)
        {
            return _waitAndRetryPolicy
                .Wrap(_httpExceptionPolicy.Wrap(_refreshTokenPolicy))
                .Execute(() => operation());
        }

    }
}
