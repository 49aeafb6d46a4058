/*
 * Business-layer operations for StopObject records. Each public method builds a fresh
 * StopObjectDAL, may check its input with one of the private validators, calls the matching DAL
 * method, and wraps the outcome in an OBTAROApiResult through ApiResultHelper.GetResult. That
 * outcome is the data, the validation messages or the caught exception. No state is kept between
 * calls, so the methods can be called in any order. Create and CreateMany validate the objects,
 * and GetStopObject and GetStopObjects validate the RequestContext. The update, delete and
 * lookup-by-id methods hand their input straight to the DAL, and Delete funnels a single id into
 * DeleteMany so both deletion paths share one DAL call.
 */
using System;
using System.Collections.Generic;

using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.BL.Properties;

namespace TordeLio.OBTARO.BL.Impls
{
#region BL Classes

    /// <summary>
    /// StopObject BL Class
    /// </summary>
    public class StopObjectBL : IStopObjectManagementBL
    {
        /// <summary>
        /// Creates  StopObject
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public OBTAROApiResult<StopObject> Create(StopObject obj)
        {
            // Every branch below assigns ret, so this null is never what the method returns.
            OBTAROApiResult<StopObject> ret = null;

            StopObject lstopdObj = null;
            IStopObjectManagementDAL ldaStopObject = new StopObjectDAL();

            try
            {
                // Validation runs inside the try, so an exception thrown while checking would also
                // come back as a failed result instead of escaping.
                ValidationDetailedInfo validation = ValidateCreateInput(obj);

                // A null obj leaves validation.Result at whatever ValidationDetailedInfo starts
                // with, because ValidateCreateInput only sets it when obj is not null.
                if (validation.Result == true)
                {
                    lstopdObj = ldaStopObject.Create(obj);
                    ret = ApiResultHelper.GetResult<StopObject>(true, string.Empty, string.Empty, lstopdObj, 0, 1);
                }
                else
                {
                    // On a failed check the list of validation messages takes the place of an
                    // exception, and the data stays null because the DAL was never called.
                    ret = ApiResultHelper.GetResult<StopObject>(false, string.Empty, validation.LErrorMsg, lstopdObj, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other catch blocks in this class, this one also passes ex.Message as
                // the second argument.
                ret = ApiResultHelper.GetResult<StopObject>(false, ex.Message, ex, lstopdObj, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Creates Many StopObjects
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<StopObject>> CreateMany(IEnumerable<StopObject> objs)
        {
            OBTAROApiResult<IEnumerable<StopObject>> ret = null;

            IEnumerable<StopObject> lstopdObj = null;

            IStopObjectManagementDAL ldaStopObject = new StopObjectDAL();

            try
            {
                // This picks the IEnumerable overload, which checks every item and names each bad
                // one by its position.
                ValidationDetailedInfo validation = ValidateCreateInput(objs);

                if (validation.Result == true)
                {
                    // The DAL receives the whole collection only when no item failed, so a single
                    // bad item blocks the entire batch.
                    lstopdObj = ldaStopObject.CreateMany(objs);
                    ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(true, string.Empty, string.Empty, lstopdObj, 0, 1);
                }
                else
                {
                    ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(false, string.Empty, validation.LErrorMsg, lstopdObj, 0, 0);
                }
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(false, string.Empty, ex, lstopdObj, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Gets the StopObject
        /// </summary>
        /// <param name="reqCxt"></param>
        /// <returns></returns>
        public OBTAROApiResult<StopObject> GetStopObject(RequestContext reqCxt)
        {
            OBTAROApiResult<StopObject> ret = null;

            StopObject lstopdObj = null;

            // Validation runs before the try and before any DAL call. A failed check returns
            // early, so the DAL never sees a request whose stop id was rejected.
            ValidationDetailedInfo validation = ValidateInput(reqCxt);
            List<string> lstr = null;

            IStopObjectManagementDAL ldaStopObject = new StopObjectDAL();

            if (validation.Result == false)
            {
                lstr = validation.LErrorMsg;
                ret = ApiResultHelper.GetResult<StopObject>(false, string.Empty, lstr, lstopdObj, 0, 0);
                return ret;
            }

            try
            {
                // Whatever the DAL returns, null included, is reported as success; only an
                // exception produces a failed result.
                lstopdObj = ldaStopObject.GetStopObject(reqCxt);
                ret = ApiResultHelper.GetResult<StopObject>(true, string.Empty, string.Empty, lstopdObj, 0, 0);
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<StopObject>(false, string.Empty, ex, lstopdObj, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Gets All StopObjects
        /// </summary>
        /// <param name="reqCxt"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<StopObject>> GetStopObjects(RequestContext reqCxt)
        {
            OBTAROApiResult<IEnumerable<StopObject>> ret = null;

            IEnumerable<StopObject> lstopdObj = null;

            ValidationDetailedInfo validation = ValidateInput(reqCxt);
            List<string> lstr = null;

            IStopObjectManagementDAL ldaStopObject = new StopObjectDAL();

            if (validation.Result == false)
            {
                lstr = validation.LErrorMsg;
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(false, string.Empty, lstr, lstopdObj, 0, 0);
                return ret;
            }

            try
            {
                // Same flow as GetStopObject, except that the DAL hands back a collection.
                lstopdObj = ldaStopObject.GetStopObjects(reqCxt);
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(true, string.Empty, string.Empty, lstopdObj, 0, 0);
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(false, string.Empty, ex, lstopdObj, 0, 0);
            }

            return ret;
        }


        /// <summary>
        /// Updates Many StopObjects
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<StopObject>> Update(IEnumerable<StopObject> objs)
        {
            OBTAROApiResult<IEnumerable<StopObject>> ret = null;

            IEnumerable<StopObject> lstopdObj = null;

            IStopObjectManagementDAL ldaStopObject = new StopObjectDAL();

            try
            {
                // No validation happens here: the collection goes to the DAL as given, and any
                // exception it raises becomes a failed result.
                lstopdObj = ldaStopObject.Update(objs);
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(true, string.Empty, string.Empty, lstopdObj, 0, 0);
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(false, string.Empty, ex, lstopdObj, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Updates Many StopObjects Partial
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<StopObject>> UpdatePartial(IEnumerable<StopObject> objs)
        {
            OBTAROApiResult<IEnumerable<StopObject>> ret = null;

            IEnumerable<StopObject> lstopdObj = null;

            IStopObjectManagementDAL ldaStopObject = new StopObjectDAL();

            try
            {
                // Same flow as Update, but through the DAL's partial update.
                lstopdObj = ldaStopObject.UpdatePartial(objs);
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(true, string.Empty, string.Empty, lstopdObj, 0, 0);
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(false, string.Empty, ex, lstopdObj, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Deletes the StopObject based on id
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public OBTAROApiResult<int> Delete(int obj)
        {
            OBTAROApiResult<int> ret = null;

            OBTAROApiResult<int> lstopdObj = null;

            IList<int> lids = null;

            // Negative ids are rejected without touching the DAL, and the result carries -1 as its
            // data; zero passes. For example, Delete(-3) fails with -1, while Delete(5) becomes
            // DeleteMany of [5].
            if(obj < 0)
            {
                ret = ApiResultHelper.GetResult<int>(false, string.Empty, string.Empty, -1, 0, 0);
                return ret;
            }

            try
            {
                // The single id is wrapped in a one-element list so that deletion goes through the
                // same DAL call that DeleteMany uses.
                lids = new List<int>();
                lids.Add(obj);

                lstopdObj = DeleteMany(lids);
                // The result of DeleteMany is returned as it is, so its success flag, error and
                // number all reach the caller.
                ret = lstopdObj;
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<int>(false, string.Empty, ex, lstopdObj.Result, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Deletes Many StopObjects based on id
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public OBTAROApiResult<int> DeleteMany(IEnumerable<int> objs)
        {
            OBTAROApiResult<int> ret = null;

            IStopObjectManagementDAL ldaStopObject = new StopObjectDAL();

            // Starts at -1 so that, if the DAL throws before returning, the failed result still
            // reports -1 as its data.
            int lintRes = -1;

            try
            {
                // The DAL's integer return is passed through unchanged as the result's data.
                lintRes = ldaStopObject.Delete(objs);

                ret = ApiResultHelper.GetResult<int>(true, string.Empty, string.Empty, lintRes, 0, 0);
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<int>(false, string.Empty, ex, lintRes, 0, 0);
            }

            return ret;
        }

        #region Validate/VerifySentinfo

        /// <summary>
        /// Validates the Create Input
        /// </summary>
        /// <param name="reqCxt"></param>
        /// <returns></returns>
        private ValidationDetailedInfo ValidateCreateInput(StopObject reqCxt)
        {
            ValidationDetailedInfo ret = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                // Result starts true and is flipped to false below only when at least one message
                // was collected, so every check runs and all problems are reported together.
                ret.Result = true;

                #region int values -1 DB error

                List<string> lstr = new List<string>();

                // Both tests are kept because a lifted comparison such as null < 0 is false, so a
                // null id would otherwise pass. For example, StopID -1 together with StopObjectID
                // null yields two messages.
                if (reqCxt.StopID == null || reqCxt.StopID < 0)
                {
                    lstr.Add(Resources.BL_InvalidStopIdTxt);
                }
                if (reqCxt.StopObjectID == null || reqCxt.StopObjectID < 0)
                {
                    lstr.Add(Resources.BL_InvalidStpObjIdTxt);
                }

                if (lstr.Count > 0)
                {
                    ret.Result = false;
                    ret.LErrorMsg = lstr;
                }

                #endregion
            }
            return ret;
        }

        /// <summary>
        /// Validates the Create Input
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<StopObject> objs)
        {
            ValidationDetailedInfo ret = new ValidationDetailedInfo();

            if (objs != null)
            {
                ret.Result = true;

                #region int values -1 DB error

                // Messages are gathered across all items before the decision is made, so the
                // caller sees every bad position at once.
                List<string> lstr = new List<string>();

                int lintIdx = 0;

                foreach (StopObject lstop in objs)
                {
                    // Each failing item adds one message with its zero-based position appended to
                    // the resource text. The index advances for every item, valid or not, so a
                    // failing third item adds the text followed by 2.
                    if (lstop.StopObjectID == null || lstop.StopObjectID < 0 || lstop.StopID < 0 || lstop.StopID == null)
                    {
                        lstr.Add(Resources.BL_InvalidRtStpAtIdxTxt + lintIdx.ToString());
                    }

                    lintIdx += 1;
                }

                if (lstr.Count > 0)
                {
                    ret.Result = false;
                    ret.LErrorMsg = lstr;
                }

                #endregion
            }
            return ret;
        }

        /// <summary>
        /// Validates Reqeust Context
        /// </summary>
        /// <param name="reqCxt"></param>
        /// <returns></returns>
        private ValidationDetailedInfo ValidateInput(RequestContext reqCxt)
        {

            ValidationDetailedInfo ret = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                ret.Result = true;

                #region int values -1 DB error

                List<string> lstr = new List<string>();

                // Only a RequestLevel of exactly "All" (case-sensitive) skips the stop id check;
                // null or any other value requires a present, non-negative StopID.
                if (reqCxt.RequestLevel == null || reqCxt.RequestLevel != "All")
                {
                    if (reqCxt.StopID == null || reqCxt.StopID < 0)
                    {
                        lstr.Add(Resources.BL_InvalidStopIdTxt);
                    }
                }

                #endregion

                if (lstr.Count > 0)
                {
                    ret.Result = false;
                    ret.LErrorMsg = lstr;
                }
            }
            return ret;
        }

        #endregion


        /// <summary>
        /// Gets the StopObjects by stopObject Id
        /// </summary>
        /// <param name="rctx"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<StopObject>> GetStopObjByID(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<StopObject>> ret = null;

            IEnumerable<StopObject> lstopObjs = null;

            IStopObjectManagementDAL ldaStopObject = new StopObjectDAL();

            try
            {
                // There is no input validation here: the RequestContext goes straight to the DAL
                // lookup by object id.
                lstopObjs = ldaStopObject.GetManyByObjectID(rctx);

                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(true, string.Empty, string.Empty, lstopObjs, 0, 0);
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(false, string.Empty, ex, lstopObjs, 0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Gets the StopObjects by object type Id
        /// </summary>
        /// <param name="requestContext"></param>
        /// <returns></returns>
        public OBTAROApiResult<IEnumerable<StopObject>> GetStopObjectsByObjectTypeID(RequestContext requestContext)
        {
            OBTAROApiResult<IEnumerable<StopObject>> ret = null;

            IEnumerable<StopObject> lstopObjs = null;

            IStopObjectManagementDAL ldaStopObject = new StopObjectDAL();

            try
            {
                // Same pattern as GetStopObjByID, but the DAL filters by object type.
                lstopObjs = ldaStopObject.GetStopObjectsByObjectTypeID(requestContext);

                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(true, string.Empty, string.Empty, lstopObjs, 0, 0);
            }
            catch (Exception ex)
            {
                ret = ApiResultHelper.GetResult<IEnumerable<StopObject>>(false, string.Empty, ex, lstopObjs, 0, 0);
            }

            return ret;
        }
    }
#endregion
}
