/*
 * Business-layer wrapper over the string-readings data layer. Each public method builds its own
 * CustomStringObjectDAL, calls the matching DAL operation and packs the outcome into an
 * OBTAROApiResult through ApiResultHelper.GetResult, so callers get a result object instead of an
 * exception. Create and CreateMany first run an overload of ValidateCreateInput and call the DAL
 * only when its Result is true; otherwise the collected messages are returned as the errors.
 * GetMany and GetEntitiesFromDB pass their argument straight to the DAL without checks. The class
 * has no fields, so nothing is kept between calls.
 */
namespace TordeLio.OBTARO.BL.Impls
{
    using System;
    using System.Collections.Generic;
    using TordeLio.OBTARO.BL.Interfaces;
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.Common.Validation;
    using TordeLio.OBTARO.DAL.Impls;
    using TordeLio.OBTARO.DAL.Interfaces;
    using TordeLio.OBTARO.DataEntities;

    /// <summary>
    /// class CustomStringObjectBL.
    /// </summary>
    public class CustomStringObjectBL : ICustomStringReadingsManagementBL
    {
        /// <summary>
        /// Creates many with the specified objs.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns>TordeLio.OBTARO.Common.Responses.OBTAROApiResult&lt;System.Collections.Generic.IEnumerable&lt;TordeLio.OBTARO.DataEntities.StringReading&gt;&gt;.</returns>
        public OBTAROApiResult<IEnumerable<StringReading>> CreateMany(
            IEnumerable<StringReading> objs, bool isFromRestore = false)
        {
            OBTAROApiResult<IEnumerable<StringReading>> resp = null;
            IEnumerable<StringReading> e = null;
            // The DAL is local to this call; since the class holds no fields, no DAL object is
            // shared between calls through this class.
            ICustomStringReadingsDAL customStringObjDal =
                new CustomStringObjectDAL();

            // Validation runs inside the try, so an exception thrown while walking objs, such as
            // the NullReferenceException from a null element, also ends up as a failed result
            // instead of leaving the method.
            try
            {
                ValidationDetailedInfo lVldRslt = null;
                e = null;
                // The collection overload is chosen because objs is an IEnumerable. For a null
                // objs it adds no messages and leaves Result as constructed.
                lVldRslt = this.ValidateCreateInput(objs);

                if (lVldRslt.Result)
                {
                    // isFromRestore is forwarded unchanged, and validation ignores it. objs is
                    // enumerated again here after validation walked it, so a deferred sequence is
                    // evaluated twice.
                    e = customStringObjDal.CreateMany(objs, isFromRestore);
                    // On success the result carries the DAL's returned sequence, and the last two
                    // numbers are 0 and 1; every failure path passes 0 and 0.
                    resp = ApiResultHelper.GetResult(true, string.Empty, string.Empty, e, 0, 1);
                }
                else
                {
                    // e is still null here, so the failed result carries only the validation
                    // messages and no data.
                    resp = ApiResultHelper.GetResult(false, string.Empty, lVldRslt.LErrorMsg, e, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // Both the message and the exception go into the result. e is null unless the
                // throw came after the DAL call returned.
                resp = ApiResultHelper.GetResult(false, ex.Message, ex, e, 0, 0);
            }

            return resp;
        } /// End of CreateMany.

        /// <summary>
        /// Creates the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>TordeLio.OBTARO.Common.Responses.OBTAROApiResult&lt;TordeLio.OBTARO.DataEntities.StringReading&gt;.</returns>
        public OBTAROApiResult<StringReading> Create(StringReading obj)
        {
            OBTAROApiResult<StringReading> lApiRslt = null;
            StringReading val = null;
            ICustomStringReadingsDAL customStringObjDal =
                new CustomStringObjectDAL();

            try
            {
                // For a null obj the single-item overload adds no messages and leaves Result as
                // constructed, so whether the DAL is called depends on that value.
                ValidationDetailedInfo lVldRslt = this.ValidateCreateInput(obj);

                if (lVldRslt.Result)
                {
                    val = customStringObjDal.Create(obj);
                    lApiRslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, val, 0, 1);
                }
                else
                {
                    lApiRslt = ApiResultHelper.GetResult(false, string.Empty, lVldRslt.LErrorMsg, val, 0, 0);
                }
            }
            catch (Exception ex)
            {
                lApiRslt = ApiResultHelper.GetResult(false, ex.Message, ex, val, 0, 0);
            }

            return lApiRslt;
        } /// End of Create.

        /// <summary>
        /// Gets the 'many' entities from database.
        /// </summary>
        /// <param name="rctx">The retx.</param>
        /// <returns>TordeLio.OBTARO.Common.Responses.OBTAROApiResult&lt;System.Collections.Generic.IEnumerable&lt;TordeLio.OBTARO.DataEntities.StringReading&gt;&gt;.</returns>
        public OBTAROApiResult<IEnumerable<StringReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<StringReading>> resp = null;
            IEnumerable<StringReading> e = null;
            ICustomStringReadingsDAL customStringObjDal =
                new CustomStringObjectDAL();

            try
            {
                // There is no validation on this path, so rctx reaches the DAL as given, including
                // null.
                e = customStringObjDal.GetMany(rctx);
                // Success passes 0 and 0 as the final numbers here, while the create paths pass 0
                // and 1.
                resp = ApiResultHelper.GetResult(true, string.Empty, string.Empty, e, 0, 0);
            }
            catch (Exception ex)
            {
                // The message text is string.Empty on this failure, so the detail is only in the
                // exception argument.
                resp = ApiResultHelper.GetResult(false, string.Empty, ex, e, 0, 0);
            }

            return resp;
        } /// End of GetMany

