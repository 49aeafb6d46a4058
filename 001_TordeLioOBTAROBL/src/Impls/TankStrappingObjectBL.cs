/*
 * Business-layer methods for tank strapping records that validate input, call
 * TankStrappingObjectDAL and wrap the outcome in an OBTAROApiResult through
 * ApiResultHelper.GetResult. Both create paths validate inside their try block, so a rejected
 * record, an exception during validation and a DAL failure all come back as success false rather
 * than as a thrown exception. The class has no fields; each call builds its own DAL object.
 */
namespace TordeLio.OBTARO.BL.Impls
{
    #region using statements
    using System;
    using System.Collections.Generic;
    using TordeLio.OBTARO.BL.Interfaces;
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.Common.Validation;
    using TordeLio.OBTARO.DAL.Impls;
    using TordeLio.OBTARO.DAL.Interfaces;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.BL.Properties;
    #endregion
    /// <summary>
    /// Contains Methods to Manage Tank Strapping.
    /// </summary>
    public class TankStrappingObjectBL : ITankStrappingManagementBL
    {
        /// <summary>
        /// Create TankStrapping
        /// </summary>
        /// <param name="objs">List of TankStrapping</param>
        /// <returns>List of TankStrapping</returns>
        public OBTAROApiResult<IEnumerable<TankStrapping>> CreateMany(IEnumerable<TankStrapping> objs, bool isFromRestore = false)
        {
            OBTAROApiResult<IEnumerable<TankStrapping>> obtaroApiResult = null;
            IEnumerable<TankStrapping> lstTankStrapping = null;
            ITankStrappingManagementDAL tankStrapDataAccess = new TankStrappingObjectDAL();

            try
            {
                // Validation sits inside the try block, so an exception raised while checking
                // records is also reported as a failed result.
                var validationOutput = ValidateCreateInput(objs);
                if (validationOutput.Result)
                {
                    // isFromRestore is passed through unchanged, and this layer does not act on
                    // it.
                    lstTankStrapping = tankStrapDataAccess.CreateMany(objs, isFromRestore);
                    // A successful save passes 0 and 1 as the last two arguments, while the
                    // rejection branch passes 0 and 0.
                    obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<TankStrapping>>(true, string.Empty, string.Empty, lstTankStrapping, 0, 1);
                }
               else
                {
                    // Invalid input reports success false, with the validation messages as
                    // the error list and a null payload.
                    obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<TankStrapping>>(false, string.Empty, validationOutput.LErrorMsg, lstTankStrapping, 0, 0);
                }
            }
            catch (Exception exception)
            {
                // Unlike the validation branch, the exception's Message is used as the message
                // text as well as being passed as the exception.
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<TankStrapping>>(false, exception.Message, exception, lstTankStrapping);
            }
            return obtaroApiResult;
        }

        /// <summary>
        /// Create TankStrapping
        /// </summary>
        /// <param name="obj">TankStrapping</param>
        /// <returns>TankStrapping</returns>
        public OBTAROApiResult<TankStrapping> Create(TankStrapping obj)
        {
            OBTAROApiResult<TankStrapping> obtaroApiResult = null;
            TankStrapping tankStrapping = null;
            ITankStrappingManagementDAL tankStrapDataAccess = new TankStrappingObjectDAL();

            try
            {
                // Only TankStrappingID is checked for a single record; RouteID and StrappingID are
                // checked only in the list overload.
                var validationOutput = ValidateCreateInput(obj);
                if (validationOutput.Result)
                {
                    tankStrapping = tankStrapDataAccess.Create(obj);
                    obtaroApiResult = ApiResultHelper.GetResult<TankStrapping>(true, string.Empty, string.Empty, tankStrapping, 0, 1);
                }
                else
                {
                    // As in CreateMany, a rejected record yields success false with the messages
                    // and a null payload.
                    obtaroApiResult = ApiResultHelper.GetResult<TankStrapping>(false, string.Empty, validationOutput.LErrorMsg, tankStrapping, 0, 0);
                }
            }
            catch (Exception exception)
            {
                obtaroApiResult = ApiResultHelper.GetResult<TankStrapping>(false, exception.Message, exception, tankStrapping);
            }
            return obtaroApiResult;
        }


        /// <summary>
        /// Validates the Create Input.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(TankStrapping reqCxt)
        {
            ValidationDetailedInfo validationOutput = new ValidationDetailedInfo();

            // A null record is not rejected here. Result is set to true only for non-null input,
            // so for null the outcome depends on the initial value of a new
            // ValidationDetailedInfo.
            if (reqCxt != null)
            {
                validationOutput.Result = true;
                List<string> LError = new List<string>();

                // A null or negative TankStrappingID fails, while zero passes.
                if (reqCxt.TankStrappingID == null || reqCxt.TankStrappingID < 0) { LError.Add(Resources.BL_InvalidTankStrapIdTxt); }

                if ((LError.Count > 0)) { validationOutput.Result = false; validationOutput.LErrorMsg = LError; }
            }
            return validationOutput;
        }

        /// <summary>
        /// Validates the Create Input.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<TankStrapping> objs)
        {
            ValidationDetailedInfo validationOutput = new ValidationDetailedInfo();

            if (objs != null)
            {
                validationOutput.Result = true;
                List<string> LError = new List<string>();
                // idxTanks is the zero-based record position appended to each message. For
                // example, a second record with RouteID -1 adds BL_InvalidRouteIdAtIdxTxt followed
                // by "1".
                int idxTanks = 0;
                foreach (TankStrapping strapRec in objs)
                {
                    // The three checks are independent, so one record can add up to three
                    // messages.
                    if (strapRec.TankStrappingID == null || strapRec.TankStrappingID  < 0) { LError.Add(Resources.BL_InvalidTankStrapIdAtIdxTxt + idxTanks.ToString()); }
                    if (strapRec.RouteID == null || strapRec.RouteID < 0) { LError.Add(Resources.BL_InvalidRouteIdAtIdxTxt + idxTanks.ToString()); }
                    if (strapRec.StrappingID == null || strapRec.StrappingID < 0) { LError.Add(Resources.BL_InvalidStrapIdAtIdxTxt + idxTanks.ToString()); }
                    idxTanks++;
                }
                // One bad record fails the whole list, so CreateMany never saves part of it.
                if ((LError.Count > 0)) { validationOutput.Result = false; validationOutput.LErrorMsg = LError; }
            }
            return validationOutput;
        }


        /// <summary>
        /// Get Object by ID
        /// </summary>
        /// <param name="req">RequestContext</param>
        /// <returns>List of Enitities in Generic Type</returns>
        public OBTAROApiResult<IEnumerable<TankStrapping>> GetManyByStrappingID(RequestContext req)
        {
            OBTAROApiResult<IEnumerable<TankStrapping>> obtaroApiResult = null;
            IEnumerable<TankStrapping> objStrap = null;
            ITankStrappingManagementDAL objDataAccess = new TankStrappingObjectDAL();

            try
            {
                // The request context goes to the DAL without validation. A thrown exception
                // leaves objStrap null in the failure result, with the exception's Message as the
                // text.
                objStrap = objDataAccess.GetManyByStrappingID(req);
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<TankStrapping>>(true, string.Empty, string.Empty, objStrap);
            }
            catch (Exception exception)
            {
                obtaroApiResult = ApiResultHelper.GetResult<IEnumerable<TankStrapping>>(false, exception.Message, exception, objStrap);
            }
            return obtaroApiResult;
        }

    }
}
