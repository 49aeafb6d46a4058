/*
 * Handles decimal readings by validating create requests, forwarding them to a
 * CustomDecimalObjectDAL, and packaging data or errors through ApiResultHelper.GetResult. Both
 * create methods depend on a ValidateCreateInput overload that gathers resource messages for
 * negative or null reading and attribute IDs. A batch validation failure lists each bad item by
 * its zero-based index. The query methods pass their argument through without checks. Every call
 * builds a fresh DAL, so no state carries over from one call to the next.
 */
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests;
using System.IO;
using TordeLio.OBTARO.Common.Validation;

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Business-layer service for decimal readings. It follows the same pattern as the yes/no and
    /// date services, working through CustomDecimalObjectDAL and always returning an OBTAROApiResult
    /// instead of throwing.
    /// </summary>
    public class CustomDecimalObjectBL : ICustomDecimalReadingsManagementBL
    {
        #region ICustomDecimalReadingsManagementBL Members

        /// <summary>
        /// Checks the whole batch before any write, so one bad item keeps the entire collection
        /// from reaching the DAL. The caller's restore flag goes through, and the third DAL
        /// argument is always false.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DecimalReading>> CreateMany(IEnumerable<DecimalReading> objs, bool isFromRestore = false)
        {

            OBTAROApiResult<IEnumerable<DecimalReading>> apiResult = null;
            IEnumerable<DecimalReading> retObj = null;
            ICustomDecimalReadingsDAL rdg_dal = new CustomDecimalObjectDAL();
            try
            {
                ValidationDetailedInfo vDRes = ValidateCreateInput(objs);
                if (vDRes.Result)
                {
                    //Begin call to Cutom DAL
                    retObj = rdg_dal.CreateMany(objs, isFromRestore, false);
                    //End call to Cutom DAL

                    apiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, retObj, 00, 1);
                }
                else
                {
                    // The failure result carries null data and the validator's message list as its
                    // detail.
                    apiResult = ApiResultHelper.GetResult(false, string.Empty, vDRes.LErrorMsg, retObj, 00, 0);
                }


            }
            catch (Exception ex)
            {
                // Anything thrown by the validator, the DAL or the success-result helper lands
                // here.
                apiResult = ApiResultHelper.GetResult(false, ex.Message, ex, retObj, 00, 0);
            }
            return apiResult;


        }

        /// <summary>
        /// Validates one reading and stores it. Its messages name the bad field but carry no index.
        /// </summary>
        public OBTAROApiResult<DecimalReading> Create(DecimalReading obj)
        {

            OBTAROApiResult<DecimalReading> apiResult = null;
            DecimalReading retObj = null;
            ICustomDecimalReadingsDAL rdg_dal = new CustomDecimalObjectDAL();
            try
            {
                ValidationDetailedInfo vDRes = ValidateCreateInput(obj);
                if (vDRes.Result)
                {
                    //Begin call to Cutom DAL
                    retObj = rdg_dal.Create(obj);
                    //End call to Cutom DAL

                    apiResult = ApiResultHelper.GetResult<DecimalReading>(true, string.Empty, string.Empty, retObj, 00, 1);
                }
                else
                {
                    apiResult = ApiResultHelper.GetResult<DecimalReading>(false, string.Empty, vDRes.LErrorMsg, retObj, 00, 0);
                }


            }
            catch (Exception ex)
            {
                apiResult = ApiResultHelper.GetResult<DecimalReading>(false, ex.Message, ex, retObj, 00, 0);
            }
            return apiResult;
        }


        /// <summary>
        /// The request context goes to the DAL unchanged, and its return value, possibly null, is
        /// wrapped as success.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DecimalReading>> GetMany(RequestContext rctx)
        {

            OBTAROApiResult<IEnumerable<DecimalReading>> apiResult = null;
            IEnumerable<DecimalReading> retObj = null;
            ICustomDecimalReadingsDAL rdg_dal = new CustomDecimalObjectDAL();
            try
            {
                //Begin call to Cutom DAL
                retObj = rdg_dal.GetMany(rctx);
                //End call to Cutom DAL

                apiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, retObj, 00, 0);
            }
            catch (Exception ex)
            {
                // The message argument stays empty in this handler, unlike in the create methods.
                apiResult = ApiResultHelper.GetResult(false, string.Empty, ex, retObj, 00, 0);
            }
            return apiResult;

        }

        /// <summary>
        /// Both ID checks always run, so errors accumulate. A reading with ReadingID -3 and
        /// AttributeID -1 produces two messages and Result false.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(DecimalReading reqCxt)
        {
            ValidationDetailedInfo ValidtnRes = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                ValidtnRes.Result = true;
                List<string> lErrMsg = new List<string>();

                // For a nullable ID, the lifted "< 0" test is false when the value is null, so the
                // explicit null comparison is needed to reject it.
                if (reqCxt.ReadingID < 0 || null == reqCxt.ReadingID)
                {
                    lErrMsg.Add(Properties.Resources.BL_InvalidRdngIdMsg);
                }
                if (reqCxt.AttributeID < 0 || null == reqCxt.AttributeID)
                {
                    lErrMsg.Add(Properties.Resources.BL_invalidAttrIdMsg);
                }

                if (lErrMsg.Count > 0)
                {
                    ValidtnRes.Result = false;
                    ValidtnRes.LErrorMsg = lErrMsg;
                }
            }
            return ValidtnRes;
        }

        /// <summary>
        /// The per-item checks mirror the single-reading overload but add the item's position. A
        /// null collection returns the ValidationDetailedInfo unchanged, and a null element throws
        /// a NullReferenceException for the caller's catch.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<DecimalReading> objs)
        {
            ValidationDetailedInfo ValidtnRes = new ValidationDetailedInfo();
            if (objs != null)
            {
                ValidtnRes.Result = true;
                List<string> lErrMsg = new List<string>();
                int idx = 0;
                foreach (DecimalReading clReading in objs)
                {
                    if (clReading.ReadingID < 0 || null == clReading.ReadingID)
                    {
                        lErrMsg.Add(Properties.Resources.BL_InvalidRdngIdAtIdxTxt + idx.ToString());
                    }
                    if (clReading.AttributeID < 0 || null == clReading.AttributeID)
                    {
                        lErrMsg.Add(Properties.Resources.BL_InvalidAttrIdAtIdxTxt + idx.ToString());
                    }
                    // The index advances after both checks, so the two messages for one item share
                    // the same suffix.
                    idx += 1;
                }

                if (lErrMsg.Count > 0)
                {
                    ValidtnRes.Result = false;
                    ValidtnRes.LErrorMsg = lErrMsg;
                }
            }

            return ValidtnRes;
        }

        public OBTAROApiResult<IEnumerable<DecimalReading>> GetEntitiesFromDB(DataEntities.CustomReading objs)
        {
            OBTAROApiResult<IEnumerable<DecimalReading>> apiResult = null;
            IEnumerable<DecimalReading> retObj = null;
            ICustomDecimalReadingsDAL rdg_dal = new CustomDecimalObjectDAL();
            try
            {
                //Begin call to Cutom DAL
                retObj = rdg_dal.GetEntitiesFromDB(objs);
                //End call to Cutom DAL

                apiResult = ApiResultHelper.GetResult<IEnumerable<DecimalReading>>(true, string.Empty, string.Empty, retObj, 00, 1);
            }
            catch (Exception ex)
            {
                apiResult = ApiResultHelper.GetResult<IEnumerable<DecimalReading>>(false, ex.Message, ex, retObj, 00, 0);
            }
            return apiResult;

        }
        #endregion
    }
}
