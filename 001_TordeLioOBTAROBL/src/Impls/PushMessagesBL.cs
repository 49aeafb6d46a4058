/*
 * Forwards create, bulk create, per-user fetch and bulk update for user notifications straight to
 * a new PushMessagesDAL on each call, with no validation of its own. Every method returns an
 * OBTAROApiResult built by ApiResultHelper. On success it carries the data layer's return value.
 * On an exception it carries the message, the exception and the data variable, which is still null
 * when the data layer call itself threw.
 */
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.BL.Impls
{
    public class PushMessagesBL
    {
        /// <summary>
        /// Saves one notification and returns what the data layer gives back. obj reaches the data
        /// layer unchecked, even when it is null.
        /// </summary>
        public OBTAROApiResult<UserNotification> Create(UserNotification obj)
        {
            OBTAROApiResult<UserNotification> OBTAROApiRes = null;
            UserNotification OBTAROObj = null;
            DAL.Interfaces.IPushMessagesDAL OBTARORes = new DAL.Impls.PushMessagesDAL();
            try
            {
                OBTAROObj = OBTARORes.Create(obj);
                OBTAROApiRes = ApiResultHelper.GetResult<UserNotification>(true, string.Empty, string.Empty, OBTAROObj, 0, 1);
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<UserNotification>(false, exp.Message, exp, OBTAROObj, 0, 0);
            }
            return OBTAROApiRes;
        }

        /// <summary>
        /// Saves the whole batch in one data-layer call. If that call throws, the failed result's
        /// data slot is null.
        /// </summary>
        public OBTAROApiResult<IEnumerable<UserNotification>> CreateMany(IEnumerable<UserNotification> objs)
        {
            OBTAROApiResult<IEnumerable<UserNotification>> OBTAROApiRes = null;
            IEnumerable<UserNotification> OBTAROObjs = null;
            DAL.Interfaces.IPushMessagesDAL OBTARORes = new DAL.Impls.PushMessagesDAL();
            try
            {
                OBTAROObjs = OBTARORes.CreateMany(objs);
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<UserNotification>>(true, string.Empty, string.Empty, OBTAROObjs, 0, 1);
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<UserNotification>>(false, exp.Message, exp, OBTAROObjs, 0, 0);
            }
            return OBTAROApiRes;
        }

        /// <summary>
        /// Returns the notifications the data layer finds for userID. An empty or null answer is
        /// still reported as success.
        /// </summary>
        public OBTAROApiResult<IEnumerable<UserNotification>> GetMany(long userID)
        {
            OBTAROApiResult<IEnumerable<UserNotification>> OBTAROApiRes = null;
            IEnumerable<UserNotification> OBTAROObjs = null;
            DAL.Interfaces.IPushMessagesDAL OBTARORes = new DAL.Impls.PushMessagesDAL();
            try
            {
                OBTAROObjs = OBTARORes.GetMany(userID);
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<UserNotification>>(true, string.Empty, string.Empty, OBTAROObjs, 0, 1);
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<UserNotification>>(false, exp.Message, exp, OBTAROObjs, 0, 0);
            }
            return OBTAROApiRes;
        }

        /// <summary>
        /// Returns the collection the data layer's Update hands back, not a boolean as the odometer
        /// UpdateMany does.
        /// </summary>
        public OBTAROApiResult<IEnumerable<UserNotification>> Update(IEnumerable<UserNotification> objs)
        {
            OBTAROApiResult<IEnumerable<UserNotification>> OBTAROApiRes = null;
            IEnumerable<UserNotification> OBTAROObjs = null;
            DAL.Interfaces.IPushMessagesDAL OBTARORes = new DAL.Impls.PushMessagesDAL();
            try
            {
                OBTAROObjs = OBTARORes.Update(objs);
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<UserNotification>>(true, string.Empty, string.Empty, OBTAROObjs, 0, 1);
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<UserNotification>>(false, exp.Message, exp, OBTAROObjs, 0, 0);
            }
            return OBTAROApiRes;
        }
    }
}
