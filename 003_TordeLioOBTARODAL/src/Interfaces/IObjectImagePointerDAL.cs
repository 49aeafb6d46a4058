/*
 * Declares creation, RequestContext reads and object-scoped deletion for ObjectImagePointer
 * records.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IObjectImagePointerDAL
    {
        ObjectImagePointer Create(ObjectImagePointer obj);
        /// <summary>
        /// The restore and sync flags are optional and default to false.
        /// </summary>
        IEnumerable<ObjectImagePointer> CreateMany(IEnumerable<ObjectImagePointer> objs, bool isFromRestore = false, bool isFromSync = false);
        /// <summary>
        /// Returns one record from a RequestContext, while GetMany returns a sequence.
        /// </summary>
        ObjectImagePointer Get(RequestContext reqCxt);
        IEnumerable<ObjectImagePointer> GetMany(RequestContext rctx);
        /// <summary>
        /// Takes an object ID rather than a pointer entity, and returns a long.
        /// </summary>
        long Delete(long objectId);
    }
}
