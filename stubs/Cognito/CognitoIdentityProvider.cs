// Stand-in for AWSSDK.CognitoIdentityProvider (Amazon.CognitoIdentityProvider and .Model): the user
// pool client the RestAPI calls for refresh-token sign-in, forgot password and its confirmation.
// No Cognito user pool is reachable from this build: every call is refused with NotAuthorizedException.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider
{
    public sealed class AuthFlowType
    {
        public static readonly AuthFlowType REFRESH_TOKEN = new AuthFlowType("REFRESH_TOKEN");

        private AuthFlowType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public override string ToString()
        {
            return Value;
        }
    }

    public class AmazonCognitoIdentityProviderClient : IDisposable
    {
        public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
        {
        }

        public ForgotPasswordResponse ForgotPassword(ForgotPasswordRequest request)
        {
            throw Refused();
        }

        public ConfirmForgotPasswordResponse ConfirmForgotPassword(ConfirmForgotPasswordRequest request)
        {
            throw Refused();
        }

        public Task<InitiateAuthResponse> InitiateAuthAsync(InitiateAuthRequest request)
        {
            return Task.FromException<InitiateAuthResponse>(Refused());
        }

        public void Dispose()
        {
        }

        internal static NotAuthorizedException Refused()
        {
            return new NotAuthorizedException("Cognito sign-in is not available in this build.");
        }
    }
}

namespace Amazon.CognitoIdentityProvider.Model
{
    public class NotAuthorizedException : AmazonServiceException
    {
        public NotAuthorizedException(string message)
            : base(message)
        {
        }
    }

    public class AuthenticationResultType
    {
        public string IdToken { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }

    public class ForgotPasswordRequest
    {
        public string ClientId { get; set; }

        public string Username { get; set; }
    }

    public class ForgotPasswordResponse : AmazonWebServiceResponse
    {
    }

    public class ConfirmForgotPasswordRequest
    {
        public string ClientId { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string ConfirmationCode { get; set; }
    }

    public class ConfirmForgotPasswordResponse : AmazonWebServiceResponse
    {
    }

    public class InitiateAuthRequest
    {
        public AuthFlowType AuthFlow { get; set; }

        public Dictionary<string, string> AuthParameters { get; set; }

        public string ClientId { get; set; }
    }

    public class InitiateAuthResponse : AmazonWebServiceResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
    }
}
