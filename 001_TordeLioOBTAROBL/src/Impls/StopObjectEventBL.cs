/*
 * Business-layer wrapper for stop object events. Each public method creates its own
 * StopObjectEventDAL, validates its input where a validator exists, calls the data layer and
 * returns an OBTAROApiResult built by ApiResultHelper.GetResult. Creates are checked field by
 * field and reads are checked against the request context's RequestLevel, while Update, DeleteMany
 * and DeleteAll go straight to the data layer. Deleting a single ID is routed through DeleteMany.
 * Exceptions raised inside each try block come back as failed results.
 */
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.BL.Properties;

namespace TordeLio.OBTARO.BL.Impls
{
    public class StopObjectEventBL : IStopObjectEventManagementBL
    {
        /// <summary>
        /// A single event must carry a non-null, non-negative EventID, EventRuleID and
        /// StopObjectID; if any check fails, the message list is returned and nothing is written. A
        /// data-layer exception comes back with its message and the exception.
        /// </summary>
        public OBTAROApiResult<StopObjectEvent> Create(StopObjectEvent obj)
        {
            OBTAROApiResult<StopObjectEvent> result = null;
            StopObjectEvent robj = null;
            IStopObjectEventManagementDAL oDAL = new StopObjectEventDAL();
            try
            {
                ValidationDetailedInfo vInfo = ValidateCreateInput(obj);
                if (vInfo.Result)
                {
                    robj = oDAL.Create(obj);
                    result = ApiResultHelper.GetResult<StopObjectEvent>(true, string.Empty, string.Empty, robj, 0, 1);
                }
                else
                {
                    result = ApiResultHelper.GetResult<StopObjectEvent>(false, string.Empty, vInfo.LErrorMsg, robj, 0, 0);
                }
            }
            catch(Exception ex)
            {
                result = ApiResultHelper.GetResult<StopObjectEvent>(false, ex.Message, ex, robj, 0, 0);
            }
            return result;
        }

