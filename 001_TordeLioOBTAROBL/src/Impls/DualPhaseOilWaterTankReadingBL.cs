/*
 * Handles dual phase oil/water tank readings. Batch create and batch update fill in missing
 * reading numbers, validate each reading, and pass valid input to a
 * DualPhaseOilWaterTankReadingDAL that each method creates for itself. Results are wrapped in
 * OBTAROApiResult by ApiResultHelper, and caught exceptions come back as failed results; Delete
 * instead reports only true or false. The two ValidateCreateInput overloads apply different rules.
 * The single-reading one checks only TankID, while the batch one also checks reading time and
 * creator fields and tags each message with the reading's index.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Validation;
using System.Linq;
using TordeLio.OBTARO.BL.Properties;


namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Holds no fields, and every call builds its own DAL instance, so calls share no data through
    /// this object.
    /// </summary>
    public class DualPhaseOilWaterTankReadingBL : ITank_DualPhaseOilWaterTankReadingBL
    {
        #region Internal Helper Functions
        /// <summary>
        /// Used by Create. A single reading only needs a TankID of zero or more, and its messages
        /// carry no index. A null reading skips the check and returns the object as newly
        /// constructed.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(DualPhaseOilWaterTankReading reqCxt)
        {
            ValidationDetailedInfo validateObj = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                validateObj.Result = true;
                List<string> errorMsgList = new List<string>();
                if (reqCxt.TankID < 0) { errorMsgList.Add(Resources.BL_InvalidTankIDTxt); }
                if (errorMsgList.Count > 0)
                {
                    validateObj.Result = false;
                    validateObj.LErrorMsg = errorMsgList;
                }
            }
            return validateObj;
        }
        /// <summary>
        /// Used by both CreateMany and UpdateMany, so updated readings must meet the same rules as
        /// new ones. Each failed check adds a resource message followed by the zero-based position:
        /// a third reading with no CreatedOn yields the CreatedOn text followed by 2.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<DualPhaseOilWaterTankReading> objs)
        {
            ValidationDetailedInfo validateObj = new ValidationDetailedInfo();
            if (objs != null)
            {
                validateObj.Result = true;
                List<string> errorMsgList = new List<string>();
                int index = 0;
                foreach (var obj in objs)
                {
                    if (obj.TankID < 0) { errorMsgList.Add(Resources.BL_InvalidTankIdIdxTxt + index.ToString()); }
                    _ = obj.ReadingDate;
                    var rDt = obj.ReadingDate;
                    _ = rDt.Date;
                    // ReadingTime must be non-null, CreatedBy must be present and not negative,
                    // and CreatedOn must be present. ReadingDate adds no error message.
                    if ((obj.ReadingTime == null)) { errorMsgList.Add(Resources.BL_InvalidRdngTimeTxt + index.ToString()); }
                    if ((!obj.CreatedBy.HasValue || obj.CreatedBy < 0)) { errorMsgList.Add(Resources.BL_InvalidCrByTxt + index.ToString()); }
                    if (!obj.CreatedOn.HasValue) { errorMsgList.Add(Resources.BL_InvalidCrOnTxt + index.ToString()); }
                    index++;
                }
                if (errorMsgList.Count > 0)
                {
                    validateObj.Result = false;
                    validateObj.LErrorMsg = errorMsgList;
                }
            }
            return validateObj;
        }
        #endregion
        /// <summary>
        /// Returns true only when validation passes and the DAL call completes without throwing.
        /// Whatever the DAL's UpdateMany returns is not used.
        /// </summary>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<DualPhaseOilWaterTankReading> objs)
        {
            OBTAROApiResult<bool> objtRet = null;
            ITank_DualPhaseOilWaterTankReadingDAL objDAL = new DualPhaseOilWaterTankReadingDAL();
            try
            {
                // A reading with a ReadingNumber of zero or less takes its 1-based position in the
                // batch, skipping numbers already in use. For numbers {3, 0, 0} the result is
                // {3, 2, 4}. The readings are changed in place.
                int rdngSeqNumber = 1; List<DualPhaseOilWaterTankReading> lstMechTankMsrmntUpdtd = new List<DualPhaseOilWaterTankReading>();
                //Set ID with Auto Generated SerialNo column
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    // Positive numbers are gathered before the loop, so a generated number never
                    // repeats one that appears later in the batch.
                    HashSet<int> usedNumbers = new HashSet<int>(objs.Where(x => x.ReadingNumber > 0).Select(x => (int)x.ReadingNumber));
                    foreach (var objToadd in objs)
                    {
                        // The counter skips taken numbers, and each chosen number joins the set so
                        // that later readings cannot reuse it.
                        if (objToadd.ReadingNumber <= 0) { while (usedNumbers.Contains(rdngSeqNumber)) { rdngSeqNumber++; } objToadd.ReadingNumber = rdngSeqNumber; usedNumbers.Add(rdngSeqNumber); }
                        lstMechTankMsrmntUpdtd.Add(objToadd);
                        // The counter also advances for readings that keep their own number, so
                        // position in the batch, not the count of renumbered readings, decides the
                        // value.
                        rdngSeqNumber++;
                    }
                    objs = lstMechTankMsrmntUpdtd.AsEnumerable();
                }
                ValidationDetailedInfo validateObjs = ValidateCreateInput(objs);
                if (validateObjs.Result)
                {
                    objDAL.UpdateMany(objs);

                    objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    objtRet = ApiResultHelper.GetResult(false, string.Empty, validateObjs.LErrorMsg, false, 0, 0);
                }
            }
            catch (Exception e)
            {
                // Any exception, including a null objs failing at the Where call, produces false
                // with the exception's message.
                objtRet = ApiResultHelper.GetResult(false, e.Message, e, false, 0, 0);
            }
            return objtRet;
        }
        /// <summary>
        /// Uses the same numbering and batch validation as UpdateMany, but here both isFromRestore
        /// and isFromSync reach the DAL. For {0, 1, 0}: 1 is taken, so the first reading gets 2,
        /// the counter moves on past the second reading, and the third gets 4, giving {2, 1, 4}.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DualPhaseOilWaterTankReading>> CreateMany(IEnumerable<DualPhaseOilWaterTankReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<DualPhaseOilWaterTankReading>> objtRet = null;
            IEnumerable<DualPhaseOilWaterTankReading> objRet = null;
            ITank_DualPhaseOilWaterTankReadingDAL objDAL = new DualPhaseOilWaterTankReadingDAL();
            try
            {
                int rdngSeqNumber = 1; List<DualPhaseOilWaterTankReading> lstMechTankMsrmntCrtd = new List<DualPhaseOilWaterTankReading>();
                //Set ID with Auto Generated SerialNo column
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    HashSet<int> usedNumbers = new HashSet<int>(objs.Where(x => x.ReadingNumber > 0).Select(x => (int)x.ReadingNumber));
                    foreach (var objToadd in objs)
                    {
                        if (objToadd.ReadingNumber <= 0) { while (usedNumbers.Contains(rdngSeqNumber)) { rdngSeqNumber++; } objToadd.ReadingNumber = rdngSeqNumber; usedNumbers.Add(rdngSeqNumber); }
                        lstMechTankMsrmntCrtd.Add(objToadd);
                        rdngSeqNumber++;
                    }
                    objs = lstMechTankMsrmntCrtd.AsEnumerable();
                }
                ValidationDetailedInfo validateObjs = ValidateCreateInput(objs);
                if (validateObjs.Result)
                {
                    objRet = objDAL.CreateMany(objs, isFromRestore, isFromSync);

                    objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 1);
                }
                else
                {
                    objtRet = ApiResultHelper.GetResult<IEnumerable<DualPhaseOilWaterTankReading>>(false, string.Empty, validateObjs.LErrorMsg, objRet, 0, 0);
                }
            }
            catch (Exception e)
            {
                objtRet = ApiResultHelper.GetResult<IEnumerable<DualPhaseOilWaterTankReading>>(false, e.Message, e, objRet, 0, 0);
            }
            return objtRet;
        }

        /// <summary>
        /// A single create checks only TankID and does no numbering, so the reading number reaches
        /// the DAL as given.
        /// </summary>
        public OBTAROApiResult<DualPhaseOilWaterTankReading> Create(DualPhaseOilWaterTankReading obj)
        {
            OBTAROApiResult<DualPhaseOilWaterTankReading> objtRet = null;
            DualPhaseOilWaterTankReading objRet = null;
            ITank_DualPhaseOilWaterTankReadingDAL objDAL = new DualPhaseOilWaterTankReadingDAL();
            try
            {
                ValidationDetailedInfo validateObjs = ValidateCreateInput(obj);
                if (validateObjs.Result)
                {
                    objRet = objDAL.Create(obj);

                    objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 1);
                }
                else
                {
                    objtRet = ApiResultHelper.GetResult<DualPhaseOilWaterTankReading>(false, string.Empty, validateObjs.LErrorMsg, objRet, 0, 0);
                }
            }
            catch (Exception e)
            {
                objtRet = ApiResultHelper.GetResult<DualPhaseOilWaterTankReading>(false, e.Message, e, objRet, 0, 0);
            }
            return objtRet;
        }

        public OBTAROApiResult<IEnumerable<DualPhaseOilWaterTankReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<DualPhaseOilWaterTankReading>> objtRet = null;
            IEnumerable<DualPhaseOilWaterTankReading> objRet = null;
            ITank_DualPhaseOilWaterTankReadingDAL objDAL = new DualPhaseOilWaterTankReadingDAL();

            try
            {
                objRet = objDAL.GetMany(rctx);

                objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 0);
            }
            catch (Exception e)
            {
                // A failed read returns null data and an empty message beside the exception.
                objtRet = ApiResultHelper.GetResult<IEnumerable<DualPhaseOilWaterTankReading>>(false, string.Empty, e, objRet, 0, 0);
            }

            return objtRet;
        }
        /// <summary>
        /// Fetches every reading with no request filter, in the same result shape as GetMany.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DualPhaseOilWaterTankReading>> GetAll()
        {
            OBTAROApiResult<IEnumerable<DualPhaseOilWaterTankReading>> objtRet = null;
            IEnumerable<DualPhaseOilWaterTankReading> objRet = null;
            ITank_DualPhaseOilWaterTankReadingDAL objDAL = new DualPhaseOilWaterTankReadingDAL();

            try
            {
                objRet = objDAL.GetAll();

                objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 0);
            }
            catch (Exception e)
            {
                objtRet = ApiResultHelper.GetResult<IEnumerable<DualPhaseOilWaterTankReading>>(false, string.Empty, e, objRet, 0, 0);
            }

            return objtRet;
        }

        /// <summary>
        /// Skips validation and reports success for whatever the DAL returns, including null.
        /// </summary>
        public OBTAROApiResult<DualPhaseOilWaterTankReading> GetEntityFromDB(DualPhaseOilWaterTankReading obj)
        {
            OBTAROApiResult<DualPhaseOilWaterTankReading> objtRet = null;
            DualPhaseOilWaterTankReading objRet = null;
            ITank_DualPhaseOilWaterTankReadingDAL objDAL = new DualPhaseOilWaterTankReadingDAL();
            try
            {
                objRet = objDAL.GetEntityFromDB(obj);

                objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 1);
            }
            catch (Exception e)
            {
                objtRet = ApiResultHelper.GetResult<DualPhaseOilWaterTankReading>(false, e.Message, e, objRet, 0, 0);
            }
            return objtRet;
        }

        /// <summary>
        /// Unlike the other methods, returns a plain bool: false for any exception, with the
        /// exception dropped, and true otherwise, without looking at any DAL return value.
        /// </summary>
        public bool Delete(DualPhaseOilWaterTankReading obj)
        {
            ITank_DualPhaseOilWaterTankReadingDAL objDAL = new DualPhaseOilWaterTankReadingDAL();
            try
            {
                objDAL.Delete(obj);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
