/*
 * Exposes well records to callers as OBTAROApiResult envelopes: each public method builds its own
 * WellObjectDAL, calls the matching data method and wraps the outcome with
 * ApiResultHelper.GetResult. The two create paths first run a ValidateCreateInput overload and
 * call the data layer only when it reports success; otherwise the validation messages go back in
 * the failure result. Any exception thrown inside the try, including one raised during validation,
 * becomes a failed result carrying the exception and its message, so these methods report failure
 * through the envelope rather than by throwing. No state is shared between calls.
 */
namespace TordeLio.OBTARO.BL.Impls
{
    #region Namespaces

    using System;
    using System.Collections.Generic;

    using Common.Responses;
    using Common.Utils;
    using Common.Validation;

    using DataEntities;

    using DAL.Impls;
    using DAL.Interfaces;

    using Interfaces;
    #endregion

    public class WellObjectBL : IWell_WellBL
    {
        #region Public methods
        /// <summary>
        /// The whole batch is validated before any write, so one bad item rejects the batch and
        /// nothing reaches the DAL. On success the payload is whatever the DAL's CreateMany
        /// returns; on failure it stays null.
        /// </summary>
        public OBTAROApiResult<IEnumerable<Well>> CreateMany(IEnumerable<Well> objs)
        {
            OBTAROApiResult<IEnumerable<Well>> result = null;
            IEnumerable<Well> res = null;
            IWell_DAL data = new WellObjectDAL();
            try
            {
                ValidationDetailedInfo validationResult = ValidateCreateInput(objs);
                if (validationResult.Result)
                {
                    res = data.CreateMany(objs);
                    result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, res, 0, 1);
                }
                else
                {
                    result = ApiResultHelper.GetResult(false, string.Empty, validationResult.LErrorMsg, res, 0, 0);
                }

            }
            catch (Exception ex)
            {
                // The exception object goes into the slot that the validation path fills with its
                // message list, so callers read errors from the same place either way.
                result = ApiResultHelper.GetResult(false, ex.Message, ex, res, 0, 0);
            }
            return result;
        }

        /// <summary>
        /// Follows the same flow as CreateMany for a single well, using the single-item overload of
        /// ValidateCreateInput.
        /// </summary>
        public OBTAROApiResult<Well> Create(Well obj)
        {
            OBTAROApiResult<Well> result = null;
            Well res = null;
            IWell_DAL data = new WellObjectDAL();
            try
            {
                ValidationDetailedInfo validationResult = ValidateCreateInput(obj);
                if (validationResult.Result)
                {
                    res = data.Create(obj);
                    result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, res, 0, 1);
                }
                else
                {
                    result = ApiResultHelper.GetResult(false, string.Empty, validationResult.LErrorMsg, res, 0, 0);
                }

            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult(false, ex.Message, ex, res, 0, 0);
            }
            return result;
        }

        public OBTAROApiResult<Well> GetWellFromID (long wellID)
        {
            OBTAROApiResult<Well> result = null;
            Well res = null;
            IWell_DAL data = new WellObjectDAL();
            try
            {
                // wellID is not checked here; a success result wraps whatever the DAL returns.
                res = data.GetWellFromID(wellID);
                result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, res, 0, 1);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult(false, ex.Message, ex, res, 0, 0);
            }
            return result;
        }
        #endregion

        #region Private methods
        private ValidationDetailedInfo ValidateCreateInput(Well reqCxt)
        {
            ValidationDetailedInfo result = new ValidationDetailedInfo();
            // A null well adds no messages and leaves Result at the value the new
            // ValidationDetailedInfo gives it, and Create decides on that value alone.
            if (reqCxt != null)
            {
                result.Result = true;
                List<string> validationResult = new List<string>();
                // Null is tested on its own because comparing a null nullable value with 0 is
                // false; zero is accepted and only negatives fail.
                if ((reqCxt.WellID == null) || (reqCxt.WellID < 0))
                {
                    validationResult.Add(Properties.Resources.BL_InvalidWellIdTxt);
                }
                if ((reqCxt.WellObjectTypeID == null) || (reqCxt.WellObjectTypeID < 0))
                {
                    validationResult.Add(Properties.Resources.BL_InvalidWellObjTypeIdTxt);
                }
                // Both checks run before the decision, so one call reports every problem with the
                // well, not just the first.
                if (validationResult.Count > 0)
                {
                    result.Result = false;
                    result.LErrorMsg = validationResult;
                }
            }
            return result;
        }

        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<Well> objs)
        {
            ValidationDetailedInfo result = new ValidationDetailedInfo();
            if (objs != null)
            {
                result.Result = true;
                List<string> validationResult = new List<string>();
                int idx = 0;
                // Only WellID is checked for each item, and each failing item adds the resource
                // text followed by its zero-based position, so a bad third item appends 2. A null
                // element throws on the property access, and CreateMany's catch turns that into a
                // failed result.
                foreach (Well reqCxt in objs)
                {
                    if ((reqCxt.WellID == null) || (reqCxt.WellID < 0))
                    {
                        validationResult.Add(Properties.Resources.BL_InvalidWellObjTypeIdIdxTxt + idx.ToString());
                    }
                    idx++;
                }
                if (validationResult.Count > 0)
                {
                    result.Result = false;
                    result.LErrorMsg = validationResult;
                }
            }
            return result;
        }

        public OBTAROApiResult<bool> IsWellDown(long wellID)
        {
            OBTAROApiResult<bool> result = null;
            bool res = false;
            IWell_DAL data = new WellObjectDAL();
            try
            {
                // The payload is false both when the DAL returns false and when the call failed,
                // so callers need the success flag to tell the two apart.
                res = data.IsWellDown(wellID);
                result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, res, 0, 1);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult(false, ex.Message, ex, res, 0, 0);
            }
            return result;
        }

        public OBTAROApiResult<List<Well>> GetAllWells()
        {
            OBTAROApiResult<List<Well>> result = null;
            List<Well> res = null;
            IWell_DAL data = new WellObjectDAL();
            try
            {
                res = data.GetAllWells();
                result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, res, 0, 1);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult(false, ex.Message, ex, res, 0, 0);
            }
            return result;
        }
        #endregion

    }
}