        public OBTAROApiResult<IEnumerable<StopObjectEvent>> CreateMany(IEnumerable<StopObjectEvent> objs)
        {
            OBTAROApiResult<IEnumerable<StopObjectEvent>> result = null;
            IEnumerable<StopObjectEvent> robjs = null;
            IStopObjectEventManagementDAL oDAL = new StopObjectEventDAL();
            try
            {
                // A failed batch validation produces a failed result carrying the validation
                // error messages.
                ValidationDetailedInfo vInfo = ValidateCreateInput(objs);
                if (vInfo.Result)
                {
                    robjs = oDAL.CreateMany(objs);
                    result = ApiResultHelper.GetResult<IEnumerable<StopObjectEvent>>(true, string.Empty, string.Empty, robjs, 0, 0);
                }
                else
                {
                    result = ApiResultHelper.GetResult<IEnumerable<StopObjectEvent>>(false, string.Empty, vInfo.LErrorMsg, robjs, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // Unlike Create, the message argument here is empty, and only the exception is
                // passed on.
                result = ApiResultHelper.GetResult<IEnumerable<StopObjectEvent>>(false, string.Empty, ex, robjs, 0, 0);
            }
            return result;
        }
        /// <summary>
        /// Validation runs before the try, so a failed context returns at once with its messages
        /// and never reaches the data layer. Only exceptions thrown inside the try, that is by
        /// oDAL.Get, become a failed result.
        /// </summary>
        public OBTAROApiResult<StopObjectEvent> Get(RequestContext reqCxt)
        {
            OBTAROApiResult<StopObjectEvent> result = null;
            StopObjectEvent robj = null;
            ValidationDetailedInfo vInfo = ValidateInput(reqCxt);
            List<string> LErrors = null;
            IStopObjectEventManagementDAL oDAL = new StopObjectEventDAL();

            if (!vInfo.Result) { LErrors = vInfo.LErrorMsg; result = ApiResultHelper.GetResult<StopObjectEvent>(false, string.Empty, LErrors, robj, 0, 0); return result; }


            try
            {
                robj = oDAL.Get(reqCxt);
                result = ApiResultHelper.GetResult<StopObjectEvent>(true, string.Empty, string.Empty, robj, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<StopObjectEvent>(false, string.Empty, ex, robj, 0, 0);
            }
            return result;
        }
        /// <summary>
        /// The order is the same as in Get: the context check comes first with an early return,
        /// then the data-layer call runs inside the try.
        /// </summary>
        public OBTAROApiResult<IEnumerable<StopObjectEvent>> GetMany(RequestContext reqCxt)
        {
            OBTAROApiResult<IEnumerable<StopObjectEvent>> result = null;
            IEnumerable<StopObjectEvent> robjs = null;
            ValidationDetailedInfo vInfo = ValidateInput(reqCxt);
            List<string> LErrors = null;
            IStopObjectEventManagementDAL oDAL = new StopObjectEventDAL();
            if (!vInfo.Result) { LErrors = vInfo.LErrorMsg; result = ApiResultHelper.GetResult<IEnumerable<StopObjectEvent>>(false, string.Empty, LErrors, robjs, 0, 0); return result; }




            try
            {
                robjs = oDAL.GetMany(reqCxt);
                result = ApiResultHelper.GetResult<IEnumerable<StopObjectEvent>>(true, string.Empty, string.Empty, robjs, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<StopObjectEvent>>(false, string.Empty, ex, robjs, 0, 0);
            }
            return result;
        }
        /// <summary>
        /// Events go to the data layer with no validation; the result holds what it returns, or
        /// null if it throws.
        /// </summary>
        public OBTAROApiResult<IEnumerable<StopObjectEvent>> Update(IEnumerable<StopObjectEvent> objs)
        {
            OBTAROApiResult<IEnumerable<StopObjectEvent>> result = null;
            IEnumerable<StopObjectEvent> robjs = null;
            IStopObjectEventManagementDAL oDAL = new StopObjectEventDAL();
            try
            {
                robjs = oDAL.Update(objs);
                result = ApiResultHelper.GetResult<IEnumerable<StopObjectEvent>>(true, string.Empty, string.Empty, robjs, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<IEnumerable<StopObjectEvent>>(false, string.Empty, ex, robjs, 0, 0);
            }
            return result;
        }
        /// <summary>
        /// A negative ID is refused before any data-layer work with a failed result whose value is
        /// -1; zero and above go on to DeleteMany.
        /// </summary>
        public OBTAROApiResult<int> Delete(int obj)
        {
            OBTAROApiResult<int> result = null;
            OBTAROApiResult<int> rDel = null;
            IList<int> rtIDs = null;
            if (obj < 0) { result = ApiResultHelper.GetResult<int>(false, string.Empty, string.Empty, -1, 0, 0); return result; }
            try
            {
                rtIDs = new List<int>();
                rtIDs.Add(obj);
                // Single delete is a one-element DeleteMany; an error from the data layer arrives
                // as a failed rDel, which is returned as it is.
                rDel = this.DeleteMany(rtIDs);
                result = rDel;
            }
            catch (Exception ex)
            {
                // rDel is assigned only when DeleteMany returns, so an exception leaves it null
                // and the value falls back to -1.
                result = ApiResultHelper.GetResult<int>(false, string.Empty, ex, rDel != null ? rDel.Result : -1, 0, 0);
            }
            return result;
        }
        /// <summary>
        /// rdel starts at -1, so a failed result reports -1 when the data layer throws before
        /// returning. Otherwise it holds the int that oDAL.Delete returns.
        /// </summary>
        public OBTAROApiResult<int> DeleteMany(IEnumerable<int> objs)
        {
            OBTAROApiResult<int> result = null;
            IStopObjectEventManagementDAL oDAL = new StopObjectEventDAL();
            int rdel = -1;
            try
            {
                rdel = oDAL.Delete(objs);
                result = ApiResultHelper.GetResult<int>(true, string.Empty, string.Empty, rdel, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<int>(false, string.Empty, ex, rdel, 0, 0);
            }
            return result;
        }
        /// <summary>
        /// Unlike Get and GetMany, no context check is made here. The data layer's bool is
        /// returned, or false when it throws.
        /// </summary>
        public OBTAROApiResult<bool> DeleteAll(RequestContext reqCxt)
        {
            OBTAROApiResult<bool> result = null;
            IStopObjectEventManagementDAL oDAL = new StopObjectEventDAL();
            bool b = false;
            try
            {
                b = oDAL.DeleteAll(reqCxt);
                result = ApiResultHelper.GetResult<bool>(true, string.Empty, string.Empty, b, 0, 0);
            }
            catch (Exception ex)
            {
                result = ApiResultHelper.GetResult<bool>(false, string.Empty, ex, b, 0, 0);
            }
            return result;
        }

        #region Validation

        /// <summary>
        /// Which ID must be present depends on RequestLevel: Route and Sync need RouteID, Stop
        /// needs StopID, All needs none, and any other value, null included, needs StopObjectID. An
        /// ID counts as valid when it has a value of zero or more. Example: "Stop" with StopID 7
        /// passes even with no RouteID, while "Event" with no StopObjectID fails.
        /// </summary>
        private ValidationDetailedInfo ValidateInput(RequestContext reqCxt)
        {
            ValidationDetailedInfo vInfo = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                vInfo.Result = true;
                List<string> LErrMsgs = new List<string>();
                // The checks form an else-if chain, so a context yields at most one message.
                // String == is case-sensitive, so "route" falls through to the StopObjectID
                // branch.
                if (reqCxt.RequestLevel == "Route" && (!(reqCxt.RouteID != null) || (reqCxt.RouteID < 0))) { LErrMsgs.Add(Resources.BL_InvalidRouteIDCtxTxt); }
                else if (reqCxt.RequestLevel == "Stop" && (!(reqCxt.StopID != null) || (reqCxt.StopID < 0))) { LErrMsgs.Add(Resources.BL_InvalidStpIDCtxTxt); }
                else if (reqCxt.RequestLevel == "Sync" && (!(reqCxt.RouteID != null) || (reqCxt.RouteID < 0))) { LErrMsgs.Add(Resources.BL_InvalidRouteIDCtxTxt); }
                else if (reqCxt.RequestLevel != "All" && reqCxt.RequestLevel != "Route" && reqCxt.RequestLevel != "Stop" && reqCxt.RequestLevel != "Sync" && (!(reqCxt.StopObjectID != null) || (reqCxt.StopObjectID < 0))) { LErrMsgs.Add("Invalid/Missing StopObject ID in cotext"); }
                if (LErrMsgs.Count > 0) { vInfo.Result = false; vInfo.LErrorMsg = LErrMsgs; }
            }
            return vInfo;
        }
        /// <summary>
        /// Each of the three IDs fails when it is null or negative, so zero is accepted. Messages
        /// accumulate, and for a null event no field is checked.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(StopObjectEvent obj)
        {
            ValidationDetailedInfo vInfo = new ValidationDetailedInfo();
            if (obj != null)
            {
                vInfo.Result = true;
                List<string> LErrMsgs = new List<string>();
                if ((!(obj.EventID != null) || (obj.EventID < 0))) { LErrMsgs.Add(Resources.BL_InvalidEventIdTxt); }

                if (((obj.EventRuleID != null && (obj.EventRuleID < 0)) || (!(obj.EventRuleID != null)))) { LErrMsgs.Add(Resources.BL_InvalidEventRuleIdTxt); }

                if ((((obj.StopObjectID != null && (obj.StopObjectID < 0)) || (!(obj.StopObjectID != null))))) { LErrMsgs.Add(Resources.BL_InvalidStpObjIdTxt); }

                if (LErrMsgs.Count > 0) { vInfo.Result = false; vInfo.LErrorMsg = LErrMsgs; }
            }
            return vInfo;
        }

        /// <summary>
        /// The batch validator applies the same three checks to every event, and each message ends
        /// with the event's zero-based position. Every event is checked even after an earlier one
        /// fails. Example: two events where the first lacks EventRuleID give one message ending in
        /// 0.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<StopObjectEvent> objs)
        {
            ValidationDetailedInfo vInfo = new ValidationDetailedInfo();
            if (objs != null)
            {
                vInfo.Result = true;
                List<string> LErrMsgs = new List<string>();
                int i = 0;
                foreach (StopObjectEvent obj in objs)
                {
                    if ((!(obj.EventID != null) || (obj.EventID < 0))) { LErrMsgs.Add(Resources.BL_InvalidEventIdxIdTxt + i.ToString()); }

                    if (((obj.EventRuleID != null && (obj.EventRuleID < 0)) || (!(obj.EventRuleID != null)))) { LErrMsgs.Add(Resources.BL_InvalidEventRuleIdxIdTxt + i.ToString()); }

                    if ((((obj.StopObjectID != null && (obj.StopObjectID < 0)) || (!(obj.StopObjectID != null))))) { LErrMsgs.Add(Resources.BL_InvalidStpObjIdIdxTxt + i.ToString()); }

                    i = i + 1;


                }
                if (LErrMsgs.Count > 0) { vInfo.Result = false; vInfo.LErrorMsg = LErrMsgs; }
            }
            return vInfo;
        }

        #endregion
    }
}
