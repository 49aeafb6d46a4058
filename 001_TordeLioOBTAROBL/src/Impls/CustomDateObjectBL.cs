/*
 * Stores and fetches date readings through a CustomDateObjectDAL, with every outcome built by
 * ApiResultHelper.GetResult. Create and CreateMany validate first and reach the DAL only when the
 * matching ValidateCreateInput overload sets Result to true. GetMany and GetEntitiesFromDB forward
 * their argument unchecked. Each method creates its own DAL object and shares nothing with the
 * others, so calls may come in any order.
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
    /// Business-layer service for date readings. It mirrors the yes/no service but works through
    /// CustomDateObjectDAL, and every public method returns an OBTAROApiResult instead of throwing.
    /// </summary>
    public class CustomDateObjectBL : ICustomDateTimeReadingsManagementBL
    {
        #region ICustomDateTimeReadingsManagementBL Members

        /// <summary>
        /// The flag isFromRestore is forwarded as given, next to a constant false third argument.
        /// Any exception thrown during validation is caught by the same handler as one thrown by
        /// the DAL.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DateReading>> CreateMany(IEnumerable<DateReading> objs, bool isFromRestore = false)
        {

            OBTAROApiResult<IEnumerable<DateReading>> apiResult = null;
            IEnumerable<DateReading> retObj = null;
            ICustomDateTimeReadingsDAL rdg_dal = new CustomDateObjectDAL();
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
                    // A validation failure leaves retObj null and returns the whole message list,
                    // one entry per bad ID.
                    apiResult = ApiResultHelper.GetResult(false, string.Empty, vDRes.LErrorMsg, retObj, 00, 0);
                }


            }
            catch (Exception ex)
            {
                // Passing both ex.Message and ex lets the result expose the text directly as well
                // as the full exception.
                apiResult = ApiResultHelper.GetResult(false, ex.Message, ex, retObj, 00, 0);
            }
            return apiResult;


        }

        /// <summary>
        /// Single-item counterpart of CreateMany; only the validator overload and the DAL method
        /// differ.
        /// </summary>
        public OBTAROApiResult<DateReading> Create(DateReading obj)
        {

            OBTAROApiResult<DateReading> apiResult = null;
            DateReading retObj = null;
            ICustomDateTimeReadingsDAL rdg_dal = new CustomDateObjectDAL();
            try
            {
                ValidationDetailedInfo vDRes = ValidateCreateInput(obj);
                if (vDRes.Result)
                {
                    //Begin call to Cutom DAL
                    retObj = rdg_dal.Create(obj);
                    //End call to Cutom DAL

                    apiResult = ApiResultHelper.GetResult<DateReading>(true, string.Empty, string.Empty, retObj, 00, 1);
                }
                else
                {
                    apiResult = ApiResultHelper.GetResult<DateReading>(false, string.Empty, vDRes.LErrorMsg, retObj, 00, 0);
                }


            }
            catch (Exception ex)
            {
                apiResult = ApiResultHelper.GetResult<DateReading>(false, ex.Message, ex, retObj, 00, 0);
            }
            return apiResult;
        }


        public OBTAROApiResult<IEnumerable<DateReading>> GetMany(RequestContext rctx)
        {

            OBTAROApiResult<IEnumerable<DateReading>> apiResult = null;
            IEnumerable<DateReading> retObj = null;
            ICustomDateTimeReadingsDAL rdg_dal = new CustomDateObjectDAL();
            try
            {
                //Begin call to Cutom DAL
                retObj = rdg_dal.GetMany(rctx);
                //End call to Cutom DAL

                apiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, retObj, 00, 0);
            }
            catch (Exception ex)
            {
                // Only the exception object is passed here; the message slot stays empty.
                apiResult = ApiResultHelper.GetResult(false, string.Empty, ex, retObj, 00, 0);
            }
            return apiResult;

        }

        /// <summary>
        /// Returns false with messages when an ID is negative or null. When reqCxt itself is null,
        /// nothing is checked and the returned object keeps its constructed state.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(DateReading reqCxt)
        {
            ValidationDetailedInfo ValidtnRes = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                ValidtnRes.Result = true;
                List<string> lErrMsg = new List<string>();

                // The separate null test covers a nullable ID, since comparing null with zero
                // yields false and would slip through.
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

        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<DateReading> objs)
        {
            ValidationDetailedInfo ValidtnRes = new ValidationDetailedInfo();
            if (objs != null)
            {
                ValidtnRes.Result = true;
                List<string> lErrMsg = new List<string>();
                int idx = 0;
                // Readings are checked in enumeration order, and both IDs of every item are
                // checked. With items [valid, AttributeID -2], one message ends in "1".
                foreach (DateReading clReading in objs)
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

                // Result was set to true before the loop and flips to false only when at least one
                // message was collected.
                if (lErrMsg.Count > 0)
                {
                    ValidtnRes.Result = false;
                    ValidtnRes.LErrorMsg = lErrMsg;
                }
            }

            return ValidtnRes;
        }

        public OBTAROApiResult<IEnumerable<DateReading>> GetEntitiesFromDB(DataEntities.CustomReading objs)
        {
            OBTAROApiResult<IEnumerable<DateReading>> apiResult = null;
            IEnumerable<DateReading> retObj = null;
            ICustomDateTimeReadingsDAL rdg_dal = new CustomDateObjectDAL();
            try
            {
                //Begin call to Cutom DAL
                retObj = rdg_dal.GetEntitiesFromDB(objs);
                //End call to Cutom DAL

                apiResult = ApiResultHelper.GetResult<IEnumerable<DateReading>>(true, string.Empty, string.Empty, retObj, 00, 1);
            }
            catch (Exception ex)
            {
                apiResult = ApiResultHelper.GetResult<IEnumerable<DateReading>>(false, ex.Message, ex, retObj, 00, 0);
            }
            return apiResult;

        }
        #endregion
    }
}
