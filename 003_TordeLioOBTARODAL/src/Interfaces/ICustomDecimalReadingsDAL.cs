/*
 * Declares the DecimalReading data-access contract: bulk and single creation, reads by parent
 * CustomReading or RequestContext, bulk update, and delete by identifier.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface ICustomDecimalReadingsDAL
    {
        /// <summary>
        /// The two bool flags are optional and default to false, so existing two-argument calls
        /// keep compiling.
        /// </summary>
        IEnumerable<DecimalReading> CreateMany(IEnumerable<DecimalReading> objs, bool isFromRestore = false, bool isFromSync = false);
        DecimalReading Create(DecimalReading objs);
        /// <summary>
        /// Lookup goes through a CustomReading instead of a RequestContext.
        /// </summary>
        IEnumerable<DecimalReading> GetEntitiesFromDB(CustomReading objs);
        IEnumerable<DecimalReading> GetMany(RequestContext reqCxt);
        IEnumerable<DecimalReading> UpdateMany(IEnumerable<DecimalReading> objs);
        /// <summary>
        /// Returns a bool rather than an affected-row number.
        /// </summary>
        bool DeleteMany(IEnumerable<long> rctx);
    }
}