        /// <summary>
        /// Validates the create input.
        /// </summary>
        /// <param name="reqCxt">The request CXT.</param>
        /// <returns>TordeLio.OBTARO.Common.Validation.ValidationDetailedInfo.</returns>
        private ValidationDetailedInfo ValidateCreateInput(StringReading reqCxt)
        {
            // Result is set to true only for a non-null reading, and only then are the checks
            // below run.
            ValidationDetailedInfo lVldRslt = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                lVldRslt.Result = true;
                var lErrorMsg = new List<string>();

                // The null test comes first because a lifted < on a null nullable yields false and
                // would let a missing ID pass. Zero is accepted and only negatives fail; for
                // example, ReadingID = -3 adds the reading-ID message.
                if (reqCxt.ReadingID == null || reqCxt.ReadingID < 0)
                {
                    lErrorMsg.Add(BL.Properties.Resources.BL_InvalidRdngIdMsg);
                }

                // This test is independent of the ReadingID test, so a reading with both IDs bad
                // yields two messages.
                if (reqCxt.AttributeID == null || reqCxt.AttributeID < 0)
                {
                    lErrorMsg.Add(BL.Properties.Resources.BL_invalidAttrIdMsg);
                }

                // LErrorMsg is assigned only when something failed; a passing result keeps the
                // LErrorMsg it was constructed with.
                if (lErrorMsg.Count > 0)
                {
                    lVldRslt.Result = false;
                    lVldRslt.LErrorMsg = lErrorMsg;
                }
            }

            return lVldRslt;
        } /// End of ValidateCreateInput.

        /// <summary>
        /// Validates the create input.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns>TordeLio.OBTARO.Common.Validation.ValidationDetailedInfo.</returns>
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<StringReading> objs)
        {
            ValidationDetailedInfo lVldRslt = new ValidationDetailedInfo();

            if (objs != null)
            {
                lVldRslt.Result = true;
                List<string> lErrorMsg = new List<string>();

                // indx is the zero-based position appended to each message. For readings [valid,
                // ReadingID -1, AttributeID null], the messages are BL_InvalidRdngIdAtIdxTxt + "1"
                // and BL_InvalidAttrIdAtIdxTxt + "2".
                int indx = 0;
                // The loop checks every element even after a failure, so all bad positions are
                // reported in one pass.
                foreach (StringReading obj in objs)
                {
                    if (obj.ReadingID == null || obj.ReadingID < 0)
                    {
                        lErrorMsg.Add(BL.Properties.Resources.BL_InvalidRdngIdAtIdxTxt + indx.ToString());
                    }

                    if (obj.AttributeID == null || obj.AttributeID < 0)
                    {
                        lErrorMsg.Add(BL.Properties.Resources.BL_InvalidAttrIdAtIdxTxt + indx.ToString());
                    }

                    // The index is increased only after both checks, so both messages for one
                    // element share the same index.
                    indx = indx + 1;
                }

                // An empty collection adds no messages, so it validates as true and reaches the
                // DAL.
                if (lErrorMsg.Count > 0)
                {
                    lVldRslt.Result = false;
                    lVldRslt.LErrorMsg = lErrorMsg;
                }
            }

            return lVldRslt;
        } /// End of ValidateCreateInput.
        /// <summary>
        /// Gets the entities from database.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns>TordeLio.OBTARO.Common.Responses.OBTAROApiResult&lt;System.Collections.Generic.IEnumerable&lt;TordeLio.OBTARO.DataEntities.StringReading&gt;&gt;.</returns>
        public OBTAROApiResult<IEnumerable<StringReading>> GetEntitiesFromDB(CustomReading objs)
        {
            OBTAROApiResult<IEnumerable<StringReading>> apiRslt = null;
            IEnumerable<StringReading> val = null;
            ICustomStringReadingsDAL customStringObjDal = new CustomStringObjectDAL();

            try
            {
                // The CustomReading argument goes to the DAL without validation. Success passes 0
                // and 1, like the create paths.
                val = customStringObjDal.GetEntitiesFromDB(objs);
                apiRslt = ApiResultHelper.GetResult(true, string.Empty, string.Empty, val, 0, 1);
            }
            catch (Exception ex)
            {
                apiRslt = ApiResultHelper.GetResult(false, ex.Message, ex, val, 0, 0);
            }

            return apiRslt;
        } /// End of GetEntitiesFromDB.
    }
}
