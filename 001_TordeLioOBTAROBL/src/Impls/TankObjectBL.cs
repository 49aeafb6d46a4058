/*
 * Business-layer operations for Tank records. Each public method makes a new TankObjectDAL through
 * the ITank_TankManagementDAL interface, calls it, and wraps the outcome in an OBTAROApiResult via
 * ApiResultHelper.GetResult, turning any exception into a failed result. Create and CreateMany
 * check TankID first and reach the DAL only when every id is present and non-negative. IsTankDown
 * and GetMany call the DAL directly. No state is shared between calls.
 */
using System;
using System.Collections.Generic;

using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.BL.Properties;
using TordeLio.OBTARO.BL.Interfaces;

namespace TordeLio.OBTARO.BL.Impls
{
#region BL Classes

    /// <summary>
    /// TankObject BL Class
    /// </summary>
    public class TankObjectBL : ITankBL
    {
        /// <summary>
        /// Creates many Tank Objects
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<Tank>> CreateMany(IEnumerable<Tank> objs)
        {
            OBTAROApiResult<IEnumerable<Tank>> ret = null;

            IEnumerable<Tank> ltanksObjs = null;

            ITank_TankManagementDAL ldaInst = new TankObjectDAL();

            try
            {
                // Validation sits inside the try, so an exception raised while checking is also
                // reported as a failed result.
                ValidationDetailedInfo validation = ValidateCreateInput(objs);

                // A single bad tank id blocks the whole batch, and nothing reaches the DAL when
                // any item fails.
                if (validation.Result == true)
                {
                    ltanksObjs = ldaInst.CreateMany(objs);
                    ret = ApiResultHelper.GetResult<IEnumerable<Tank>>(true, string.Empty, string.Empty, ltanksObjs, 0, 1);
                }
                else
                {
                    ret = ApiResultHelper.GetResult<IEnumerable<Tank>>(false, string.Empty, validation.LErrorMsg, ltanksObjs, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // The exception's message is passed as the text argument as well as with the
                // exception itself.
                ret = ApiResultHelper.GetResult<IEnumerable<Tank>>(false, ex.Message, ex, ltanksObjs, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Creates a Tank Object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public OBTAROApiResult<Tank> Create(Tank obj)
        {
            OBTAROApiResult<Tank> ret = null;

            Tank ltanksObj = null;

            ITank_TankManagementDAL ldaInst = new TankObjectDAL();

            try
            {
                ValidationDetailedInfo validation = ValidateCreateInput(obj);

                // A null obj leaves validation.Result at its initial value, because
                // ValidateCreateInput skips every check for null input.
                if (validation.Result == true)
                {
                    ltanksObj = ldaInst.Create(obj);
                    ret = ApiResultHelper.GetResult<Tank>(true, string.Empty, string.Empty, ltanksObj, 0, 1);
                }
                else
                {
                    ret = ApiResultHelper.GetResult<Tank>(false, string.Empty, validation.LErrorMsg, ltanksObj, 0, 0);
                }
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<Tank>(false, ex.Message, ex, ltanksObj, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Validates the Create Input
        /// </summary>
        /// <param name="reqCxt"></param>
        /// <returns></returns>
        private ValidationDetailedInfo ValidateCreateInput(Tank reqCxt)
        {
            ValidationDetailedInfo ret = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                // Result is set true first and turned false only when a message is added, so a
                // tank passes exactly when TankID is present and 0 or more.
                ret.Result = true;

                #region int values -1 DB error

                List<string> lstr = new List<string>();

                // The null test is needed because a lifted comparison such as null < 0 is false
                // and would let a missing id through.
                if (reqCxt.TankID == null || reqCxt.TankID < 0)
                {
                    lstr.Add(Resources.BL_InvalidTankIDTxt);
                }

                if (lstr.Count > 0)
                {
                    ret.Result = false;
                    ret.LErrorMsg = lstr;
                }

                #endregion
            }
            return ret;
        }

        /// <summary>
        /// Validates the Create Input
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<Tank> objs)
        {
            ValidationDetailedInfo ret = new ValidationDetailedInfo();

            if (objs != null)
            {
                ret.Result = true;

                #region int values -1 DB error

                List<string> lstr = new List<string>();

                int lintIdx = 0;

                foreach (Tank lstop in objs)
                {
                    // Putting the negative test first does not let null slip past: null < 0 is
                    // false, so the null test still catches it. Each bad tank adds the message
                    // plus its zero-based position, so a bad first item adds the text followed by
                    // 0.
                    if (lstop.TankID < 0 || lstop.TankID == null)
                    {
                        lstr.Add(Resources.BL_InvalidTankIdIdxTxt + lintIdx.ToString());
                    }
                    lintIdx += 1;
                }

                if (lstr.Count > 0)
                {
                    ret.Result = false;
                    ret.LErrorMsg = lstr;
                }

                #endregion
            }

            return ret;
        }

        /// <summary>
        /// Chekcs if Tank dodwn or not
        /// </summary>
        /// <param name="tankID"></param>
        /// <returns></returns>
        public OBTAROApiResult<bool> IsTankDown(long tankID)
        {
            OBTAROApiResult<bool> ret = null;

            bool lret = false;

            ITank_TankManagementDAL ldaInst = new TankObjectDAL();

            try
            {
                // On an exception the data stays false alongside a false success flag, so callers
                // must check the success flag before reading false as the tank not being down.
                lret = ldaInst.IsTankDown(tankID);
                ret = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, lret, 0, 1);
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<bool>(false, ex.Message, ex, lret, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Gets the TankObjects
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<Tank>> GetMany(RequestContext req)
        {
            OBTAROApiResult<IEnumerable<Tank>> ret = null;

            IEnumerable<Tank> ltanksObjs = null;

            ITank_TankManagementDAL ldaInst = new TankObjectDAL();

            try
            {
                // The request goes to the DAL without validation, and any result, null included,
                // is reported as success.
                ltanksObjs = ldaInst.GetMany(req);
                ret = ApiResultHelper.GetResult<IEnumerable<Tank>>(true, string.Empty, string.Empty, ltanksObjs, 0, 0);
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<IEnumerable<Tank>>(false, string.Empty, ex, ltanksObjs, 0, 0);
            }

            return ret;
        }
    }
#endregion
}
