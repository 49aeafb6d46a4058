/*
 * Handles business logic for odometer readings. Each public method builds a fresh
 * OdoMeterReadingDAL, calls the matching data method and wraps the outcome in an OBTAROApiResult
 * through ApiResultHelper, so no state is kept between calls. The batch create and update paths
 * first give a number to every reading whose ReadingNumber is zero or less, then run the batch
 * validator, and reach the data layer only when it passes. Validation failures return the
 * collected messages. Thrown exceptions are caught and returned as failed results with the
 * exception attached, except in Delete, which reduces the outcome to a boolean.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DataEntities;


namespace TordeLio.OBTARO.BL.Impls
{
    public class OdoMeterReadingObjectBL : IMeter_OdoMeterReadingBL
    {
        /// <summary>
        /// Renumbers, validates and saves a batch of existing readings. The result data is true on
        /// success and false otherwise, with any validation messages placed in the error slot of
        /// the result.
        /// </summary>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<OdoMeterReading> objs)
        {
            OBTAROApiResult<bool> OBTAROApiRes = null;
            DAL.Interfaces.IMeter_OdoMeterReadingDAL OBTARORes = new DAL.Impls.OdoMeterReadingDAL();
            try
            {
                int i = 1;
                List<OdoMeterReading> newReadings = new List<OdoMeterReading>();

                // Renumbering runs only when at least one reading lacks a positive number. A null
                // batch throws in Where and comes back through the catch as a failed result.
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (var reading in objs)
                    {
                        if (reading.ReadingNumber <= 0)
                        {
                            // The number given is the reading's 1-based position in the batch,
                            // skipping numbers already held by another reading in the batch.
                            // Example: numbers 2, 0, 0 become 2, 3, 4.
                            while (objs.Any(x => x.ReadingNumber == i)) i++;
                            reading.ReadingNumber = i;

                        }
                        // Every reading, renumbered or not, goes into newReadings in its original
                        // order.
                        newReadings.Add(reading);
                        // i moves on once per reading, renumbered or not, so the next free number
                        // is searched for from just past this position.
                        i++;
                    }
                    // Readings are changed in place, so the caller's objects carry the new numbers
                    // too. From here on, objs refers to the list snapshot used for validation and
                    // saving.
                    objs = newReadings.AsEnumerable();
                }


                var results = ValidateCreateInput(objs);
                // Nothing is written unless every reading passes, so one bad reading fails the
                // whole batch.
                if (results.Result == true)
                {
                    OBTARORes.UpdateMany(objs);
                    OBTAROApiRes = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    OBTAROApiRes = ApiResultHelper.GetResult<bool>(false, string.Empty, results.LErrorMsg, false, 0, 0);
                }
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<bool>(false, exp.Message, exp, false, 0, 0);
            }
            return OBTAROApiRes;
        }

        /// <summary>
        /// Follows the same renumber, validate and save sequence as UpdateMany, but returns
        /// whatever the data layer's CreateMany hands back. isFromRestore and isFromSync are passed
        /// through unchanged.
        /// </summary>
        public OBTAROApiResult<IEnumerable<OdoMeterReading>> CreateMany(IEnumerable<OdoMeterReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<OdoMeterReading>> OBTAROApiRes = null;
            IEnumerable<OdoMeterReading> OBTAROObjs = null;
            DAL.Interfaces.IMeter_OdoMeterReadingDAL OBTARORes = new DAL.Impls.OdoMeterReadingDAL();
            try
            {
                int i = 1;
                List<OdoMeterReading> newReadings = new List<OdoMeterReading>();

                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (var reading in objs)
                    {
                        if (reading.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == i)) i++;
                            reading.ReadingNumber = i;

                        }
                        newReadings.Add(reading);
                        i++;
                    }
                    objs = newReadings.AsEnumerable();
                }


                var results = ValidateCreateInput(objs);

                if (results.Result == true)
                {
                    OBTAROObjs = OBTARORes.CreateMany(objs, isFromRestore, isFromSync);
                    OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<OdoMeterReading>>(true, string.Empty, string.Empty, OBTAROObjs, 0, 1);
                }
                else
                {
                    // OBTAROObjs is still null here, so a failed result carries no data.
                    OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<OdoMeterReading>>(false, string.Empty, results.LErrorMsg, OBTAROObjs, 0, 0);
                }
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<OdoMeterReading>>(false, exp.Message, exp, OBTAROObjs, 0, 0);
            }
            return OBTAROApiRes;
        }

        /// <summary>
        /// Single-item create uses the single-reading validator, which checks only MeterID, not the
        /// reading number, time or creator fields checked for batches. No renumbering happens here.
        /// </summary>
        public OBTAROApiResult<OdoMeterReading> Create(OdoMeterReading obj)
        {
            OBTAROApiResult<OdoMeterReading> OBTAROApiRes = null;
            OdoMeterReading OBTAROObj = null;
            DAL.Interfaces.IMeter_OdoMeterReadingDAL OBTARORes = new DAL.Impls.OdoMeterReadingDAL();
            try
            {
                var results = ValidateCreateInput(obj);

                if (results.Result == true)
                {
                    OBTAROObj = OBTARORes.Create(obj);
                    OBTAROApiRes = ApiResultHelper.GetResult<OdoMeterReading>(true, string.Empty, string.Empty, OBTAROObj, 0, 1);
                }
                else
                {
                    OBTAROApiRes = ApiResultHelper.GetResult<OdoMeterReading>(false, string.Empty, results.LErrorMsg, OBTAROObj, 0, 0);
                }
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<OdoMeterReading>(false, exp.Message, exp, OBTAROObj, 0, 0);
            }
            return OBTAROApiRes;
        }

        public OBTAROApiResult<IEnumerable<OdoMeterReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<OdoMeterReading>> OBTAROApiRes = null;
            IEnumerable<OdoMeterReading> OBTAROObjs = null;
            DAL.Interfaces.IMeter_OdoMeterReadingDAL OBTARORes = new DAL.Impls.OdoMeterReadingDAL();
            try
            {
                OBTAROObjs = OBTARORes.GetMany(rctx);
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<OdoMeterReading>>(true, string.Empty, string.Empty, OBTAROObjs, 0, 0);
            }
            catch (Exception exp)
            {
                // Unlike the other methods, this failure result passes an empty message and
                // carries only the exception object.
                OBTAROApiRes = ApiResultHelper.GetResult<IEnumerable<OdoMeterReading>>(false, string.Empty, exp, OBTAROObjs, 0, 0);
            }
            return OBTAROApiRes;
        }

        /// <summary>
        /// Passes any reading whose MeterID is zero or more. For a null reading, Result and
        /// LErrorMsg are left as the new ValidationDetailedInfo sets them.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(OdoMeterReading reqCxt)
        {
            ValidationDetailedInfo result = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                result.Result = true;
                List<string> lerrMsg = new List<string>();
                if (reqCxt.MeterID < 0)
                {
                    lerrMsg.Add(Properties.Resources.BL_InvalidMeterIdTxt);
                }
                if (lerrMsg.Count > 0)
                {
                    result.Result = false;
                    result.LErrorMsg = lerrMsg;
                }
            }
            return result;
        }
        /// <summary>
        /// Collects every problem across the batch rather than stopping at the first. Each message
        /// is a resource text followed by the reading's zero-based position, so a bad MeterID in
        /// the third reading ends in 2.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<OdoMeterReading> objs)
        {
            ValidationDetailedInfo result = new ValidationDetailedInfo();
            if (objs != null)
            {
                result.Result = true;
                List<string> lerrMsg = new List<string>();
                int i = 0;
                foreach (var reqCxt in objs)
                {
                    if (reqCxt.MeterID < 0)
                    {
                        lerrMsg.Add(Properties.Resources.BL_InvalidMeterIDAtIdxTxt + i.ToString());
                    }
                    if (reqCxt.ReadingNumber < 0)
                    {
                        lerrMsg.Add(Properties.Resources.BL_InvalidRdngNumTxt + i.ToString());
                    }
                    if (reqCxt.ReadingTime == null)
                    {
                        lerrMsg.Add(Properties.Resources.BL_InvalidRdngTimeTxt + i.ToString());
                    }
                    if (String.IsNullOrEmpty(reqCxt.CreatedBy.ToString()) == true || reqCxt.CreatedBy < 0)
                    {
                        lerrMsg.Add(Properties.Resources.BL_InvalidCrByTxt + i.ToString());
                    }
                    if (String.IsNullOrEmpty(reqCxt.CreatedOn.ToString()) == true)
                    {
                        lerrMsg.Add(Properties.Resources.BL_InvalidCrOnTxt + i.ToString());
                    }
                    i++;
                }
                // Result stays true only when no reading produced a message.
                if (lerrMsg.Count > 0)
                {
                    result.Result = false;
                    result.LErrorMsg = lerrMsg;
                }
            }
            return result;
        }

        public OBTAROApiResult<OdoMeterReading> GetEntityFromDB(OdoMeterReading obj)
        {
            OBTAROApiResult<OdoMeterReading> OBTAROApiRes = null;
            OdoMeterReading OBTAROObj = null;
            DAL.Interfaces.IMeter_OdoMeterReadingDAL OBTARORes = new DAL.Impls.OdoMeterReadingDAL();
            try
            {
                OBTAROObj = OBTARORes.GetEntityFromDB(obj);
                OBTAROApiRes = ApiResultHelper.GetResult<OdoMeterReading>(true, string.Empty, string.Empty, OBTAROObj, 0, 1);
            }
            catch (Exception exp)
            {
                OBTAROApiRes = ApiResultHelper.GetResult<OdoMeterReading>(false, exp.Message, exp, OBTAROObj, 0, 0);
            }
            return OBTAROApiRes;
        }

        /// <summary>
        /// Any exception from the data layer is swallowed and reported only as false. True means
        /// the data layer's Delete returned without throwing.
        /// </summary>
        public bool Delete(OdoMeterReading obj)
        {
            DAL.Interfaces.IMeter_OdoMeterReadingDAL OBTARORes = new DAL.Impls.OdoMeterReadingDAL();
            try
            {
                OBTARORes.Delete(obj);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
