/*
 * Handles sign-in for the REST client in several ways: a session login that posts credentials to
 * the server, a Cognito SRP sign-in through the AWS SDK, a code-for-token exchange against the
 * configured ADFS endpoints, and an offline login that looks up previously saved login records.
 * Successful online logins are written through LoginDAL so that OfflineLogin can later find a
 * saved record for the same user without a network. After a login, BookKeep puts either the
 * session id header or the id token on the shared HttpClient instances inherited from
 * BaseHttpClient, then pulls team and user master data into local storage. Login and OfflineLogin
 * also overwrite the display-days and editable-days AppSettings with positive values from the
 * server's config. The region and token fields are filled by LoginWithCognito, so RefreshToken
 * depends on that call having run on the same instance first.
 */
namespace TordeLio.OBTARO.RestAPI
{
    #region References

    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using Amazon;
    using Amazon.CognitoIdentityProvider;
    using Amazon.CognitoIdentityProvider.Model;
    using Amazon.Extensions.CognitoAuthentication;
    using BL;
    using BL.Interfaces;
    using Common;
    using Common.Responses;
    using Common.Utils;
    using DataEntities;
    using DAL;
    using DAL.Impls;
    using Model.ModelExt;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using DAL.Interfaces;
    using Properties;

    #endregion
    /// <summary>
    /// Inherits the shared Instance and CommonUserCheckInstance clients and VirtualRestPath from
    /// BaseHttpClient, so header changes made by these methods affect every later call made through
    /// those clients.
    /// </summary>
    public class LoginAuth : BaseHttpClient, ILoginAuth
    {
        #region Variables

        /// <summary>
        /// Both ids are read once per instance from AppSettings; the pool id is used only to build
        /// the user pool, while the app client id goes into every Cognito request here: SRP
        /// sign-in, forgot password, confirm and refresh.
        /// </summary>
        private readonly string _userPoolId = ConfigurationManager.AppSettings["UserPoolID"];
        private readonly string _appClientId = ConfigurationManager.AppSettings["AppClientID"];
        /// <summary>
        /// Set to USWest2 by each Cognito method before use; RefreshToken reads it without setting
        /// it, so it relies on one of those methods having run earlier on this instance.
        /// </summary>
        private RegionEndpoint _region;
        /// <summary>
        /// Static, so the most recent LoginWithCognito call on any instance replaces it; its
        /// SessionTokens are read right after the SRP sign-in succeeds.
        /// </summary>
        static CognitoUser _user;

        /// <summary>
        /// Holds the auth tokens obtained from ADFS auth flow
        /// </summary>
        public ADFSLoginToken AuthToken { get; set; }
        #endregion
        /// <summary>
        /// Service call to track the login.
        /// </summary>
        /// <param name="loginInfo">Login Info to be booked.</param>
        public void BookKeep(LoginInfo loginInfo, bool isCognito = false, ADFSLoginToken token = null)
        {
            // The login record is stored before any header or master data work, so it is already
            // saved if a later step throws.
            ILoginManagementDAL loginDAL = new LoginDAL();
            loginDAL.Create(loginInfo);

            // Cognito logins authorise later calls with the id token, so token must be non-null
            // when isCognito is true, because id_token is read from it directly.
            if (isCognito)
            {
                // The id token is passed as the header scheme with no parameter, so the
                // Authorization value is the bare token with no Bearer prefix.
                Instance.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token.id_token);
                // The common-user-check client gets the same value, so calls made through it, such
                // as GetCommonUserCheckValues, carry the token too.
                CommonUserCheckInstance.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token.id_token);
            }
            else
            {
                // Session logins identify themselves to the server with the session id as a custom
                // header on the shared client instead of an Authorization value.
                Instance.DefaultRequestHeaders.Add("sssid", loginInfo.SessionID);
            }

            var masterData = new MasterData(loginInfo.SessionID, loginInfo.Username);

            // Teams are fetched and cached only when MultipleTeamViewEnabled parses as true;
            // Convert.ToBoolean returns false for a missing (null) setting and throws for text
            // other than true or false.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["MultipleTeamViewEnabled"]))
            {
                var teams = masterData.GetTeamList();
                // A failed team fetch is skipped without an error, and the user list below is
                // still fetched.
                if (teams.Success)
                {
                    ITeamsManagementDAL teamRepo = new TeamManagementDAL();
                    teamRepo.CreateMany(teams.Result);
                }
            }

