/*
 * Business-layer service for the gas readings of a digital meter. Each public method builds a
 * fresh DigitalMeterGasReadingDAL, hands the storage work to it, and wraps the outcome or any
 * thrown exception in an OBTAROApiResult from ApiResultHelper, so callers get a result object
 * rather than an exception; Delete returns a plain bool instead. The batch methods first give a
 * reading number to each reading whose number is zero or negative, then run the collection
 * validator, and call the DAL only when it reports no errors. No state is kept between calls.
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
    /// Has no fields, so an instance carries nothing from one call to the next.
    /// </summary>
    public class DigitalMeterGasReadingReadingObjectBL : IMeter_DigitalMeterGasReadingBL
    {
        /// <summary>
        /// Renumbers, validates and stores a batch of existing readings. The result value is true
        /// only when the DAL call returned without throwing; on validation failure the collected
        /// messages go into the result. A null collection makes the Where call below throw, which
        /// lands in the catch.
        /// </summary>
        public Common.Responses.OBTAROApiResult<bool> UpdateMany(IEnumerable<DigitalMeterGasReading> objs)
        {
            Common.Responses.OBTAROApiResult<bool> lOBTAROApiResult = null;
            DAL.Interfaces.IMeter_DigitalMeterGasReadingDAL lDal = new DAL.Impls.DigitalMeterGasReadingDAL();
            Common.Validation.ValidationDetailedInfo lValidationInfo;
            try
            {
                long lCurrIdx = 1;
                List<DigitalMeterGasReading> lObjs = new List<DigitalMeterGasReading>();
                // Renumbering runs only if at least one reading has a number of zero or less. A
                // null ReadingNumber compares as false here, so null numbers neither start the
                // pass nor get renumbered.
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    // Walks the readings in order with a counter that advances for every reading,
                    // including those that already have a number. A zero-or-negative reading first
                    // skips counter values already used anywhere in the batch, then takes the
                    // counter. Example: numbers 5, 0, 0, 2 become 5, 3, 4, 2, because the first 0
                    // sees counter 2, finds 2 in use and moves to 3, and the second 0 takes 4. The
                    // readings are changed in place, so the caller's objects carry the new
                    // numbers.
                    foreach (DigitalMeterGasReading lObj in objs)
                    {
                        while (lObj.ReadingNumber <= 0 && objs.Any(x => x.ReadingNumber == lCurrIdx)) ++lCurrIdx;
                        if (lObj.ReadingNumber <= 0)
                            lObj.ReadingNumber = lCurrIdx;
                        lObjs.Add(lObj);
                        ++lCurrIdx;
                    }
                    // From here on the rebuilt list is validated and stored, not the collection
                    // that was passed in.
                    objs = lObjs.AsEnumerable();
                }
                // Renumbering has to come first because the validator checks ReadingNumber.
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
        /// Follows the same renumber-then-validate flow as UpdateMany, but calls the DAL's
        /// CreateMany with the restore and sync flags passed straight through and returns the
        /// readings the DAL hands back. On validation failure or an exception the returned value is
        /// null.
        /// </summary>
        public Common.Responses.OBTAROApiResult<IEnumerable<DigitalMeterGasReading>> CreateMany(IEnumerable<DigitalMeterGasReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            Common.Responses.OBTAROApiResult<IEnumerable<DigitalMeterGasReading>> lOBTAROApiResult = null;
            IEnumerable<DigitalMeterGasReading> lNewObjs = null;
            DAL.Interfaces.IMeter_DigitalMeterGasReadingDAL lDal = new DAL.Impls.DigitalMeterGasReadingDAL();
            Common.Validation.ValidationDetailedInfo lValidationInfo;
            try
            {
                long lCurrIdx = 1;
                List<DigitalMeterGasReading> lObjs = new List<DigitalMeterGasReading>();
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (DigitalMeterGasReading lObj in objs)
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
                    lNewObjs = lDal.CreateMany(objs, isFromRestore, isFromSync);
                    lOBTAROApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lNewObjs, 0, 1);
                }
                else
                {
                    lOBTAROApiResult = ApiResultHelper.GetResult<IEnumerable<DigitalMeterGasReading>>(false, string.Empty, lValidationInfo.LErrorMsg, lNewObjs, 0, 0);
                }

            }
            catch (Exception ex)
            {
                lOBTAROApiResult = ApiResultHelper.GetResult<IEnumerable<DigitalMeterGasReading>>(false, ex.Message, ex, lNewObjs, 0, 0);
            }
            return lOBTAROApiResult;
        }
        /// <summary>
        /// Creates one reading. Unlike the batch path, it does no renumbering and uses the
        /// single-item validator, which checks only the meter id.
        /// </summary>
        public OBTAROApiResult<DigitalMeterGasReading> Create(DigitalMeterGasReading obj)
        {
            OBTAROApiResult<DigitalMeterGasReading> lOBTAROApiResult = null;
            DigitalMeterGasReading lNewObj = null;
            DAL.Interfaces.IMeter_DigitalMeterGasReadingDAL lDal = new DAL.Impls.DigitalMeterGasReadingDAL();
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
                    lOBTAROApiResult = ApiResultHelper.GetResult<DigitalMeterGasReading>(false, string.Empty, lValidationInfo.LErrorMsg, lNewObj, 0, 0);
                }

            }
            catch (Exception ex)
            {
                lOBTAROApiResult = ApiResultHelper.GetResult<DigitalMeterGasReading>(false, ex.Message, ex, lNewObj, 0, 0);
            }
            return lOBTAROApiResult;
        }
        /// <summary>
        /// Passes the request context unchanged to the DAL query. On an exception the message
        /// argument is empty, unlike the methods that pass ex.Message, so the text is carried only
        /// by the exception argument.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DigitalMeterGasReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<DigitalMeterGasReading>> lOBTAROApiResult = null;
            IEnumerable<DigitalMeterGasReading> lStatuses = null;
            DAL.Interfaces.IMeter_DigitalMeterGasReadingDAL lDal = new DAL.Impls.DigitalMeterGasReadingDAL();
            try
            {
                lStatuses = lDal.GetMany(rctx);
                lOBTAROApiResult = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lStatuses, 0, 0);
            }
            catch (Exception ex)
            {
                lOBTAROApiResult = ApiResultHelper.GetResult(false, string.Empty, ex, lStatuses, 0, 0);
            }
            return lOBTAROApiResult;
        }
        /// <summary>
        /// Returns every reading the DAL yields; the value is null if the DAL throws.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DigitalMeterGasReading>> GetAll()
        {
            OBTAROApiResult<IEnumerable<DigitalMeterGasReading>> lOBTAROApiResult = null;
            IEnumerable<DigitalMeterGasReading> lStatuses = null;
            DAL.Interfaces.IMeter_DigitalMeterGasReadingDAL lDal = new DAL.Impls.DigitalMeterGasReadingDAL();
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
        /// A null meter id passes and a negative one adds an error. A null reading skips every
        /// check and returns the info object as newly constructed.
        /// </summary>
        private Common.Validation.ValidationDetailedInfo ValidateCreateInput(DigitalMeterGasReading reqCxt)
        {
            Common.Validation.ValidationDetailedInfo lValidationInfo = new Common.Validation.ValidationDetailedInfo();
            if (reqCxt != null)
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
        /// Checks every reading and collects all problems instead of stopping at the first. Each
        /// message ends with the zero-based position of the reading, so a missing ReadingTime on
        /// the third item gives the time message followed by 2. CreatedBy must be present and
        /// non-negative, ReadingTime and CreatedOn must be present, and meter id and reading number
        /// may be null but not negative.
        /// </summary>
        private Common.Validation.ValidationDetailedInfo ValidateCreateInput(IEnumerable<DigitalMeterGasReading> objs)
        {
            Common.Validation.ValidationDetailedInfo lValidationInfo = new Common.Validation.ValidationDetailedInfo();
            if (objs != null)
            {
                lValidationInfo.Result = true;
                int lIdx = 0;
                List<string> lErrorMsg = new List<string>();
                foreach (DigitalMeterGasReading reqCxt in objs)
                {
                    if (reqCxt.DigitalMeterID != null)
                    {
                        if (reqCxt.DigitalMeterID < 0)
                        {
                            lErrorMsg.Add(BL.Properties.Resources.BL_InvalidMeterIDAtIdxTxt + lIdx.ToString());
                        }
                    }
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

                // Result stays true only when no message was added.
                if (lErrorMsg.Count > 0)
                {
                    lValidationInfo.Result = false;
                    lValidationInfo.LErrorMsg = lErrorMsg;
                }
            }
            return lValidationInfo;
        }
        /// <summary>
        /// Fetches the stored match for the given reading through the DAL and wraps whatever comes
        /// back, null included, in a success result.
        /// </summary>
        public Common.Responses.OBTAROApiResult<DigitalMeterGasReading> GetEntityFromDB(DigitalMeterGasReading obj)
        {
            Common.Responses.OBTAROApiResult<DigitalMeterGasReading> lOBTAROApiResult = null;
            DigitalMeterGasReading lStatus = null;
            DAL.Interfaces.IMeter_DigitalMeterGasReadingDAL lDal = new DAL.Impls.DigitalMeterGasReadingDAL();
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
        /// Deletes through the DAL and reports the outcome as a bool. Any exception is swallowed
        /// and becomes false, so the caller never sees the reason.
        /// </summary>
        public bool Delete(DigitalMeterGasReading obj)
        {
            DAL.Interfaces.IMeter_DigitalMeterGasReadingDAL lDal = new DAL.Impls.DigitalMeterGasReadingDAL();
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
