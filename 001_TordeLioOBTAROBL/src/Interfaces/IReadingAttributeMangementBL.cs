using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.Model.ModelExt;
using System.Collections.Generic;
namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Business-layer contract for reading attributes.
    /// </summary>
    public interface IReadingAttributeMangementBL
    {
        /// <summary>
        /// Creation of an attribute
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        OBTAROApiResult<AttributeInfo> Create(AttributeInfo obj);
        /// <summary>
        /// When attrs is left null, the caller supplies no attribute list and the implementation
        /// must work without one.
        /// </summary>
        OBTAROApiResult<ReadingInfo> GetSelectedObjectReadings(RequestContext reqCxt, List<AttributeInfo> attrs = null);
        /// <summary>
        /// Both the reading type id and the reading view id are needed to select attributes.
        /// </summary>
        OBTAROApiResult<IEnumerable<AttributeInfo>> GetAttrsForRdngType(long rdngTypeID, long rdngViewID);
        /// <summary>
        /// Bulk creation of attributes
        /// </summary>
        /// <param name="objs">list of AttributeInfo to save</param>
        /// <returns>list of AttributeInfo saved</returns>
        OBTAROApiResult<IEnumerable<AttributeInfo>> CreateMany(IEnumerable<AttributeInfo> objs);
        /// <summary>
        /// Bulk update of attributes 
        /// </summary>
        /// <param name="objs"></param>
        /// <returns>Updated Attribute values</returns>
        OBTAROApiResult<IEnumerable<AttributeInfo>> Update(IEnumerable<AttributeInfo> objs);

        /// <summary>
        /// Delete a set of attributes
        /// </summary>
        /// <param name="objs">list of attribute ids</param>
        /// <returns></returns>
        OBTAROApiResult<int> DeleteMany(IEnumerable<int> objs);
    }
}
