// Stand-in for Amazon.Extensions.CognitoAuthentication (user pool, user, SRP sign-in) and
// AWSSDK.CognitoIdentity (identity pool credentials). No Cognito service is reachable from this
// build: SRP sign-in is refused, and the identity pool credentials cannot be obtained.
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;

namespace Amazon.Extensions.CognitoAuthentication
{
    public class CognitoUserPool
    {
        public CognitoUserPool(string poolID, string clientID, AmazonCognitoIdentityProviderClient provider)
        {
        }
    }

    public class InitiateSrpAuthRequest
    {
        public string Password { get; set; }
    }

    public class AuthFlowResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
    }

    public class CognitoUserSession
    {
        public string IdToken { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }

    public class CognitoUser
    {
        public CognitoUser(string userID, string clientID, CognitoUserPool pool, AmazonCognitoIdentityProviderClient provider)
        {
        }

        /// <summary>
        /// Set by a successful sign-in, which never happens here.
        /// </summary>
        public CognitoUserSession SessionTokens { get; private set; }

        public Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest srpRequest)
        {
            return Task.FromException<AuthFlowResponse>(AmazonCognitoIdentityProviderClient.Refused());
        }
    }
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }

        public override ImmutableCredentials GetCredentials()
        {
            throw new AmazonServiceException("Cognito identity pool credentials are not available in this build.");
        }
    }
}
