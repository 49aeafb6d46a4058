/*
 * Declares the data-access contract for wells: single and batch creation, lookup by well ID, a
 * down-status check, and retrieval of all wells.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;

    public interface IWell_DAL
    {
        IEnumerable<Well> CreateMany(IEnumerable<Well> objs);
        Well Create(Well objs);
        Well GetWellFromID(long wellID);
        bool IsWellDown(long wellID);
        /// <summary>
        /// Returns a concrete List rather than IEnumerable.
        /// </summary>
        List<DataEntities.Well> GetAllWells();
    }
}
