/*
 * Takes downtime events from callers, fills in missing event codes for batches, and checks each
 * event's well id, event id, code and start date. Valid input goes to a DownTimeEventDAL that each
 * method creates for itself. Every public method catches all exceptions and turns each outcome
 * into an OBTAROApiResult through ApiResultHelper, so callers check the result instead of
 * catching. Validation failures carry a list of messages, while exceptions carry the exception
 * object. Create and CreateMany share ValidateCreateInput, and the read and delete methods skip
 * validation.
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
    /// Business layer for well downtime events: validates input, numbers events that have no code,
    /// and wraps every outcome in an OBTAROApiResult instead of letting exceptions reach the caller.
    /// </summary>
    public class DownTimeEventBL : IWell_DownTimeEventBL
    {
        /// <summary>
        /// Numbers, validates and stores a batch. If any event fails a check, nothing reaches the
        /// DAL and the result lists every error found.
        /// </summary>
        public OBTAROApiResult<IEnumerable<DownTimeEvent>> CreateMany(IEnumerable<DownTimeEvent> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            OBTAROApiResult<IEnumerable<DownTimeEvent>> objtRet = null;
            IEnumerable<DownTimeEvent> objRet = null;
            IWell_DownTimeEventDAL objDAL = new DownTimeEventDAL();
            try
            {
                // Codes are filled by 1-based position in the batch. The counter advances for
                // every event, kept or replaced, and does not look at codes already present, so
                // {3, 0, 0} becomes {3, 2, 3}. The events are changed in place.
                int rdngSeqNumber = 1; List<DownTimeEvent> lstMechTankMsrmntUpdtd = new List<DownTimeEvent>();
                //Set ID with Auto Generated SerialNo column
                if (objs.Where(x => x.DownTimeEventCode <= 0).ToList().Count > 0)
                {
                    foreach (var objToadd in objs)
                    {
                        if (objToadd.DownTimeEventCode <= 0 || objToadd.DownTimeEventCode == null) { objToadd.DownTimeEventCode = rdngSeqNumber; }
                        lstMechTankMsrmntUpdtd.Add(objToadd);
                        rdngSeqNumber++;
                    }
                    objs = lstMechTankMsrmntUpdtd.AsEnumerable();
                }
                ValidationDetailedInfo validateObjs = ValidateCreateInput(objs);
                if (validateObjs.Result)
                {
                    // The DAL always receives false as its sync flag here, whatever isFromSync
                    // holds.
                    objRet = objDAL.CreateMany(objs, isFromRestore, false);

                    objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 1);
                }
                else
                {
                    objtRet = ApiResultHelper.GetResult<IEnumerable<DownTimeEvent>>(false, string.Empty, validateObjs.LErrorMsg, objRet, 0, 0);
                }
            }
            catch (Exception e)
            {
                // A null objs throws ArgumentNullException at the Where call and ends here as a
                // failed result carrying the exception's message.
                objtRet = ApiResultHelper.GetResult<IEnumerable<DownTimeEvent>>(false, e.Message, e, objRet, 0, 0);
            }
            return objtRet;
        }
        public OBTAROApiResult<DownTimeEvent> Create(DownTimeEvent obj)
        {
            OBTAROApiResult<DownTimeEvent> objtRet = null;
            DownTimeEvent objRet = null;
            IWell_DownTimeEventDAL objDAL = new DownTimeEventDAL();
            try
            {
                // A single event is validated as a one-item list, so its messages end with index
                // 0. No code is filled in here, so a missing code fails.
                ValidationDetailedInfo validateObjs = ValidateCreateInput(new List<DownTimeEvent>() { obj });
                if (validateObjs.Result)
                {
                    objRet = objDAL.Create(obj);

                    objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 1);
                }
                else
                {
                    objtRet = ApiResultHelper.GetResult<DownTimeEvent>(false, string.Empty, validateObjs.LErrorMsg, objRet, 0, 0);
                }
            }
            catch (Exception e)
            {
                objtRet = ApiResultHelper.GetResult<DownTimeEvent>(false, e.Message, e, objRet, 0, 0);
            }
            return objtRet;
        }

        public OBTAROApiResult<DownTimeEvent> GetEntityFromDB(DownTimeEvent obj)
        {
            OBTAROApiResult<DownTimeEvent> objtRet = null;
            DownTimeEvent objRet = null;
            IWell_DownTimeEventDAL objDAL = new DownTimeEventDAL();
            try
            {
                objRet = objDAL.GetEntityFromDB(obj);

                objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 1);
            }
            catch (Exception e)
            {
                objtRet = ApiResultHelper.GetResult<DownTimeEvent>(false, e.Message, e, objRet, 0, 0);
            }
            return objtRet;
        }

        public OBTAROApiResult<int> Delete(DownTimeEvent obj)
        {
            OBTAROApiResult<int> objtRet = null;
            int objRet = 0;
            IWell_DownTimeEventDAL objDAL = new DownTimeEventDAL();
            try
            {
                // If this throws, the failed result carries 0 as its data.
                objRet = objDAL.Delete(obj);

                objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 1);
            }
            catch (Exception e)
            {
                objtRet = ApiResultHelper.GetResult<int>(false, e.Message, e, objRet, 0, 0);
            }
            return objtRet;
        }


        public OBTAROApiResult<IEnumerable<DownTimeEvent>> GetMany(RequestContext rqctx)
        {
            OBTAROApiResult<IEnumerable<DownTimeEvent>> objtRet = null;
            IEnumerable<DownTimeEvent> objRet = null;
            IWell_DownTimeEventDAL objDAL = new DownTimeEventDAL();

            try
            {
                objRet = objDAL.GetMany(rqctx);

                objtRet = ApiResultHelper.GetResult(true, string.Empty, string.Empty, objRet, 0, 0);
            }
            catch (Exception e)
            {
                // Unlike the other methods, a failed read passes an empty message string next to
                // the exception.
                objtRet = ApiResultHelper.GetResult<IEnumerable<DownTimeEvent>>(false, string.Empty, e, objRet, 0, 0);
            }

            return objtRet;
        }

        /// <summary>
        /// Collects one message per failed check, each followed by the event's zero-based index, so
        /// one event can add up to three messages. A null sequence skips all checks and returns the
        /// object as newly constructed.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<DownTimeEvent> objs)
        {
            ValidationDetailedInfo validateObj = new ValidationDetailedInfo();
            if (objs != null)
            {
                validateObj.Result = true;
                List<string> errorMsgList = new List<string>();
                int index = 0;
                foreach (var obj in objs)
                {
                    // WellID and DownTimeEventID share one message: either one missing or negative
                    // reports the well id text. Zero passes.
                    if (!obj.WellID.HasValue || (obj.WellID < 0) || !obj.DownTimeEventID.HasValue || (obj.DownTimeEventID < 0)) { errorMsgList.Add(Resources.BL_InvalidWellIdAtIdxTxt + index.ToString()); }
                    // Zero passes here, so a code is rejected only when it is missing or negative.
                    if (!obj.DownTimeEventCode.HasValue || (obj.DownTimeEventCode < 0)) { errorMsgList.Add(Resources.BL_InvalidDTEventIdxTxt + index.ToString()); }
                    if (!obj.DownTimeStartDate.HasValue) { errorMsgList.Add(Resources.BL_InvalidDTStartDateIdxTxt + index.ToString()); }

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
    }
}
