/*
 * Handles well test readings with the same envelope pattern: each public method creates a
 * WellTestObjectDAL, calls it inside a try and returns an OBTAROApiResult from
 * ApiResultHelper.GetResult, turning exceptions into failed results. The batch paths, UpdateMany
 * and CreateMany, first fill in missing reading numbers on the items themselves. They then run the
 * batch validator and call the DAL only if every item passes. Create validates with the
 * single-item overload, which checks only the well and well test IDs. The remaining methods pass
 * their arguments straight to the DAL without checks.
 */
namespace TordeLio.OBTARO.BL.Impls
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Common.Responses;
    using Common.Utils;
    using Common.Validation;

    using DataEntities;

    using DAL.Impls;
    using DAL.Interfaces;

    using Interfaces;
    #endregion

    public class WellTestObjectBL : IWell_WellTestReadingBL
    {
        #region Public methods
        /// <summary>
        /// Reuses the create validator, so an update batch must also carry record date, reading
        /// time and creator fields. The DAL's UpdateMany return is not used; success reports true
        /// once that call returns without throwing.
        /// </summary>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<WellTest> objs)
        {
            OBTAROApiResult<bool> result = null;
            IWell_WellTestReadingDAL data = new WellTestObjectDAL();
            try
            {
                int rdngCnt = 1;
                List<WellTest> lWtst = new List<WellTest>();
                // A null objs makes Where throw ArgumentNullException, which the catch below turns
                // into a failed result. A null ReadingNumber fails the <= 0 test, so here it is
                // neither counted nor renumbered, and the validator then rejects it.
                List<WellTest> negWtst = objs.Where(x => x.ReadingNumber <= 0).ToList();
                if (negWtst.Count > 0)
                {
                    // Renumbering happens only when at least one reading is zero or negative. Then
                    // each such reading gets its 1-based position in the batch, moved past numbers
                    // already present, and valid numbers stay as they are. For example, 5, 0, 7
                    // becomes 5, 2, 7.
                    foreach (WellTest objWtst in objs)
                    {
                        if (objWtst.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == rdngCnt)) rdngCnt++;
                            // The while loop skips any number an item already holds. That includes
                            // numbers assigned earlier in this pass, because the same objects are
                            // updated, so filled-in numbers collide neither with each other nor
                            // with existing ones.
                            objWtst.ReadingNumber = rdngCnt;
                        }
                        lWtst.Add(objWtst);
                        // The counter advances for every item, numbered or not, so the assigned
                        // value is never below the item's position.
                        rdngCnt++;
                    }
                    // Replacing objs with the materialised list makes validation and the DAL
                    // enumerate the same instances that were renumbered, rather than running the
                    // caller's sequence again.
                    objs = lWtst.AsEnumerable();
                }
                ValidationDetailedInfo validationResult = ValidateCreateInput(objs);
                if (validationResult.Result)
                {
                    data.UpdateMany(objs);
                    result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    result = ApiResultHelper.GetResult(false, string.Empty, validationResult.LErrorMsg, false, 0, 0);
                }

            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult(false, ex.Message, ex, false, 0, 0);
            }
            return result;
        }

        /// <summary>
        /// isFromRestore and isFromSync are not read here; they go to the DAL's CreateMany
        /// unchanged. On success the payload is the DAL's return value, otherwise null.
        /// </summary>
        public OBTAROApiResult<IEnumerable<WellTest>> CreateMany(IEnumerable<WellTest> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<WellTest>> result = null;
            IEnumerable<WellTest> res = null;
            IWell_WellTestReadingDAL data = new WellTestObjectDAL();
            try
            {
                int rdngCnt = 1;
                List<WellTest> lWtst = new List<WellTest>();
                // Unlike UpdateMany, a null ReadingNumber also counts as missing here. Renumbering
                // starts only if some item not marked deleted (IsDeleted not 1) lacks a number;
                // once it starts, the loop below numbers deleted items too. If only deleted items
                // lack numbers, nothing is filled in, and the validator then rejects nulls and
                // negatives but lets 0 through.
                List<WellTest> negWtst = objs.Where(x => (x.ReadingNumber <= 0 || x.ReadingNumber == null) && (x.IsDeleted != 1 || x.IsDeleted == null)).ToList();
                if (negWtst.Count > 0)
                {
                    foreach (WellTest objWtst in objs)
                    {
                        if (objWtst.ReadingNumber <= 0 || objWtst.ReadingNumber == null)
                        {
                            while (objs.Any(x => x.ReadingNumber == rdngCnt)) rdngCnt++;
                            // Trace for readings 0, 0, 2: the first item gets 1. The counter then
                            // moves to 2, which the third item holds, so the second item gets 3.
                            // The third item keeps 2, giving 1, 3, 2.
                            objWtst.ReadingNumber = rdngCnt;
                        }
                        lWtst.Add(objWtst);
                        rdngCnt++;
                    }
                    objs = lWtst.AsEnumerable();
                }
                ValidationDetailedInfo validationResult = ValidateCreateInput(objs);
                if (validationResult.Result)
                {
                    res = data.CreateMany(objs, isFromRestore, isFromSync);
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

        /// <summary>
        /// A single test gets no reading-number fill-in, and its validation checks only WellID and
        /// WellTestID, not the other fields the batch validator requires.
        /// </summary>
        public OBTAROApiResult<WellTest> Create(WellTest obj)
        {
            OBTAROApiResult<WellTest> result = null;
            WellTest res = null;
            IWell_WellTestReadingDAL data = new WellTestObjectDAL();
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

        public OBTAROApiResult<IEnumerable<WellTest>> GetMany(Common.Requests.RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<WellTest>> result = null;
            IEnumerable<WellTest> res = null;
            IWell_WellTestReadingDAL data = new WellTestObjectDAL();
            try
            {
                res = data.GetMany(rctx);
                // Unlike the other methods, success passes 0 as the last argument, and failure
                // passes an empty message instead of ex.Message.
                result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, res, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult(false, string.Empty, ex, res, 0, 0);
            }
            return result;
        }
        #endregion

        #region Private methods
        private ValidationDetailedInfo ValidateCreateInput(WellTest reqCxt)
        {
            ValidationDetailedInfo result = new ValidationDetailedInfo();
            // A null test adds no messages, so the result depends on the default Result that
            // ValidationDetailedInfo sets.
            if (reqCxt != null)
            {
                result.Result = true;
                List<string> validationResult = new List<string>();
                if ((reqCxt.WellID == null) || (reqCxt.WellID < 0))
                {
                    validationResult.Add(Properties.Resources.BL_InvalidWellIdTxt);
                }

                if ((reqCxt.WellTestID == null) || (reqCxt.WellTestID < 0))
                {
                    validationResult.Add(Properties.Resources.BL_InvalidWellTestIdTxt);
                }
                if (validationResult.Count > 0)
                {
                    result.Result = false;
                    result.LErrorMsg = validationResult;
                }
            }
            return result;
        }

        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<WellTest> objs)
        {
            ValidationDetailedInfo result = new ValidationDetailedInfo();
            if (objs != null)
            {
                result.Result = true;
                List<string> validationResult = new List<string>();
                int idx = 0;
                foreach (WellTest reqCxt in objs)
                {
                    // A bad WellID or a bad WellTestID adds one message with the same text. The
                    // checks that follow are independent, so one item can add several messages,
                    // each suffixed with its zero-based index.
                    if ((reqCxt.WellID == null) || (reqCxt.WellID < 0) ||
                        (reqCxt.WellTestID == null) || (reqCxt.WellTestID < 0))
                    {
                        validationResult.Add(Properties.Resources.BL_InvalidWellTestIdIdxTxt + idx.ToString());
                    }
                    // A reading number of 0 passes this check, so it fails only when null or
                    // negative.
                    if ((reqCxt.ReadingNumber == null) || (reqCxt.ReadingNumber < 0))
                    {
                        validationResult.Add(Properties.Resources.BL_InvalidRdngNumTxt + idx.ToString());
                    }
                    if (reqCxt.RecordDate == null || (reqCxt.RecordDate == null))
                    {
                        validationResult.Add(Properties.Resources.BL_InvalidDateTxt + idx.ToString());
                    }
                    if (reqCxt.ReadingTime == null)
                    {
                        validationResult.Add(Properties.Resources.BL_InvalidRdngTimeTxt + idx.ToString());
                    }
                    if (reqCxt.CreatedBy == null || (reqCxt.CreatedBy < 0))
                    {
                        validationResult.Add(Properties.Resources.BL_InvalidCrByTxt + idx.ToString());
                    }
                    if (reqCxt.CreatedOn == null || (reqCxt.CreatedOn == null))
                    {
                        validationResult.Add(Properties.Resources.BL_InvalidCrOnTxt + idx.ToString());
                    }
                    idx++;
                }
                // The batch fails as a whole when any message was collected, and the full list is
                // returned to the caller.
                if (validationResult.Count > 0)
                {
                    result.Result = false;
                    result.LErrorMsg = validationResult;
                }
            }
            return result;
        }

        public OBTAROApiResult<int> Delete(WellTest obj)
        {
            OBTAROApiResult<int> result = null;
            int res = 0;
            IWell_WellTestReadingDAL data = new WellTestObjectDAL();
            try
            {
                // The DAL's int result becomes the payload; it stays 0 on failure.
                res = data.Delete(obj);
                result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, res, 0, 1);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult(false, ex.Message, ex, res, 0, 0);
            }
            return result;
        }

        public OBTAROApiResult<WellTest> GetEntityFromDB(WellTest obj)
        {
            OBTAROApiResult<WellTest> result = null;
            WellTest res = null;
            IWell_WellTestReadingDAL data = new WellTestObjectDAL();
            try
            {
                res = data.GetEntityFromDB(obj);
                result = ApiResultHelper.GetResult(true, string.Empty, string.Empty, res, 0, 1);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult(false, ex.Message, ex, res, 0, 0);
            }
            return result;
        }

        public OBTAROApiResult<WellTest> GetPrevTicket(long wellID, DateTime ticketDate)
        {
            OBTAROApiResult<WellTest> result = null;
            WellTest res = null;
            IWell_WellTestReadingDAL data = new WellTestObjectDAL();
            try
            {
                // Forwards wellID and ticketDate unchanged to the DAL's GetPreviousTicket; the
                // payload stays null on failure.
                res = data.GetPreviousTicket(wellID, ticketDate);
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
