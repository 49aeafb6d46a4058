/*
 * Validates and stores yes/no readings, and reads them back, by handing each call to a new
 * CustomBitObjectDAL and wrapping what it returns with ApiResultHelper.GetResult. The two create
 * paths first run the matching ValidateCreateInput overload. The DAL write happens only when that
 * overload's Result is true; otherwise the collected resource messages become the failure detail
 * and the data is null. The read paths skip validation and pass the request context or template
 * reading straight to the DAL. No state is kept between calls, because each method builds its own
 * DAL object.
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
    /// Business-layer service for yes/no readings. Each public method checks input where needed,
    /// calls a new CustomBitObjectDAL and wraps data or errors in an OBTAROApiResult, so callers
    /// receive a result object and never an exception.
    /// </summary>
    public class CustomBitObjectBL : ICustomBitReadingsManagementBL
    {
        #region ICustomBitReadingsManagementBL Members

        /// <summary>
        /// Validation runs inside the try, so a null element in objs makes the validator's loop
        /// throw and ends up in the catch as an exception result, not as a validation message. The
        /// DAL gets the caller's isFromRestore plus a fixed false.
        /// </summary>
        public OBTAROApiResult<IEnumerable<BitReading>> CreateMany(IEnumerable<BitReading> objs, bool isFromRestore = false)
        {

            OBTAROApiResult<IEnumerable<BitReading>> apiResult = null;
            IEnumerable<BitReading> retObj = null;
            ICustomBitReadingsDAL rdg_dal = new CustomBitObjectDAL();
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
                    // retObj is still null here, so a rejected batch carries no data, only the
                    // per-item message list.
                    apiResult = ApiResultHelper.GetResult(false, string.Empty, vDRes.LErrorMsg, retObj, 00, 0);
                }


            }
            catch (Exception ex)
            {
                // Both the exception's text and the exception object go into the result. retObj is
                // non-null only if the DAL had already returned.
                apiResult = ApiResultHelper.GetResult(false, ex.Message, ex, retObj, 00, 0);
            }
            return apiResult;


        }

        /// <summary>
        /// Same flow as CreateMany for one reading, but the single-item validator's messages carry
        /// no position suffix.
        /// </summary>
        public OBTAROApiResult<BitReading> Create(BitReading obj)
        {

            OBTAROApiResult<BitReading> apiResult = null;
            BitReading retObj = null;
            ICustomBitReadingsDAL rdg_dal = new CustomBitObjectDAL();
            try
            {
                ValidationDetailedInfo vDRes = ValidateCreateInput(obj);
                if (vDRes.Result)
                {
                    //Begin call to Cutom DAL
                    retObj = rdg_dal.Create(obj);
                    //End call to Cutom DAL

                    apiResult = ApiResultHelper.GetResult<BitReading>(true, string.Empty, string.Empty, retObj, 00, 1);
                }
                else
                {
                    apiResult = ApiResultHelper.GetResult<BitReading>(false, string.Empty, vDRes.LErrorMsg, retObj, 00, 0);
                }


            }
            catch (Exception ex)
            {
                apiResult = ApiResultHelper.GetResult<BitReading>(false, ex.Message, ex, retObj, 00, 0);
            }
            return apiResult;
        }


        public OBTAROApiResult<IEnumerable<BitReading>> GetMany(RequestContext rctx)
        {

            OBTAROApiResult<IEnumerable<BitReading>> apiResult = null;
            IEnumerable<BitReading> retObj = null;
            ICustomBitReadingsDAL rdg_dal = new CustomBitObjectDAL();
            try
            {
                //Begin call to Cutom DAL
                retObj = rdg_dal.GetMany(rctx);
                //End call to Cutom DAL

                apiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, retObj, 00, 0);
            }
            catch (Exception ex)
            {
                // The message argument is empty here, unlike the create paths, so the error text
                // travels only inside the exception object.
                apiResult = ApiResultHelper.GetResult(false, string.Empty, ex, retObj, 00, 0);
            }
            return apiResult;

        }

        /// <summary>
        /// Collects every problem instead of stopping at the first, so a reading with both IDs bad
        /// yields two messages. A null reading skips all checks, and Result keeps whatever
        /// ValidationDetailedInfo's constructor set.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(BitReading reqCxt)
        {
            ValidationDetailedInfo ValidtnRes = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                ValidtnRes.Result = true;
                List<string> lErrMsg = new List<string>();

                // If the ID is nullable, the explicit null test is what catches a missing value,
                // because a lifted comparison of null with 0 is false.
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

        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<BitReading> objs)
        {
            ValidationDetailedInfo ValidtnRes = new ValidationDetailedInfo();
            if (objs != null)
            {
                ValidtnRes.Result = true;
                List<string> lErrMsg = new List<string>();
                // Zero-based position of the current reading, appended to each message; a second
                // item with ReadingID -1 adds the ID message followed by "1".
                int idx = 0;
                foreach (BitReading clReading in objs)
                {
                    if (clReading.ReadingID < 0 || null == clReading.ReadingID)
                    {
                        lErrMsg.Add(Properties.Resources.BL_InvalidRdngIdAtIdxTxt + idx.ToString());
                    }
                    if (clReading.AttributeID < 0 || null == clReading.AttributeID)
                    {
                        lErrMsg.Add(Properties.Resources.BL_InvalidAttrIdAtIdxTxt + idx.ToString());
                    }
                    idx += 1;
                }

                // An empty collection never enters the loop, so it passes with Result true and no
                // messages.
                if (lErrMsg.Count > 0)
                {
                    ValidtnRes.Result = false;
                    ValidtnRes.LErrorMsg = lErrMsg;
                }
            }

            return ValidtnRes;
        }

        public OBTAROApiResult<IEnumerable<BitReading>> GetEntitiesFromDB(DataEntities.CustomReading objs)
        {
            OBTAROApiResult<IEnumerable<BitReading>> apiResult = null;
            IEnumerable<BitReading> retObj = null;
            ICustomBitReadingsDAL rdg_dal = new CustomBitObjectDAL();
            try
            {
                //Begin call to Cutom DAL
                retObj = rdg_dal.GetEntitiesFromDB(objs);
                //End call to Cutom DAL

                apiResult = ApiResultHelper.GetResult<IEnumerable<BitReading>>(true, string.Empty, string.Empty, retObj, 00, 1);
            }
            catch (Exception ex)
            {
                apiResult = ApiResultHelper.GetResult<IEnumerable<BitReading>>(false, ex.Message, ex, retObj, 00, 0);
            }
            return apiResult;

        }
        #endregion
    }
}
