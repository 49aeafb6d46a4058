/*
 * Business-layer wrapper over the integer-reading data layer. Each public method builds its own
 * CustomIntegerObjectDAL, forwards one call and packs the outcome into an OBTAROApiResult through
 * ApiResultHelper.GetResult. The two create paths first run a ValidateCreateInput overload and
 * reach the data layer only when its Result is true. Otherwise they return a failed result with
 * the validator's error list. An exception thrown inside the try blocks, whether by validation or
 * by the data layer, is caught and returned as a failed result that carries it. No state is kept
 * between calls.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.BL.Properties;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Common.Validation;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using System;

using System.Collections.Generic;


namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    ///   <para>Represents the CustomIntegerObjectBL class.</para>
    /// </summary>
    public  class CustomIntegerObjectBL : ICustomIntegerReadingsManagementBL
    {
        #region Public Methods

        /// <summary>
        /// Every reading is validated first, so one bad item rejects the whole batch before
        /// anything is written. isFromRestore is forwarded to the data layer, and the third
        /// data-layer flag is always false here. A null element makes the validator throw a
        /// NullReferenceException, which the catch below turns into a failed result.
        /// </summary>
        public OBTAROApiResult<IEnumerable<IntegerReading>> CreateMany(IEnumerable<IntegerReading> objs, bool isFromRestore = false)
        {
            OBTAROApiResult<IEnumerable<IntegerReading>> LResult = null;
            IEnumerable<IntegerReading> LObj = null;

            ICustomIntegerReadingsDAL LCustomIntegerReadingsDAL = new CustomIntegerObjectDAL();
            try
            {
                ValidationDetailedInfo validationResult = ValidateCreateInput(objs);
                if (validationResult.Result)
                {
                    LObj = LCustomIntegerReadingsDAL.CreateMany(objs, isFromRestore, false);
                    LResult = ApiResultHelper.GetResult<IEnumerable<IntegerReading>>(true, string.Empty, string.Empty, LObj, 0, 1);
                }
                else
                {
                    // LObj is still null on this branch, so a rejected batch returns no data, only
                    // the validator's per-row messages.
                    LResult = ApiResultHelper.GetResult<IEnumerable<IntegerReading>>(false, string.Empty, validationResult.LErrorMsg, LObj, 0, 0);
                }
            }
            catch (Exception e)
            {
                // LObj is null unless the failure came after the data layer returned, in which
                // case the created readings are still attached to the failed result.
                LResult = ApiResultHelper.GetResult<IEnumerable<IntegerReading>>(false, e.Message, e, LObj, 0, 0);
            }

            return LResult;
        }

        /// <summary>
        ///   <para>Executes   create operation.</para>
        /// </summary>
        /// <returns>
        ///   The API result holding the created integer reading.
        /// </returns>
        /// <param name="obj">The IntegerReading instance.</param>
        public OBTAROApiResult<IntegerReading> Create(IntegerReading obj)
        {
            OBTAROApiResult<IntegerReading> LResult = null;
            IntegerReading LObj = null;

            ICustomIntegerReadingsDAL LCustomIntegerReadingsDAL = new CustomIntegerObjectDAL();
            try
            {
                // A missing or negative ReadingID or AttributeID is rejected; zero is accepted.
                ValidationDetailedInfo validationResult = ValidateCreateInput(obj);
                if (validationResult.Result)
                {
                    LObj = LCustomIntegerReadingsDAL.Create(obj);
                    LResult = ApiResultHelper.GetResult<IntegerReading>(true, string.Empty, string.Empty, LObj, 0, 1);
                }
                else
                {
                    LResult = ApiResultHelper.GetResult<IntegerReading>(false, string.Empty, validationResult.LErrorMsg, LObj, 0, 0);
                }
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<IntegerReading>(false, e.Message, e, LObj, 0, 0);
            }

            return LResult;
        }


        /// <summary>
        ///   <para>Executes   GetMany operation.</para>
        /// </summary>
        /// <returns>
        ///   The API result holding the matching integer readings.
        /// </returns>
        /// <param name="rctx">The RequestContext instance.</param>
        public OBTAROApiResult<IEnumerable<IntegerReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<IntegerReading>> LResult = null;
            IEnumerable<IntegerReading> LObjs = null;
            ICustomIntegerReadingsDAL LCustomIntegerReadingsDAL = new CustomIntegerObjectDAL();
            try
            {
                // Filtering is left entirely to the data layer. On failure the message argument
                // stays empty and only the exception is passed, unlike the create paths, which
                // also pass e.Message.
                LObjs = LCustomIntegerReadingsDAL.GetMany(rctx);
                LResult = ApiResultHelper.GetResult<IEnumerable<IntegerReading>>(true, string.Empty, string.Empty, LObjs, 0, 0);
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<IEnumerable<IntegerReading>>(false, string.Empty, e, LObjs, 0, 0);
            }

            return LResult;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// On null input Result is never set, so the object is returned as ValidationDetailedInfo
        /// constructs it. For non-null input both IDs must be present and not negative, so a
        /// reading with ReadingID 0 and AttributeID 0 passes.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IntegerReading reqCxt)
        {
            ValidationDetailedInfo LResult = new ValidationDetailedInfo();
            if (reqCxt != null)
            {
                LResult.Result = true;
                List<string> lstError = new List<string>();
                if (reqCxt.ReadingID == null || reqCxt.ReadingID < 0)
                    lstError.Add(Resources.BL_InvalidRdngIdMsg);
                if (reqCxt.AttributeID == null || reqCxt.AttributeID < 0)
                    lstError.Add(Resources.BL_invalidAttrIdMsg);
                if (lstError.Count > 0)
                    LResult.Result = false;
                
            }
            return LResult;
        }

        /// <summary>
        /// Walks the whole collection and adds one message per failed field, suffixed with the
        /// zero-based position. For example, a third reading missing its AttributeID yields the
        /// attribute message followed by "2". An empty collection passes, and a null collection
        /// leaves Result as constructed.
        /// </summary>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<IntegerReading> objs)
        {
            ValidationDetailedInfo LResult = new ValidationDetailedInfo();
            if (objs != null)
            {
                LResult.Result = true;
                List<string> lstError = new List<string>();
                int rowIndex = 0;
                    foreach (var x in objs)
                    {
                        if (x.ReadingID == null || x.ReadingID < 0)
                            lstError.Add(Resources.BL_InvalidRdngIdAtIdxTxt + rowIndex.ToString());
                        if (x.AttributeID == null || x.AttributeID < 0)
                            lstError.Add(Resources.BL_InvalidAttrIdAtIdxTxt + rowIndex.ToString()); 
                        rowIndex++;
                }
                if (lstError.Count > 0)
                {
                    LResult.Result = false;
                    LResult.LErrorMsg = lstError;
                }
            }
            return LResult;
        }

        /// <summary>
        /// Public although it sits in the private region. It forwards the CustomReading to the data
        /// layer's GetEntitiesFromDB without validation and wraps the readings it returns.
        /// </summary>
        public OBTAROApiResult<IEnumerable<IntegerReading>> GetEntitiesFromDB(CustomReading objs)
        {
            OBTAROApiResult<IEnumerable<IntegerReading>> LResult = null;
            IEnumerable<IntegerReading> LObj = null;
            ICustomIntegerReadingsDAL LCustomIntegerReadingsDAL = new CustomIntegerObjectDAL();
            try
            {
                LObj = LCustomIntegerReadingsDAL.GetEntitiesFromDB(objs);
                LResult = ApiResultHelper.GetResult<IEnumerable<IntegerReading>>(true, string.Empty, string.Empty, LObj, 0, 1);
            }
            catch (Exception e)
            {
                LResult = ApiResultHelper.GetResult<IEnumerable<IntegerReading>>(false, e.Message, e, LObj, 0, 0);
            }

            return LResult;
        }
        #endregion Private Methods
    }
}
