/*
 * Declares login, offline login, logout and Cognito-based login, along with token refresh,
 * password reset and user-detail calls. It also holds a settable ADFS auth token. Most calls
 * return OBTAROApiResult. The Cognito login and token refresh calls return Tasks that must be
 * awaited.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Model.ModelExt;
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;
using System.Threading.Tasks;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ILoginAuth
    {
        OBTAROApiResult<LoginInfo> Login(LoginSession info);
        OBTAROApiResult<bool> Logout(LoginInfo info);
        OBTAROApiResult<LoginInfo> OfflineLogin(LoginSession info);
        /// <summary>
        /// The token has a public setter, so any holder of the interface can replace it.
        /// </summary>
        ADFSLoginToken AuthToken { get;  set; }
        OBTAROApiResult<IEnumerable<LoginInfo>> GetAll();
        /// <summary>
        /// isCognito defaults to false and token defaults to null, so a plain call passes only the
        /// LoginInfo.
        /// </summary>
        void BookKeep(LoginInfo loginInfo, bool isCognito = false, ADFSLoginToken token = null);
        OBTAROApiResult<ADFSUserInfo> GetADFSUserDetails(List<KeyValuePair<string, string>> tokenRequest);
        void UpdateUserInfo(LoginInfo info);
        Task<OBTAROApiResult<LoginInfo>> LoginWithCognito(LoginSession loginInfo);
        /// <summary>
        /// Returns a bare Task&lt;bool&gt; rather than an OBTAROApiResult.
        /// </summary>
        Task<bool> RefreshToken();
        OBTAROApiResult<CommonUserCheckInfo> GetCommonUserCheckValues();

        bool ValidateEmailWithCognito(string email);

        bool ResetPassword(string emailId, string password, string confirmationCode);
    }
}
