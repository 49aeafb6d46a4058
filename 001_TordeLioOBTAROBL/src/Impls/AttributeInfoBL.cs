/*
 * Wraps attribute lookups from AttributeInfoDAL in OBTAROApiResult objects so that callers get
 * data or an error message instead of an exception. Each method creates a new AttributeInfoDAL for
 * its single call, so no state is shared between calls. The three query methods follow the same
 * pattern: the data-access result goes into a success result, and any exception is turned into a
 * failure result that carries its message. The hiding operation returns nothing and discards any
 * error.
 */
using System;
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.BL.Impls
{
    public class AttributeInfoBL : Tordelio.OBTARO.BL.Interfaces.IAttributeInfoBL
    {
        /// <summary>
        /// Filtering by the context's reading type is left to
        /// AttributeInfoDAL.GetManyByReadingTypeID. On failure the exception text goes in the slot
        /// that success leaves empty.
        /// </summary>
        public OBTAROApiResult<IEnumerable<AttributeInfo>> GetManyByReadingType(RequestContext rcx)
        {
            OBTAROApiResult<IEnumerable<AttributeInfo>> result = null;
            IEnumerable<AttributeInfo> allAttribs = null;

            try
            {
                allAttribs = (new AttributeInfoDAL()).GetManyByReadingTypeID(rcx);
                result = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(true, string.Empty, string.Empty, allAttribs, 0, 0);
            }
            catch (Exception e)
            {
                // allAttribs is still null here if the data-access call threw. It holds the
                // fetched list only if the exception came from building the success result.
                result = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(false, string.Empty, e.Message, allAttribs, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Works like GetManyByReadingType, but delegates to GetManyByReadingTypes, which takes the
        /// same RequestContext.
        /// </summary>
        public OBTAROApiResult<IEnumerable<AttributeInfo>> GetManyByReadingTypes(RequestContext rcx)
        {
            OBTAROApiResult<IEnumerable<AttributeInfo>> result = null;
            IEnumerable<AttributeInfo> allAttribs = null;

            try
            {
                allAttribs = (new AttributeInfoDAL()).GetManyByReadingTypes(rcx);
                result = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(true, string.Empty, string.Empty, allAttribs, 0, 0);
            }
            catch (Exception e)
            {
                result = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(false, string.Empty, e.Message, allAttribs, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Takes no request context and returns every attribute the data layer gives back, with the
        /// same success and failure wrapping.
        /// </summary>
        public OBTAROApiResult<IEnumerable<AttributeInfo>> GetAllAttributes()
        {
            OBTAROApiResult<IEnumerable<AttributeInfo>> result = null;
            IEnumerable<AttributeInfo> allAttribs = null;

            try
            {
                allAttribs = (new AttributeInfoDAL()).GetAllAttributes();
                result = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(true, string.Empty, string.Empty, allAttribs, 0, 0);
            }
            catch (Exception e)
            {
                result = ApiResultHelper.GetResult<IEnumerable<AttributeInfo>>(false, string.Empty, e.Message, allAttribs, 0, 0);
            }

            return result;
        }

        #region [[For more efficient TktType button attributes hidding process]]
        /// <summary>
        /// Returns nothing and has no result wrapper, so callers cannot tell whether hiding the
        /// attributes succeeded.
        /// </summary>
        public void SetTktTypeButtonAttributesHidden()
        {
            // The empty catch swallows every exception from the data layer, so a failure here
            // never reaches the caller.
            try
            {
                (new AttributeInfoDAL()).SetTktTypeButtonAttributesHidden();
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
