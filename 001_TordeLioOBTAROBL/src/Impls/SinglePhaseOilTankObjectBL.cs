/*
 * Gives callers result-wrapped access to single-phase oil tank readings. Each method builds a new
 * SinglePhaseOilTankObjectDAL, makes one call, and turns the value, the validation messages or any
 * exception into an OBTAROApiResult. The bulk writers first give readings at zero or below a
 * reading number, skipping numbers already in use. They then validate TankID, reading number,
 * reading time, creator and creation date, and write only when every reading passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;


namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Holds no fields, and each call creates its own data-layer object, so no call depends on an
    /// earlier one.
    /// </summary>
    public class SinglePhaseOilTankObjectBL : ITank_SinglePhaseOilTankReadingBL
    {

        /// <summary>
        /// Assigns missing reading numbers, validates and bulk-updates. The bool result is true
        /// only when the data layer's UpdateMany returns without throwing.
        /// </summary>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<SinglePhaseOilTankReading> objs)
        {
            OBTAROApiResult<bool> rslt = null;
            ITank_SinglePhaseOilTankReadingDAL lSinglePhaseOilReadingDAL = new SinglePhaseOilTankObjectDAL();
            try
            {
                int lnewRdngnum = 1;
                List<SinglePhaseOilTankReading> lobjs = new List<SinglePhaseOilTankReading>();
                // Renumbering runs only if some reading is at zero or below; otherwise objs
                // reaches validation and the data layer unchanged. A null objs throws from Where,
                // and the catch turns that into a failed result.
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (SinglePhaseOilTankReading robj in objs)
                    {
                        // The counter starts at 1 and advances once per item, whether or not the
                        // item is renumbered. For a reading that needs a number, it first moves
                        // past every number already held in objs. For example, [2, 0, 0]: the
                        // first item is kept and the counter becomes 2. The second finds 2 in use,
                        // moves to 3 and takes it. The third takes 4, giving [2, 3, 4].
                        if (robj.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == lnewRdngnum)) lnewRdngnum++;
                            robj.ReadingNumber = lnewRdngnum;
                        }
                        // Every item goes into lobjs in its original order. The readings are
                        // changed in place, so the new numbers stay on the caller's objects even
                        // if validation then fails.
                        lobjs.Add(robj);
                        lnewRdngnum++;
                    }
                    // From here on, validation and the data layer work on the materialized list
                    // instead of re-enumerating the caller's sequence.
                    objs = lobjs.AsEnumerable();
                }
                ValidationDetailedInfo lInInfo = ValidateCreateInput(objs);
                if (lInInfo.Result)
                {
                    lSinglePhaseOilReadingDAL.UpdateMany(objs);
                    rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    // On a validation failure nothing is written, and the result carries the
                    // index-suffixed messages.
                    rslt = ApiResultHelper.GetResult(false, string.Empty, lInInfo.LErrorMsg, false, 0, 0);
                }
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, false, 0, 0);
            }
            return rslt;
        }
 

        /// <summary>
        /// Uses the same numbering as UpdateMany before creating. The restore and sync flags go
        /// unchanged to the data layer, and the readings it returns become the result value, which
        /// is null on failure.
        /// </summary>
        public OBTAROApiResult<IEnumerable<SinglePhaseOilTankReading>> CreateMany(IEnumerable<SinglePhaseOilTankReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<SinglePhaseOilTankReading>> rslt = null;
            IEnumerable<SinglePhaseOilTankReading> objSPTankReading = null;
            ITank_SinglePhaseOilTankReadingDAL lSinglePhaseOilReadingDAL = new SinglePhaseOilTankObjectDAL();
            try
            {
                int lnewRdngnum = 1;
                List<SinglePhaseOilTankReading> lobjs = new List<SinglePhaseOilTankReading>();
                // Same rule as in UpdateMany: if no reading is at zero or below, the numbering
                // block is skipped entirely.
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (SinglePhaseOilTankReading robj in objs)
                    {
                        if (robj.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == lnewRdngnum)) lnewRdngnum++;
                            robj.ReadingNumber = lnewRdngnum;
                        }
                        lobjs.Add(robj);
                        lnewRdngnum++;
                    }
                    objs = lobjs.AsEnumerable();
                }
                ValidationDetailedInfo lInInfo = ValidateCreateInput(objs);
                if (lInInfo.Result)
                {
                    objSPTankReading = lSinglePhaseOilReadingDAL.CreateMany(objs, isFromRestore, isFromSync);
                    rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objSPTankReading, 0, 1);
                }
                else
                {
                    rslt = ApiResultHelper.GetResult(false, string.Empty, lInInfo.LErrorMsg, objSPTankReading, 0, 0);
                }
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, objSPTankReading, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Creates one reading after the single-item check. That check covers only TankID, so
        /// ReadingNumber, ReadingTime and the creator fields are not checked on this path.
        /// </summary>
        public OBTAROApiResult<SinglePhaseOilTankReading> Create(SinglePhaseOilTankReading obj)
        {
            OBTAROApiResult<SinglePhaseOilTankReading> rslt = null;
            SinglePhaseOilTankReading lObj = null;
            ITank_SinglePhaseOilTankReadingDAL lSinglePhaseOilReadingDAL = new SinglePhaseOilTankObjectDAL();
            try
            {
                ValidationDetailedInfo lInInfo = ValidateCreateInput(obj);
                if (lInInfo.Result)
                {
                    lObj = lSinglePhaseOilReadingDAL.Create(obj);
                    rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lObj, 0, 1);
                }
                else
                {
                    rslt = ApiResultHelper.GetResult(false, string.Empty, lInInfo.LErrorMsg, lObj, 0, 0);
                }
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, lObj, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Forwards the request context to the data layer without validation. Its catch passes an
        /// empty message and only the exception.
        /// </summary>
        public OBTAROApiResult<IEnumerable<SinglePhaseOilTankReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<SinglePhaseOilTankReading>> rslt = null;
            IEnumerable<SinglePhaseOilTankReading> lObjs = null;
            ITank_SinglePhaseOilTankReadingDAL lSinglePhaseOilReadingDAL = new SinglePhaseOilTankObjectDAL();
            try
            {
                lObjs = lSinglePhaseOilReadingDAL.GetMany(rctx);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lObjs, 0, 0);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, lObjs, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Same as GetMany, but asks the data layer for all readings with no request context.
        /// </summary>
        public OBTAROApiResult<IEnumerable<SinglePhaseOilTankReading>> GetAll()
        {
            OBTAROApiResult<IEnumerable<SinglePhaseOilTankReading>> rslt = null;
            IEnumerable<SinglePhaseOilTankReading> lObjs = null;
            ITank_SinglePhaseOilTankReadingDAL lSinglePhaseOilReadingDAL = new SinglePhaseOilTankObjectDAL();
            try
            {
                lObjs = lSinglePhaseOilReadingDAL.GetAll();
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lObjs, 0, 0);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, string.Empty, ex, lObjs, 0, 0);
            }
            return rslt;
        }

        /// <summary>
        /// Validate Input to Create method
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(SinglePhaseOilTankReading reqCxt)
        {
            ValidationDetailedInfo lInInfo = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                lInInfo.Result = true;
                List<string> lerrmsg = new List<string>();
                // Only a negative TankID fails this check. A null reading skips it and returns the
                // info as constructed.
                if (reqCxt.TankID < 0)
                {
                    lerrmsg.Add(TordeLio.OBTARO.BL.Properties.Resources.BL_InvalidTankIDTxt);
                }
                if (lerrmsg.Count > 0)
                {
                    lInInfo.Result = false;
                    lInInfo.LErrorMsg = lerrmsg;
                }
            }
            return lInInfo;
        }

        /// <summary>
        /// Bulk check: each reading is tested for a negative TankID, a negative ReadingNumber, a
        /// null ReadingTime, a missing or negative CreatedBy and a null CreatedOn. Each failure
        /// adds its own message suffixed with the zero-based index, so one reading can add up to
        /// five messages, and any message makes Result false.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<SinglePhaseOilTankReading> objs)
        {
            ValidationDetailedInfo lInInfo = new ValidationDetailedInfo();
            if (objs != null)
            {
                lInInfo.Result = true;
                List<string> lerrmsg = new List<string>();
                int lIdx = 0;
                foreach (SinglePhaseOilTankReading lobj in objs)
                {
                    if (lobj.TankID < 0)
                    {
                        lerrmsg.Add(TordeLio.OBTARO.BL.Properties.Resources.BL_InvalidTankIdIdxTxt  + lIdx.ToString());
                    }
                    // Zero passes this test. In the bulk writers, numbers at zero or below have
                    // already been replaced before this check runs.
                    if (lobj.ReadingNumber < 0)
                    {
                        lerrmsg.Add(TordeLio.OBTARO.BL.Properties.Resources.BL_InvalidRdngNumTxt  + lIdx.ToString());
                    }
                    if (lobj.ReadingTime == null)
                    {
                        lerrmsg.Add(TordeLio.OBTARO.BL.Properties.Resources.BL_InvalidRdngTimeTxt  + lIdx.ToString());
                    }
                    // A missing CreatedBy and a negative one both fail, while 0 passes.
                    if (!lobj.CreatedBy.HasValue || lobj.CreatedBy < 0)
                    {
                        lerrmsg.Add(TordeLio.OBTARO.BL.Properties.Resources.BL_InvalidCrByTxt  + lIdx.ToString());
                    }

                    if (lobj.CreatedOn == null)
                    {
                        lerrmsg.Add(TordeLio.OBTARO.BL.Properties.Resources.BL_InvalidCrOnTxt  + lIdx.ToString());
                    }
                    lIdx++;
                }
                if (lerrmsg.Count > 0)
                {
                    lInInfo.Result = false;
                    lInInfo.LErrorMsg = lerrmsg;
                }
            }
            return lInInfo;
        }

        /// <summary>
        /// Looks up the stored version of the given reading through the data layer; a caught
        /// exception gives a failed result with a null value.
        /// </summary>
        public OBTAROApiResult<SinglePhaseOilTankReading> GetEntityFromDB(SinglePhaseOilTankReading obj)
        {
            OBTAROApiResult<SinglePhaseOilTankReading> rslt = null;
            SinglePhaseOilTankReading lObj = null;
            ITank_SinglePhaseOilTankReadingDAL lCmpReadingDAL = new SinglePhaseOilTankObjectDAL();
            try
            {
                lObj = lCmpReadingDAL.GetEntityFromDB(obj);
                rslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, lObj, 0, 1);
            }
            catch (Exception ex)
            {
                rslt = ApiResultHelper.GetResult(false, ex.Message, ex, lObj, 0, 0);
            }
            return rslt;

        }

        /// <summary>
        /// Returns a plain bool: true when the data layer's Delete returns without throwing, false
        /// on any exception, whose details are dropped. Nothing returned by the data-layer call is
        /// read.
        /// </summary>
        public bool Delete(SinglePhaseOilTankReading obj)
        {
            bool rslt = true;
            ITank_SinglePhaseOilTankReadingDAL lSinglePhaseTankReadingDAL = new SinglePhaseOilTankObjectDAL();
            try
            {
                lSinglePhaseTankReadingDAL.Delete(obj);
            }
            catch (Exception)
            {
                rslt = false;
            }
            return rslt;
        }
    }
}
