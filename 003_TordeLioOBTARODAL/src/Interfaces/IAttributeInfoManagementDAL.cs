/*
 * Declares the data-access contract for AttributeInfo records: mostly read methods that return one
 * record or a sequence, plus one void method that takes no arguments.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IAttributeInfoManagementDAL
    {
        AttributeInfo Get(RequestContext reqCxt);
        IEnumerable<AttributeInfo> GetMany(RequestContext reqCxt);
        IEnumerable<AttributeInfo> GetManyByReadingTypeID(RequestContext reqCxt);

        /// <summary>
        /// Unlike the other lookups, this takes a plain name plus a second AttributeInfo instead of
        /// a RequestContext.
        /// </summary>
        AttributeInfo GetAttrByName(string attrName, AttributeInfo siblingAttr);
        IEnumerable<AttributeInfo> GetManyByReadingTypes(RequestContext reqCxt);
        IEnumerable<AttributeInfo> GetAllAttributes();
        void SetTktTypeButtonAttributesHidden();
    }
}
