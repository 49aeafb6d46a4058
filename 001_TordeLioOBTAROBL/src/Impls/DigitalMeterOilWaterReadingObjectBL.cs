/*
 * Business-layer service for oil and water readings of a digital meter, structured as a thin
 * wrapper over DigitalMeterOilWaterReadingDAL. Every public method creates its own DAL instance,
 * delegates to it, and converts both the return value and any exception into an OBTAROApiResult
 * through ApiResultHelper; Delete reports only a bool. Batch create and update fill in missing
 * reading numbers before validating, and they reach the DAL only if the collection validator finds
 * nothing wrong. Nothing is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Stateless implementation of IMeter_DigitalMeterOilWaterReadingBL; it declares no fields.
    /// </summary>
    public class DigitalMeterOilWaterReadingObjectBL : IMeter_DigitalMeterOilWaterReadingBL
    {
        /// <summary>
        /// Updates a batch in three ordered steps: fill zero-or-negative reading numbers, validate
        /// the whole batch, then hand it to the DAL. A validation failure returns false with the
        /// message list, and any exception, including one from a null collection in Where, returns
        /// false with the exception attached.
        /// </summary>
        public Common.Responses.OBTAROApiResult<bool> UpdateMany(IEnumerable<DigitalMeterOilWaterReading> objs)
        {
            Common.Responses.OBTAROApiResult<bool> lOBTAROApiResult = null;
            DAL.Interfaces.IMeter_DigitalMeterOilWaterReadingDAL lDal = new DAL.Impls.DigitalMeterOilWaterReadingDAL();
            Common.Validation.ValidationDetailedInfo lValidationInfo;
            try
            {
                Int64 lCurrIdx = 1;
                List<DigitalMeterOilWaterReading> lObjs = new List<DigitalMeterOilWaterReading>();
                // The pass is skipped entirely when no reading has a number of zero or less.
                // Readings with a null number count as not needing one, since a lifted comparison
                // with null is false.
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    // The counter starts at 1 and moves forward once per reading, whether or not
                    // that reading is renumbered, which can leave gaps. Example: numbers 0, 1, 0
                    // become 2, 1, 4. The first 0 finds 1 taken and moves to 2; the counter then
                    // steps to 3 for that reading and to 4 for the reading that already holds 1;
                    // the last 0 takes 4 because no reading uses it.
                    foreach (DigitalMeterOilWaterReading lObj in objs)
                    {
                        while (lObj.ReadingNumber <= 0 && objs.Any(x => x.ReadingNumber == lCurrIdx)) ++lCurrIdx;
                        // Only readings that still lack a positive number are assigned; the
                        // objects are modified directly, so callers see the new values.
                        if (lObj.ReadingNumber <= 0)
                            lObj.ReadingNumber = lCurrIdx;
                        lObjs.Add(lObj);
                        ++lCurrIdx;
                    }
                    // Later steps work on this materialized list, in the original order.
                    objs = lObjs.AsEnumerable();
                }
                // Validation must follow renumbering because it inspects ReadingNumber.
                lValidationInfo = ValidateCreateInput(objs);
                if (lValidationInfo.Result)
                {
                    lDal.UpdateMany(objs);
                    lOBTAROApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    lOBTAROApiResult = ApiResultHelper.GetResult<bool>(false, string.Empty, lValidationInfo.LErrorMsg, false, 0, 0);
                }

            }
            catch (Exception ex)
            {
                lOBTAROApiResult = ApiResultHelper.GetResult<bool>(false, ex.Message, ex, false, 0, 0);
            }
            return lOBTAROApiResult;
        }

        /// <summary>
        /// Same renumber, validate and store sequence as UpdateMany; the restore and sync flags go
        /// to the DAL unchanged. On success the result holds the readings returned by the DAL; on
        /// validation failure or an exception it holds null.
        /// </summary>
        public Common.Responses.OBTAROApiResult<IEnumerable<DigitalMeterOilWaterReading>> CreateMany(IEnumerable<DigitalMeterOilWaterReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            Common.Responses.OBTAROApiResult<IEnumerable<DigitalMeterOilWaterReading>> lOBTAROApiResult = null;
            IEnumerable<DigitalMeterOilWaterReading> lNewObjs = null;
            DAL.Interfaces.IMeter_DigitalMeterOilWaterReadingDAL lDal = new DAL.Impls.DigitalMeterOilWaterReadingDAL();
            Common.Validation.ValidationDetailedInfo lValidationInfo;
            try
            {
                Int64 lCurrIdx = 1;
                List<DigitalMeterOilWaterReading> lObjs = new List<DigitalMeterOilWaterReading>();
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (DigitalMeterOilWaterReading lObj in objs)
                    {
                        while (lObj.ReadingNumber <= 0 && objs.Any(x => x.ReadingNumber == lCurrIdx)) ++lCurrIdx;
                        if (lObj.ReadingNumber <= 0)
                            lObj.ReadingNumber = lCurrIdx;
                        lObjs.Add(lObj);
                        ++lCurrIdx;
                    }
                    objs = lObjs.AsEnumerable();
                }
                lValidationInfo = ValidateCreateInput(objs);
                if (lValidationInfo.Result)
                {
                    // Only reached when every reading passed validation, so the DAL receives the
                    // whole batch or none of it.
                    lNewObjs = lDal.CreateMany(objs, isFromRestore, isFromSync);
                    lOBTAROApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lNewObjs, 0, 1);
                }
                else
                {
                    lOBTAROApiResult = ApiResultHelper.GetResult<IEnumerable<DigitalMeterOilWaterReading>>(false, string.Empty, lValidationInfo.LErrorMsg, lNewObjs, 0, 0);
                }

            }
            catch (Exception ex)
            {
                lOBTAROApiResult = ApiResultHelper.GetResult<IEnumerable<DigitalMeterOilWaterReading>>(false, ex.Message, ex, lNewObjs, 0, 0);
            }
            return lOBTAROApiResult;
        }
        /// <summary>
        /// Single-reading create: no renumbering, and the validator used here looks only at the
        /// meter id, so a reading with no ReadingTime or CreatedOn still reaches the DAL.
        /// </summary>
        public OBTAROApiResult<DigitalMeterOilWaterReading> Create(DigitalMeterOilWaterReading obj)
        {
            OBTAROApiResult<DigitalMeterOilWaterReading> lOBTAROApiResult = null;
            DigitalMeterOilWaterReading lNewObj = null;
            DAL.Interfaces.IMeter_DigitalMeterOilWaterReadingDAL lDal = new DAL.Impls.DigitalMeterOilWaterReadingDAL();
            try
            {
                Common.Validation.ValidationDetailedInfo lValidationInfo = ValidateCreateInput(obj);
                if (lValidationInfo.Result)
                {
                    lNewObj = lDal.Create(obj);
                    lOBTAROApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lNewObj, 0, 1);
                }
                else
                {
                    lOBTAROApiResult = ApiResultHelper.GetResult<DigitalMeterOilWaterReading>(false, string.Empty, lValidationInfo.LErrorMsg, lNewObj, 0, 0);
                }

            }
            catch (Exception ex)
            {
                lOBTAROApiResult = ApiResultHelper.GetResult<DigitalMeterOilWaterReading>(false, ex.Message, ex, lNewObj, 0, 0);
            }
            return lOBTAROApiResult;
        }
        /// <summary>
        /// Queries through the DAL with the caller's request context and returns the readings as
        /// given.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DigitalMeterOilWaterReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<DigitalMeterOilWaterReading>> lOBTAROApiResult = null;
            IEnumerable<DigitalMeterOilWaterReading> lStatuses = null;
            DAL.Interfaces.IMeter_DigitalMeterOilWaterReadingDAL lDal = new DAL.Impls.DigitalMeterOilWaterReadingDAL();
            try
            {
                lStatuses = lDal.GetMany(rctx);
                lOBTAROApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lStatuses, 0, 0);
            }
            catch (Exception ex)
            {
                // The message argument is empty here, while most other methods pass ex.Message.
                lOBTAROApiResult = ApiResultHelper.GetResult(false, string.Empty, ex, lStatuses, 0, 0);
            }
            return lOBTAROApiResult;
        }
        /// <summary>
        /// Loads every reading through the DAL; the value stays null when the DAL throws.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DigitalMeterOilWaterReading>> GetAll()
        {
            OBTAROApiResult<IEnumerable<DigitalMeterOilWaterReading>> lOBTAROApiResult = null;
            IEnumerable < DigitalMeterOilWaterReading> lStatuses = null;
            DAL.Interfaces.IMeter_DigitalMeterOilWaterReadingDAL lDal = new DAL.Impls.DigitalMeterOilWaterReadingDAL();
            try
            {
                lStatuses = lDal.GetAll();
                lOBTAROApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lStatuses, 0, 0);
            }
            catch (Exception ex)
            {
                lOBTAROApiResult = ApiResultHelper.GetResult(false, string.Empty, ex, lStatuses, 0, 0);
            }
            return lOBTAROApiResult;
        }
        /// <summary>
        /// Validates one reading by checking only that a present meter id is not negative. Passing
        /// null returns the info object without setting Result.
        /// </summary>
        private Common.Validation.ValidationDetailedInfo ValidateCreateInput(DigitalMeterOilWaterReading reqCxt)
        {
            Common.Validation.ValidationDetailedInfo lValidationInfo = new Common.Validation.ValidationDetailedInfo();
            if(reqCxt != null)
            {
                lValidationInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                if (reqCxt.DigitalMeterID != null)
                {
                    if (reqCxt.DigitalMeterID < 0)
                    {
                        lErrorMsg.Add(BL.Properties.Resources.BL_InvalidMeterIdTxt);
                    }
                }
                if (lErrorMsg.Count > 0)
                {
                    lValidationInfo.Result = false;
                    lValidationInfo.LErrorMsg = lErrorMsg;
                }
            }

            return lValidationInfo;
        }
        /// <summary>
        /// Walks the whole batch and records one message per failed rule, each tagged with the
        /// reading's zero-based index. Example: a reading at index 0 with a negative CreatedBy and
        /// no CreatedOn yields two messages, both ending in 0.
        /// </summary>
        private Common.Validation.ValidationDetailedInfo ValidateCreateInput(IEnumerable<DigitalMeterOilWaterReading> objs)
        {
            Common.Validation.ValidationDetailedInfo lValidationInfo = new Common.Validation.ValidationDetailedInfo();
            if(objs != null)
            {
                lValidationInfo.Result = true;
                int lIdx = 0;
                List<string> lErrorMsg = new List<string>();
                foreach (DigitalMeterOilWaterReading reqCxt in objs)
                {
                    if (reqCxt.DigitalMeterID != null)
                    {
                        if (reqCxt.DigitalMeterID < 0)
                        {
                            lErrorMsg.Add(BL.Properties.Resources.BL_InvalidMeterIDAtIdxTxt + lIdx.ToString());
                        }
                    }
                    // A null reading number is accepted; only a negative value is reported.
                    if (reqCxt.ReadingNumber != null)
                    {
                        if (reqCxt.ReadingNumber < 0)
                        {
                            lErrorMsg.Add(BL.Properties.Resources.BL_InvalidRdngNumTxt + lIdx.ToString());
                        }
                    }
                    if (reqCxt.ReadingTime == null)
                    {
                        lErrorMsg.Add(BL.Properties.Resources.BL_InvalidRdngTimeTxt + lIdx.ToString());
                    }
                    // CreatedBy is the one value that must be both present and non-negative.
                    if ((reqCxt.CreatedBy == null) || (reqCxt.CreatedBy < 0))
                    {
                        lErrorMsg.Add(BL.Properties.Resources.BL_InvalidCrByTxt + lIdx.ToString());
                    }
                    if (reqCxt.CreatedOn == null)
                    {
                        lErrorMsg.Add(BL.Properties.Resources.BL_InvalidCrOnTxt + lIdx.ToString());
                    }
                    ++lIdx;
                }

                // The batch counts as valid only if the list is still empty after every reading
                // was checked.
                if (lErrorMsg.Count > 0)
                {
                    lValidationInfo.Result = false;
                    lValidationInfo.LErrorMsg = lErrorMsg;
                }
            }
            return lValidationInfo;
        }
        /// <summary>
        /// Looks up the stored counterpart of the given reading via the DAL and returns it,
        /// possibly null, inside a success result; an exception gives a failure result with
        /// ex.Message.
        /// </summary>
        public Common.Responses.OBTAROApiResult<DigitalMeterOilWaterReading> GetEntityFromDB(DigitalMeterOilWaterReading obj)
        {
            Common.Responses.OBTAROApiResult<DigitalMeterOilWaterReading> lOBTAROApiResult = null;
            DigitalMeterOilWaterReading lStatus = null;
            DAL.Interfaces.IMeter_DigitalMeterOilWaterReadingDAL lDal = new DAL.Impls.DigitalMeterOilWaterReadingDAL();
            try
            {
                lStatus = lDal.GetEntityFromDB(obj);
                lOBTAROApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lStatus, 0, 1);
            }
            catch (Exception ex)
            {
                lOBTAROApiResult = ApiResultHelper.GetResult(false, ex.Message, ex, lStatus, 0, 0);
            }
            return lOBTAROApiResult;
        }
        /// <summary>
        /// Delete through the DAL; true means no exception was thrown, and any exception is caught
        /// and reported as false without its details.
        /// </summary>
        public bool Delete(DigitalMeterOilWaterReading obj)
        {
            DAL.Interfaces.IMeter_DigitalMeterOilWaterReadingDAL lDal = new DAL.Impls.DigitalMeterOilWaterReadingDAL();
            try
            {
                lDal.Delete(obj);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
