/*
 * Reads all UserInfo records and updates a user's filter settings, each by creating a
 * UserInfoManagementDAL for the call and wrapping its answer in an OBTAROApiResult. Exceptions are
 * caught and turned into failed results rather than thrown.
 */
namespace TordeLio.OBTARO.BL.Impls
{
    using System;    
    using TordeLio.OBTARO.DAL;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.DataEntities;
    using System.Collections.Generic;
    using TordeLio.OBTARO.DAL.Impls;
    using TordeLio.OBTARO.DAL.Interfaces;

    public class UserInfoBL
    {
        public OBTAROApiResult<IEnumerable<UserInfo>> GetMany()
        {
            OBTAROApiResult<IEnumerable<UserInfo>> _apiResult = null;
            IEnumerable<UserInfo> _objs = null;

           IUserInfoManagementDAL _dal = new UserInfoManagementDAL();

            try
            {
                _objs = _dal.GetMany();
    
                _apiResult = ApiResultHelper.GetResult<IEnumerable<UserInfo>>(true, string.Empty,string.Empty, _objs, 0, 0);
            }
            catch (Exception ex)
            {
               
                _apiResult = ApiResultHelper.GetResult<IEnumerable<UserInfo>>(false, string.Empty,ex, _objs, 0, 0);
            }

            return _apiResult;
        }

        /// <summary>
        /// Updates the filter settings of the given user.
        /// </summary>        
        /// <returns></returns>
        public OBTAROApiResult<bool> UpdateFilterSettingsForUser(string userName, string filterSettings)
        {
            OBTAROApiResult<bool> _apiResult = null;
            // Starts as false, so an exception leaves both the success flag and the data false.
            bool _response = false;

            IUserInfoManagementDAL _dal = new UserInfoManagementDAL();
            
            try
            {
                // userName and filterSettings are passed on without checks here.
                _response = _dal.UpdateFilterSettings(userName, filterSettings);
                // The success flag only means the DAL call did not throw; a false answer from the
                // DAL still arrives as a successful result with false data.
                _apiResult = ApiResultHelper.GetResult<bool>(true, string.Empty,string.Empty, _response, 0,0);
            }
            catch (Exception ex)
            {
               
                _apiResult = ApiResultHelper.GetResult<bool>(false, string.Empty, ex, _response, 0, 0);
            }

            return _apiResult;
        }
    }
}
