/*
 * Business-layer wrapper over the text-readings data layer, following the same flow as
 * CustomStringObjectBL but for TextReading. Each public method creates a CustomTextObjectDAL,
 * calls the matching DAL method inside a try and converts both the returned data and any exception
 * into an OBTAROApiResult through ApiResultHelper.GetResult. Create and CreateMany reach the DAL
 * only after the matching ValidateCreateInput overload reports Result true; otherwise its message
 * list becomes the error payload. The read methods forward their arguments unchecked.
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
    /// class CustomTextObjectBL.
    /// </summary>
    public class CustomTextObjectBL : ICustomTextReadingsManagementBL
    {
        /// <summary>
        /// Creates many with the specified objs.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns>TordeLio.OBTARO.Common.Responses.OBTAROApiResult&lt;System.Collections.Generic.IEnumerable&lt;TordeLio.OBTARO.DataEntities.TextReading&gt;&gt;.</returns>
        public OBTAROApiResult<IEnumerable<TextReading>> CreateMany(
            IEnumerable<TextReading> objs, bool isFromRestore = false)
        {
            OBTAROApiResult<IEnumerable<TextReading>> resp = null;
            IEnumerable<TextReading> e = null;
            // The DAL is created per call, and because the class has no fields, no DAL object is
            // shared between calls through this class.
            ICustomTextReadingsDAL customStringObjDal = 
                new CustomTextObjectDAL();

            try
            {
                ValidationDetailedInfo lVldRslt = null;
                e = null;
                // This runs inside the try, so a null element, which throws when its ReadingID is
                // read, becomes a failed result with the exception attached.
                lVldRslt = this.ValidateCreateInput(objs);

                if (lVldRslt.Result)
                {
                    // isFromRestore only passes through to the DAL. The sequence is enumerated a
                    // second time here, after validation.
                    e = customStringObjDal.CreateMany(objs, isFromRestore);
                    resp = ApiResultHelper.GetResult(true, string.Empty, string.Empty, e, 0, 1);
                }
                else
                {
                    // The data argument is still null here; the caller gets only the validation
                    // messages.
                    resp = ApiResultHelper.GetResult(false, string.Empty, lVldRslt.LErrorMsg, e, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // e is null unless the DAL call had already returned before the throw.
                resp = ApiResultHelper.GetResult(false, ex.Message, ex, e, 0, 0);
            }

            return resp;
        } /// End of CreateMany.

        /// <summary>
        /// Creates the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>TordeLio.OBTARO.Common.Responses.OBTAROApiResult&lt;TordeLio.OBTARO.DataEntities.TextReading&gt;.</returns>
        public OBTAROApiResult<TextReading> Create(TextReading obj)
        {
            OBTAROApiResult<TextReading> lApiRslt = null;
            TextReading val = null;
            ICustomTextReadingsDAL customStringObjDal = 
                new CustomTextObjectDAL();

            try
            {
                // A null obj produces no messages and leaves Result at its constructed value, so
                // whether the DAL is called depends on that value.
                ValidationDetailedInfo lVldRslt = this.ValidateCreateInput(obj);

                if (lVldRslt.Result)
                {
                    val = customStringObjDal.Create(obj);
                    // Success uses 0 and 1 as the last two numbers; failures use 0 and 0.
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
        /// <returns>TordeLio.OBTARO.Common.Responses.OBTAROApiResult&lt;System.Collections.Generic.IEnumerable&lt;TordeLio.OBTARO.DataEntities.TextReading&gt;&gt;.</returns>
        public OBTAROApiResult<IEnumerable<TextReading>> GetMany(RequestContext rctx)
        {
            OBTAROApiResult<IEnumerable<TextReading>> resp = null;
            IEnumerable<TextReading> e = null;
            ICustomTextReadingsDAL customStringObjDal = 
                new CustomTextObjectDAL();

            try
            {
                // rctx is not checked here and goes to the DAL as is.
                e = customStringObjDal.GetMany(rctx);
                resp = ApiResultHelper.GetResult(true, string.Empty, string.Empty, e, 0, 0);
            }
            catch (Exception ex)
            {
                // Unlike the other catch blocks, this one passes string.Empty rather than
                // ex.Message as the message text.
                resp = ApiResultHelper.GetResult(false, string.Empty, ex, e, 0, 0);
            }

            return resp;
        } // End of GetMany

        /// <summary>
        /// Validates the create input.
        /// </summary>
        /// <param name="reqCxt">The request CXT.</param>
        /// <returns>TordeLio.OBTARO.Common.Validation.ValidationDetailedInfo.</returns>
        private ValidationDetailedInfo ValidateCreateInput(TextReading reqCxt)
        {
            ValidationDetailedInfo lVldRslt = new ValidationDetailedInfo();

            if (reqCxt != null)
            {
                lVldRslt.Result = true;
                var lErrorMsg = new List<string>();

                // The explicit null test is needed because comparing a null nullable with < gives
                // false. ReadingID 0 is valid, and ReadingID -1 adds BL_InvalidRdngIdMsg.
                if (reqCxt.ReadingID == null || reqCxt.ReadingID < 0)
                {
                    lErrorMsg.Add(BL.Properties.Resources.BL_InvalidRdngIdMsg);
                }

                // This check runs regardless of the previous one, so one reading can produce both
                // messages.
                if (reqCxt.AttributeID == null || reqCxt.AttributeID < 0)
                {
                    lErrorMsg.Add(BL.Properties.Resources.BL_invalidAttrIdMsg);
                }

                // A non-null reading with no messages keeps Result true and an untouched
                // LErrorMsg.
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
        private ValidationDetailedInfo ValidateCreateInput(IEnumerable<TextReading> objs)
        {
            ValidationDetailedInfo lVldRslt = new ValidationDetailedInfo();

            if (objs != null)
            {
                lVldRslt.Result = true;
                List<string> lErrorMsg = new List<string>();

                // This counter gives the zero-based position used in messages; a bad AttributeID
                // on the first reading gives BL_InvalidAttrIdAtIdxTxt + "0".
                int indx = 0;
                // The loop does not stop at the first bad element, so one call lists every invalid
                // position.
                foreach (TextReading obj in objs)
                {
                    if (obj.ReadingID == null || obj.ReadingID < 0)
                    {
                        lErrorMsg.Add(BL.Properties.Resources.BL_InvalidRdngIdAtIdxTxt + indx.ToString());
                    }

                    if (obj.AttributeID == null || obj.AttributeID < 0)
                    {
                        lErrorMsg.Add(BL.Properties.Resources.BL_InvalidAttrIdAtIdxTxt + indx.ToString());
                    }

                    // The counter moves only after both checks, so both messages for an element
                    // carry the same index.
                    indx = indx + 1;
                }

                // An empty sequence produces no messages and therefore passes validation.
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
        /// <returns>TordeLio.OBTARO.Common.Responses.OBTAROApiResult&lt;System.Collections.Generic.IEnumerable&lt;TordeLio.OBTARO.DataEntities.TextReading&gt;&gt;.</returns>
        public OBTAROApiResult<IEnumerable<TextReading>> GetEntitiesFromDB(CustomReading objs)
        {
            OBTAROApiResult<IEnumerable<TextReading>> apiRslt = null;
            IEnumerable<TextReading> val = null;
            ICustomTextReadingsDAL customStringObjDal = new CustomTextObjectDAL();

            try
            {
                // The CustomReading argument is passed through without validation, and success
                // reports 0 and 1 like the create paths.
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
