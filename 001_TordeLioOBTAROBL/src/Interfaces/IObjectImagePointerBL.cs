/*
 * Business operations on ObjectImagePointer entities: single and bulk creation, single or many
 * retrieval driven by a RequestContext, and deletion by object ID.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IObjectImagePointerBL
    {
        OBTAROApiResult<ObjectImagePointer> Create(ObjectImagePointer obj);
        OBTAROApiResult<IEnumerable<ObjectImagePointer>> CreateMany(IEnumerable<ObjectImagePointer> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<ObjectImagePointer> Get(RequestContext reqCxt);
        OBTAROApiResult<IEnumerable<ObjectImagePointer>> GetMany(RequestContext rctx);
        /// <summary>
        /// Takes a bare object ID rather than an entity, and the result carries a long.
        /// </summary>
        OBTAROApiResult<long> Delete(long objectId);
    }
}