            // Each user comes back as a key/value pair, key as the user id and value as the name,
            // and becomes one UserInfo row.
            var users = masterData.GetUsers();
            if (users.Success)
            {
                List<UserInfo> uiList = new List<UserInfo>();

                foreach (var item in users.Result)
                {
                    uiList.Add(new UserInfo
                    {
                        UserID = item.Key,
                        UserName = item.Value
                    });
                }

                IUserInfoManagementDAL userInfoDAL = new UserInfoManagementDAL();
                // The whole list goes to CreateMany in one call; if the fetch succeeds with no
                // users, an empty list is passed.
                userInfoDAL.CreateMany(uiList);
            }
        }

        /// <summary>
        /// Method for offline login, relies on data already synced from over the network
        /// </summary>
        /// <param name="loginInfo">Session details with username/pwd.</param>
        /// <returns>Loginfo Session</returns>
        public OBTAROApiResult<LoginInfo> OfflineLogin(LoginSession loginInfo)
        {
            OBTAROApiResult<LoginInfo> apiResult = null;

            ILoginManagementDAL loginDAL = new LoginDAL();

            try
            {
                // The username and password from the request are passed to the lookup as given; a
                // null result means no saved login matches, and the failure message names the
                // username.
                var savedLoginInfo = loginDAL.GetLoginInfo(loginInfo.un, loginInfo.pwd);
                
                if (savedLoginInfo != null)
                {
                    //Capture whether Offline Login is anonymous or not so that we can de-activate things like Local Documents View etc..
                    savedLoginInfo.IsRemembered = loginInfo.IsRemembered;
                    // The flag and login time are changed only on the returned object; this method
                    // writes nothing back through the DAL.
                    savedLoginInfo.LastLogInTime = DateTime.Now;

                    // The success result is built before the config is applied, so if the config
                    // JSON fails to parse, the catch replaces it with the login-failed result.
                    apiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, savedLoginInfo);

                    // Get the Noof Reading Days values to see which ones are in play..
                    if (savedLoginInfo.Config != null)
                    {
                        // Config holds the AppConfig JSON written by Login; records saved by
                        // LoginWithCognito have no Config and skip this block.
                        var configObj = JsonConvert.DeserializeObject<AppConfig>(savedLoginInfo.Config);

                        // Zero or negative counts leave the existing settings as they are, so only
                        // positive day counts override them; with 14 display days and 0 editable
                        // days, only TotalNoOfDaysToDisplay becomes "14".
                        if (configObj.NoOfDisplayDays > 0)
                        {
                            ConfigurationManager.AppSettings["TotalNoOfDaysToDisplay"] = configObj.NoOfDisplayDays.ToString();
                        }

                        if (configObj.NoOfEditableDays > 0)
                        {
                            ConfigurationManager.AppSettings["NoOfEditableReadingDays"] = configObj.NoOfEditableDays.ToString();
                        }
                    }
                }
                else
                    apiResult = ApiResultHelper.GetMessagedResult(false, Resources.RA_NoPriorLoginInfoTxt + loginInfo.un, (LoginInfo)null);
            }
            catch (Exception)
            {
                // Any exception, from the DAL lookup or from the config JSON, gives the generic
                // login-failed message with no LoginInfo.
                apiResult = ApiResultHelper.GetResult(false, Resources.RA_LoginFailedTxt, (LoginInfo)null);
            }
            return apiResult;
        }

        /// <summary>
        /// Method for login, will call out to return Login Info
        /// </summary>
        /// <param name="loginInfo">Session details with username/pwd.</param>
        /// <returns>Loginfo Session</returns>
        public async Task<OBTAROApiResult<LoginInfo>> LoginWithCognito(LoginSession loginInfo)
        {
            OBTAROApiResult<LoginInfo> apiResult = null;

            try
            {
                // The region is fixed in code rather than read from config, and it is kept in the
                // field so that RefreshToken builds its client for the same region.
                _region = RegionEndpoint.USWest2;
                // The client uses anonymous credentials; the sign-in below is authorised by the
                // user's password through SRP, not by AWS keys.
                AmazonCognitoIdentityProviderClient awsCognitoIdProviderClient = new AmazonCognitoIdentityProviderClient(new Amazon.Runtime.AnonymousAWSCredentials(), _region);
                CognitoUserPool userPool = new CognitoUserPool(_userPoolId, _appClientId, awsCognitoIdProviderClient);
                // Replaces the static _user, whose SessionTokens supply the three tokens once the
                // sign-in succeeds.
                _user = new CognitoUser(loginInfo.un, _appClientId, userPool, awsCognitoIdProviderClient);
                // A new token holder is created on every attempt, so after a failed attempt
                // AuthToken holds no tokens from an earlier user.
                AuthToken = new ADFSLoginToken();

                ILoginManagementDAL loginDAL = new LoginDAL();

                var authRequest = new InitiateSrpAuthRequest
                {
                    Password = loginInfo.pwd
                };

                APICallHelper apiHelper = new APICallHelper();
                // A wrong password or unknown user surfaces as an exception handled in the catch;
                // when the pool answers with a challenge instead, AuthenticationResult is null and
                // apiResult is still null when it is returned.
                var response = await _user.StartWithSrpAuthAsync(authRequest).ConfigureAwait(false);

                if (response.AuthenticationResult != null)
                {
                    // The refresh token saved here is the one RefreshToken later sends to get new
                    // id and access tokens.
                    AuthToken.id_token = _user.SessionTokens.IdToken;
                    AuthToken.refresh_token = _user.SessionTokens.RefreshToken;
                    AuthToken.access_token = _user.SessionTokens.AccessToken;

                    IRetryPolicy httpRequestRetryPolicy = new HttpRequestRetryPolicy(this);
                    // Later REST calls on the shared client carry the bare id token as their
                    // Authorization value, as in BookKeep.
                    Instance.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AuthToken.id_token);
                    var userDetailsURL = VirtualRestPath + "/api/rpc/User/details?userName=" + WebUtility.UrlEncode(loginInfo.un);

                    HttpResponseMessage response1 = apiHelper.AsyncGetCall(userDetailsURL);
                    // The "User doesn't exist" message comes from any non-success status on this
                    // details lookup, not from the Cognito sign-in itself.
                    if (response1.IsSuccessStatusCode)
                    {
                        // The body must hold success plus a Result object with fn, ln, alid, tknid
                        // and uid; a missing key throws, and the catch returns the exception
                        // message.
                        var userInfoJObject = JObject.Parse(response1.Content.ReadAsStringAsync().Result);

                        // When success is false no result is assigned, so null is returned in that
                        // case as well.
                        if (Convert.ToBoolean(userInfoJObject["success"].ToString()))
                        {
                            // The password is stored Base64-encoded, as in Login; SessionID and
                            // Config are not set for Cognito users.
                            var objLoginInfo = new LoginInfo
                            {
                                Firstname = userInfoJObject["Result"]["fn"].ToString(),
                                Lastname = userInfoJObject["Result"]["ln"].ToString(),
                                AuthorityLevelID = (long)userInfoJObject["Result"]["alid"],
                                TckID = userInfoJObject["Result"]["tknid"].ToString(),
                                Username = loginInfo.un,
                                Password = HelperFunctions.Base64Encode(loginInfo.pwd),
                                IsRemembered = loginInfo.IsRemembered,
                                LastLogInTime = DateTime.Now,
                                PK = (long)userInfoJObject["Result"]["uid"]
                            };

                            apiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objLoginInfo);

                            // The record is saved after the result is built, so a DAL exception
                            // here is caught and turns the success into a failure result.
                            loginDAL.Create(objLoginInfo);
                        }
                    }
                    else
                    {
                        apiResult = ApiResultHelper.GetMessagedResult(false, "User doesn't exist", (LoginInfo)null);
                    }
                }

                return apiResult;

            }
            catch (Exception ex)
            {
                // Every exception, Cognito rejections included, is logged at Information level,
                // and its message becomes the failure text returned to the caller.
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                apiResult = ApiResultHelper.GetMessagedResult(false, ex.Message.ToString(), (LoginInfo)null);
                return apiResult;
            }
        }

        /// <summary>
        /// Method for given MAN#ID will provide Info needed early on
        /// </summary>
        /// <returns>Common User Check Value Session</returns>
        public OBTAROApiResult<CommonUserCheckInfo> GetCommonUserCheckValues()
        {
            try
            {
                // Copies only the Authorization value that the main client holds, so a login must
                // have set it first; the sssid header is not copied across.
                CommonUserCheckInstance.DefaultRequestHeaders.Authorization = Instance.DefaultRequestHeaders.Authorization;
                APICallHelper apiHelper = new APICallHelper();

                HttpResponseMessage response = apiHelper.AsyncGetCallCommonUserCheck("common/user/check");
                // A non-success status returns a failed result with no info and a warning in the
                // log rather than throwing.
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Log("Error fetching Common User Check Values", EventLogEntryType.Warning);
                    return ApiResultHelper.GetMessagedResult(false, "Error fetching Common User Check Values", (CommonUserCheckInfo)null);
                }

                Task<string> content = response.Content.ReadAsStringAsync();
                // The keys are read from the top level of the response body, not from a Result
                // wrapper as in the login calls.
                JObject jSonObjUserDetails = JObject.Parse(content.Result.ToString());

                // Each of the four keys goes through JsonStaticHelpers.GetValue together with a
                // fallback value of false or 0 of the matching type.
                var commonUserCheckInfo = new CommonUserCheckInfo
                {
                    IsEditRestrictionEnabled = JsonStaticHelpers.GetValue(jSonObjUserDetails, "edit_restrictions", false),
                    EditDateRange = JsonStaticHelpers.GetValue(jSonObjUserDetails, "edit_daterange", 0),
                    IsMobileAdminUser = JsonStaticHelpers.GetValue(jSonObjUserDetails, "mobile_admin_user", false),
                    IsTicketGaugeCopyAllowed = JsonStaticHelpers.GetValue(jSonObjUserDetails,"ticket_gauge_copy", false)
                };

                return ApiResultHelper.GetResult(true, string.Empty, string.Empty, commonUserCheckInfo);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception fetching Common User Check Values", EventLogEntryType.Error, ex);
                return ApiResultHelper.GetMessagedResult(false, ex.Message.ToString(), (CommonUserCheckInfo)null);
            }
        }

        /// <summary>
        /// Method for validating email id.
        /// </summary>
        /// <param name="email">Email id which needs to be validated.</param>
        /// <returns>true if valid, false if otherwise</returns>
        public bool ValidateEmailWithCognito(string email)
        {
            var isCognitoUserExists = false;

            // Sets the shared region field as a side effect, to the same value LoginWithCognito
            // uses.
            _region = RegionEndpoint.USWest2;
            // This client is disposed when the using block ends.
            using (AmazonCognitoIdentityProviderClient awsCognitoIdProviderClient = new AmazonCognitoIdentityProviderClient(new Amazon.Runtime.AnonymousAWSCredentials(), _region))
            {
                //We're making forgot password call here to check if the email id exists or not
                //Seems like its the only way to check if the user exists or not

                var forgotRequest = new ForgotPasswordRequest();
                forgotRequest.ClientId = _appClientId;
                forgotRequest.Username = email;

                try
                {
                    // A successful call also starts the forgot-password flow, so Cognito sends the
                    // user the confirmation code that ResetPassword needs later.
                    var forgotResponse = awsCognitoIdProviderClient.ForgotPassword(forgotRequest);

                    // Only a 200 status counts as an existing user; every exception, not only a
                    // missing user, leaves the result false.
                    if (forgotResponse.HttpStatusCode == System.Net.HttpStatusCode.OK)
                    {
                        //user exists
                        isCognitoUserExists = true;
                    }
                }
                catch (Exception ex)
                {
                    //No need to log error as we're expecting UserNotFoundException
                    Logger.Log(ex.ToString(), EventLogEntryType.Information);
                }
            }

            return isCognitoUserExists;
        }

        /// <summary>
        /// Method for forgot password.
        /// </summary>
        /// <param name="emailId">Email id of the user to whom the code would be sent using Forgot password.</param>
        /// <param name="password">Password to be updated.</param>
        /// <param name="confirmationCode">Confirmation code sent to user as a part of forgot password.</param>
        public bool ResetPassword(string emailId, string password, string confirmationCode)
        {
            bool isPasswordResetSucessful = false;

            _region = RegionEndpoint.USWest2;
            using (AmazonCognitoIdentityProviderClient awsCognitoIdProviderClient = new AmazonCognitoIdentityProviderClient(new Amazon.Runtime.AnonymousAWSCredentials(), _region))
            {
                // Finishes the flow that ValidateEmailWithCognito started: the code the user
                // received authorises setting the new password for that username.
                var passwordResetRequest = new ConfirmForgotPasswordRequest();
                passwordResetRequest.ClientId = _appClientId;
                passwordResetRequest.Username = emailId;
                passwordResetRequest.Password = password;
                passwordResetRequest.ConfirmationCode = confirmationCode;

                try
                {
                    var passwordResetResponse = awsCognitoIdProviderClient.ConfirmForgotPassword(passwordResetRequest);

                    // Any exception, such as a wrong or expired code or a password the pool
                    // rejects, is only logged, and the method returns false.
                    if (passwordResetResponse.HttpStatusCode == System.Net.HttpStatusCode.OK)
                    {
                        isPasswordResetSucessful = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString(), EventLogEntryType.Information);
                }
            }

            return isPasswordResetSucessful;
        }

        /// <summary>
        /// Method for login, will call out to return Login Info
        /// </summary>
        /// <param name="loginInfo">Session details with username/pwd.</param>
        /// <returns>Loginfo Session</returns>
        public OBTAROApiResult<LoginInfo> Login(LoginSession loginInfo)
        {
            OBTAROApiResult<LoginInfo> apiResult = null;

            // The login URL is built from VirtualRestPath, and the whole LoginSession is
            // serialised as the JSON request body.
            string requestUrl = string.Concat(VirtualRestPath, "/api/rpc/session/login");
            string loginJSON = JSONHelper.ConvertObjectToJSON(loginInfo);

            ILoginManagementDAL loginDAL = new LoginDAL();

            try
            {
                APICallHelper apiHelper = new APICallHelper();
                HttpResponseMessage response = apiHelper.AsynPostCall(requestUrl, new StringContent(loginJSON, Encoding.UTF8, "text/json"));

                JObject jSonObjLogin = null;

                if (response.IsSuccessStatusCode)
                {
                    Task<string> content = response.Content.ReadAsStringAsync();
                    jSonObjLogin = JObject.Parse(content.Result.ToString());

                    // A rejected login still returns a success status with success set to false;
                    // its message is mapped to a resource string by getLoginFailErrorMessage.
                    if (Convert.ToBoolean(jSonObjLogin["success"].ToString()))
                    {
                        // Zero stands for no override, because the settings below are written only
                        // for positive counts.
                        int noOfDisplayDays = 0;
                        int noOfEditableDays = 0;

                        //if ndays is not zero, it will get assigned, or zero is the default val
                        if (jSonObjLogin["Result"]["ddays"] != null)
                        {
                            noOfDisplayDays = (int)jSonObjLogin["Result"]["ddays"];
                        }

                        //if edays is not zero,it will get assigned, or zero is the default val
                        if (jSonObjLogin["Result"]["edays"] != null)
                        {
                            noOfEditableDays = (int)jSonObjLogin["Result"]["edays"];
                        }

                        // Serialised into LoginInfo.Config so that OfflineLogin can apply the same
                        // day counts later without the server.
                        var appConfig = new AppConfig
                        {
                            NoOfDisplayDays = noOfDisplayDays,
                            NoOfEditableDays = noOfEditableDays
                        };

                        // The fn, ln, sssid, $id, alid and tmid fields are read without null
                        // checks, so a missing one throws and the login reports the generic
                        // failure text; CultureInfo falls back to en-US and UserRoleNames to an
                        // empty string.
                        LoginInfo loginResultInfo = new LoginInfo()
                        {
                            Firstname = jSonObjLogin["Result"]["fn"].ToString(),
                            Lastname = jSonObjLogin["Result"]["ln"].ToString(),
                            Username = loginInfo.un,
                            Password = HelperFunctions.Base64Encode(loginInfo.pwd), // Basic saving..
                            SessionID = jSonObjLogin["Result"]["sssid"].ToString(),
                            TckID = jSonObjLogin["Result"]["$id"].ToString(),
                            Config = JsonConvert.SerializeObject(appConfig),
                            LastLogInTime = DateTime.Now, // Set the login time..
                            IsRemembered = loginInfo.IsRemembered, // Set the flag to remember user info..
                            AuthorityLevelID = (long)jSonObjLogin["Result"]["alid"],
                            CultureInfo = jSonObjLogin["Result"]["CultureInfo"] == null ? "en-US" : jSonObjLogin["Result"]["CultureInfo"].ToString(),
                            UserRoleNames = jSonObjLogin["Result"]["UserRoleNames"] == null ? string.Empty : JsonConvert.DeserializeObject(jSonObjLogin["Result"]["UserRoleNames"].ToString()).ToString(),
                            TeamID = jSonObjLogin["Result"]["tmid"].ToString()
                        };

                        // The result is built before the record is saved, so a DAL exception still
                        // replaces it with the generic failure from the outer catch.
                        apiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, loginResultInfo);
                        loginDAL.Create(loginResultInfo);

                        // Same override rule as OfflineLogin: with ddays 14 and edays 0, only
                        // TotalNoOfDaysToDisplay changes, to "14".
                        if (appConfig.NoOfDisplayDays > 0)
                        {
                            ConfigurationManager.AppSettings["TotalNoOfDaysToDisplay"] = appConfig.NoOfDisplayDays.ToString();
                        }

                        if (appConfig.NoOfEditableDays > 0)
                        {
                            ConfigurationManager.AppSettings["NoOfEditableReadingDays"] = appConfig.NoOfEditableDays.ToString();
                        }
                    }
                    else
                        apiResult = ApiResultHelper.GetMessagedResult(false, getLoginFailErrorMessage(jSonObjLogin["message"].ToString()), (LoginInfo)null);
                }
                else
                {
                    // Reading and logging the error body is best effort; any exception there is
                    // swallowed, so the status-based result below is still returned.
                    try
                    {
                        Task<string> content = response.Content.ReadAsStringAsync();
                        Logger.Log("Something wrong with login .. " + response.StatusCode.ToString() + content.Result, EventLogEntryType.Information);
                    }
                    catch (Exception)
                    {

                    }

                    // The failure text is the status name followed directly by the reason phrase,
                    // so a 401 with reason Unauthorized gives UnauthorizedUnauthorized.
                    apiResult = ApiResultHelper.GetMessagedResult(false, response.StatusCode.ToString() + response.ReasonPhrase.ToString(), (LoginInfo)null);
                }
            }
            catch (Exception ex)
            {
                // Network errors and missing JSON keys end up here alike, and the caller sees only
                // the generic login-failed text.
                Logger.Log(ex.Message + "Stacktrace: " + ex.StackTrace, EventLogEntryType.Error);
                apiResult = ApiResultHelper.GetMessagedResult(false, Resources.RA_LoginFailedTxt, (LoginInfo)null);
            }
            return apiResult;
        }

        /// <summary>
        /// Compares the lowercased server text; the order of checks matters because the first
        /// phrase also contains "user is inactive", so it has to be tested before the bare inactive
        /// check, and messages that match nothing are returned unchanged.
        /// </summary>
        private string getLoginFailErrorMessage(string errMsg)
        {
            if (errMsg.ToLower().Contains("either the username or password does not match or user is inactive"))
                return Resources.LG_InvalidUsernamePassword;
            else if (errMsg.ToLower().Contains("either the username or password is incorrect"))
                return Resources.LGM_IncorrectLoginMsg;
            else if (errMsg.ToLower().Contains("user is inactive"))
                return Resources.LGM_UserInactiveMsg;
            else
                return errMsg;
        }

        /// <summary>
        /// Method to get all the saved user login information.
        /// </summary>
        /// <returns>List of user login info.</returns>
        public OBTAROApiResult<IEnumerable<LoginInfo>> GetAll()
        {
            OBTAROApiResult<IEnumerable<LoginInfo>> apiResult = null;

            ILoginManagementDAL loginDAL = new LoginDAL();
            try
            {
                // Any DAL exception gives a failed result with a null list instead of throwing.
                var loginInfo = loginDAL.GetAll();
                apiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, loginInfo);
            }
            catch (Exception)
            {
                apiResult = ApiResultHelper.GetResult(false, Resources.RA_ErrGettingLoginInfoTxt, (IEnumerable<LoginInfo>)null);
            }
            return apiResult;
        }

        /// <summary>
        /// Method for logout.
        /// </summary>
        /// <param name="info">Info to be logged.</param>
        /// <returns>True/False of the success of the ApiResult</returns>
        public OBTAROApiResult<bool> Logout(LoginInfo info)
        {
            OBTAROApiResult<bool> apiResult = null;
            // The session BookKeep put on every call is taken off, so no later call sends it.
            Instance.DefaultRequestHeaders.Remove("sssid");

            ILoginManagementDAL loginDAL = new LoginDAL();
            try
            {
                // A false return and an exception both give a failed result with value false, but
                // with different resource messages.
                var result = loginDAL.Logout(info);
                if (result)
                {
                    apiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, result);
                }
                else
                    apiResult = ApiResultHelper.GetResult(false, Resources.RA_LogoutFailed, false);
            }
            catch (Exception)
            {
                apiResult = ApiResultHelper.GetResult(false, Resources.RA_LoginFailedTxt, false);
            }
            return apiResult;
        }

        /// <summary>
        /// Method to get the token details using the authorization code provided from Auth POST call
        /// </summary>
        /// <param name="tokenRequest">tokenRequest with parameters code and clientid</param>
        /// <returns>OBTAROApiResult of ADFS user login information.</returns>
        public OBTAROApiResult<ADFSUserInfo> GetADFSUserDetails(List<KeyValuePair<string, string>> tokenRequest)
        {
            OBTAROApiResult<ADFSUserInfo> adfsToken = null;

            #region ADFS Login Steps

            /*
             1. Click auth_url. * Completed by UI call
             2. Enter valid credentials if not logged in
             3. After sucessful login, we will reciver code if everything is valid
             4. Post a request to get access token with the
                    grant_type = authorization_code 
             5. Get additional profile infromation with the 
                    header Authorization Bearer
             6. We have username in the GetUserInfo response -> "email"
             7. Make a backend call which will fetch the user details and validate the username 
                    in our db and return user information
             */

            #endregion

            string authenticationUrl = ConfigurationManager.AppSettings["ADFSLoginPage"];
            // Both the token and userInfo URLs are made by joining the ADFSLoginPage and
            // ADFSBaseUrlPart2 settings and a fixed suffix; with a base B and a second part P, the
            // token URL is B followed by P and /token.
            string adfsUrl2 = ConfigurationManager.AppSettings["ADFSBaseUrlPart2"];
            var tokenRequestUrl = $"{authenticationUrl}{adfsUrl2}{"/token"}";
            // The caller's pairs are sent form-encoded exactly as given; nothing is added here, so
            // grant_type, code and client id must already be among them.
            var requestContent = new FormUrlEncodedContent(tokenRequest);

            // Set when a later step fails without throwing, so that one failure return at the end
            // covers both the userInfo and the session-id step.
            bool isFailedToGetUserInfo = false;

            try
            {
                // Blocks on the async post; the shared Instance client also sends its default
                // headers, including any Authorization or sssid left from an earlier login.
                HttpResponseMessage adfsTokenResponse = Instance.PostAsync(tokenRequestUrl, requestContent).Result;

                if (adfsTokenResponse.IsSuccessStatusCode)
                {
                    Logger.Log("Received ADFS Token information...", EventLogEntryType.Information);

                    Task<string> content = adfsTokenResponse.Content.ReadAsStringAsync();
                    var tokenInfo = JObject.Parse(content.Result.ToString());

                    // All five token fields are read without null checks, so a missing one throws
                    // and the outer catch returns the login failure.
                    var tokenData = new ADFSLoginToken
                    {
                        id_token = tokenInfo["id_token"].ToString(),
                        access_token = tokenInfo["access_token"].ToString(),
                        refresh_token = tokenInfo["refresh_token"].ToString(),
                        expires_in = tokenInfo["expires_in"].ToString(),
                        token_type = tokenInfo["token_type"].ToString()
                    };


                    // A separate client carries the Bearer access token, so the shared client's
                    // Authorization header is left untouched.
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenData.access_token);

                    var userInfoAPI = $"{authenticationUrl}{adfsUrl2}{"/userInfo"}";

                    HttpResponseMessage response = client.GetAsync(userInfoAPI).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        Logger.Log("Received User information...", EventLogEntryType.Information);

                        Task<string> contentSession = response.Content.ReadAsStringAsync();
                        var userInfo = JObject.Parse(contentSession.Result.ToString());

                        // The email claim from userInfo becomes the username that the backend
                        // looks up; deviceType is always sent as Windows.
                        var adfsUserInfoRequest = new ADFSUserInfoRequest
                        {
                            userName = userInfo["email"].ToString(),
                            idToken = tokenData.id_token,
                            accessToken = tokenData.access_token,
                            deviceType = "Windows"
                        };

                        string requestJSON = JSONHelper.ConvertObjectToJSON(adfsUserInfoRequest);

                        try
                        {
                            APICallHelper apiHelper = new APICallHelper();
                            // This path is passed without the VirtualRestPath prefix that the
                            // login URLs use.
                            string url = "/Admin/api/session/custom/GetSessionID";
                            HttpResponseMessage responseSession = apiHelper.AsynPostCall(url, new StringContent(requestJSON, Encoding.UTF8, "text/json"));

                            JObject jSonObjLogin = null;
                            if (responseSession.IsSuccessStatusCode)
                            {
                                Logger.Log("Received User Session details...", EventLogEntryType.Information);

                                Task<string> contentSession1 = responseSession.Content.ReadAsStringAsync();
                                jSonObjLogin = JObject.Parse(contentSession1.Result.ToString());

                                // alid is cast to a nullable long, so an absent value gives null,
                                // while fn, ln, sssid and un must be present.
                                var userResultInfo = new ADFSUserInfo
                                {
                                    fname = jSonObjLogin["Result"]["fn"].ToString(),
                                    lname = jSonObjLogin["Result"]["ln"].ToString(),
                                    sssID = jSonObjLogin["Result"]["sssid"].ToString(),
                                    authorityLevelID = (long?)jSonObjLogin["Result"]["alid"],
                                    userName = jSonObjLogin["Result"]["un"].ToString()
                                };

                                // The only success path; it does not return here but falls through
                                // to the final return.
                                adfsToken = ApiResultHelper.GetResult(true, string.Empty, string.Empty, userResultInfo);
                            }
                            else
                            {
                                Logger.Log("Failed to fetch user session details...", EventLogEntryType.Information);
                                isFailedToGetUserInfo = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions in the session step return from this inner catch, so the
                            // outer catch does not log them.
                            Logger.Log("Exception occured on fetching user session details...\n" + ex.Message, EventLogEntryType.Information);
                            return adfsToken = ApiResultHelper.GetMessagedResult(false, Resources.RA_FailedToLoginTxt, (ADFSUserInfo)null);
                        }
                    }
                    else
                    {
                        Logger.Log("Failed to get User information...", EventLogEntryType.Information);
                        isFailedToGetUserInfo = true;
                    }
                }
                else
                {
                    Logger.Log("Failed to fetch token information...", EventLogEntryType.Information);
                    return adfsToken = ApiResultHelper.GetMessagedResult(false, Resources.RA_FailedToLoginTxt, (ADFSUserInfo)null);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Failed to fetch ADFS Token details", EventLogEntryType.Information);
                Logger.Log(ex.Message, EventLogEntryType.Information);
                return adfsToken = ApiResultHelper.GetMessagedResult(false, Resources.RA_FailedToLoginTxt, (ADFSUserInfo)null);
            }

            // Reached for the userInfo and session-id failures flagged above, which return the
            // same failure result as the early exits.
            if (isFailedToGetUserInfo)
                return adfsToken = ApiResultHelper.GetMessagedResult(false, Resources.RA_FailedToLoginTxt, (ADFSUserInfo)null);

            return adfsToken;
        }

        /// <summary>
        /// Method for refreshing the token which is fetched as a part of login
        /// </summary>
        public async Task<bool> RefreshToken()
        {
            bool success = false;

            try
            {
                // Relies on _region and AuthToken from an earlier LoginWithCognito on this
                // instance; without one, AuthToken is null and the exception reaches the caller.
                var client = new AmazonCognitoIdentityProviderClient(new Amazon.Runtime.AnonymousAWSCredentials(), _region);

                // The refresh flow takes only the refresh token and the client id; the response
                // carries new id and access tokens but no new refresh token, so refresh_token is
                // kept as it was.
                InitiateAuthRequest authRequest = new InitiateAuthRequest
                {
                    AuthFlow = AuthFlowType.REFRESH_TOKEN,
                    AuthParameters = new Dictionary<string, string>
                    {
                        { "REFRESH_TOKEN", AuthToken.refresh_token }
                    },
                    ClientId = _appClientId,
                };

                InitiateAuthResponse response = await client.InitiateAuthAsync(authRequest).ConfigureAwait(false);

                if (response.AuthenticationResult != null)
                {
                    success = true;
                    // Only the AuthToken fields change; the shared clients keep the old id token
                    // in their Authorization headers until it is set again.
                    AuthToken.id_token = response.AuthenticationResult.IdToken;
                    AuthToken.access_token = response.AuthenticationResult.AccessToken;
                }
                else
                {
                    throw new Exception("Error in AWS Cognito authentication process");
                }
            }
            catch (Exception)
            {
                // Every failure is rethrown unchanged, so this method never returns false, and
                // callers must catch the exception.
                throw;
            }

            return success;
        }

        /// <summary>
        /// Service call to update the user info. 
        /// </summary>
        /// <param name="info">Login site with updated user info.</param>
        public void UpdateUserInfo(LoginInfo info)
        {
            ILoginManagementDAL loginDAL = new LoginDAL();
            // Updates go through the same Create call that the login methods use to save a new
            // record.
            loginDAL.Create(info);
        }
    }
}
