/*
 * Business-layer contract for reading AttributeInfo metadata, filtered through a RequestContext or
 * fetched all at once, plus one void operation that returns no result.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace Tordelio.OBTARO.BL.Interfaces
{
    public interface IAttributeInfoBL
    {
        OBTAROApiResult<IEnumerable<AttributeInfo>> GetManyByReadingType(TordeLio.OBTARO.Common.Requests.RequestContext rcx);
        OBTAROApiResult<IEnumerable<AttributeInfo>> GetManyByReadingTypes(TordeLio.OBTARO.Common.Requests.RequestContext rcx);
        OBTAROApiResult<IEnumerable<AttributeInfo>> GetAllAttributes();
        
        void SetTktTypeButtonAttributesHidden();
    }
}
