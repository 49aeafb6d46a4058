/*
 * Business-layer wrapper for single-phase water tank readings. Each public method builds its own
 * SinglePhaseWaterTankObjectDAL, checks its input where it has a validator, calls the matching
 * data-layer method and packs the outcome into an OBTAROApiResult through
 * ApiResultHelper.GetResult. The batch create and update paths first give a reading number to
 * every reading that has none (zero or negative). They then run the batch validator and reach the
 * data layer only if it passes. Exceptions are caught and returned as failed results rather than
 * thrown, except in Delete, which reports only true or false.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Utils;
using System.Linq;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.BL.Properties;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Requests;


namespace TordeLio.OBTARO.BL.Impls
{
    public class SinglePhaseWaterTankObjectBL : ITank_SinglePhaseWaterTankReadingBL
    {
        /// <summary>
        /// The bool result is true only when the batch passes validation and the data-layer update
        /// does not throw. A validation failure carries the message list, and an exception carries
        /// the exception with its message. A null objs throws at the Where call, so it ends in the
        /// catch as a failed result.
        /// </summary>
        public OBTAROApiResult<bool> UpdateMany(IEnumerable<SinglePhaseWaterTankReading> objs)
        {
            OBTAROApiResult<bool> result = null;            
            ITank_SinglePhaseWaterTankReadingDAL oDAL = new SinglePhaseWaterTankObjectDAL();
            try
            {
                // i walks positions from 1 and moves on once per reading, whether or not that
                // reading needed a number. Example: numbers [0, 2, 0] become [1, 2, 3], and [5, 0]
                // become [5, 2]. When a taken number blocks a position, [0, 1] becomes [2, 1].
                int i = 1;
                List<SinglePhaseWaterTankReading> fullList = new List<SinglePhaseWaterTankReading>();
                // Renumbering runs only if at least one reading has a number of zero or less;
                // otherwise objs goes on untouched.
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {                    
                    foreach (SinglePhaseWaterTankReading o in objs)
                    {
                        if (o.ReadingNumber <= 0)
                        {
                            // Existing positive numbers are left alone; a position number held
                            // by another reading is skipped.
                            while (objs.Any(x => x.ReadingNumber == i)) i++;
                            // Because i only grows, a number handed out here is never handed out
                            // again within this loop.
                            o.ReadingNumber = i;
                        }
                        fullList.Add(o);
                        i = i + 1;
                    }
                    // fullList holds the same readings in their original order, and objs is
                    // pointed at it so validation and the data layer get a materialized list.
                    objs = fullList.AsEnumerable();
                }

                // The batch validator checks more than the single-reading one used by Create: tank
                // ID, reading number, reading time, creator and creation time.
                ValidationDetailedInfo vInfo = this.ValidateCreateInput(objs);
                if (vInfo.Result)
                {
                    oDAL.UpdateMany(objs);
                    result = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, true, 0, 1);
                }
                else
                {
                    // Nothing is written on this path; the result carries the validator's message
                    // list.
                    result = ApiResultHelper.GetResult<bool>(false, string.Empty, vInfo.LErrorMsg, false, 0, 0);
                }
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<bool>(false, ex.Message, ex, false, 0, 0);
            }
            return result;
        }

        /// <summary>
        /// This uses the same numbering and validation as UpdateMany, then passes both flags
        /// unchanged to the data layer's CreateMany. rObjs, and so the result's value, stays null
        /// when validation fails or an exception is thrown.
        /// </summary>
        public OBTAROApiResult<IEnumerable<SinglePhaseWaterTankReading>> CreateMany(IEnumerable<SinglePhaseWaterTankReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<SinglePhaseWaterTankReading>> result = null;
            IEnumerable<SinglePhaseWaterTankReading> rObjs = null;
            ITank_SinglePhaseWaterTankReadingDAL oDAL = new SinglePhaseWaterTankObjectDAL();
            try
            {
                int i = 1;
                List<SinglePhaseWaterTankReading> fullList = new List<SinglePhaseWaterTankReading>();
                if (objs.Where(x => x.ReadingNumber <= 0).ToList().Count > 0)
                {
                    foreach (SinglePhaseWaterTankReading o in objs)
                    {
                        if (o.ReadingNumber <= 0)
                        {
                            while (objs.Any(x => x.ReadingNumber == i)) i++;
                            o.ReadingNumber = i;
                        }
                        fullList.Add(o);
                        i = i + 1;
                    }
                    objs = fullList.AsEnumerable();
                }

                ValidationDetailedInfo vInfo = this.ValidateCreateInput(objs);
                if (vInfo.Result)
                {
                    rObjs = oDAL.CreateMany(objs, isFromRestore, isFromSync);
                    result = ApiResultHelper.GetResult<IEnumerable<SinglePhaseWaterTankReading>>(true, string.Empty, string.Empty, rObjs, 0, 1);
                }
                else
                {
                    result = ApiResultHelper.GetResult<IEnumerable<SinglePhaseWaterTankReading>>(false, string.Empty, vInfo.LErrorMsg, rObjs, 0, 0);
                }
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<SinglePhaseWaterTankReading>>(false, ex.Message, ex, rObjs, 0, 0);
            }
            return result;
        }

        /// <summary>
        /// Single readings are not renumbered, and validation here checks only that TankID is not
        /// negative.
        /// </summary>
        public OBTAROApiResult<SinglePhaseWaterTankReading> Create(SinglePhaseWaterTankReading obj)
        {
            OBTAROApiResult<SinglePhaseWaterTankReading> result = null;
            SinglePhaseWaterTankReading robj = null;
            ITank_SinglePhaseWaterTankReadingDAL oDAL = new SinglePhaseWaterTankObjectDAL();
            try
            {
                ValidationDetailedInfo vInfo = this.ValidateCreateInput(obj);
                if (vInfo.Result)
                {
                    robj = oDAL.Create(obj);
                    result = ApiResultHelper.GetResult<SinglePhaseWaterTankReading>(true, string.Empty, string.Empty, robj, 0, 1);
                }
                else
                {
                    result = ApiResultHelper.GetResult<SinglePhaseWaterTankReading>(false, string.Empty, vInfo.LErrorMsg, robj, 0, 0);
                }
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<SinglePhaseWaterTankReading>(false, ex.Message, ex, robj, 0, 0);
            }
            return result;
        }

        public OBTAROApiResult<IEnumerable<SinglePhaseWaterTankReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<SinglePhaseWaterTankReading>> result = null;
            IEnumerable<SinglePhaseWaterTankReading> robjs = null;
            ITank_SinglePhaseWaterTankReadingDAL oDAL = new SinglePhaseWaterTankObjectDAL();
            try
            {
                robjs = oDAL.GetMany(rctx);
                result = ApiResultHelper.GetResult<IEnumerable<SinglePhaseWaterTankReading>>(true, string.Empty, string.Empty, robjs, 0, 0);
            }
            catch (Exception ex)
            {
                // Unlike the create and update paths, a read failure passes an empty message and
                // only the exception to GetResult.
                result = ApiResultHelper.GetResult<IEnumerable<SinglePhaseWaterTankReading>>(false, string.Empty, ex, robjs, 0, 0);
            }
            return result;
        }

        public OBTAROApiResult<IEnumerable<SinglePhaseWaterTankReading>> GetAll()
        {
            OBTAROApiResult<IEnumerable<SinglePhaseWaterTankReading>> result = null;
            IEnumerable<SinglePhaseWaterTankReading> robjs = null;
            ITank_SinglePhaseWaterTankReadingDAL oDAL = new SinglePhaseWaterTankObjectDAL();
            try
            {
                robjs = oDAL.GetAll();
                result = ApiResultHelper.GetResult<IEnumerable<SinglePhaseWaterTankReading>>(true, string.Empty, string.Empty, robjs, 0, 0);
            }
            catch (Exception ex)
            {
                // Same as GetMany: an empty message and the exception, with robjs still null.
                result = ApiResultHelper.GetResult<IEnumerable<SinglePhaseWaterTankReading>>(false, string.Empty, ex, robjs, 0, 0);
            }
            return result;
        }

        #region validation

        /// <summary>
        /// Single-reading validator: it collects messages instead of stopping at the first one, and
        /// sets Result to false only if a message was added. For a null reading no field is
        /// checked, and Result is left as a new ValidationDetailedInfo has it.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(SinglePhaseWaterTankReading reqCxt)
        {
            ValidationDetailedInfo vInfo = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                vInfo.Result = true;

                List<string> LErrMsgs = new List<string>();

                if ((reqCxt.TankID < 0))
                { LErrMsgs.Add(Resources.BL_InvalidTankIDTxt); }


                if (LErrMsgs.Count > 0) { vInfo.Result = false; vInfo.LErrorMsg = LErrMsgs; }
            }
            return vInfo;
        }

        /// <summary>
        /// Batch validator: every reading is checked, and each failed check adds a message suffixed
        /// with the reading's zero-based index. Example: three readings where the second has no
        /// CreatedOn give a message ending in 1. All messages come back together.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<SinglePhaseWaterTankReading> objs)
        {
            ValidationDetailedInfo vInfo = new ValidationDetailedInfo();
            if (objs != null)
            {
                vInfo.Result = true;

                List<string> LErrMsgs = new List<string>();

                int i = 0;
                foreach (SinglePhaseWaterTankReading reqCxt in objs)
                {
                    if ((reqCxt.TankID < 0))
                    { LErrMsgs.Add(Resources.BL_InvalidTankIdIdxTxt + i.ToString()); }

                    if ((reqCxt.ReadingNumber < 0)) { LErrMsgs.Add(Resources.BL_InvalidRdngNumTxt + i.ToString()); }

                    if ((reqCxt.ReadingTime == null)) { LErrMsgs.Add(Resources.BL_InvalidRdngTimeTxt + i.ToString()); }

                    // CreatedBy fails when it has no value or is negative; zero passes.
                    if ((!(reqCxt.CreatedBy != null) || (reqCxt.CreatedBy < 0))) { LErrMsgs.Add(Resources.BL_InvalidCrByTxt + i.ToString()); }

                    if ((!(reqCxt.CreatedOn != null))) { LErrMsgs.Add(Resources.BL_InvalidCrOnTxt + i.ToString()); }

                    i = i + 1;

                }


                if (LErrMsgs.Count > 0) { vInfo.Result = false; vInfo.LErrorMsg = LErrMsgs; }
            }
            return vInfo;
        }
        #endregion

        /// <summary>
        /// The reading goes to the data layer's GetEntityFromDB with no validation, and whatever
        /// comes back is wrapped as a success.
        /// </summary>
        public OBTAROApiResult<SinglePhaseWaterTankReading> GetEntityFromDB(SinglePhaseWaterTankReading obj)
        {
            OBTAROApiResult<SinglePhaseWaterTankReading> result = null;
            SinglePhaseWaterTankReading robj = null;
            ITank_SinglePhaseWaterTankReadingDAL oDAL = new SinglePhaseWaterTankObjectDAL();
            try
            {
                robj = oDAL.GetEntityFromDB(obj);
                result = ApiResultHelper.GetResult<SinglePhaseWaterTankReading>(true, string.Empty, string.Empty, robj, 0, 1);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<SinglePhaseWaterTankReading>(false, ex.Message, ex, robj, 0, 0);
            }
            return result;
        }
        /// <summary>
        /// This reports only whether the data-layer delete threw; any exception gives false and its
        /// details are dropped.
        /// </summary>
        public bool Delete(SinglePhaseWaterTankReading obj)
        {
            ITank_SinglePhaseWaterTankReadingDAL oDAL = new SinglePhaseWaterTankObjectDAL();
            try
            {
                oDAL.Delete(obj);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

       
    }
}
