/*
 * Declares management of AttributeInfo records tied to reading types: bulk create and update,
 * per-type reads, delete by int IDs, and a RequestContext query that returns a ReadingInfo.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IReadingAttributeManagementDAL
    {
        IEnumerable<AttributeInfo> Create(IEnumerable<AttributeInfo> objs);
        /// <summary>
        /// Selected by both a reading type ID and a reading view ID.
        /// </summary>
        IEnumerable<AttributeInfo> GetAttributesForReading(long rdngTypeID, long rdngViewID);
        IEnumerable<AttributeInfo> Update(IEnumerable<AttributeInfo> objs);
        /// <summary>
        /// The attrs list is optional and defaults to null, so callers may omit it.
        /// </summary>
        ReadingInfo GetSelectedObjectReadings(RequestContext reqCxt, List<AttributeInfo> attrs = null);
        /// <summary>
        /// Takes int identifiers and returns an int.
        /// </summary>
        int Delete(IEnumerable<int> objs);
    }
}
