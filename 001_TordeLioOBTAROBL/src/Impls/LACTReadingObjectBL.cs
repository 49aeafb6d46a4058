/*
 * Business-logic layer for LACT meter readings. Each public method builds its own
 * LACTMeterReadingDAL, runs any checks, calls the matching DAL method, and wraps the data or any
 * exception in an OBTAROApiResult through ApiResultHelper. Delete is the one exception and returns
 * a plain bool. The class has no fields, so calls share no state. The batch write paths first give
 * a reading number to every entry whose number is zero or less, then run the list validator, and
 * reach the DAL only if that passes. Single Create checks only the meter id.
 */
#region Using Directives


using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Properties;

#endregion

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Represents Meter LACT Reading Object BL Class 
    /// </summary>
    public class LACTReadingObjectBL : IMeter_LactMeterReadingBL
    {
        /// <summary>
        /// This method is used to update many lact meter readings. 
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<LactMeterReading> objs)
        {
            OBTAROApiResult<bool> lsResult = null;
            // A new DAL instance is made on every call; nothing is kept between calls, and every
            // other method does the same.
            IMeter_LactMeterReadingDAL lactMeterReadingDAL = new LACTMeterReadingDAL();
            try
            {
                // Numbering starts at 1 and advances at least once per element in enumeration order,
                // even for elements that keep their own number, and skips numbers kept by another
                // element. With numbers {5, 0, 0} the result is
                // {5, 2, 3}, so the gap left by a kept number is never reused.
                int lnCount = 1;
                // Entries are collected here in their original order. Later steps then use this
                // list, which holds the renumbered objects, instead of enumerating the caller's
                // sequence again.
                List<LactMeterReading> lReadings = new List<LactMeterReading>();
                //perform backend validation 
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    // Renumbering runs only when at least one entry has a number of zero or less;
                    // otherwise every number is kept as given. A null objs makes the Where call
                    // above throw ArgumentNullException, which the catch below turns into a
                    // failure result.
                    foreach (LactMeterReading lReading in objs)
                    {
                        // The Any scan sees numbers already written in this loop, because the
                        // objects are changed in place. With {0, 0, 1}, the first entry skips the
                        // taken 1 and gets 2, lnCount moves to 3, and the second gets 3, giving
                        // {2, 3, 1}.
                        if (lReading.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == lnCount)) lnCount++;
                            // This writes into the caller's object, so the caller sees the new
                            // number after the call even if validation then fails.
                            lReading.ReadingNumber = lnCount;
                        }
                        lReadings.Add(lReading);
                        lnCount++;
                    }
                    objs = lReadings.AsEnumerable();
                }

                // Validation runs on the renumbered entries. One failing field on any entry blocks
                // the whole batch, so the DAL never receives a partly valid set.
                ValidationDetailedInfo lstInterventionStatusesValidationInfo = ValidateCreateInput(objs);
                if (lstInterventionStatusesValidationInfo.Result)
                {
                    // Nothing returned by the DAL call is read. Only an exception turns this into
                    // a failure, and the result data is simply true.
                    lactMeterReadingDAL.UpdateMany(objs);
                    lsResult = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    // The collected validation messages go back in the result, with false as the
                    // data.
                    lsResult = ApiResultHelper.GetResult<bool>(false, string.Empty, lstInterventionStatusesValidationInfo.LErrorMsg, false, 0, 0);
                }

            }
            catch (Exception lex)
            {
                // Any exception from the LINQ calls, the renumbering, validation or the DAL ends
                // here; both its message and the exception object are passed to the result.
                lsResult = ApiResultHelper.GetResult<bool>(false, lex.Message, lex, false, 0, 0);
            }
            return lsResult;
        }

        /// <summary>
        /// This method is used to create lact meter readings. 
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<LactMeterReading>> CreateMany(IEnumerable<LactMeterReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<LactMeterReading>> lsResult = null;
            IEnumerable<LactMeterReading> lObjNew = null;
            IMeter_LactMeterReadingDAL lactMeterReadingDAL = new LACTMeterReadingDAL();
            try
            {
                // This is the same renumbering as in UpdateMany. With {0, 4, 0} the entries become
                // {1, 4, 3}, because lnCount moves past 2 while visiting the kept 4.
                int lnCount = 1;
                List<LactMeterReading> lReadings = new List<LactMeterReading>();
                //perform backend validation 
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (LactMeterReading lReading in objs)
                    {
                        if (lReading.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == lnCount)) lnCount++;
                            lReading.ReadingNumber = lnCount;
                        }
                        lReadings.Add(lReading);
                        lnCount++;
                    }
                    objs = lReadings.AsEnumerable();
                }

                // Any failing entry stops the whole batch before the DAL is called.
                ValidationDetailedInfo lstInterventionStatusesValidationInfo = ValidateCreateInput(objs);
                if (lstInterventionStatusesValidationInfo.Result)
                {
                    // isFromRestore and isFromSync are passed straight to the DAL; this layer does
                    // not branch on them. The entities the DAL returns become the result data.
                    lObjNew = lactMeterReadingDAL.CreateMany(objs, isFromRestore, isFromSync);
                    lsResult = ApiResultHelper.GetResult<IEnumerable<LactMeterReading>>(true, string.Empty, string.Empty, lObjNew, 0, 1);
                }
                else
                {
                    // On validation failure lObjNew is still null, so the result carries no
                    // entities.
                    lsResult = ApiResultHelper.GetResult<IEnumerable<LactMeterReading>>(false, string.Empty, lstInterventionStatusesValidationInfo.LErrorMsg, lObjNew, 0, 0);
                }

            }
            catch (Exception lex)
            {
                // If the DAL call itself threw, lObjNew was never assigned and stays null here as
                // well.
                lsResult = ApiResultHelper.GetResult<IEnumerable<LactMeterReading>>(false, lex.Message, lex, lObjNew, 0, 0);
            }
            return lsResult;
        }


        /// <summary>
        /// This method is used to create lact meter readings. 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public OBTAROApiResult<LactMeterReading> Create(LactMeterReading obj)
        {
            OBTAROApiResult<LactMeterReading> lsResult = null;
            LactMeterReading lMeterLact = null;
            IMeter_LactMeterReadingDAL lactMeterReadingDAL = new LACTMeterReadingDAL();
            try
            {

                // This uses the single-entity validator, which checks only MeterID. Reading
                // number, time and creator fields are not checked on this path, unlike the batch
                // paths.
                ValidationDetailedInfo lstInterventionStatusesValidationInfo = ValidateCreateInput(obj);
                if (lstInterventionStatusesValidationInfo.Result)
                {
                    // The entity returned by the DAL, not the input object, becomes the result
                    // data.
                    lMeterLact = lactMeterReadingDAL.Create(obj);
                    lsResult = ApiResultHelper.GetResult<LactMeterReading>(true, string.Empty, string.Empty, lMeterLact, 0, 1);
                }
                else
                {
                    lsResult = ApiResultHelper.GetResult<LactMeterReading>(false, string.Empty, lstInterventionStatusesValidationInfo.LErrorMsg, lMeterLact, 0, 0);
                }

            }
            catch (Exception lex)
            {
                lsResult = ApiResultHelper.GetResult<LactMeterReading>(false, lex.Message, lex, lMeterLact, 0, 0);
            }
            return lsResult;
        }


        /// <summary>
        /// Method to return list of lact meter readings
        /// </summary>
        /// <param name="rctx"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<LactMeterReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<LactMeterReading>> lsResult = null;
            IEnumerable<LactMeterReading> lMeterLact = null;
            IMeter_LactMeterReadingDAL lactMeterReadingDAL = new LACTMeterReadingDAL();

            try
            {
                // The request context is passed unchanged to the DAL.
                lMeterLact = lactMeterReadingDAL.GetMany(rctx);
                lsResult = ApiResultHelper.GetResult<IEnumerable<LactMeterReading>>(true, string.Empty, string.Empty, lMeterLact, 0, 0);
            }
            catch (Exception lex)
            {
                // Unlike the write methods, the message argument here is empty; only the exception
                // object is passed on.
                lsResult = ApiResultHelper.GetResult<IEnumerable<LactMeterReading>>(false, string.Empty, lex, lMeterLact, 0, 0);
            }
            return lsResult;
        }


        /// <summary>
        /// Method to return list of lact meter readings
        /// </summary>
        /// <returns>API Result with lact meter reading object</returns>
        public OBTAROApiResult<IEnumerable<LactMeterReading>> GetAll()
        {
            OBTAROApiResult<IEnumerable<LactMeterReading>> lsResult = null;
            IEnumerable<LactMeterReading> lMeterLact = null;
            IMeter_LactMeterReadingDAL lactMeterReadingDAL = new LACTMeterReadingDAL();

            try
            {
                // Any exception from the DAL is caught below; the result then has no data and an
                // empty message.
                lMeterLact = lactMeterReadingDAL.GetAll();
                lsResult = ApiResultHelper.GetResult<IEnumerable<LactMeterReading>>(true, string.Empty, string.Empty, lMeterLact, 0, 0);
            }
            catch (Exception lex)
            {
                lsResult = ApiResultHelper.GetResult<IEnumerable<LactMeterReading>>(false, string.Empty, lex, lMeterLact, 0, 0);
            }
            return lsResult;
        }

        /// <summary>
        /// Checks one reading for a negative MeterID; zero passes. A null reading skips the check,
        /// and this method then never sets Result, so it keeps whatever ValidationDetailedInfo
        /// starts with.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(LactMeterReading reqCxt)
        {
            ValidationDetailedInfo lvResInfo = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                lvResInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                // Backend validation for meter id
                if (reqCxt.MeterID < 0)
                {
                    lErrorMsg.Add(Resources.BL_InvalidMeterIdTxt);
                }

                if (lErrorMsg.Count > 0)
                {
                    lvResInfo.Result = false;
                    lvResInfo.LErrorMsg = lErrorMsg;
                }
            }
            return lvResInfo;
        }

        /// <summary>
        /// Checks every entry and gathers all failures instead of stopping at the first. Each
        /// message is a resource text followed by the entry's zero-based position, so a negative
        /// MeterID on the third entry adds BL_InvalidMeterIDAtIdxTxt + "2". A null sequence skips
        /// every check and leaves Result unset by this method.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<LactMeterReading> objs)
        {
            ValidationDetailedInfo lvResInfo = new ValidationDetailedInfo();

            if (objs != null)
            {
                lvResInfo.Result = true;
                List<string> lErrorMsg = new List<string>();
                int lIndex = 0;
                foreach (LactMeterReading obj in objs)
                {

                    // Backend validation for meter id
                    if (obj.MeterID < 0)
                    {
                        lErrorMsg.Add(Resources.BL_InvalidMeterIDAtIdxTxt + lIndex.ToString());
                    }

                    // After the renumbering in UpdateMany and CreateMany, this sees the numbers
                    // assigned there, not the caller's originals.
                    if (obj.ReadingNumber < 0)
                    {
                        lErrorMsg.Add(Resources.BL_InvalidRdngNumTxt + lIndex.ToString());
                    }


                    if (obj.ReadingTime == null)
                    {
                        lErrorMsg.Add(Resources.BL_InvalidRdngTimeTxt + lIndex.ToString());
                    }

                    // CreatedBy must have a value and must not be negative; 0 is accepted.
                    if ((!obj.CreatedBy.HasValue) || (obj.CreatedBy.HasValue && obj.CreatedBy < 0))
                    {
                        lErrorMsg.Add(Resources.BL_InvalidCrByTxt + lIndex.ToString());
                    }
                    // CreatedOn must carry a value for the entry to pass.
                    if (!(obj.CreatedOn != null && obj.CreatedOn.HasValue))
                    {
                        lErrorMsg.Add(Resources.BL_InvalidCrOnTxt + lIndex.ToString());
                    }

                    // lIndex moves on for every entry, valid or not, so the index in each message
                    // matches the entry's position in the sequence.
                    lIndex++;
                }
                if (lErrorMsg.Count > 0)
                {
                    lvResInfo.Result = false;
                    lvResInfo.LErrorMsg = lErrorMsg;
                }
            }
            return lvResInfo;
        }
        /// <summary>
        /// Method to get the existing entity data from DB
        /// </summary>
        /// <param name="obj">Entity to check in the DB</param>
        /// <returns>API result with entity</returns>
        public OBTAROApiResult<LactMeterReading> GetEntityFromDB(LactMeterReading obj)
        {
            OBTAROApiResult<LactMeterReading> lsResult = null;
            LactMeterReading lMeterLact = null;
            IMeter_LactMeterReadingDAL lactMeterReadingDAL = new LACTMeterReadingDAL();
            try
            {
                // The lookup is done in the DAL. Whatever entity it returns is wrapped as success;
                // only an exception gives a failure.
                lMeterLact = lactMeterReadingDAL.GetEntityFromDB(obj);
                lsResult = ApiResultHelper.GetResult<LactMeterReading>(true, string.Empty, string.Empty, lMeterLact, 0, 1);
            }
            catch (Exception lex)
            {
                lsResult = ApiResultHelper.GetResult<LactMeterReading>(false, lex.Message, lex, lMeterLact, 0, 0);
            }
            return lsResult;
        }

        /// <summary>
        /// Method to Delete LACT Reading
        /// </summary>
        /// <param name="obj">LACT Reading to Delete</param>
        /// <returns>boolean to indicate success or failure</returns>
        public bool Delete(LactMeterReading obj)
        {
            // The DAL instance is made per call, as in the other methods.
            IMeter_LactMeterReadingDAL lactMeterReadingDAL = new LACTMeterReadingDAL();
            try
            {
                // Any exception from the DAL is swallowed and reported as false, so the caller
                // cannot see its cause. True means only that no exception was thrown.
                lactMeterReadingDAL.Delete(obj);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }



    }
}
