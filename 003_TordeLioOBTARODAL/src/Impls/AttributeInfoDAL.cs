/*
 * Reads AttributeInfo rows and hides some button attributes, opening a new mainEntities context in
 * each method and disposing it before returning. Get and GetAttrByName return a single row, or
 * null when none matches, while the other readers return lists filtered by ids carried in a
 * RequestContext. Each query is run with ToList or SingleOrDefault inside the using block, so the
 * results are loaded before the context is disposed. SetTktTypeButtonAttributesHidden changes rows
 * with raw SQL rather than through tracked entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class AttributeInfoDAL : IAttributeInfoManagementDAL
    {
        #region Retrieve
        public AttributeInfo Get(RequestContext reqCxt)
        {
            AttributeInfo attr = null;
            using (mainEntities db = new mainEntities())
            {
                // SingleOrDefault gives null when no row has this id and throws when more than one
                // does. reqCxt.AttributeID must have a value.
                attr = db.AttributeInfo.Where(x => x.AttributeID.Value.Equals(reqCxt.AttributeID.Value)).SingleOrDefault();
            }

            return attr;
        }

        public AttributeInfo GetAttrByName(string attrName, AttributeInfo siblingAttr)
        {
            AttributeInfo attr = null;
            using (mainEntities db = new mainEntities())
            {
                // Both names are lowercased, so "Volume" matches "volume". The search only covers
                // rows in the sibling's EntityViewID, so siblingAttr and its EntityViewID must be
                // set.
                attr = db.AttributeInfo.Where(x=>x.EntityViewID.Value.Equals(siblingAttr.EntityViewID.Value) && x.AttributeName.ToLower() == attrName.ToLower()).SingleOrDefault();
            }

            return attr;
        }

        public IEnumerable<AttributeInfo> GetMany(RequestContext reqCxt)
        {
            IEnumerable<AttributeInfo> attrs = null;
            using (mainEntities db = new mainEntities())
            {
                // ToList runs the query while the context is still open. A deferred query returned
                // from here would fail once the using block has disposed the context.
                attrs = db.AttributeInfo.Where(x => x.AttributeID.Value.Equals(reqCxt.AttributeID.Value)).Distinct().ToList();
            }

            return attrs;
        }

        public IEnumerable<AttributeInfo> GetManyByReadingTypeID(RequestContext reqCxt)
        {
            IEnumerable<AttributeInfo> attrs = null;
            using (mainEntities db = new mainEntities())
            {
                // Needs both ReadingTypeID and ReadingViewID in the context. ReadingViewID is
                // compared against the attribute's EntityViewID.
                attrs = db.AttributeInfo.Where(x => x.ReadingTypeID.Value.Equals(reqCxt.ReadingTypeID.Value) && x.EntityViewID.Value.Equals(reqCxt.ReadingViewID.Value)).Distinct().ToList();
            }

            return attrs;
        }

        public IEnumerable<AttributeInfo> GetManyByReadingTypes(RequestContext reqCxt)
        {
            IEnumerable<AttributeInfo> attrs = null;
            using (mainEntities db = new mainEntities())
            {
                // Contains on the id list is translated to an IN test, so an empty ReadingTypeIDs
                // list returns no rows.
                attrs = db.AttributeInfo.Where(x => reqCxt.ReadingTypeIDs.Contains(x.ReadingTypeID)).Distinct().ToList();
            }

            return attrs;
        }

        public IEnumerable<AttributeInfo> GetAllAttributes()
        {
            IEnumerable<AttributeInfo> attrs = null;
            using (mainEntities db = new mainEntities())
            {
                attrs = db.AttributeInfo.Distinct().ToList();
            }

            return attrs;
        }

        #endregion

        #region Manage
        // hide every button attribute whose display name mentions a ticket
        public void SetTktTypeButtonAttributesHidden()
        {
            try
            {
                using (mainEntities db = new mainEntities())
                {
                    // The update goes straight to the database in one statement. It skips entity
                    // tracking, so no other context in memory sees the change.
                    db.Database.ExecuteSqlCommand("update AttributeInfo set IsHidden = '1' where AttributeTypeName = 'Button' and AttributeDisplayName like '%ticket%'");
                }
            }
            catch (Exception ex)
            { 

            }
        }

        #endregion
    }
}
