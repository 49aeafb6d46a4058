/*
 * Declares the Stop data-access contract: single and bulk creation, RequestContext reads, full and
 * partial bulk updates, and delete by int IDs.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IStopManagementDAL
    {

        IEnumerable<Stop> CreateMany(IEnumerable<Stop> objs);

        Stop Create(Stop objs);


        Stop GetStop(RequestContext reqCxt);

        IEnumerable<Stop> GetStops(RequestContext reqCxt);

        IEnumerable<Stop> Update(IEnumerable<Stop> objs);
        /// <summary>
        /// isFromDynRouting is optional and defaults to false.
        /// </summary>
        IEnumerable<Stop> UpdatePartial(IEnumerable<Stop> objs, bool isFromDynRouting = false);

        /// <summary>
        /// Takes int identifiers and returns an int.
        /// </summary>
        int Delete(IEnumerable<int> lIDs);


    }
}
